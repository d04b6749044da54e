/*
 * Shows the player's own ranking header and a list of friend entries, rebuilding the list from
 * scratch on each Refresh. It also relays its two button presses to whatever handlers the
 * controller has attached.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Shell;
using System.Collections.Generic;

namespace Zennolia
{
    public class RankingView : SiteView
    {
        public Action onRankingsButtonPressed;
        public Action onSearchButtonPressed;

        public Text friendsText;
        public Text tierText;
        public Text scoreText;
        public Text nameText;
        public Text rankText;

        public Transform itemRoot;
        public GameObject iconPrefab;
        protected List<GameObject> items = new List<GameObject>();

        protected override void Awake()
        {
            base.Awake();
        }

        public void OnRankingsButtonPressed()
        {
            // Pressing before a handler is attached does nothing.
            if (onRankingsButtonPressed != null)
            {
                onRankingsButtonPressed();
            }
        }

        public void OnSearchButtonPressed()
        {
            if (onSearchButtonPressed != null)
            {
                onSearchButtonPressed();
            }
        }

        public void Refresh(List<RankData> dogfightRank, PlayerData player, int playerRank, int playerScore)
        {
            // Clearing first keeps repeated refreshes from stacking rows.
            Clear();

            nameText.text = player.Name;
            rankText.text = playerRank.ToString();
            tierText.text = player.Tier.ToString();
            scoreText.text = playerScore.ToString();
            // Uses the count of the passed list, so three entries show "3 friends".
            friendsText.text = dogfightRank.Count + " friends";

            // Without a root or a prefab the header still updates, but no rows are built.
            if (itemRoot != null && iconPrefab != null)
            {
                foreach (var rankData in dogfightRank)
                {
                    CreateItem(rankData);
                }
            }
        }

        public virtual void Clear()
        {
            for (int i = 0; i < items.Count; ++i)
            {
                // Skips entries that Unity already reports as destroyed; the list is emptied
                // afterwards either way.
                if (items[i] != null)
                {
                    Destroy(items[i]);
                }
            }

            items.Clear();
        }

        protected virtual void CreateItem(RankData rankData)
        {
            GameObject newItem = Instantiate(iconPrefab);
            newItem.transform.SetParent(itemRoot, false);
            // The item is tracked before it is configured, so Clear removes it even when it lacks
            // a RankingSlot.
            items.Add(newItem);

            RankingSlot item = newItem.GetComponent<RankingSlot>();
            if (item != null)
            {
                item.Set(rankData);
            }
        }
    }
}
