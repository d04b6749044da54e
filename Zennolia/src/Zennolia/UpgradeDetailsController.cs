/*
 * Mediates the upgrade details popup. A PopupType.UpgradeDetails event carrying an
 * UpgradeDetailsContent fills the view and then dispatches a show request. The frame follows
 * WillShow and DidHide for this popup type only and is hidden on registration. Closing plays the
 * dismiss sound and asks for a canceled dismissal.
 */
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator for the upgrade details popup: shows the upgrade's icon, name, description and the
	/// fragments collected of those it needs (none when the player has no such upgrade) until it
	/// is closed.
	/// </summary>
	public class UpgradeDetailsController : EventMediator
	{
		public const PopupType kPopupType = PopupType.UpgradeDetails;

		[Inject] public UpgradeDetailsView view { get; set; }

		public override void OnRegister()
		{
			// The popup type doubles as the event that brings the content in.
			dispatcher.AddListener(PopupType.UpgradeDetails, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

			view.closeButton.onClick.AddListener(OnDismissCanceled);

			// Hidden until WillShow names this popup.
			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.UpgradeDetails, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);

			view.closeButton.onClick.RemoveListener(OnDismissCanceled);
		}

		protected virtual void OnDismissCanceled()
		{
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupDismissButton);
			dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.UpgradeDetails);
		}

		protected virtual void Show(IEvent evt)
		{
			var content = evt.data as UpgradeDetailsContent;
			// Only UpgradeDetailsContent triggers a show; any other data does nothing.
			if (content != null)
			{
				InitContent(content);
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.UpgradeDetails));
			}
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			// evt.data must be a PopupType; other popups' events are ignored.
			if ((PopupType)evt.data == PopupType.UpgradeDetails)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.UpgradeDetails)
			{
				ShowFrame(false);
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}

		protected virtual void InitContent(UpgradeDetailsContent content)
		{
			UpgradeTemplate template = content.upgradeTemplate;
			// Show checks only the content, so the template inside it must not be null here.
			view.icon.sprite = template.Icon;
			view.nameText.text = template.Name;
			view.descriptionText.text = template.Description;
			// Owned upgrade with 3 fragments of 10 shows "3 / 10"; without upgradeData the count
			// is 0, giving "0 / 10".
			view.fragmentsText.text = string.Format("{0} / {1}", content.upgradeData != null ? content.upgradeData.Fragments : 0, template.Fragments);
		}
	}
}
