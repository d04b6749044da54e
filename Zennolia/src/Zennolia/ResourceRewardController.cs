using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator for the resource reward popup: shows the amount of one resource (or the fragments
	/// of an upgrade) until OK, and calls the content back once it has hidden, so the chain that
	/// opened it goes on.
	/// </summary>
	public class ResourceRewardController : EventMediator
	{
		public const PopupType kPopupType = PopupType.ResourceReward;

		[Inject] public ResourceRewardView view { get; set; }

		protected ResourceRewardContent _content;

		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.ResourceReward, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidShow, OnDidShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

			view.okButton.onClick.AddListener(OnDismiss);

			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.ResourceReward, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidShow, OnDidShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);

			view.okButton.onClick.RemoveListener(OnDismiss);
		}

		protected virtual void OnDismiss()
		{
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupOkButton);
			dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.ResourceReward);
		}

		protected virtual void Show(IEvent evt)
		{
			var content = evt.data as ResourceRewardContent;
			if (content != null)
			{
				InitContent(content);
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.ResourceReward));
			}
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.ResourceReward)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidShow(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.ResourceReward)
			{
				dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.ItemRewardPopup);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.ResourceReward)
			{
				ShowFrame(false);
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

		/// <summary>
		/// The item id of a resource is its ResourceTemplateId in camel case ("freeSalvage"); an
		/// upgrade reward shows its template.
		/// </summary>
		protected virtual void InitContent(ResourceRewardContent content)
		{
			_content = content;
			var upgradeReward = content as UpgradeRewardContent;
			string itemId;
			if (upgradeReward != null)
			{
				itemId = upgradeReward.upgradeData != null ? upgradeReward.upgradeData.TemplateId : null;
			}
			else
			{
				string name = content.resourceId.ToString();
				itemId = char.ToLowerInvariant(name[0]) + name.Substring(1);
			}
			view.rewardItem.Set(new InventoryItemTemplate(itemId, content.amount));
		}
	}
}
