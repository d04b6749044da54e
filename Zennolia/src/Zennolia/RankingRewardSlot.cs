/*
 * Fills one reward tier row. It picks the trophy sprite by offensive or defensive kind, writes a
 * point-range label and highlights the row when the player's points fall in that range. It then
 * builds one reward item per distinct loot id.
 */
using System.Collections.Generic;
using Shell;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
    public class RankingRewardSlot : MonoBehaviour
    {
        public GameObject rewardItemPrefab;

        [Header("UI Elements")]
        public TextMeshProUGUI tierText;
        public Image background;
        public Image trophyImage;
        public GameObject highlight;
        public Transform grid;

        [Header("Sprites")]
        public Sprite offensiveTrophySprite;
        public Sprite defensiveTrophySprite;

        public void Set(RankRewardData reward, RankRewardData nextReward, int playerPoints)
        {
            trophyImage.sprite = reward.isDefensive ? defensiveTrophySprite : offensiveTrophySprite;

            if (nextReward == null)
            {
                tierText.text = string.Format("{0}+", reward.minPoints);
                highlight.SetActive(playerPoints >= reward.minPoints);
            }
            else
            {
                // The upper bound is one below the next tier's threshold: with thresholds 100 and
                // 250 the label reads "100 - 249", and 249 points highlights the row while 250
                // does not.
                tierText.text = string.Format("{0} - {1}", reward.minPoints, nextReward.minPoints - 1);
                bool highlighted = playerPoints >= reward.minPoints && playerPoints < nextReward.minPoints;
                highlight.SetActive(highlighted);
            }

            Dictionary<string, RewardItem> existingMap = new Dictionary<string, RewardItem>();

            RankRewardLootData[] loot = reward.loot;
            for (int i = 0; i < loot.Length; i++)
            {
                RankRewardLootData item = loot[i];

                RewardItem existing;
                // Loot entries that share an item id merge into one RewardItem: salvage 5 then
                // salvage 3 shows a single item with 8, because the amount setter refreshes the
                // label.
                if (!existingMap.TryGetValue(item.Item, out existing))
                {
                    GameObject itemObject = Instantiate(rewardItemPrefab);
                    // Passing false keeps the prefab's local layout under the grid instead of its
                    // world position.
                    itemObject.transform.SetParent(grid, false);

                    existing = itemObject.GetComponent<RewardItem>();
                    existingMap.Add(item.Item, existing);
                    existing.Set(loot[i]);
                }
                else
                {
                    existing.amount += item.Amount;
                }
            }
        }
    }
}
