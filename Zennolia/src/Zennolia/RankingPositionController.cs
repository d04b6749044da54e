/*
 * Fills the player's ranking line from the player data and rank services and shows it as a stacked
 * popup. Any PopupType.RankingPosition event does this, whatever its data, and queues a show
 * request with no dismiss check. PopupController then broadcasts WillShow and DidHide with the
 * type, and the frame follows those for this type only.
 */
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator for the ranking position popup, opened from the leaderboards with no content: shows
	/// the player's offensive and defensive rank and score until it is closed.
	/// </summary>
	public class RankingPositionController : EventMediator
	{
		public const PopupType kPopupType = PopupType.RankingPosition;

		[Inject] public RankingPositionView view { get; set; }

		[Inject] public IPlayerDataService playerDataService { get; set; }

		[Inject] public IRankService rankService { get; set; }

		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.RankingPosition, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

			view.closeButton.onClick.AddListener(OnDismissCanceled);

			// The frame stays hidden until PopupController sends WillShow for this type.
			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.RankingPosition, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);

			view.closeButton.onClick.RemoveListener(OnDismissCanceled);
		}

		protected virtual void OnDismissCanceled()
		{
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupDismissButton);
			// A canceled dismiss makes PopupController broadcast DidDismissCanceled instead of
			// DidDismiss once the popup hides.
			dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.RankingPosition);
		}

		protected virtual void Show(IEvent evt)
		{
			// Name, ranks and scores are read anew on each show. In the header a rank of 0 or less
			// appears as "-", and scores are grouped, so 12500 shows as "12,500" in an English
			// culture.
			view.positionHeader.SetData(playerDataService.playerData.Name, rankService.GetPlayerOffensiveRank(), rankService.GetPlayerOffensiveScore(),
				rankService.GetPlayerDefensiveRank(), rankService.GetPlayerDefensiveScore());
			dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.RankingPosition));
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.RankingPosition)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.RankingPosition)
			{
				ShowFrame(false);
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}
	}
}
