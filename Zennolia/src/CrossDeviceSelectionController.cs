/*
 * Runs a popup that asks the player to choose between the account stored on this device and
 * another account, showing both profiles side by side. A dispatcher event for this popup type that
 * carries SocialSelectContent stores the content, fills the view and then requests the popup. The
 * popup system's WillShow and DidHide events for this type turn the frame on and off. Choosing the
 * device account associates the local friend code at once, while choosing the other account opens
 * a confirmation popup whose callback associates the other account's friend code. Both dismiss
 * paths run the stored content's callback, when content is set, before asking the popup system to
 * close.
 */
using System;
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;
using Zennolia;

public class CrossDeviceSelectionController : EventMediator
{
	public const PopupType kPopupType = PopupType.CrossDeviceSelection;

	[Inject]
	public CrossDeviceSelectionView view { get; set; }
	
	[Inject]
	public IPlayerDataService playerDataService { get; set; }
	
	[Inject]
	public IGameDataService gameDataService { get; set; }
	
	[Inject]
	public ISocialService socialService { get; set; }
	[Inject]
	public ISupportService supportService { get; set; }
	
	/// <summary>
	/// Set by InitContent from the Show event and stays null until one arrives with
	/// SocialSelectContent. It is read on dismiss to run its callback and by the confirmation
	/// callback for the other account's friend code.
	/// </summary>
	protected SocialSelectContent _content;
	
	
	public override void OnRegister()
	{
		dispatcher.AddListener(PopupType.CrossDeviceSelection, Show);
		dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
		dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);
		
		view.closeButton.onClick.AddListener(OnDismissCanceled);

		view.chooseDeviceButton.onClick.AddListener(OnLocalAccountChosen);
		view.chooseCloudButton.onClick.AddListener(OnRemoteAccountChosen);
		view.helpButton.onClick.AddListener(OnHelpButtonClicked);

		// Starts hidden; the frame only turns on when a WillShow event names this popup type.
		ShowFrame(false);
	}
	
	public override void OnRemove()
	{
		dispatcher.RemoveListener(PopupType.CrossDeviceSelection, Show);
		dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
		dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);
		
		view.closeButton.onClick.RemoveListener(OnDismissCanceled);
		
		view.chooseDeviceButton.onClick.RemoveListener(OnLocalAccountChosen);
		view.chooseCloudButton.onClick.RemoveListener(OnRemoteAccountChosen);
		view.helpButton.onClick.RemoveListener(OnHelpButtonClicked);
	}
		
	/// <summary>
	/// Close-button path: it matches OnDismiss except that it requests DismissCanceled instead of
	/// Dismiss.
	/// </summary>
	protected virtual void OnDismissCanceled()
	{
		if(_content != null)
		{
			_content.Callback();
		}

		dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupDismissButton);
		dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.CrossDeviceSelection);		
	}

	protected virtual void OnDismiss()
	{
		if(_content != null)
		{
			_content.Callback();
		}

		dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupDismissButton);
		dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.CrossDeviceSelection);
	}

	/// <summary>
	/// Events whose data is not SocialSelectContent are ignored, so no popup is requested and
	/// _content keeps its earlier value.
	/// </summary>
	protected virtual void Show(IEvent evt)
	{
		SocialSelectContent content = evt.data as SocialSelectContent;
		
		if(content != null)
		{
			InitContent(content);
			dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.CrossDeviceSelection));
		}
	}
	
	/// <summary>
	/// WillShow and DidHide are sent for every popup type, so the type check keeps other popups
	/// from toggling this frame.
	/// </summary>
	protected virtual void OnWillShow(IEvent evt)
	{
		PopupType popupType = (PopupType)evt.data;
		
		if(popupType == PopupType.CrossDeviceSelection)
		{
			ShowFrame(true);
		}
	}
	
	protected virtual void OnDidHide(IEvent evt)
	{
		PopupType popupType = (PopupType)evt.data;
		
		if(popupType == PopupType.CrossDeviceSelection)
		{
			ShowFrame(false);
		}
	}
	
	protected virtual void ShowFrame(bool show)
	{
		view.frame.SetActive(show);	
	}

	protected void OnHelpButtonClicked()
	{
		supportService.ShowSingleFAQ(SupportService.CROSS_DEVICE_FAQ_ID);
	}

	private void OnSelectAccount(long friendcode)
	{
		if(playerDataService.GetFriendCode() != friendcode)
		{
			socialService.AssociateSocialID(friendcode, false);
		}

		OnDismiss();
	}

	/// <summary>
	/// Associates the device's own friend code with the flag false and closes, with no confirmation
	/// step.
	/// </summary>
	protected void OnLocalAccountChosen()
	{
		socialService.AssociateSocialID(playerDataService.playerData.FriendCode, false);

		OnDismiss();
	}

	protected void OnRemoteAccountChosen()
	{
		// Runs later, when the confirmation popup reports back, and associates nothing if the
		// player declines. It reads _content when it runs, not when the delegate is created.
		Action<bool> onConfirm = delegate(bool didConfirm) 
		{
			if(didConfirm)
			{
				socialService.AssociateSocialID(_content.otherAccount.FriendCode, true);
			}
		};

		ConfirmationContent confirmData = new ConfirmationContent("Title_CrossDeviceConfirm", 
		                                                          "Msg_CrossDeviceConfirm", 
		                                                          onConfirm, 
		                                                          true, 
		                                                          true);

		dispatcher.Dispatch(PopupType.CrossDeviceConfirmation, confirmData);

		// This popup closes right after the confirmation is dispatched, so the confirmation popup
		// finishes the choice.
		OnDismiss();
	}

	protected virtual void InitContent(SocialSelectContent content)
	{
		_content = content;

		PublicProfile other = content.otherAccount;
		PlayerData player = playerDataService.playerData;
		
		// The XP target is the requirement for the next level; for example, a level 7 player's
		// progress is shown against GetExpForPlayerLevel(8).
		view.SetLocalAccountData(player.Name, player.Level, player.Xp, 
		                         gameDataService.GetExpForPlayerLevel(player.Level+1));

		// Only the remote side also gets the time since that account's last login, measured
		// against the server clock.
		view.SetRemoteAccountData(other.Name, other.Level, other.Xp,
		                          gameDataService.GetExpForPlayerLevel((long)(other.Level+1)),
		                          Network.serverDateTime - other.LastLoginTime);
	}
}
