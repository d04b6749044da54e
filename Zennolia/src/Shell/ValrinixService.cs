using System.Collections;
using UnityEngine;

namespace Shell
{
	/// <summary>
	/// Starts the CY AI: its tag registry is read from Resources/CYTags before any ship looks a tag up.
	/// Creates the scene object of the CY ship AI for a level: one "ValrinixManager" root, made anew
	/// for each mission.
	/// </summary>
	public class ValrinixService : BaseService, IValrinixService
	{
		public GameObject valrinixManager { get; protected set; }

		public override IEnumerator StartService()
		{
			CYTagsManager.Setup(Resources.Load<TextAsset>("CYTags"));
			return base.StartService();
		}

		public void CreateValrinixManager()
		{
			if (valrinixManager)
			{
				Object.Destroy(valrinixManager);
			}
			valrinixManager = new GameObject("ValrinixManager");
		}
	}
}
