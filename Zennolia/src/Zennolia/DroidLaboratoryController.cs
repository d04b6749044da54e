/*
 * Runs the droid laboratory popup, where crystals in slots are appraised, sped up or claimed and
 * droids can be opened for details. A dispatcher event for this popup type requests the popup.
 * When WillShow names it, the frame turns on, droids are anchored to the view's analysis anchor
 * and the view is rebuilt, and DidHide turns the frame off and sends a default anchor context. The
 * view is also rebuilt whenever player data reports a crystal or lab droid change, and it receives
 * OnSlotButton and OnAppraiseButton as its callbacks. A pending crystal only starts appraisal when
 * no slot is already appraising.
 */
using Zennolia;
using Shell;
using UnityEngine;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;


namespace Zennolia
{
	public class DroidLaboratoryController : EventMediator
	{
		public const PopupType kPopupType = PopupType.DroidLaboratory;

		[Inject]
		public DroidLaboratoryView view { get; set; }
		
		[Inject]
		public IGameDataService gameDataService { get; set; }

		[Inject]
		public IPlayerDataService playerDataService { get; set; }	
		
		[Inject]
		public IDroidService droidService { get; set; }
		
		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.DroidLaboratory, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

			// Subscribed here and removed in OnRemove, so refreshes happen for as long as the
			// mediator is registered, even while the frame is hidden.
			playerDataService.OnPlayerDataDidChange += OnPlayerDataChanged;

			view.closeButton.onClick.AddListener(OnDismissCanceled);

			view.onCrystalDropButtonPressed += OnCrystalDropButtonPressed;
			view.onDroidButtonPressed += OnDroidButtonPressed;
			
			ShowFrame(false);
		}
		
		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.DroidLaboratory, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);

			playerDataService.OnPlayerDataDidChange -= OnPlayerDataChanged;

			view.closeButton.onClick.RemoveListener(OnDismissCanceled);

			view.onCrystalDropButtonPressed -= OnCrystalDropButtonPressed;
			view.onDroidButtonPressed -= OnDroidButtonPressed;
		}
		
		protected virtual void OnDismissCanceled()
		{
			dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.DroidLaboratory);			
		}

		protected virtual void OnDismiss()
		{
			dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.DroidLaboratory);
		}
		
		protected virtual void Show(IEvent evt)
		{
			dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.DroidLaboratory));
		}
		
		protected virtual void OnWillShow(IEvent evt)
		{
			PopupType popupType = (PopupType)evt.data;
			
			if(popupType == PopupType.DroidLaboratory)
			{
				ShowFrame(true);
				
				dispatcher.Dispatch(SetDroidsAnchor.AnalysisPanel, new SetDroidsAnchorContext(view.analysisAnchor, false));
				
				InitContent();
			}
			else if (popupType == PopupType.CrystalUnboxing)
			{
				OnDismiss();
			}
		}
		
		protected virtual void OnDidHide(IEvent evt)
		{
			PopupType popupType = (PopupType)evt.data;
			
			if(popupType == PopupType.DroidLaboratory)
			{
				ShowFrame(false);
				
				// Replaces the anchor context set in OnWillShow with a default one.
				dispatcher.Dispatch(SetDroidsAnchor.AnalysisPanel, new SetDroidsAnchorContext());				
			}
		}
		
		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);	
		}

		protected void OnPlayerDataChanged(PlayerChange playerChange)
		{
			if(playerChange.Changes.Has(PlayerChangeMask.Crystals) ||
			   playerChange.Changes.Has(PlayerChangeMask.LabDroid))
			{
				InitContent();
			}
		}

			
		/// <summary>
		/// Rebuilds the view from both services and hands it the slot and appraise handlers below.
		/// </summary>
		public virtual void InitContent()
		{
			view.RefreshData(gameDataService, playerDataService, OnSlotButton, OnAppraiseButton);
		}

		/// <summary>
		/// True if any slot in the view's slot data is appraising; an empty array gives false.
		/// </summary>
		protected virtual bool IsAppraisalInProgress() 
		{
			for(int i = 0; i < view.slotDatas.Length; ++i)
			{
				if(view.slotDatas[i].isAppraising)
					return true;
			}
			
			return false;
		}

		protected virtual void OnSlotButton(CrystalButton slotButton)
		{
			// Pressing an empty slot leaves the selection unchanged.
			if(slotButton.dataState == CrystalData.State.Empty)
				return;

			bool isAppraisalInProgress = IsAppraisalInProgress();
			view.UpdateSelected(slotButton, isAppraisalInProgress);
		}
		
		protected virtual void OnAppraiseButton(CrystalData crystalData)
		{
			bool isAppraisalInProgress = IsAppraisalInProgress();

			switch(crystalData.state)
			{
			// Starts appraisal only when no slot is already appraising; otherwise the press does
			// nothing. The pending-crystal notification is cancelled first.
			case CrystalData.State.Pending:
				if(!isAppraisalInProgress)
				{
					NotificationsManager.Instance.CancelNotification(NotificationsManager.LOCAL_NOTIFICATION_CRYSTAL_PENDING);	
					dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.DroidAnalyzeButton);
					playerDataService.AppraiseCrystal(crystalData.Slot);
				}
				break;
			// Only the crystal that is appraising can be sped up. It is charged the status panel's
			// expedite cost, and that cost is logged with the crystal's appraisal time span. If
			// the item is not confirmed affordable, the laboratory popup is dismissed instead.
			case CrystalData.State.InProgress:
				if(crystalData.isAppraising)
				{
					ExpediteCrystalAnalysisItem item = new ExpediteCrystalAnalysisItem(crystalData);
					if (ZennoliaController.IsConfirmedAffordable(item))
					{
						NotificationsManager.Instance.CancelNotification(NotificationsManager.LOCAL_NOTIFICATION_CRYSTAL_COMPLETE);						
						dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.DroidExpediteButton);
						playerDataService.ClaimCrystal(crystalData.Slot, view.statusPanel.expediteCost);
						AnalyticsManager.Instance.CrystalAnalysisSpeedEvent(view.statusPanel.expediteCost, crystalData.appraisalTimeSpan);
					}
					else
					{
						dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.Button);
						dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.DroidLaboratory);
					}
				}
				break;
			case CrystalData.State.Completed:
				// A completed crystal is claimed at zero cost.
				long finishCost = 0;
				dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.Button);
				playerDataService.ClaimCrystal(crystalData.Slot, finishCost);
				break;
			}
		}

		/// <summary>
		/// Opens the upgrade details popup for the item's template and data.
		/// </summary>
		protected void OnCrystalDropButtonPressed(UpgradeData upgradeData)
		{
			dispatcher.Dispatch(PopupType.UpgradeDetails, new UpgradeDetailsContent(upgradeData.GetTemplate(), upgradeData));			
		}
		
		protected void OnDroidButtonPressed(DroidButton droidButton)
		{
			// Buttons without droid data only play the error sound.
			if (droidButton.hasDroidData)
			{
				dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupOpen);
				dispatcher.Dispatch(PopupType.DroidDetails, new DroidDetailsContent(droidButton.droidData, null));				
			}
			else
			{
				dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.Error);
			}


		}
	}
}
