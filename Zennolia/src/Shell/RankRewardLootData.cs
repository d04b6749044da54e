/*
 * Reads one loot entry, an item id and an amount, from JSON and exposes it through IResourceItem
 * so that RewardItem.Set can display it.
 */
using WyrmTale;

namespace Shell
{
    public class RankRewardLootData : IResourceItem
    {
        public string Item { get; set; }
        public int Amount { get; set; }

        public static explicit operator RankRewardLootData(JSON json)
        {
            return new RankRewardLootData()
            {
                Item = json.ToString("item"),
                Amount = json.ToInt("amount"),
            };
        }
    }
}
