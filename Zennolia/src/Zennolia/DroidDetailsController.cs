/*
 * Shows details of one droid on request. A DroidDetails event that carries a DroidDetailsContent
 * has the droid's template icon, name, class key and its level copied into the view, and then a
 * show request is sent. No content is kept after that. WillShow and DidHide for this type toggle
 * the frame. The close button is the only way out shown here: it plays the dismiss sound and sends
 * DismissCanceled.
 */
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator for the droid details popup: shows the droid's icon, name, level and class until
	/// it is closed.
	/// </summary>
	public class DroidDetailsController : EventMediator
	{
		public const PopupType kPopupType = PopupType.DroidDetails;

		[Inject] public DroidDetailsView view { get; set; }

		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.DroidDetails, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

			view.closeButton.onClick.AddListener(OnDismissCanceled);

			// The frame stays hidden until a WillShow for DroidDetails arrives.
			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.DroidDetails, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);

			view.closeButton.onClick.RemoveListener(OnDismissCanceled);
		}

		protected virtual void OnDismissCanceled()
		{
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupDismissButton);
			// Closing counts as a cancel, not a Dismiss.
			dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.DroidDetails);
		}

		protected virtual void Show(IEvent evt)
		{
			var content = evt.data as DroidDetailsContent;
			// Data of any other type is ignored and no popup is requested.
			if (content != null)
			{
				InitContent(content);
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.DroidDetails));
			}
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			// WillShow goes to every popup mediator, so only events for this type act here.
			if ((PopupType)evt.data == PopupType.DroidDetails)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.DroidDetails)
			{
				ShowFrame(false);
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}

		protected virtual void InitContent(DroidDetailsContent content)
		{
			// content.droidData must be non-null; the name, icon and class key all come from its
			// template.
			DroidTemplate template = content.droidData.GetTemplate();
			view.icon.sprite = template.Icon;
			view.nameText.text = template.Name;
			view.levelText.text = content.droidData.Level.ToString();
			view.classLabel.keyCache = template.ClassKey;
		}
	}
}
