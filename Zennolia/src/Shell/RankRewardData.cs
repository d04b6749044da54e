/*
 * Builds one reward tier from JSON: its point threshold, whether it is defensive, its tier label
 * and its loot list, with each loot element converted through RankRewardLootData's explicit
 * operator.
 */
using UnityEngine;
using WyrmTale;

namespace Shell
{
    public class RankRewardData
    {
        public long minPoints;
        public bool isDefensive;
        public string tier;

        public RankRewardLootData[] loot;

        public static explicit operator RankRewardData(JSON json)
        {
            if (json == null)
            {
                return null;
            }

            RankRewardData data = new RankRewardData();
            data.minPoints = json.ToLong("minPoints");
            // The JSON key is "defensive", not the field name.
            data.isDefensive = json.ToBoolean("defensive");
            data.tier = json.ToString("tier");

            var loot = json.ToArray<JSON>("loot");
            data.loot = new RankRewardLootData[loot.Length];
            for (int i = 0; i < loot.Length; i++)
            {
                data.loot[i] = (RankRewardLootData)loot[i];
            }

            return data;
        }
    }
}
