using System.Collections;
using UnityEngine;

namespace Shell
{
	/// <summary>
	/// Starts the CY AI: its tag registry is read from Resources/CYTags before any ship looks a tag up.
	/// </summary>
	public class ValrinixService : BaseService, IValrinixService
	{
		public override IEnumerator StartService()
		{
			CYTagsManager.Setup(Resources.Load<TextAsset>("CYTags"));
			return base.StartService();
		}
	}
}
