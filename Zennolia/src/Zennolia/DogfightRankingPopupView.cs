/*
 * Shows the dogfight leaderboard as a virtualized list plus two reward tier lists. Refresh copies
 * offensive and defensive rows pairwise into a cache and keeps one empty placeholder per row under
 * the rank scroll content. RankingEntry objects are taken from a pool and parented into a
 * placeholder only while it overlaps the viewport, then returned when it scrolls out. A
 * placeholder's child index is its row index, so rank, cache row and placeholder all share index
 * i. Three tab handlers show one scroll rect at a time, which the focus manager reads to choose
 * what to scroll.
 */
using System;
using System.Collections.Generic;
using Shell;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia {
	public class DogfightRankingPopupView : strange.extensions.mediation.impl.View {
		/// <summary>
		/// One leaderboard row holds the offensive and defensive entries at the same rank, each
		/// with a flag that is set when its friendCode equals the local player's.
		/// </summary>
		private class CachedRankData {
			public RankData offensiveData;
			public RankData defensiveData;
			public bool isOffensiveFriend;
			public bool isDefensiveFriend;
		}

		public Action onRankButtonPressed;
		public Action onRewardsButtonPressed;

		public GameObject frame;
		public RankingHeader userRankHeader;
		public Transform timerAnchor;

		public Button closeBtn;
		public Button positionBtn;
		public Button rankBtn;
		public Button offensiveRewardsBtn;
		public Button defensiveRewardsBtn;

		public GameObject loadingIndicator;

		public ScrollRect rankScrollRect;
		public ScrollRect offensiveRewardScrollRect;
		public ScrollRect defensiveRewardScrollRect;

		public GameObject rankSlotPrefab;
		public GameObject rankSlotPlaceholderPrefab;

		public GameObject rewardSlotPrefab;

		public ButtonGroupController buttonGroupController;

		protected List<Transform> leaderboardEntryPlaceholders = new List<Transform>();
		protected List<RankingRewardSlot> offensiveRewardItems = new List<RankingRewardSlot>();
		protected List<RankingRewardSlot> defensiveRewardItems = new List<RankingRewardSlot>();

		private List<CachedRankData> _cachedRankData = new List<CachedRankData>();
		private List<RankingEntry> _leaderboardEntryPool = new List<RankingEntry>();
		/// <summary>
		/// Starts at -1 so the first scroll callback, whose normalized y is normally between 0 and
		/// 1, is not filtered out as unchanged.
		/// </summary>
		private float _lastYPos = -1;

		[Inject] public IRankService rankService { get; set; }

		protected override void Awake() {
			base.Awake();

			// The rankings tab starts pressed, matching the focus manager's fallback to the rank
			// button.
			buttonGroupController.PressButton(rankBtn.gameObject);
			rankScrollRect.onValueChanged.AddListener(HandleRankScrollChanged);
		}

		public void Refresh(List<RankData> offensiveRankData, List<RankData> defensiveRankData, PlayerData playerData) {
			// Rows are paired by index, so lists of different lengths are ignored and the view
			// keeps its previous data.
			if (offensiveRankData.Count != defensiveRankData.Count) {
				return;
			}

			EnsureRankItems(offensiveRankData.Count);

			userRankHeader.SetData(playerData.Name, rankService.GetPlayerOffensiveRank(), rankService.GetPlayerOffensiveScore(),
				rankService.GetPlayerDefensiveRank(), rankService.GetPlayerDefensiveScore());

			// Rows already cached are overwritten in place and the next loop appends the rest. For
			// example, with 30 cached rows and 50 new ones, this loop writes rows 0–29 and the
			// second loop adds rows 30–49. The cache only grows.
			for (int i = 0, count = Mathf.Min(offensiveRankData.Count, _cachedRankData.Count); i < count; i++) {
				_cachedRankData[i].offensiveData = offensiveRankData[i];
				_cachedRankData[i].defensiveData = defensiveRankData[i];
				_cachedRankData[i].isOffensiveFriend = offensiveRankData[i].friendCode == playerData.FriendCode;
				_cachedRankData[i].isDefensiveFriend = defensiveRankData[i].friendCode == playerData.FriendCode;
			}

			int oldCount = _cachedRankData.Count;
			for (int i = oldCount; i < offensiveRankData.Count; i++) {
				var rankData = new CachedRankData();

				rankData.offensiveData = offensiveRankData[i];
				rankData.defensiveData = defensiveRankData[i];
				rankData.isOffensiveFriend = offensiveRankData[i].friendCode == playerData.FriendCode;
				rankData.isDefensiveFriend = defensiveRankData[i].friendCode == playerData.FriendCode;

				_cachedRankData.Add(rankData);
			}

			// Only entries already attached to placeholders need updating; rows without an entry
			// are filled when they scroll into view.
			RefreshVisibleRankingData();
		}

		public void RefreshRewards(
			List<RankRewardData> offensiveRewards,
			List<RankRewardData> defensiveRewards,
			int offensiveScore,
			int defensiveScore
		) {
			if (offensiveRewardScrollRect != null && rewardSlotPrefab != null) {
				EnsureRewardItems(true, offensiveRewards.Count);

				for (int i = 0; i < offensiveRewards.Count; i++) {
					RankRewardData current = offensiveRewards[i];
					// Each slot also gets the following tier, or null for the last one. With three
					// tiers, slot 0 gets tiers 0 and 1, slot 1 gets tiers 1 and 2, and slot 2 gets
					// tier 2 and null.
					RankRewardData next = i < offensiveRewards.Count - 1 ? offensiveRewards[i + 1] : null;

					offensiveRewardItems[i].Set(current, next, offensiveScore);
				}
			}

			if (defensiveRewardScrollRect != null && rewardSlotPrefab != null) {
				EnsureRewardItems(false, defensiveRewards.Count);

				for (int i = 0; i < defensiveRewards.Count; i++) {
					RankRewardData current = defensiveRewards[i];
					RankRewardData next = i < defensiveRewards.Count - 1 ? defensiveRewards[i + 1] : null;

					defensiveRewardItems[i].Set(current, next, defensiveScore);
				}
			}
		}

		/// <summary>
		/// Only adds placeholders up to count; existing ones are never removed.
		/// </summary>
		protected virtual void EnsureRankItems(int count) {
			for (int i = leaderboardEntryPlaceholders.Count; i < count; i++) {
				GameObject g = Instantiate(rankSlotPlaceholderPrefab);
				g.transform.SetParent(rankScrollRect.content, false);
				leaderboardEntryPlaceholders.Add(g.transform);
			}
		}

		/// <summary>
		/// Deactivating and unparenting drops the placeholder's childCount back to 0, which is how
		/// HandleRankScrollChanged recognizes an empty slot.
		/// </summary>
		private void CheckinLeaderboardEntry(RankingEntry i) {
			i.gameObject.SetActive(false);
			i.gameObject.transform.SetParent(null);
			_leaderboardEntryPool.Add(i);
		}

		/// <summary>
		/// Reuses the most recently returned entry; a newly instantiated one has no parent until
		/// the caller attaches it.
		/// </summary>
		private RankingEntry CheckoutLeaderboardEntry() {
			RankingEntry newEntry;
			if (_leaderboardEntryPool.Count > 0) {
				newEntry = _leaderboardEntryPool[_leaderboardEntryPool.Count - 1];
				_leaderboardEntryPool.RemoveAt(_leaderboardEntryPool.Count - 1);
				return newEntry;
			}

			GameObject g = Instantiate(rankSlotPrefab);
			newEntry = g.GetComponent<RankingEntry>();
			return newEntry;
		}

		/// <summary>
		/// Uses the same grow-only scheme as EnsureRankItems, kept separately for each reward list.
		/// </summary>
		protected virtual void EnsureRewardItems(bool isOffensiveReward, int rewardItemCount) {
			ScrollRect rewardScrollRect = isOffensiveReward ? offensiveRewardScrollRect : defensiveRewardScrollRect;
			List<RankingRewardSlot> currentListOfRewards = isOffensiveReward ? offensiveRewardItems : defensiveRewardItems;

			for (int i = currentListOfRewards.Count; i < rewardItemCount; i++) {
				GameObject g = Instantiate(rewardSlotPrefab);
				g.transform.SetParent(rewardScrollRect.content, false);
				RankingRewardSlot rewardSlot = g.GetComponent<RankingRewardSlot>();
				currentListOfRewards.Add(rewardSlot);
			}
		}

		/// <summary>
		/// Tab handler: it logs the click, plays the tab sound, shows only the rankings list and
		/// marks its button pressed.
		/// </summary>
		public void onRankBtnClicked() {
			AnalyticsManager.Instance.ClickLog("leaderboards", "rankings");
			ServicesManager.rootDispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.Tab);
			rankScrollRect.gameObject.SetActive(true);
			offensiveRewardScrollRect.gameObject.SetActive(false);
			defensiveRewardScrollRect.gameObject.SetActive(false);

			buttonGroupController.PressButton(rankBtn.gameObject);
		}

		public void onOffensiveRewardBtnClicked() {
			AnalyticsManager.Instance.ClickLog("leaderboards", "rewards");
			ServicesManager.rootDispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.Tab);
			rankScrollRect.gameObject.SetActive(false);
			offensiveRewardScrollRect.gameObject.SetActive(true);
			defensiveRewardScrollRect.gameObject.SetActive(false);

			buttonGroupController.PressButton(offensiveRewardsBtn.gameObject);
		}

		public void onDefensiveRewardBtnClicked() {
			AnalyticsManager.Instance.ClickLog("leaderboards", "rewards");
			ServicesManager.rootDispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.Tab);
			rankScrollRect.gameObject.SetActive(false);
			offensiveRewardScrollRect.gameObject.SetActive(false);
			defensiveRewardScrollRect.gameObject.SetActive(true);

			buttonGroupController.PressButton(defensiveRewardsBtn.gameObject);
		}

		public void ShowLoadingIndicator(bool shouldShow) {
			if (loadingIndicator != null) {
				loadingIndicator.SetActive(shouldShow);
			}
		}

		private void HandleRankScrollChanged(Vector2 value) {
			// Repeated y values are skipped because only vertical position changes which
			// placeholders overlap the viewport.
			if (_lastYPos == value.y) {
				return;
			}
			_lastYPos = value.y;
			RectTransform rankingViewport = rankScrollRect.viewport.GetComponent<RectTransform>();
			Rect viewportWorldRect = rankingViewport.GetWorldRect();

			Transform scrollContentTransform = rankScrollRect.content.transform;

			int numChildren = scrollContentTransform.childCount;

			// Each content child is treated as the placeholder for row i, so _cachedRankData needs
			// at least as many rows as the content has children.
			for (int i = 0; i < numChildren; i++) {
				Transform rankEntryPlaceholderTransform = scrollContentTransform.GetChild(i);
				RectTransform rankEntryPlaceholderRect = rankEntryPlaceholderTransform.GetComponent<RectTransform>();

				Rect placeholderWorldRect = rankEntryPlaceholderRect.GetWorldRect();
				bool isChildOverlapping = placeholderWorldRect.Overlaps(viewportWorldRect);

				if (isChildOverlapping) {
					// An overlapping placeholder is filled only while empty, so rows already on
					// screen keep their entry as the list scrolls.
					if (rankEntryPlaceholderTransform.childCount == 0) {
						RankingEntry newEntry = CheckoutLeaderboardEntry();
						newEntry.SetRank(i + 1);
						newEntry.SetDefensiveData(_cachedRankData[i].defensiveData, _cachedRankData[i].isDefensiveFriend);
						newEntry.SetOffensiveData(_cachedRankData[i].offensiveData, _cachedRankData[i].isOffensiveFriend);
						newEntry.transform.SetParent(rankEntryPlaceholderTransform, false);
						// The entry is fitted to its placeholder: position zeroed, scale reset and
						// size copied from the parent.
						newEntry.transform.localPosition = Vector3.zero;
						newEntry.transform.localScale = Vector3.one;

						RectTransform entryRect = newEntry.GetComponent<RectTransform>();
						RectTransform parentRect = rankEntryPlaceholderRect.GetComponent<RectTransform>();

						entryRect.sizeDelta = parentRect.sizeDelta;
						newEntry.gameObject.SetActive(true);
					}
				}
				else if(rankEntryPlaceholderTransform.childCount > 0) {
					// A placeholder outside the viewport gives its entry back to the pool, but the
					// placeholder itself stays, so the scroll length does not change.
					CheckinLeaderboardEntry(rankEntryPlaceholderTransform.GetChild(0).GetComponent<RankingEntry>());
				}
			}
		}

		private void RefreshVisibleRankingData() {
			Transform scrollContentTransform = rankScrollRect.content.transform;
			int numChildren = scrollContentTransform.childCount;

			for (int i = 0; i < numChildren; i++) {
				Transform rankEntryPlaceholderTransform = scrollContentTransform.GetChild(i);
				
				if (rankEntryPlaceholderTransform.childCount > 0)
				{
					RankingEntry entry = rankEntryPlaceholderTransform.GetChild(0).GetComponent<RankingEntry>();
					entry.SetRank(i + 1);
					entry.SetDefensiveData(_cachedRankData[i].defensiveData, _cachedRankData[i].isDefensiveFriend);
					entry.SetOffensiveData(_cachedRankData[i].offensiveData, _cachedRankData[i].isOffensiveFriend);
				}
			}
		}
	}
}
