using UnityEngine;

namespace Shell
{
	/// <summary>
	/// Creates the scene object of the CY ship AI for a level: one "ValrinixManager" root, made anew
	/// for each mission.
	/// </summary>
	public class ValrinixService : BaseService, IValrinixService
	{
		public GameObject valrinixManager { get; protected set; }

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
