/*
 * Offers a full repair of the active ship in a stacked popup. Any PopupType.ShipRepair event reads
 * the active ship, shows its health and the repair cost, and queues a show request;
 * PopupController's WillShow and DidHide toggle the frame. Repair sends the request for the ship
 * stored by the last Show, then closes at once without waiting for the answer. A failure therefore
 * arrives after the popup is gone and opens an error message popup instead.
 */
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator for the ship repair popup, opened from the ships site with no content: shows the
	/// active ship's health and the salvage a full repair costs. Repair asks for that repair and
	/// closes; a refusal shows as an error message.
	/// </summary>
	public class ShipRepairController : EventMediator
	{
		public const PopupType kPopupType = PopupType.ShipRepair;

		[Inject] public ShipRepairView view { get; set; }

		[Inject] public IPlayerDataService playerDataService { get; set; }

		[Inject] public IGameDataService gameDataService { get; set; }

		protected ShipData _ship;

		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.ShipRepair, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

			view.repairButton.onClick.AddListener(OnRepair);
			view.closeButton.onClick.AddListener(OnDismissCanceled);

			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.ShipRepair, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);

			view.repairButton.onClick.RemoveListener(OnRepair);
			view.closeButton.onClick.RemoveListener(OnDismissCanceled);
		}

		protected virtual void OnRepair()
		{
			// This relies on Show having set _ship first; no success callback is given.
			playerDataService.RepairShipRequest(_ship.Id, true, null, OnRepairFail);
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.BuyHealthFullButton);
			dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.ShipRepair);
		}

		protected virtual void OnRepairFail(ResponseStatus status)
		{
			dispatcher.Dispatch(PopupType.ErrorMessage, new ErrorMessageContent(LocalizationKey.Label_Error,
				string.Format(LocalizationController.LocalizeString(LocalizationKey.Msg_PurchaseError), status), true, null));
		}

		protected virtual void OnDismissCanceled()
		{
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupDismissButton);
			dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.ShipRepair);
		}

		protected virtual void Show(IEvent evt)
		{
			_ship = playerDataService.GetActiveShip();
			long maxHealth = (long)_ship.CalculateMaxHealth(playerDataService);
			view.healthText.text = string.Format("{0} / {1}", _ship.Health, maxHealth);
			// The cost is the missing health times the ShipHeal config, with that multiplier
			// raised to at least 1. At 320 of 500 health and ShipHeal 3 it shows 540, while a
			// config of 0 gives 180.
			view.costText.text = ((maxHealth - _ship.Health) * System.Math.Max(1, gameDataService.GetConfigInt(PlayerDataConstants.ShipHeal))).ToString();
			dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.ShipRepair));
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.ShipRepair)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.ShipRepair)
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
