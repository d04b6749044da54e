/*
 * Mediates the dogfight ranking popup. A DogfightRankings event carrying DogfightRankingContent
 * asks the popup system to show it, and the matching WillShow reveals the frame and requests
 * rankings and rewards from the rank service. Rankings are re-requested on every show, while
 * rewards are requested only until their first answer arrives. The first ranking answer dispatches
 * RankingRefreshDone, which this mediator also listens for to hide the loading indicator. A
 * countdown to the leaderboard reset is updated every frame.
 */
using System.Collections.Generic;
using Shell;
using UnityEngine;

namespace Zennolia {
	public class DogfightRankingPopupController : strange.extensions.mediation.impl.EventMediator {
		public const PopupType kPopupType = PopupType.DogfightRankings;

		[Inject] public DogfightRankingPopupView view { get; set; }

		[Inject] public IPlayerDataService playerDataService { get; set; }

		[Inject] public IRankService rankService { get; set; }

		private bool _hasDogfightRankDataAlready;
		private bool _hasRankRewardDataAlready;
		private CountdownTimer _countdownTimer;

		public override void OnRegister() {
			dispatcher.AddListener(PopupType.DogfightRankings, Show);

			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);
			dispatcher.AddListener(DogfightHangarEvent.RankingRefreshDone, OnRankingRefreshFinished);

			view.closeBtn.onClick.AddListener(OnDismissCanceled);
			view.positionBtn.onClick.AddListener(OnPositionButtonClicked);

			// The null check keeps a repeated registration from creating a second timer.
			if (_countdownTimer == null) {
				_countdownTimer = CountdownTimer.Create(view.timerAnchor, false);
			}

			ShowFrame(false);
		}

		public override void OnRemove() {
			dispatcher.RemoveListener(PopupType.DogfightRankings, Show);

			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);
			dispatcher.RemoveListener(DogfightHangarEvent.RankingRefreshDone, OnRankingRefreshFinished);

			view.closeBtn.onClick.RemoveListener(OnDismissCanceled);
			view.positionBtn.onClick.RemoveListener(OnPositionButtonClicked);
		}

		protected virtual void OnDismissCanceled() {
			dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.DogfightRankings);
		}

		protected virtual void OnPositionButtonClicked() {
			dispatcher.Dispatch(PopupType.RankingPosition);
		}

		protected virtual void Show(strange.extensions.dispatcher.eventdispatcher.api.IEvent evt) {
			DogfightRankingContent content = evt.data as DogfightRankingContent;

			// The content is only type-checked here; nothing from it is passed on.
			if (content != null) {
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.DogfightRankings, null));
			}
		}

		protected virtual void OnWillShow(strange.extensions.dispatcher.eventdispatcher.api.IEvent evt) {
			PopupType popupType = (PopupType)evt.data;

			if (popupType == PopupType.DogfightRankings) {
				ShowFrame(true);
				GetRankings();
				GetRewards();
			}
		}

		protected virtual void OnDidHide(strange.extensions.dispatcher.eventdispatcher.api.IEvent evt) {
			PopupType popupType = (PopupType)evt.data;

			if (popupType == PopupType.DogfightRankings) {
				ShowFrame(false);
			}
		}

		protected virtual void ShowFrame(bool show) {
			view.frame.SetActive(show);
		}

		protected virtual void GetRankings() {
			if (rankService != null) {
				rankService.GetDogfightRankings(OnDogfightRanksUpdated);

				// The indicator appears only before the first ranking answer; later shows refresh
				// the existing list without it.
				if (_hasDogfightRankDataAlready == false) {
					view.ShowLoadingIndicator(true);
				}
			}
		}

		protected virtual void GetRewards() {
			if (rankService != null && !_hasRankRewardDataAlready) {
				rankService.GetRankingRewards(OnRewardsUpdated);
			}
		}

		protected virtual void OnRewardsUpdated(List<RankRewardData> offensiveRewards, List<RankRewardData> defensiveRewards) {
			_hasRankRewardDataAlready = true;

			int offensiveScore = rankService.GetPlayerOffensiveScore();
			int defensiveScore = rankService.GetPlayerDefensiveScore();

			view.RefreshRewards(offensiveRewards, defensiveRewards, offensiveScore, defensiveScore);
		}

		protected virtual void OnDogfightRanksUpdated(List<RankData> offensiveRankData, List<RankData> defensiveRankData) {
			// When either list is null the view keeps its old data, but the flag below is still
			// set, so the indicator is hidden even after a null answer.
			if (offensiveRankData != null && defensiveRankData != null) {
				view.Refresh(offensiveRankData, defensiveRankData, playerDataService.playerData);
			}

			// Example: the first answer dispatches RankingRefreshDone, which reaches
			// OnRankingRefreshFinished and hides the indicator; the second and later answers skip
			// this block.
			if (!_hasDogfightRankDataAlready) {
				dispatcher.Dispatch(DogfightHangarEvent.RankingRefreshDone, null);
				_hasDogfightRankDataAlready = true;
			}
		}

		protected void OnRankingRefreshFinished() {
			view.ShowLoadingIndicator(false);
		}

		/// <summary>
		/// Runs every frame and relies on OnRegister having created the timer; the remaining time
		/// is the server's leaderboard reset time minus the current server time.
		/// </summary>
		private void Update() {
			_countdownTimer.SetRemainingTime(Shell.Network.leaderboardResetTime - Shell.Network.serverDateTime);
		}
	}
}
