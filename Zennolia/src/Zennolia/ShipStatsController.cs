/*
 * Shows the ship stats popup. When a ShipStatsContent arrives on the PopupType.ShipStats event,
 * the view's texts are filled first and only then is a show requested from the popup system. The
 * frame is switched on by the WillShow event for this popup type and off by DidHide, and it starts
 * hidden at registration. The close button plays the dismiss sound and requests a canceled
 * dismissal. OnRemove takes off every listener that OnRegister adds.
 */
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator for the ship stats popup: shows the ship's name and level and the four stats its
	/// levels raise, with the player's modifiers applied, until it is closed.
	/// </summary>
	public class ShipStatsController : EventMediator
	{
		public const PopupType kPopupType = PopupType.ShipStats;

		[Inject] public ShipStatsView view { get; set; }

		public override void OnRegister()
		{
			// WillShow and DidHide arrive for every popup, so their handlers check the popup type
			// before touching the frame.
			dispatcher.AddListener(PopupType.ShipStats, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

			view.closeButton.onClick.AddListener(OnDismissCanceled);

			// Stays hidden until the popup system reports that this popup will show.
			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.ShipStats, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);

			view.closeButton.onClick.RemoveListener(OnDismissCanceled);
		}

		protected virtual void OnDismissCanceled()
		{
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupDismissButton);
			dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.ShipStats);
		}

		protected virtual void Show(IEvent evt)
		{
			var content = evt.data as ShipStatsContent;
			// Data that is not a ShipStatsContent, null included, is ignored, and no show is
			// requested.
			if (content != null)
			{
				InitContent(content);
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.ShipStats));
			}
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			// Expects evt.data to be a PopupType; events for other popups leave the frame as it
			// is.
			if ((PopupType)evt.data == PopupType.ShipStats)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.ShipStats)
			{
				ShowFrame(false);
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}

		protected virtual void InitContent(ShipStatsContent content)
		{
			view.nameText.text = content.shipTemplate.Name;
			view.levelText.text = content.shipData.Level.ToString();
			// Read from the modified table, so each value already includes the player's modifiers
			// and is shown as a whole number.
			view.healthText.text = content.statTable.GetInt(EntityStatKeys.MaxHealth).ToString();
			view.shieldText.text = content.statTable.GetInt(EntityStatKeys.MaxShield).ToString();
			view.primaryDamageText.text = content.statTable.GetInt(EntityStatKeys.PrimaryDamage).ToString();
			view.secondaryDamageText.text = content.statTable.GetInt(EntityStatKeys.SecondaryDamage).ToString();
		}
	}
}
