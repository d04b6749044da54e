/*
 * Shows a droid pack with a buy button. A DroidPackDetails event that carries a
 * DroidPackDetailsContent is stored, its pack's title key and icon go to the view, and the buy
 * button is set up in Buy mode with OnBuy as its callback. After that a show request is sent.
 * WillShow and DidHide for this type toggle the frame. Buying calls the content's onPurchase and
 * sends Dismiss. Closing plays the button sound and sends DismissCanceled.
 */
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator for the droid pack popup: the buy button buys the pack shown (in the droid pack
	/// tutorial, the tutorial pack in place of the one tapped) and closes; the close button only
	/// closes.
	/// </summary>
	public class DroidPackDetailsController : EventMediator
	{
		public const PopupType kPopupType = PopupType.DroidPackDetails;

		[Inject] public DroidPackDetailsView view { get; set; }

		protected DroidPackDetailsContent _content;

		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.DroidPackDetails, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);
			view.closeButton.onClick.AddListener(OnClose);

			// The frame stays hidden until a WillShow for DroidDetails arrives.
			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.DroidPackDetails, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);
			view.closeButton.onClick.RemoveListener(OnClose);
		}

		protected virtual void Show(IEvent evt)
		{
			var content = evt.data as DroidPackDetailsContent;
			// Data of any other type is ignored, so no popup request goes out.
			if (content != null)
			{
				InitContent(content);
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.DroidPackDetails));
			}
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.DroidPackDetails)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.DroidPackDetails)
			{
				ShowFrame(false);
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}

		protected virtual void InitContent(DroidPackDetailsContent content)
		{
			// _content is kept so that OnBuy can reach onPurchase and the pack later.
			_content = content;
			view.titleLabel.keyCache = content.droidRotation.typeKey;
			view.icon.sprite = content.droidRotation.Icon;
			// The pack is handed to the buy button, which shows the price and calls OnBuy when
			// used.
			view.buyButton.RefreshData(BuyItemButton.Mode.Buy, content.droidRotation, OnBuy);
		}

		/// <summary>
		/// The buy button plays its own sound.
		/// </summary>
		protected virtual void OnBuy(IPurchasable item)
		{
			// onPurchase is called without a null check and gets the content's droidRotation, not
			// the item argument. Dismiss, unlike the close button's DismissCanceled, marks a
			// completed action.
			_content.onPurchase(_content.droidRotation);
			dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.DroidPackDetails);
		}

		protected virtual void OnClose()
		{
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.Button);
			dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.DroidPackDetails);
		}
	}
}
