/*
 * Shows the player level-up popup with the new level. Close or OK hides the frame, then shows a
 * resource reward popup for the salvage bonus and another for the coin bonus, each only when
 * positive and each awaited through its callback. After those, it requests its own dismissal. When
 * DidHide arrives it invokes the content's callback, which lets the experience tally waiting on
 * this popup continue.
 */
using System.Collections;
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;
using UnityEngine;

namespace Zennolia
{
	public class PlayerLevelUpController : EventMediator
	{
		public const PopupType kPopupType = PopupType.PlayerLevelUp;
		
		[Inject] public PlayerLevelUpView view { get; set; }
		[Inject] public IEntityStatService statService { get; set; }
		[Inject] public IGameDataService gameDataService { get; set; }
		[Inject] public IPlayerDataService playerDataService { get; set; }

		/// <summary>
		/// Kept from Show until DidHide so that the reward amounts and the callback are still
		/// available after the frame is hidden.
		/// </summary>
		protected PlayerLevelUpContent _content;

		protected bool isShowingContents;

		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.PlayerLevelUp, Show);
			dispatcher.AddListener(PopupEvent.WillShow, 	OnWillShow);
			dispatcher.AddListener(PopupEvent.DidShow, 		OnDidShow);
			dispatcher.AddListener(PopupEvent.DidHide, 		OnDidHide);
			
			view.closeButton.onClick.AddListener(OnDismiss);
			view.okButton.onClick.AddListener(OnDismiss);

			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.PlayerLevelUp, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, 			OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidShow, 			OnDidShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, 			OnDidHide);
			
			view.closeButton.onClick.RemoveListener(OnDismiss);
			view.okButton.onClick.RemoveListener(OnDismiss);
		}

		protected virtual void OnDismiss()
		{
			// The frame hides at once, but the popup stays open until ShowContentPopups requests
			// dismissal.
			ShowFrame( false );
			StartCoroutine( ShowContentPopups() );
		}

		protected virtual void Show(IEvent evt)
		{
			PlayerLevelUpContent content;
			content = evt.data as PlayerLevelUpContent;
			if (content != null)
			{
				InitContent(content);
				// No dismiss callback is passed; closing is driven by OnDismiss through
				// ShowContentPopups.
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.PlayerLevelUp, null));
			}
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			var type = (PopupType)evt.data;
			if (type == PopupType.PlayerLevelUp)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidShow(IEvent evt)
		{
			var type = (PopupType)evt.data;
			if (type == PopupType.PlayerLevelUp)
			{
				dispatcher.Dispatch( ShellEvent.SoundEvent, SoundEvent.PlayerLevelUpPopup );
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			var type = (PopupType)evt.data;
			if (type == PopupType.PlayerLevelUp)
			{
				ShowFrame(false);
				if( _content != null ) {
					// Fires only for this popup type, after it has hidden, so whoever waits on the
					// callback resumes once the popup is gone.
					_content.Callback();
				}
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}

		protected virtual void InitContent(PlayerLevelUpContent content)
		{
			this._content = content;

			view.levelText.text = this._content.level.ToString();
		}

		protected IEnumerator ShowContentPopups()
		{
			isShowingContents = true;
			
			// display salvage
			if( _content.salvage > 0 ) {
				bool hasShown = false;
				dispatcher.Dispatch( PopupType.ResourceReward, new ResourceRewardContent( PlayerDataConstants.ResourceTemplateId.FreeSalvage, _content.salvage, () => { hasShown = true; } ) );
				while( !hasShown ) {
					yield return null;
				}
			}

			// display coins
			if( _content.crashCoins > 0 ) {
				bool hasShown = false;
				dispatcher.Dispatch( PopupType.ResourceReward, new ResourceRewardContent( PlayerDataConstants.ResourceTemplateId.FreeCrashCoin, _content.crashCoins, () => { hasShown = true; } ) );
				while( !hasShown ) {
					yield return null;
				}
			}

			isShowingContents = false;

			dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.PlayerLevelUp);
		}
	}
}
