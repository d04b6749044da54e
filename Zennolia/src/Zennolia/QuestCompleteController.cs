/*
 * Mediates the quest-complete popup. A QuestComplete event carrying QuestCompleteContent stores
 * the content, fills the view and requests the popup. WillShow reveals the frame and DidShow plays
 * the item reward sound. DidHide hides the frame, claims the quest through the player data service
 * and then runs the content's callback. The OK and close buttons both send a plain dismiss
 * request.
 */
using UnityEngine;

namespace Zennolia
{
	public class QuestCompleteController : strange.extensions.mediation.impl.EventMediator
	{
		public const PopupType kPopupType = PopupType.QuestComplete;

		[Inject]
		public QuestCompleteView view { get; set; }

		[Inject]
		public Shell.IPlayerDataService playerDataService { get; set; }

		protected QuestCompleteContent _content;

		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.QuestComplete, Show);

			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidShow, OnDidShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

			view.okButton.onClick.AddListener(OnDismiss);
			view.closeButton.onClick.AddListener(OnDismiss);
			// Initialize has to run before any Show, because SetQuestTemplate uses the quest entry
			// it creates.
			view.Initialize();

			ShowFrame(false);
		}


		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.QuestComplete, Show);

			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidShow, OnDidShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);

			view.okButton.onClick.RemoveListener(OnDismiss);
			view.closeButton.onClick.RemoveListener(OnDismiss);
		}


		protected virtual void OnDismiss()
		{
			dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.QuestComplete);
		}


		protected virtual void Show(strange.extensions.dispatcher.eventdispatcher.api.IEvent evt)
		{
			QuestCompleteContent content = evt.data as QuestCompleteContent;

			if (content != null)
			{
				InitContent(content);

				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.QuestComplete, null));
			}
		}


		protected virtual void OnWillShow(strange.extensions.dispatcher.eventdispatcher.api.IEvent evt)
		{
			PopupType popupType = (PopupType)evt.data;

			if (popupType == PopupType.QuestComplete)
			{
				ShowFrame(true);
			}
		}


		protected virtual void OnDidShow(strange.extensions.dispatcher.eventdispatcher.api.IEvent evt)
		{
			PopupType popupType = (PopupType)evt.data;

			if (popupType == PopupType.QuestComplete)
			{
				dispatcher.Dispatch(Shell.ShellEvent.SoundEvent, Shell.SoundEvent.ItemRewardPopup);
			}
		}


		protected virtual void OnDidHide(strange.extensions.dispatcher.eventdispatcher.api.IEvent evt)
		{
			PopupType popupType = (PopupType)evt.data;

			if (popupType == PopupType.QuestComplete)
			{
				ShowFrame(false);
				// The claim runs on every hide of this popup, before the stored callback.
				playerDataService.ClaimQuest();

				// _content stays set after hiding and is replaced only by the next Show.
				if (_content != null)
				{
					_content.Callback();
				}
			}
		}


		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}


		protected virtual void InitContent(QuestCompleteContent content)
		{
			// Kept so that DidHide can invoke its callback.
			_content = content;

			view.SetQuestTemplate(content.questData, content.questTemplate);
		}
	}
}
