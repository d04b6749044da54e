/*
 * Tests for the game's popups and screens, each booting the root context in a freshly reset engine
 * loop and then building one view by hand. Views are put together from inactive GameObjects: Add
 * creates them, the test fills the view's fields, and Wake activates the view so it wakes only
 * once it is complete. A test then dispatches the popup's type with its content on the root
 * dispatcher, steps the loop, and checks the frame's active state, label texts, callbacks and the
 * events it heard. The static _root and the engine's singletons are shared between tests, so every
 * test starts with Boot or EngineLoop.Reset. Profile data reaches the player data service through
 * ServerUpdate or a direct HandlePlayerUpdated call, and many tests end by checking that the loop
 * logged no exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;
using TMPro;
using WyrmTale;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Zennolia.Tests
{
	/// <summary>
	/// Each test starts with Boot or EngineLoop.Reset rather than reusing another test's scene,
	/// because the root object and the engine's singletons outlive a single test.
	/// </summary>
	public class ScreensTests
	{
		/// <summary>
		/// Clears the start flag that a boot of an earlier test left set (its setter is protected).
		/// </summary>
		class ServicesManagerStatics : ServicesManager
		{
			public static void Clear()
			{
				servicesDidStart = false;
			}
		}

		/// <summary>
		/// Stands in for a download of the engine (an asset bundle request): its progress is what
		/// the run sets.
		/// </summary>
		class Download : IProgressIndicator
		{
			/// <summary>
			/// Read as a fraction from 0 to 1. In the download test, one of two pending downloads
			/// at 0.5 puts the total bar at 0.25.
			/// </summary>
			public float progress { get; set; }
			/// <summary>
			/// A download that is already done when the popup opens is left out of the count: the
			/// test's three downloads, the first of them done, show "1 / 2".
			/// </summary>
			public bool isDone { get; set; }
		}

		/// <summary>
		/// Replaced by every Boot. The views that need the root context are created under it.
		/// </summary>
		static GameObject _root;

		/// <summary>
		/// A profile with 5 salvage whose active quest is completed and not yet claimed.
		/// </summary>
		const string kCompletedQuest = "{\"freeSalvage\":5,\"activeQuest\":{\"questKey\":\"kill_bugs_easy\",\"statName\":\"bugs-killed\",\"difficulty\":\"Easy\",\"quantity\":20,\"active\":true,\"completed\":true}}";

		/// <summary>
		/// Creates the root GameObject as the first scene does and runs until the services have
		/// started.
		/// </summary>
		static IEventDispatcher Boot()
		{
			// Runs first so that the root built below lives in the reset loop and not beside an
			// earlier test's objects.
			EngineLoop.Reset();
			// Without this, RunUntil below would see the flag an earlier test left set and return
			// before this root's services had started.
			ServicesManagerStatics.Clear();
			// Each test logs in as a new player, so no profile of an earlier test is left on the server.
			Network.Instance.clientToken = null;
			// Adding RootContextView starts the root context, whose services are awaited next.
			_root = new GameObject("RootContextView", typeof(RootContextView));
			// RunUntil returns false if the flag is still unset once its budget of 200 runs out,
			// so the test fails here rather than at some later, less telling assert.
			Assert.True(EngineLoop.RunUntil(() => ServicesManager.servicesDidStart, 200));
			// One more step after the flag flips, so that a test's first dispatch comes in a later
			// frame than the start.
			EngineLoop.Step();
			// Tests dispatch their popup requests on this root dispatcher and listen for its
			// events.
			return RootContextView.rootContext.dispatcher;
		}

		/// <summary>
		/// A component on a new inactive GameObject under parent, so its fields are set before it
		/// wakes; Wake activates it as a scene load does.
		/// </summary>
		static T Add<T>(Transform parent, string name = null) where T : Component
		{
			// Without a name the object takes the component type's name, so
			// Add<LoadingView>(parent) is called "LoadingView".
			var go = new GameObject(name ?? typeof(T).Name);
			// Unity runs no Awake or OnEnable on a component of an inactive object, so the new
			// component waits for Wake.
			go.SetActive(false);
			// worldPositionStays false keeps the local transform as it is. A null parent, as the
			// countdown test passes, leaves the object at the scene root.
			go.transform.SetParent(parent, false);
			return go.AddComponent<T>();
		}

		/// <summary>
		/// Sets only activeSelf. A component under a parent that is still inactive, such as the
		/// list row woken before its view, wakes only when that parent is woken.
		/// </summary>
		static T Wake<T>(T component) where T : Component
		{
			component.gameObject.SetActive(true);
			// Returning the same component lets a creation be wrapped inline, as in
			// Wake(Add<Image>(...)).
			return component;
		}

		/// <summary>
		/// The view's frame is an active child named "frame". Tests read its activeSelf as whether
		/// the popup is shown, and the loading test shows that waking the view hides it.
		/// </summary>
		static GameObject Frame(Component view)
		{
			var frame = new GameObject("frame");
			frame.transform.SetParent(view.transform, false);
			return frame;
		}

		/// <summary>
		/// Returned already awake, so the button takes clicks as soon as the view uses it.
		/// </summary>
		static Button NewButton(Transform parent, string name = "button")
		{
			return Wake(Add<Button>(parent, name));
		}

		static TextMeshProUGUI NewText(Transform parent, string name = "text")
		{
			return Wake(Add<TextMeshProUGUI>(parent, name));
		}

		/// <summary>
		/// Goes through Button's pointer-click handler rather than onClick.Invoke. Unity's handler
		/// ignores the click when the button is inactive or not interactable.
		/// </summary>
		static void Click(Button button)
		{
			button.OnPointerClick(new PointerEventData());
		}

		/// <summary>
		/// Builds a reward row with an amount text, an icon and a name label. The tests read the
		/// name back both as a localization key and as displayed text.
		/// </summary>
		static RewardItem NewRewardItem(Transform parent)
		{
			var item = Add<RewardItem>(parent);
			item.amountLabel = NewText(item.transform, "amount");
			item.icon = Wake(Add<Image>(item.transform, "icon"));
			var name = NewText(item.transform, "name");
			// The LocalizationController sits on the same object as its TextMeshProUGUI, which is
			// how the tests read "Salvage" from the label.
			item.nameLabel = name.gameObject.AddComponent<LocalizationController>();
			// Woken only after all its parts exist, so it never wakes with an empty field.
			return Wake(item);
		}

		/// <summary>
		/// This is the reward popup that crystal unboxing, the player level-up and the results
		/// tally open. It is built before those views in each test that needs it.
		/// </summary>
		static ResourceRewardView NewResourceRewardView()
		{
			var view = Add<ResourceRewardView>(_root.transform);
			view.frame = Frame(view);
			view.okButton = NewButton(view.frame.transform);
			view.rewardItem = NewRewardItem(view.frame.transform);
			return Wake(view);
		}

		// Job 1
		[Fact]
		public void LoadingSpinnerClosesWhenItsEventFires()
		{
			var dispatcher = Boot();
			var view = Add<LoadingView>(_root.transform);
			view.frame = Frame(view);
			view.frame.AddComponent<LoadingFocusManager>();
			Wake(view);
			// Waking the view hides its frame until a request shows it.
			Assert.False(view.frame.activeSelf);
			PopupRequestContext request = null;
			// Captures the request that the loading dispatch makes, so the test can ask it
			// directly whether it may be dismissed yet.
			dispatcher.AddListener(PopupRequest.Show, evt => request = (PopupRequestContext)evt.data);

			// The event key is the popup type, and the data is the event that ends the work: the
			// spinner stays until ShopEvent.RequestDone is dispatched.
			dispatcher.Dispatch(PopupType.Loading, ShopEvent.RequestDone);
			Assert.Equal(PopupType.Loading, request.type);
			// The answer is Wait while the work event has not fired, and Dismiss once it has.
			Assert.Equal(PopupRequest.Wait, request.tryDismiss());
			// The frame shows one step after the dispatch, not during it.
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			Assert.Equal(Shell.InputSpaces.MenuSpace, Singleton<InputManager>.Instance.activeInputSpace);
			Assert.False(Cursor.visible);

			// A dismiss before the work is done waits for it.
			dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.Loading);
			// Three steps give the dismiss time to act. The frame still being up shows that the
			// dismiss waits for the work event.
			EngineLoop.Run(3);
			Assert.True(view.frame.activeSelf);

			// The awaited event itself, dispatched with no data, ends the wait.
			dispatcher.Dispatch(ShopEvent.RequestDone);
			Assert.Equal(PopupRequest.Dismiss, request.tryDismiss());
			EngineLoop.Step();
			Assert.False(view.frame.activeSelf);
			// Hiding the spinner returns input to the game space and shows the cursor again.
			Assert.Equal(Shell.InputSpaces.GameSpace, Singleton<InputManager>.Instance.activeInputSpace);
			Assert.True(Cursor.visible);
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 1: inside a mission the spinner pauses the game until it hides.
		[Fact]
		public void LoadingSpinnerPausesAMission()
		{
			var dispatcher = Boot();
			var view = Add<LoadingView>(_root.transform);
			view.frame = Frame(view);
			Wake(view);
			// With a mission active the spinner pauses the game. The completion event here is a
			// plain string, which the dispatcher also accepts as an event key.
			Singleton<MissionManager>.Instance.ActivateMission(new GameObject("mission").AddComponent<Mission>());

			dispatcher.Dispatch(PopupType.Loading, "work done");
			EngineLoop.Step();
			Assert.True(Singleton<PauseManager>.Instance.isPaused);
			// Pausing sets the time scale to 0, and unpausing sets it back to 1.
			Assert.Equal(0f, Time.timeScale);
			dispatcher.Dispatch("work done");
			EngineLoop.Step();
			Assert.False(Singleton<PauseManager>.Instance.isPaused);
			Assert.Equal(1f, Time.timeScale);
		}

		// Job 2
		[Fact]
		public void ListPickerCallsBackWithTheChosenRowAndCloses()
		{
			var dispatcher = Boot();
			var view = Add<ListPopupView>(_root.transform);
			view.frame = Frame(view);
			// The rows are built under itemRoot. The single row placed there beforehand is the
			// template they are cloned from.
			view.itemRoot = new GameObject("items").transform;
			view.itemRoot.SetParent(view.transform, false);
			var row = Add<ListPopupItem>(view.itemRoot, "row");
			row.itemButton = row.gameObject.AddComponent<Button>();
			row.itemText = row.gameObject.AddComponent<TextMeshProUGUI>();
			Wake(row);
			Wake(view);
			int chosen = -1;
			var sounds = new List<SoundEvent>();
			dispatcher.AddListener(ShellEvent.SoundEvent, evt => sounds.Add((SoundEvent)evt.data));

			// The callback receives the index of the chosen row.
			dispatcher.Dispatch(PopupType.ListPopup, new ListPopupContent(new[] { "A", "B" }, index => chosen = index));
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			// Clones are named "item 0", "item 1" and so on by index, while the template is
			// renamed "item prefab" and hidden.
			var item0 = view.itemRoot.Find("item 0").GetComponent<ListPopupItem>();
			var item1 = view.itemRoot.Find("item 1").GetComponent<ListPopupItem>();
			Assert.False(row.gameObject.activeSelf);
			Assert.Equal("item prefab", row.name);
			Assert.Equal("A", item0.itemText.text);
			Assert.Equal("B", item1.itemText.text);

			// Clicking the second row passes 1 to the callback and plays exactly one button sound,
			// both within the click.
			Click(item1.itemButton);
			Assert.Equal(1, chosen);
			Assert.Equal(new[] { SoundEvent.Button }, sounds);
			// The list closes one step after the click.
			EngineLoop.Step();
			Assert.False(view.frame.activeSelf);

			// A shorter list reuses the clones: row 0 gets the new text and row 1 is hidden, not
			// destroyed. A null callback does not fail the show.
			dispatcher.Dispatch(PopupType.ListPopup, new ListPopupContent(new[] { "X" }, null));
			EngineLoop.Step();
			Assert.Equal("X", item0.itemText.text);
			Assert.False(item1.gameObject.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 4
		[Fact]
		public void CrystalUnboxingShowsEachRewardInTurnThenCallsBack()
		{
			var dispatcher = Boot();
			var rewardView = NewResourceRewardView();
			var view = Add<CrystalUnboxingView>(_root.transform);
			view.frame = Frame(view);
			view.continueButton = NewButton(view.frame.transform);
			view.animationRoots = new[] { new GameObject("tier 1") };
			Wake(view);
			var rewards = new List<ResourceRewardContent>();
			dispatcher.AddListener(PopupType.ResourceReward, evt => rewards.Add((ResourceRewardContent)evt.data));
			bool done = false;
			// The crystal template comes from the game data the boot loaded.
			var crystal = ServicesManager.gameDataService.GetCrystalTemplate("crystal_sector_001");

			// This content leads to two reward popups, 5 salvage and then 3 droid parts. Each one
			// opens only after the previous one's OK.
			dispatcher.Dispatch(PopupType.CrystalUnboxing, new CrystalUnboxingContent(crystal, false, false, null, 5, 0, 3, () => done = true));
			Assert.True(EngineLoop.RunUntil(() => rewardView.frame.activeSelf, 10));
			// The unboxing view stays shown beneath the reward popup.
			Assert.True(view.frame.activeSelf);
			Assert.Single(rewards);
			Assert.Equal(PlayerDataConstants.ResourceTemplateId.FreeSalvage, rewards[0].resourceId);
			Assert.Equal("5", rewardView.rewardItem.amountLabel.text);
			Assert.Equal("Salvage", rewardView.rewardItem.nameLabel.GetComponent<TextMeshProUGUI>().text);

			Click(rewardView.okButton);
			// The second reward is a new dispatch to the same reward view, made after the first
			// OK.
			Assert.True(EngineLoop.RunUntil(() => rewards.Count == 2 && rewardView.frame.activeSelf, 10));
			Assert.Equal(PlayerDataConstants.ResourceTemplateId.DroidPart, rewards[1].resourceId);
			Assert.Equal(3, rewards[1].amount);
			// The callback waits until the last reward has been seen.
			Assert.False(done);

			Click(rewardView.okButton);
			// After the last OK the callback runs and the unboxing closes, and no third reward
			// follows.
			Assert.True(EngineLoop.RunUntil(() => done, 10));
			Assert.False(view.frame.activeSelf);
			Assert.Equal(2, rewards.Count);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// Unlike Add, the child is created active and bare. It serves view fields that are only
		/// shown or hidden.
		/// </summary>
		static GameObject Child(Component parent, string name)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		// Job 7
		[Fact]
		public void MissionResultsTallyChainsTheLevelUpAndQuestPopups()
		{
			var dispatcher = Boot();
			var playerData = ServicesManager.playerDataService;
			// Provides the level-1 fighter that this tally levels up. The next update adds the
			// completed quest and 5 salvage that end the popup chain.
			playerData.HandlePlayerUpdated(new JSON(GameServer.Fund(Network.Instance.clientToken, "{\"offensiveShipId\":1,\"inventory\":[{\"id\":1,\"type\":\"Ship\",\"gameData\":\"fighter_01\",\"level\":1,\"tier\":1,\"health\":150}]}")));
			playerData.HandlePlayerUpdated(new JSON(GameServer.Fund(Network.Instance.clientToken, kCompletedQuest)));
			var rewardView = NewResourceRewardView();
			var shipLevelUp = Add<ShipLevelUpView>(_root.transform);
			shipLevelUp.frame = Frame(shipLevelUp);
			shipLevelUp.okButton = NewButton(shipLevelUp.frame.transform);
			shipLevelUp.levelText = NewText(shipLevelUp.frame.transform);
			Wake(shipLevelUp);
			var playerLevelUp = Add<PlayerLevelUpView>(_root.transform);
			playerLevelUp.frame = Frame(playerLevelUp);
			playerLevelUp.closeButton = NewButton(playerLevelUp.frame.transform, "close");
			playerLevelUp.okButton = NewButton(playerLevelUp.frame.transform, "ok");
			playerLevelUp.levelText = NewText(playerLevelUp.frame.transform);
			Wake(playerLevelUp);
			var quest = Add<QuestCompleteView>(_root.transform);
			quest.frame = Frame(quest);
			quest.closeButton = NewButton(quest.frame.transform, "close");
			quest.okButton = NewButton(quest.frame.transform, "ok");
			quest.questEntryAnchor = quest.frame.transform;
			quest.amountLabel = NewText(quest.frame.transform);
			Wake(quest);
			var view = Add<MissionCompleteView>(_root.transform);
			view.frame = Frame(view);
			view.successBackground = Child(view.frame.transform, "success");
			view.expertSuccessBackground = Child(view.frame.transform, "expert");
			view.failureBackground = Child(view.frame.transform, "failure");
			view.okButton = NewButton(view.frame.transform, "ok");
			view.clearTimeText = NewText(view.frame.transform, "time");
			view.playerExpAnchor = Wake(Add<RectTransform>(view.frame.transform, "player bar"));
			view.playerExpText = NewText(view.frame.transform, "player exp");
			view.playerLevelText = NewText(view.frame.transform, "player level");
			view.shipExpAnchor = Wake(Add<RectTransform>(view.frame.transform, "ship bar"));
			view.shipIconAnchor = Wake(Add<RectTransform>(view.frame.transform, "ship icon"));
			view.shipExpText = NewText(view.frame.transform, "ship exp");
			view.salvageText = NewText(view.frame.transform, "salvage");
			view.crystalRoot = Child(view.frame.transform, "crystal");
			view.crystalIcon = Wake(Add<Image>(view.crystalRoot.transform));
			view.crystalLost = Child(view.crystalRoot.transform, "lost");
			Wake(view);
			// The focus manager sits under the frame, so it is active in the hierarchy only while
			// the results are shown.
			var focus = Add<MissionCompleteFocusManager>(view.frame.transform);
			focus.missionCompleteView = view;
			Wake(focus);
			var popups = new List<PopupType>();
			// Records each popup as it is about to show, giving the order of the chain checked at
			// the end.
			dispatcher.AddListener(PopupEvent.WillShow, evt => popups.Add((PopupType)evt.data));

			// Ship 100 -> 150 crosses 120 (level 2); player 50 -> 150 crosses 100 (level 2, 5 salvage).
			dispatcher.Dispatch(PopupType.MissionComplete, new MissionCompleteContent(true, "E1M2", 1, 50, 100, 1, 100, 50, 30, 125f, true));
			// The ship's level-up opens first, in the middle of the tally.
			Assert.True(EngineLoop.RunUntil(() => shipLevelUp.frame.activeSelf, 600));
			// A success without expert rating: the crystal is shown and not marked lost.
			Assert.True(view.frame.activeSelf && view.successBackground.activeSelf && view.crystalRoot.activeSelf);
			Assert.False(view.expertSuccessBackground.activeSelf || view.failureBackground.activeSelf || view.crystalLost.activeSelf);
			Assert.Equal("2", shipLevelUp.levelText.text);
			// OK during the tally only speeds it up.
			Click(view.okButton);
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);

			// Only the ship popup's OK lets the tally move on to the player's level-up.
			Click(shipLevelUp.okButton);
			Assert.True(EngineLoop.RunUntil(() => playerLevelUp.frame.activeSelf, 600));
			Assert.Equal("2", playerLevelUp.levelText.text);
			Assert.Equal("50", view.shipExpText.text);
			Click(playerLevelUp.okButton);
			// The player level-up is followed by its reward of 5 salvage, before the quest popup
			// opens.
			Assert.True(EngineLoop.RunUntil(() => rewardView.frame.activeSelf, 60));
			Assert.Equal("5", rewardView.rewardItem.amountLabel.text);
			Click(rewardView.okButton);
			// The completed quest in the profile is the last popup in the chain, and by then the
			// tally has written its final texts.
			Assert.True(EngineLoop.RunUntil(() => quest.frame.activeSelf, 600));
			Assert.Equal("100", view.playerExpText.text);
			Assert.Equal("2", view.playerLevelText.text);
			Assert.Equal("30", view.salvageText.text);
			Assert.Equal("0:02:05", view.clearTimeText.text);
			Click(quest.okButton);
			// No popup follows the quest's OK, so the five WillShow events make up the whole
			// chain.
			EngineLoop.Run(3);
			Assert.Equal(new[] { PopupType.MissionComplete, PopupType.ShipLevelUp, PopupType.PlayerLevelUp, PopupType.ResourceReward, PopupType.QuestComplete }, popups);

			// The gamepad's submit presses OK, where the focus stays.
			Assert.Same(view.okButton.gameObject, FocusManager.selectedGameObject);
			// Submit goes to the active focus manager, which presses the selected OK now that the
			// tally is over.
			FocusManager.Send(new FocusManagerEvent { submitPressed = true });
			Assert.True(EngineLoop.RunUntil(() => !view.frame.activeSelf, 10));
			EngineLoop.Step();
			// The results' OK leads to the mission map site.
			Assert.Equal(SiteType.MissionMap, _root.GetComponent<ZennoliaController>().currentSite);
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 8
		[Fact]
		public void PlayerLevelUpShowsItsRewardsBeforeItCloses()
		{
			var dispatcher = Boot();
			var rewardView = NewResourceRewardView();
			var view = Add<PlayerLevelUpView>(_root.transform);
			view.frame = Frame(view);
			view.closeButton = NewButton(view.frame.transform, "close");
			view.okButton = NewButton(view.frame.transform, "ok");
			view.levelText = NewText(view.frame.transform);
			Wake(view);
			var rewards = new List<ResourceRewardContent>();
			dispatcher.AddListener(PopupType.ResourceReward, evt => rewards.Add((ResourceRewardContent)evt.data));
			bool done = false;

			// This content yields a single reward popup, of crash coin, and the callback waits for
			// it.
			dispatcher.Dispatch(PopupType.PlayerLevelUp, new PlayerLevelUpContent(3, 0, 7, () => done = true));
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			Assert.Equal("3", view.levelText.text);

			// OK hides the level-up within the click itself, before the reward shows.
			Click(view.okButton);
			Assert.False(view.frame.activeSelf);
			Assert.True(EngineLoop.RunUntil(() => rewardView.frame.activeSelf, 10));
			Assert.Equal(PlayerDataConstants.ResourceTemplateId.FreeCrashCoin, Assert.Single(rewards).resourceId);
			Assert.False(done);

			// The callback runs only after the reward popup's OK.
			Click(rewardView.okButton);
			Assert.True(EngineLoop.RunUntil(() => done, 10));
			Assert.Single(rewards);
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 9
		[Fact]
		public void QuestCompleteShowsTheRewardAndCallsBackOnceHidden()
		{
			var dispatcher = Boot();
			var view = Add<QuestCompleteView>(_root.transform);
			view.frame = Frame(view);
			view.closeButton = NewButton(view.frame.transform, "close");
			view.okButton = NewButton(view.frame.transform, "ok");
			view.questEntryAnchor = view.frame.transform;
			view.amountLabel = NewText(view.frame.transform);
			Wake(view);
			var playerData = ServicesManager.playerDataService;
			// Both the quest's data and its template come from this profile and the boot's game
			// data.
			playerData.HandlePlayerUpdated(new JSON(GameServer.Fund(Network.Instance.clientToken, kCompletedQuest)));
			var questData = playerData.playerData.ActiveQuest;
			var quest = ServicesManager.gameDataService.GetQuestTemplate(questData.QuestKey);
			bool done = false;
			bool shownOnDone = true;

			// Besides setting done, the callback records whether the frame was still shown at the
			// moment it ran.
			dispatcher.Dispatch(PopupType.QuestComplete, new QuestCompleteContent(questData, quest, () => { done = true; shownOnDone = view.frame.activeSelf; }));
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			// 50 is the quest's reward amount, which is claimed below.
			Assert.Equal("50", view.amountLabel.text);

			// The close button claims the reward as well.
			Click(view.closeButton);
			EngineLoop.Step();
			Assert.True(done);
			// The frame is already hidden when the callback runs.
			Assert.False(shownOnDone);
			// The claim reached the server: the quest's 50 salvage, and the next quest is active.
			Assert.Equal(55, playerData.GetTotalSalvage());
			Assert.Equal("win_dogfight_hard", playerData.playerData.ActiveQuest.QuestKey);
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 10
		[Fact]
		public void DownloadProgressCountsItemsAndClosesWhenAllAreDone()
		{
			var dispatcher = Boot();
			var view = Add<ProgressDisplayView>(_root.transform);
			view.frame = Frame(view);
			view.totalProgressBarAnchor = Wake(Add<RectTransform>(view.frame.transform, "total"));
			view.singleProgressBarAnchor = Wake(Add<RectTransform>(view.frame.transform, "single"));
			view.itemCounterLabel = NewText(view.frame.transform);
			Wake(view);
			// Three downloads, the first already done, so only two are counted.
			var downloads = new[] { new Download { isDone = true }, new Download(), new Download() };
			// The view creates the bar under its anchor, and the true argument finds it even while
			// it is inactive.
			var total = view.totalProgressBarAnchor.GetComponentInChildren<SlicedProgressBar>(true);

			dispatcher.Dispatch(PopupType.ProgressDisplay, new ProgressDisplayContent(downloads));
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			// The counter shows the item in progress over the items that were not done at the
			// start.
			Assert.Equal("1 / 2", view.itemCounterLabel.text);
			downloads[1].progress = 0.5f;
			EngineLoop.Step();
			// Total is (finished + current progress) / counted, here (0 + 0.5) / 2 = 0.25.
			Assert.Equal(0.25f, total.value);

			// A dismiss while downloading keeps it shown.
			dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.ProgressDisplay);
			downloads[1].isDone = true;
			// With the second download finished the total is (1 + 0) / 2 = 0.5, and the counter
			// moves to the second item.
			EngineLoop.Run(2);
			Assert.True(view.frame.activeSelf);
			Assert.Equal("2 / 2", view.itemCounterLabel.text);
			Assert.Equal(0.5f, total.value);

			downloads[2].isDone = true;
			// Once all are done the popup closes on its own, despite the dismiss it kept waiting
			// on.
			Assert.True(EngineLoop.RunUntil(() => !view.frame.activeSelf, 30));
			Assert.Equal(1f, total.value);
			Assert.Empty(EngineLoop.exceptions);
		}

		// The curtain and site requests a mission start dispatches and waits on.
		[Fact]
		public void CurtainDoorsCloseThenTheSiteIsReady()
		{
			var dispatcher = Boot();
			var curtain = new List<CurtainDoorsState>();
			var ready = new List<SiteType>();
			dispatcher.AddListener(ZennoliaEvent.CurtainDidChange, evt => curtain.Add((CurtainDoorsState)evt.data));
			dispatcher.AddListener(SiteEvent.Ready, evt => ready.Add((SiteType)evt.data));

			dispatcher.Dispatch(ZennoliaViewRequest.CurtainDoorsClose);
			// Closing is reported during the dispatch itself, and Closed follows within 60 steps.
			Assert.Equal(new[] { CurtainDoorsState.Closing }, curtain);
			Assert.True(EngineLoop.RunUntil(() => curtain.Count == 2, 60));
			Assert.Equal(CurtainDoorsState.Closed, curtain[1]);

			dispatcher.Dispatch(ZennoliaRequest.Transition, SiteType.StoryMission);
			// The site change takes one step, after which Ready carries the new site.
			Assert.Empty(ready);
			EngineLoop.Step();
			Assert.Equal(new[] { SiteType.StoryMission }, ready);
			Assert.Equal(SiteType.StoryMission, _root.GetComponent<ZennoliaController>().currentSite);
		}

		// Job 18
		[Fact]
		public void CountdownTimerShowsTheTimeAndStopsAtZero()
		{
			// No Boot here: the timer is used without the root context, so only the loop is reset.
			EngineLoop.Reset();
			var timer = Add<CountdownTimer>(null);
			timer.timerText = NewText(timer.transform);
			timer.iconAnimated = new GameObject("clock");
			timer.iconAnimated.transform.SetParent(timer.transform, false);
			var animator = timer.iconAnimated.AddComponent<Animator>();
			Wake(timer);

			// 1 day, 2 h, 3 min and 4 s shows the days with a d, followed by two-digit hh:mm:ss.
			timer.SetRemainingTime(new TimeSpan(1, 2, 3, 4));
			Assert.Equal("1d 02:03:04", timer.timerText.text);
			Assert.True(animator.enabled);
			// At zero the clock icon's animator is disabled.
			timer.SetRemainingTime(TimeSpan.Zero);
			Assert.Equal("00:00:00", timer.timerText.text);
			Assert.False(animator.enabled);

			// The same value again rebuilds nothing and leaves a restarted animation running.
			timer.timerText.text = "kept";
			timer.SetAnimating(true);
			// Zero once more leaves the hand-set text in place, so the label is rewritten only
			// when the time changes.
			timer.SetRemainingTime(TimeSpan.Zero);
			Assert.Equal("kept", timer.timerText.text);
			Assert.True(animator.enabled);
		}

		// Job 19
		[Fact]
		public void RewardRowsShowTheirResourceAndAlertArrowsTheirMode()
		{
			Boot();
			var row = NewRewardItem(_root.transform);
			// The salvage key maps to the Label_Salvage key, displayed as "Salvage".
			row.Set(new InventoryItemTemplate("paidSalvage", 7));
			Assert.Equal("7", row.amountLabel.text);
			Assert.Equal(LocalizationKey.Label_Salvage, row.nameLabel.keyCache);
			Assert.Equal("Salvage", row.nameLabel.GetComponent<TextMeshProUGUI>().text);
			// A crystal template id gets the decrypted relic label.
			row.Set(new InventoryItemTemplate("crystal_sector_002", 1));
			Assert.Equal(LocalizationKey.Label_DecryptedRelic, row.nameLabel.keyCache);

			var arrow = Add<AlertArrow>(_root.transform);
			arrow.label = NewText(arrow.transform);
			Wake(arrow);
			// Waking hides the arrow until Show is called.
			Assert.False(arrow.gameObject.activeSelf);
			arrow.Show(AlertArrow.AlertMode.Pending);
			Assert.True(arrow.gameObject.activeSelf);
			Assert.Equal("_PENDING_", arrow.label.text);
			arrow.Show(AlertArrow.AlertMode.Off);
			// Off hides the arrow again.
			Assert.False(arrow.gameObject.activeSelf);
		}

		// Job 19
		[Fact]
		public void FeatEntryFillsPipsAndAllowsAClaimOnlyAtTheGoal()
		{
			Boot();
			var entry = Add<FeatEntry>(_root.transform);
			entry.titleText = NewText(entry.transform, "title").gameObject.AddComponent<LocalizationController>();
			entry.descText = NewText(entry.transform, "desc").gameObject.AddComponent<LocalizationController>();
			entry.rewardIcon = Wake(Add<Image>(entry.transform));
			entry.rewardAmount = NewText(entry.transform, "amount");
			entry.progressBarAnchor = Wake(Add<RectTransform>(entry.transform, "bar"));
			entry.pips = new[] { Wake(Add<Image>(entry.transform)), Wake(Add<Image>(entry.transform)), Wake(Add<Image>(entry.transform)) };
			entry.claimButton = NewButton(entry.transform);
			entry.rewardPanel = new GameObject("reward");
			entry.completedPanel = new GameObject("completed");
			entry.emptyStarSprite = new Sprite();
			entry.fullStarSprite = new Sprite();
			Wake(entry);
			var feat = new AchievementTemplate { Title = "_FEAT_", Description = "_FEAT_DESC_", Order = 3, Quantity = 10, Reward = new[] { new InventoryItemTemplate("crashCoin", 4) } };
			AchievementTemplate claimed = null;

			// 9 of a goal of 10 fills two of the three pips, and the claim stays off below the
			// goal.
			entry.RefreshData(feat, 9, f => claimed = f);
			Assert.Equal(new[] { entry.fullStarSprite, entry.fullStarSprite, entry.emptyStarSprite }, Array.ConvertAll(entry.pips, p => p.sprite));
			Assert.Equal("4", entry.rewardAmount.text);
			Assert.False(entry.claimButton.interactable);
			// Reaching the goal with no claim callback still leaves the button off.
			entry.RefreshData(feat, 10);
			Assert.False(entry.claimButton.interactable);

			// Past the goal and with a callback, the claim is enabled.
			entry.RefreshData(feat, 12, f => claimed = f);
			Assert.True(entry.claimButton.interactable);
			// One press passes the feat to the callback and turns the button off.
			Click(entry.claimButton);
			Assert.Same(feat, claimed);
			Assert.False(entry.claimButton.interactable);
		}

		// Job 20
		[Fact]
		public void FocusGoesToTheTopScreenAndReturnsWhenItCloses()
		{
			var dispatcher = Boot();
			var results = Add<MissionCompleteView>(_root.transform);
			results.frame = Frame(results);
			results.okButton = NewButton(results.frame.transform, "ok");
			Wake(results);
			var resultsFocus = Add<MissionCompleteFocusManager>(results.frame.transform);
			resultsFocus.missionCompleteView = results;
			Wake(resultsFocus);
			var loading = Add<LoadingView>(_root.transform);
			loading.frame = Frame(loading);
			Wake(loading);
			var loadingFocus = Wake(Add<LoadingFocusManager>(loading.frame.transform));
			int pressed = 0;
			results.okButton.onClick.AddListener(() => pressed++);

			// WillShow alone hands the focus to the results and selects their OK.
			dispatcher.Dispatch(PopupEvent.WillShow, PopupType.MissionComplete);
			Assert.Same(resultsFocus, FocusManager.active);
			Assert.Same(results.okButton.gameObject, FocusManager.selectedGameObject);

			// The spinner over it takes the input and hides the cursor; closing it hands the focus
			// back to the results, on their OK button.
			dispatcher.Dispatch(PopupType.Loading, "work done");
			EngineLoop.Step();
			Assert.Same(loadingFocus, FocusManager.active);
			Assert.False(Cursor.visible);
			// Submit goes to the spinner's focus, not to the results' button, so pressed stays 0.
			FocusManager.Send(new FocusManagerEvent { submitPressed = true });
			Assert.Equal(0, pressed);
			dispatcher.Dispatch("work done");
			EngineLoop.Step();
			Assert.True(Cursor.visible);
			Assert.Same(resultsFocus, FocusManager.active);
			Assert.Same(results.okButton.gameObject, FocusManager.selectedGameObject);
		}

		// The popups that the screens dispatch. Each shows what its content or the
		// player's data holds; its buttons do their part and close it.

		static void ServerUpdate(string player)
		{
			// Feeds the player data service a profile update from GameServer.Fund for this
			// client's token. Each test passes only the fields it needs.
			ServicesManager.playerDataService.HandlePlayerUpdated(new JSON(GameServer.Fund(Network.Instance.clientToken, player)));
		}

		static LocalizationController NewLabel(Transform parent, string name)
		{
			return NewText(parent, name).gameObject.AddComponent<LocalizationController>();
		}

		/// <summary>
		/// Steps once because the popups close one step after the click.
		/// </summary>
		static void ClickAndStep(Button button)
		{
			Click(button);
			EngineLoop.Step();
		}

		/// <summary>
		/// The button closes the popup, and nothing failed on the way.
		/// </summary>
		static void AssertClosesOn(Button button, GameObject frame)
		{
			ClickAndStep(button);
			Assert.False(frame.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void CrossDeviceConfirmationAnswersWithTheButtonPressed()
		{
			var dispatcher = Boot();
			var view = Add<CrossDeviceConfirmationView>(_root.transform);
			view.frame = Frame(view);
			view.titleLabel = NewLabel(view.frame.transform, "title");
			view.messageLabel = NewLabel(view.frame.transform, "message");
			view.confirmButton = NewButton(view.frame.transform, "confirm");
			view.cancelButton = NewButton(view.frame.transform, "cancel");
			Wake(view);
			var answers = new List<bool>();

			// The last two flags differ between the two requests: the first answer comes with
			// cancel hidden, the second with it shown.
			dispatcher.Dispatch(PopupType.CrossDeviceConfirmation, new ConfirmationContent("Title_CrossDeviceConfirm", "Msg_CrossDeviceConfirm", answers.Add, true, false));
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			Assert.Equal("Msg_CrossDeviceConfirm", view.messageLabel.keyCache);
			Assert.False(view.cancelButton.gameObject.activeSelf);
			// Confirm answers true.
			AssertClosesOn(view.confirmButton, view.frame);

			dispatcher.Dispatch(PopupType.CrossDeviceConfirmation, new ConfirmationContent("Title_CrossDeviceConfirm", "Msg_CrossDeviceConfirm", answers.Add, true, true));
			EngineLoop.Step();
			// Cancel answers false. Each answer is recorded once, in order.
			AssertClosesOn(view.cancelButton, view.frame);
			Assert.Equal(new[] { true, false }, answers);
		}

		[Fact]
		public void DroidDetailsShowTheDroidUntilClosed()
		{
			var dispatcher = Boot();
			var view = Add<DroidDetailsView>(_root.transform);
			view.frame = Frame(view);
			view.icon = Wake(Add<Image>(view.frame.transform));
			view.nameText = NewText(view.frame.transform, "name");
			view.levelText = NewText(view.frame.transform, "level");
			view.classLabel = NewLabel(view.frame.transform, "class");
			view.closeButton = NewButton(view.frame.transform, "close");
			Wake(view);

			dispatcher.Dispatch(PopupType.DroidDetails, new DroidDetailsContent(new DroidData { TemplateId = "droid_gunner_01", Level = 3 }));
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			// The name comes from the droid's template and the level from the droid's own data.
			Assert.Equal("Gunner Droid", view.nameText.text);
			Assert.Equal("3", view.levelText.text);
			Assert.Equal("_LABEL_ATTACK_", view.classLabel.keyCache);
			AssertClosesOn(view.closeButton, view.frame);
		}

		[Fact]
		public void UpgradeDetailsShowTheFragmentsCollectedUntilClosed()
		{
			var dispatcher = Boot();
			var view = Add<UpgradeDetailsView>(_root.transform);
			view.frame = Frame(view);
			view.icon = Wake(Add<Image>(view.frame.transform));
			view.nameText = NewText(view.frame.transform, "name");
			view.descriptionText = NewText(view.frame.transform, "description");
			view.fragmentsText = NewText(view.frame.transform, "fragments");
			view.closeButton = NewButton(view.frame.transform, "close");
			Wake(view);
			var armor = ServicesManager.gameDataService.GetUpgradeTemplate("up_armor_1");

			dispatcher.Dispatch(PopupType.UpgradeDetails, new UpgradeDetailsContent(armor, new UpgradeData { TemplateId = armor.Id, Fragments = 5 }));
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			Assert.Equal("Armor", view.nameText.text);
			// Fragments collected over the number the template needs: 5 of 12.
			Assert.Equal("5 / 12", view.fragmentsText.text);
			AssertClosesOn(view.closeButton, view.frame);

			// A droid's unknown upgrade comes without the player's data.
			dispatcher.Dispatch(PopupType.UpgradeDetails, new UpgradeDetailsContent(armor));
			EngineLoop.Step();
			// Without player data the count starts at zero.
			Assert.Equal("0 / 12", view.fragmentsText.text);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void PlayerSearchShowsTheFriendCodeUntilClosed()
		{
			var dispatcher = Boot();
			ServerUpdate("{\"friendCode\":4321}");
			var view = Add<PlayerSearchView>(_root.transform);
			view.frame = Frame(view);
			view.friendCodeText = NewText(view.frame.transform, "code");
			view.closeButton = NewButton(view.frame.transform, "close");
			Wake(view);

			dispatcher.Dispatch(PopupType.PlayerSearch, new PlayerSearchContent());
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			Assert.Equal("4321", view.friendCodeText.text);
			AssertClosesOn(view.closeButton, view.frame);
		}

		[Fact]
		public void RankingPositionShowsThePlayersRanksUntilClosed()
		{
			var dispatcher = Boot();
			ServerUpdate("{\"name\":\"Pilot\"}");
			var view = Add<RankingPositionView>(_root.transform);
			view.frame = Frame(view);
			var header = Add<RankingHeader>(view.frame.transform);
			header.nameText = NewText(header.transform, "name");
			header.offensiveRankText = NewText(header.transform, "off rank");
			header.offensiveScoreText = NewText(header.transform, "off score");
			header.defensiveRankText = NewText(header.transform, "def rank");
			header.defensiveScoreText = NewText(header.transform, "def score");
			view.positionHeader = Wake(header);
			view.closeButton = NewButton(view.frame.transform, "close");
			Wake(view);

			// No leaderboard fetched yet: the player is first with no points.
			dispatcher.Dispatch(PopupType.RankingPosition);
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			Assert.Equal(new[] { "Pilot", "1", "0", "1", "0" }, new[] { header.nameText, header.offensiveRankText, header.offensiveScoreText, header.defensiveRankText, header.defensiveScoreText }.Select(t => t.text));
			AssertClosesOn(view.closeButton, view.frame);
		}

		[Fact]
		public void ShipRepairChargesTheMissingHealthOrShowsWhyNot()
		{
			var dispatcher = Boot();
			ServerUpdate("{\"freeSalvage\":60,\"offensiveShipId\":1,\"inventory\":[{\"id\":1,\"type\":\"Ship\",\"gameData\":\"fighter_01\",\"level\":1,\"tier\":1,\"health\":100}]}");
			var view = Add<ShipRepairView>(_root.transform);
			view.frame = Frame(view);
			view.healthText = NewText(view.frame.transform, "health");
			view.costText = NewText(view.frame.transform, "cost");
			view.repairButton = NewButton(view.frame.transform, "repair");
			view.closeButton = NewButton(view.frame.transform, "close");
			Wake(view);
			var errors = new List<ErrorMessageContent>();
			dispatcher.AddListener(PopupType.ErrorMessage, evt => errors.Add((ErrorMessageContent)evt.data));
			var playerData = ServicesManager.playerDataService;

			// 49 points at 2 salvage each, more than the 60 the player has.
			dispatcher.Dispatch(PopupType.ShipRepair);
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			// The fighter's 149.9 base health shows as 149 at level 1, so the missing health is
			// 149 - 100 = 49.
			Assert.Equal("100 / 149", view.healthText.text);
			Assert.Equal("98", view.costText.text);
			// The repair button closes the popup even when the repair fails. The failure arrives
			// as a single error message carrying the NotEnoughSalvage status.
			AssertClosesOn(view.repairButton, view.frame);
			Assert.Contains(ResponseStatus.NotEnoughSalvage.ToString(), Assert.Single(errors).message);
			Assert.Equal(100, playerData.GetActiveShip().Health);

			// With 120 salvage the 98 can be paid, which leaves 22.
			ServerUpdate("{\"freeSalvage\":120}");
			dispatcher.Dispatch(PopupType.ShipRepair);
			EngineLoop.Step();
			ClickAndStep(view.repairButton);
			Assert.Equal(149, playerData.GetActiveShip().Health);
			Assert.Equal(22, playerData.GetTotalSalvage());
			// The successful repair adds no second error.
			Assert.Single(errors);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ShipStatsShowTheLevelledStatsUntilClosed()
		{
			var dispatcher = Boot();
			ServerUpdate("{\"offensiveShipId\":1,\"inventory\":[{\"id\":1,\"type\":\"Ship\",\"gameData\":\"fighter_01\",\"level\":2,\"tier\":1,\"health\":150}]}");
			// The ships site with its buttons, woken once the ship is known.
			var site = Add<ShipsView>(_root.transform);
			site.repairButton = NewButton(site.transform, "repair");
			site.statsButton = NewButton(site.transform, "stats");
			site.testButton = NewButton(site.transform, "test");
			// The site is woken only after the profile update, so its ship is known by then.
			Wake(site);
			var view = Add<ShipStatsView>(_root.transform);
			view.frame = Frame(view);
			view.nameText = NewText(view.frame.transform, "name");
			view.levelText = NewText(view.frame.transform, "level");
			view.healthText = NewText(view.frame.transform, "health");
			view.shieldText = NewText(view.frame.transform, "shield");
			view.primaryDamageText = NewText(view.frame.transform, "primary");
			view.secondaryDamageText = NewText(view.frame.transform, "secondary");
			view.closeButton = NewButton(view.frame.transform, "close");
			Wake(view);

			// Level 2 adds 10 health, 5 shield and 2 primary damage to the fighter's 149.9, 50, 10 and 20.
			ClickAndStep(site.statsButton);
			Assert.True(view.frame.activeSelf);
			// 149.9 + 10 shows as 160, 50 + 5 as 55 and 10 + 2 as 12, while secondary damage stays
			// at 20.
			Assert.Equal(new[] { "Fighter", "2", "160", "55", "12", "20" }, new[] { view.nameText, view.levelText, view.healthText, view.shieldText, view.primaryDamageText, view.secondaryDamageText }.Select(t => t.text));
			AssertClosesOn(view.closeButton, view.frame);
		}
	}
}
