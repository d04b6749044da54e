/*
 * Mediator for the ships site. OnRegister initializes the view, then subscribes to bookmark
 * requests, player data changes and the repair, stats and test buttons. OnRemove undoes each of
 * these. On a ship change, the pooled ShipButtons are grown to the ship count and rebound in
 * dictionary order. The active ship is marked and pushed to the view, and a fighter's button is
 * tagged for the tutorial. Pressing a ship button makes it the active ship and moves the selection
 * highlight.
 */
using System.Collections.Generic;
using UnityEngine;
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;

namespace Zennolia
{
	public class ShipsController : SiteController
	{
		/// <summary>
		/// Buttons are only added, never removed, so the pool can hold more entries than there are
		/// ships.
		/// </summary>
		protected List<ShipButton> _shipButtons = new List<ShipButton>();

		[Inject]
		public ShipsView view { get; set; }

		[Inject]
		public IPlayerDataService playerDataService { get; set; }		

		[Inject]
		public IGameDataService gameDataService { get; set; }

		[Inject]
		public IEntityStatService statService { get; set; }

		public override SiteType siteType
		{
			get { return SiteType.Ships; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Recomputes power for already-created buttons each time the site is enabled.
			for (int i = 0; i != _shipButtons.Count; ++i)
			{
				_shipButtons[i].shipData.CalculatePower(playerDataService);
			}
		}
		
		public override void OnRegister()
		{
			dispatcher.AddListener(ZennoliaRequest.GoToBookmark, OnGoToBookmark);

			// Must come first, because it creates the loadout panel that RefreshData uses.
			view.Initialize();

			playerDataService.OnPlayerDataDidChange += OnPlayerDataChanged;

			view.repairButton.onClick.AddListener(OnRepairButtonPressed);
			view.statsButton.onClick.AddListener(OnStatsButtonPressed);
			view.testButton.onClick.AddListener(OnTestButtonPressed);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(ZennoliaRequest.GoToBookmark, OnGoToBookmark);
			playerDataService.OnPlayerDataDidChange -= OnPlayerDataChanged;

			view.repairButton.onClick.RemoveListener(OnRepairButtonPressed);
			view.statsButton.onClick.RemoveListener(OnStatsButtonPressed);
			view.testButton.onClick.RemoveListener(OnTestButtonPressed);
		}

		protected void OnPlayerDataChanged(PlayerChange inventoryChange)
		{
			if (inventoryChange.Changes.Has(PlayerChangeMask.Ships))
			{
				Dictionary<long, ShipData> ships = playerDataService.playerData.Ships;
				// With 3 buttons and 5 ships, this loop instantiates 2 more.
				if (_shipButtons.Count < ships.Count)
				{
					// This is kinda silly, but just guaranteeing that we have the slots
					// we need in the generated list.
					for (int i = _shipButtons.Count, count = ships.Count; i < count; ++i)
					{
						GameObject prefabInstance = Object.Instantiate(view.shipButtonPrefab);
						// Passing false keeps the prefab's local layout under the scroll content.
						prefabInstance.transform.SetParent(view.shipScrollRect.content, false);

						ShipButton shipButton = prefabInstance.GetComponent<ShipButton>();
						shipButton.onButtonPressed += OnShipButtonPressed;
						_shipButtons.Add(shipButton);
					}		
				}

				int index = 0;
				ShipData activeShip = playerDataService.GetActiveShip();
				bool gotTutorialTarget = false;
				// Dictionary enumeration order decides which button shows which ship.
				foreach (KeyValuePair<long, ShipData> kvp in ships)
				{
					ShipData shipData = kvp.Value;
					// A player with ships must have an active ship, or this reads Id from null.
					bool isSelected = shipData.Id == activeShip.Id;

					_shipButtons[index].SetData(shipData, gameDataService, playerDataService);
					_shipButtons[index].SetSelected(isSelected);

					if (isSelected)
					{
						view.RefreshData(shipData);
					}

// This would be using TutorialTarget except the ShipButton instances get recycled AND there are
// occasions that shift them around in the scroll view so we just need to constantly reapply it.
// Both cases end up being tricky for the TutorialTarget class to handle.
					if (gotTutorialTarget == false && shipData.GetTemplate().Type == ShipType.Fighter)	
					{
						TutorialTarget target = _shipButtons[index].gameObject.GetComponent<TutorialTarget>();
						if (target == null)
						{
							target = _shipButtons[index].gameObject.AddComponent<TutorialTarget>();
							target.RegisterTarget(TutorialTargets.FighterShipButton);
							gotTutorialTarget = true;
						}
					}

					index++;
				}
			}

			// Loadout or active-ship changes redraw the view even when the ship list is unchanged.
			if (inventoryChange.Changes.Has(PlayerChangeMask.OffensiveLoadout | PlayerChangeMask.OffensiveShipId))
			{
				view.RefreshData(playerDataService.GetActiveShip());
			}
		}

		protected void OnRepairButtonPressed()
		{
			AnalyticsManager.Instance.ClickLog(new[] { "ship", "repair", "ship_tab" });
			DoSound(SoundEvent.Button);
			
			dispatcher.Dispatch(PopupType.ShipRepair);
		}

		protected void OnStatsButtonPressed()
		{
			ShipData shipData = playerDataService.GetActiveShip();
			ShipTemplate shipTemplate = shipData.GetTemplate();
			// Starts from the template's base stats, then layers the player's modifiers for this
			// ship.
			ModifiedStatTable modifiableStatTable = EntityStatManager.Instance.CreateModifiableStatTable(shipData.GetTemplate().EntityStatKey);
			modifiableStatTable.AddModifiers(playerDataService.GetShipStatModifiers(shipData));

			AnalyticsManager.Instance.ClickLog(new[] { "ship", "stats" });
			DoSound(SoundEvent.Button);
			dispatcher.Dispatch(PopupType.ShipStats, new ShipStatsContent(shipData, shipTemplate, modifiableStatTable));
		}

		protected void OnTestButtonPressed()
		{
			// The dogfight type is set on the singleton before the settings are dispatched, so the
			// test loadout mode applies when the event is handled.
			DogfightDirector.Instance.dogfightType = DogfightType.TestLoadout;

			DogfightSettings settings = new DogfightSettings();
			settings.levelId = DogfightDirector.Instance.GetRandomTestArena();

			DoSound(SoundEvent.Button);
			dispatcher.Dispatch(ShellEvent.TestLoadout, settings);
		}

		protected void OnShipButtonPressed(ShipData shipData)
		{
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.ShipSelectButton);
			playerDataService.SetActiveShip(shipData.Id);
			
			// Every pooled button is updated, so exactly the pressed ship's id shows as selected.
			for (int i = 0, count = _shipButtons.Count; i != count; ++i)
			{
				_shipButtons[i].SetSelected(_shipButtons[i].shipData.Id == shipData.Id);
			}
		}

		protected virtual void OnGoToBookmark(IEvent evt)
		{
			OnGoToBookmark((Bookmark)(evt.data));
		}

		/// <summary>
		/// Empty hook for subclasses; the IEvent overload casts evt.data to Bookmark before calling
		/// it.
		/// </summary>
		protected virtual void OnGoToBookmark(Bookmark bookmark)
		{
		}

		protected void DoSound(SoundEvent soundEvent)
		{
			dispatcher.Dispatch(ShellEvent.SoundEvent, soundEvent);
		}
	}
}
