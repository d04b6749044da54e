/*
 * Server calls that open and close a mission; each callback receives a flag and the reply JSON.
 */
using System;
using System.Collections.Generic;
using WyrmTale;

namespace Shell
{
	public interface IMissionService : IService
	{
		void RequestStartMission(string levelId, long[] consumables, Action<bool, JSON> callback);

		void RequestEndMission(bool wasSuccessful, float health, List<InventoryItemTemplate> rewards, List<string> killedEntities, bool didFindCrystal, Action<bool, JSON> callback);
	}
}
