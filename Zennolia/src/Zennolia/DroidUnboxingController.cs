/*
 * Shows a droid that came out of a bought pack. A DroidUnboxing event that carries a
 * DroidUnboxingContent fills the view, and then a show request is sent. WillShow and DidHide for
 * this type toggle the frame. Continue plays the OK sound and sends Dismiss.
 */
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator for the droid unboxing popup: shows the droid until continue.
	/// </summary>
	public class DroidUnboxingController : EventMediator
	{
		public const PopupType kPopupType = PopupType.DroidUnboxing;

		[Inject] public DroidUnboxingView view { get; set; }

		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.DroidUnboxing, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);
			view.continueButton.onClick.AddListener(OnContinue);

			// The frame stays hidden until a WillShow for DroidUnboxing arrives.
			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.DroidUnboxing, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);
			view.continueButton.onClick.RemoveListener(OnContinue);
		}

		protected virtual void Show(IEvent evt)
		{
			var content = evt.data as DroidUnboxingContent;
			// Data of any other type is ignored, and no popup request goes out.
			if (content != null)
			{
				InitContent(content);
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.DroidUnboxing));
			}
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.DroidUnboxing)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.DroidUnboxing)
			{
				ShowFrame(false);
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}

		protected virtual void InitContent(DroidUnboxingContent content)
		{
			// content.droidData must be non-null. The title comes from the pack's typeKey, while
			// the name and icon come from the droid's template.
			DroidTemplate droid = content.droidData.GetTemplate();
			view.titleLabel.keyCache = content.droidRotation.typeKey;
			view.nameText.text = droid.Name;
			view.icon.sprite = droid.Icon;
		}

		protected virtual void OnContinue()
		{
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupOkButton);
			// Dismiss, not DismissCanceled: continuing counts as the end of the popup, not a
			// cancel.
			dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.DroidUnboxing);
		}
	}
}
