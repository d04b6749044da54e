/*
 * Drives the buy popup for a boost or bolt-on through dispatcher events. A PopupType.BuyConsumable
 * event carrying BuyConsumableContent fills the view and asks for the popup; WillShow and DidHide
 * for this type then show and hide the frame. Buying hands the stored content to its onPurchase
 * and dismisses; closing plays the button sound and dismisses as canceled.
 */
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator for the buy popup of a boost or bolt-on: the buy button hands the content to its
	/// onPurchase and closes; the close button only closes.
	/// </summary>
	public class BuyConsumableController : EventMediator
	{
		public const PopupType kPopupType = PopupType.BuyConsumable;

		[Inject] public BuyConsumableView view { get; set; }

		protected BuyConsumableContent _content;

		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.BuyConsumable, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);
			view.closeButton.onClick.AddListener(OnClose);

			// The frame starts hidden and appears only once WillShow names this popup type.
			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.BuyConsumable, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);
			view.closeButton.onClick.RemoveListener(OnClose);
		}

		protected virtual void Show(IEvent evt)
		{
			var content = evt.data as BuyConsumableContent;
			// Data of any other type is ignored, so no popup is requested without content to show.
			if (content != null)
			{
				InitContent(content);
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.BuyConsumable));
			}
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			// WillShow and DidHide reach every popup mediator; the type check keeps other popups
			// from toggling this frame.
			if ((PopupType)evt.data == PopupType.BuyConsumable)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.BuyConsumable)
			{
				ShowFrame(false);
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}

		protected virtual void InitContent(BuyConsumableContent content)
		{
			_content = content;
			view.titleLabel.keyCache = content.titleKey;
			view.nameText.text = content.shopBundle.Name;
			view.icon.sprite = content.shopBundle.Icon;
			view.buyButton.RefreshData(BuyItemButton.Mode.Buy, content.shopBundle, OnBuy);
		}

		/// <summary>
		/// The buy button plays its own sound.
		/// </summary>
		protected virtual void OnBuy(IPurchasable item)
		{
			// The content stored by InitContent goes back to its own onPurchase before the dismiss
			// request is sent.
			_content.onPurchase(_content);
			dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.BuyConsumable);
		}

		protected virtual void OnClose()
		{
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.Button);
			dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.BuyConsumable);
		}
	}
}
