using System;
using System.Collections.Generic;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// Tells the server a story mission starts (with the consumables it spends) and how it ended;
	/// the callbacks get (reached the server, reply).
	/// </summary>
	public class MissionService : BaseService, IMissionService
	{
		public void RequestStartMission(string levelId, long[] consumables, Action<bool, JSON> callback)
		{
			Network.Instance.Post("startMission", new JSON { {"levelId", levelId}, {"consumables", consumables} }, callback);
		}

		public void RequestEndMission(bool wasSuccessful, float health, List<InventoryItemTemplate> rewards, List<string> killedEntities, bool didFindCrystal, Action<bool, JSON> callback)
		{
			JSON[] loot = rewards.ConvertAll(reward => (JSON)reward).ToArray();
			Network.Instance.Post("endMission", new JSON { {"success", wasSuccessful}, {"health", health}, {"rewards", loot}, {"kills", killedEntities.ToArray()}, {"crystalObtained", didFindCrystal} }, callback);
		}
	}
}
