using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WyrmTale;
using Xunit;

namespace Zennolia.Tests
{
	public class MissionTests
	{
		class ServicesManagerStatics : ServicesManager
		{
			public static void Clear()
			{
				servicesDidStart = false;
			}
		}

		/// <summary>
		/// A fighter (id 1) with loadout droids [5, 0, 9], where droid 0 is an empty slot; consumable 7
		/// is a health bolt-on, 8 a damage boost.
		/// </summary>
		const string kProfile = "{\"exp\":0,\"level\":1,\"offensiveShipId\":1,\"inventory\":[" +
			"{\"id\":1,\"type\":\"Ship\",\"gameData\":\"fighter_01\",\"level\":1,\"exp\":0,\"tier\":1,\"health\":150,\"offensiveLoadouts\":[{\"shipId\":1,\"droidIds\":[5,0,9]}]}," +
			"{\"id\":5,\"type\":\"Droid\",\"gameData\":\"droid_attack_01\"},{\"id\":9,\"type\":\"Droid\",\"gameData\":\"droid_attack_01\"}," +
			"{\"id\":7,\"type\":\"Consumable\",\"gameData\":\"bolton_health\",\"amount\":1},{\"id\":8,\"type\":\"Consumable\",\"gameData\":\"boost_damage\",\"amount\":1}]}";

		/// <summary>
		/// Story level of the dungeon template HulkRun: kill one Bug, then warp out.
		/// </summary>
		const string kLevel = "{\"id\":\"HulkRun\",\"expReward\":50,\"mission\":{\"objectives\":[{\"action\":\"Kill\",\"target\":\"Bug\",\"quantity\":1}],\"warp\":{\"action\":\"Warp\",\"quantity\":1}}}";

		static GameObject _root;
		static IEventDispatcher _dispatcher;
		static IPlayerDataService _playerData;

		/// <summary>
		/// The first scene: the root context booted with its services, the player's profile on the
		/// server, the level in the game data, the results popup's view, and the player's ship prefab
		/// on the level director.
		/// </summary>
		static MissionCompleteView Boot()
		{
			EngineLoop.Reset();
			// The scene's camera rig, which the engines of the level's bugs roll against.
			Units.CameraRig();
			ServicesManagerStatics.Clear();
			// The commands of earlier tests' missions never leave the player's initialisation event.
			typeof(PlayerEntity).GetField("onWillInitializeEntity", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			_root = new GameObject("RootContextView", typeof(RootContextView));
			Assert.True(EngineLoop.RunUntil(() => ServicesManager.servicesDidStart, 300));
			EngineLoop.Step();
			_dispatcher = RootContextView.rootContext.dispatcher;
			// The catalogue's prefabs are fetched again after the engine reset of an earlier test.
			foreach (DungeonGenerator.ObstacleAsset asset in DungeonGenerator.DungeonAssetLibrary.obstacleAssets.Values)
			{
				AssetBundleManager.GetAsset(asset);
			}
			_playerData = RootContextView.rootContext.injectionBinder.GetInstance<IPlayerDataService>();
			Network.Instance.Post("update", new JSON { {"player", new JSON(kProfile)} }, (ok, response) => _playerData.HandlePlayerUpdated(response));
			RootContextView.rootContext.injectionBinder.GetInstance<IGameDataService>().GetLevels().Add((LevelData)new JSON(kLevel));

			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject ship = new GameObject("PlayerShip");
			ship.transform.parent = prefabs.transform;
			PlayerEntity entity = ship.AddComponent<PlayerEntity>();
			entity.DataLookupKey = "PlayerFighter";
			for (int i = 0; i < entity.moduleDefs.Length; i++) entity.moduleDefs[i] = new Entity.ModuleDefinition();
			GameObject body = new GameObject("Body", typeof(BodyModule));
			body.transform.parent = prefabs.transform;
			body.GetComponent<BodyModule>().model = new GameObject("Model");
			body.GetComponent<BodyModule>().model.transform.parent = body.transform;
			GameObject damage = new GameObject("Damage", typeof(DamageModule));
			damage.transform.parent = prefabs.transform;
			entity.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			entity.moduleDefs[(int)Entity.ModuleType.Damage].prefab = damage;
			LevelDirector.Instance.playerPrefab = ship;

			var view = Add<MissionCompleteView>(_root.transform);
			view.frame = Add<RectTransform>(view.transform, "frame").gameObject;
			view.successBackground = Add<RectTransform>(view.frame.transform, "success").gameObject;
			view.expertSuccessBackground = Add<RectTransform>(view.frame.transform, "expert").gameObject;
			view.failureBackground = Add<RectTransform>(view.frame.transform, "failure").gameObject;
			view.okButton = Wake(Add<Button>(view.frame.transform, "ok"));
			view.clearTimeText = Wake(Add<TextMeshProUGUI>(view.frame.transform, "time"));
			view.playerExpAnchor = Wake(Add<RectTransform>(view.frame.transform, "player bar"));
			view.playerExpText = Wake(Add<TextMeshProUGUI>(view.frame.transform, "player exp"));
			view.playerLevelText = Wake(Add<TextMeshProUGUI>(view.frame.transform, "player level"));
			view.shipExpAnchor = Wake(Add<RectTransform>(view.frame.transform, "ship bar"));
			view.shipIconAnchor = Wake(Add<RectTransform>(view.frame.transform, "ship icon"));
			view.shipExpText = Wake(Add<TextMeshProUGUI>(view.frame.transform, "ship exp"));
			view.salvageText = Wake(Add<TextMeshProUGUI>(view.frame.transform, "salvage"));
			view.crystalRoot = Add<RectTransform>(view.frame.transform, "crystal").gameObject;
			view.crystalIcon = Wake(Add<Image>(view.crystalRoot.transform));
			view.crystalLost = Add<RectTransform>(view.crystalRoot.transform, "lost").gameObject;
			view.frame.SetActive(true);
			return Wake(view);
		}

		static T Add<T>(Transform parent, string name = null) where T : Component
		{
			var go = new GameObject(name ?? typeof(T).Name);
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			return go.AddComponent<T>();
		}

		static T Wake<T>(T component) where T : Component
		{
			component.gameObject.SetActive(true);
			return component;
		}

		/// <summary>
		/// Dispatches the mission as the game does and runs until it is live: the curtain closed,
		/// the story-mission site, the level built with the player's ship, the start on the server,
		/// and the curtain open again.
		/// </summary>
		static PlayerEntity Play(long[] consumables)
		{
			_dispatcher.Dispatch(ShellEvent.PlayMission, new PlayMissionContext("HulkRun", consumables));
			Assert.True(EngineLoop.RunUntil(() => MissionManager.Instance.activeMission != null, 600));
			return Object.FindObjectOfType<PlayerEntity>();
		}

		static long ServerShipHealth()
		{
			long health = -1;
			Network.Instance.Post("login", new JSON(), (ok, response) => health = response.ToJSON("player").ToArray<JSON>("inventory").First(item => item.ToString("type") == "Ship" && item.ToLong("id") == 1).ToLong("health"));
			return health;
		}

		[Fact]
		public void StoryMissionPlaysFromTheDispatchToTheResultsPopup()
		{
			MissionCompleteView view = Boot();
			var curtain = new List<CurtainDoorsState>();
			var sites = new List<SiteType>();
			MissionCompleteContent content = null;
			_dispatcher.AddListener(ZennoliaEvent.CurtainDidChange, evt => { if (evt.data is CurtainDoorsState) curtain.Add((CurtainDoorsState)evt.data); });
			_dispatcher.AddListener(SiteEvent.Ready, evt => sites.Add((SiteType)evt.data));
			_dispatcher.AddListener(ShellEvent.MissionComplete, evt => content = (MissionCompleteContent)evt.data);

			PlayerEntity player = Play(new long[] { 7, 8 });

			Assert.Equal(new[] { CurtainDoorsState.Closing, CurtainDoorsState.Closed, CurtainDoorsState.Opening, CurtainDoorsState.Open }, curtain);
			Assert.Equal(new[] { SiteType.StoryMission }, sites);
			Assert.NotNull(GameObject.Find("ValrinixManager"));
			Assert.Equal(MusicEnvironment.Hulk, ((MusicService)RootContextView.rootContext.injectionBinder.GetInstance<IMusicService>()).environment);
			Assert.Equal(new long[] { 5, 9 }, System.Array.ConvertAll(player.droidPortraits, droid => droid.Id));
			// The fighter's max health with the bolt-on's 30; the health the server starts the ship with.
			Assert.Equal(180f, player.damage.maximumHealth);
			Assert.Equal(150f, player.damage.currentEffectiveHealth);
			Assert.Equal(1, _playerData.GetAchievementStat(AchievementStatKeys.BoltonsUsed));
			// The ship's modifiers come before the consumables'.
			var modifiers = (List<EntityStatModifier>)typeof(ModifiedStatTable).GetField("_modifiers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player.statTable);
			var expected = _playerData.GetShipStatModifiers(_playerData.GetActiveShip()).Concat(new[] { new EntityStatModifier("maxHealth", 30f), new EntityStatModifier("primaryDamage", 5f) });
			Assert.Equal(expected.Select(m => m.statKey + m.value), modifiers.Select(m => m.statKey + m.value));
			Mission mission = MissionManager.Instance.activeMission;
			Assert.Equal(Mission.ObjectiveActionType.Kill, mission.objectives[0].data.actionType);
			Assert.Equal(Mission.ObjectiveActionType.Warp, mission.objectives[1].data.actionType);

			player.damage.SetCurHealth(42.5f);
			GameObject bug = new GameObject("Bug(Clone)");
			bug.SetActive(false);
			MissionManager.Instance.missionStats.RegisterKill(bug.AddComponent<Entity>(), null);
			EngineLoop.Run(120);
			Assert.True(mission.objectives[0].isCompleted);
			Assert.Same(mission, MissionManager.Instance.activeMission);
			// The warp beacon's countdown ends as CountdownContextTrigger ends it.
			MissionManager.Instance._isMissionCompleteWarpedOut = true;
			EngineLoop.Step();
			Assert.Null(MissionManager.Instance.activeMission);

			Assert.True(content.wasSuccessful);
			Assert.Equal(50, content.playerExpGained);
			Assert.Equal(new long[] { 7, 8 }, content.consumableIds);
			// 42.5 is rounded half away from zero.
			Assert.Equal(43, ServerShipHealth());
			Assert.Equal(1, _playerData.GetAchievementStat(AchievementStatKeys.MissionsCompleted));
			Assert.True(EngineLoop.RunUntil(() => view.playerExpText.text == "50", 600));
			Assert.True(view.successBackground.activeSelf);
			Assert.False(view.failureBackground.activeSelf);
			Assert.Equal("50", view.shipExpText.text);
		}

		[Fact]
		public void MissionFailsWhenThePlayerDiesFirst()
		{
			MissionCompleteView view = Boot();
			MissionCompleteContent content = null;
			_dispatcher.AddListener(ShellEvent.MissionFail, evt => content = (MissionCompleteContent)evt.data);
			PlayerEntity player = Play(new long[0]);

			Object.Destroy(player.gameObject);
			EngineLoop.Run(3);

			Assert.False(content.wasSuccessful);
			Assert.Equal(0, content.playerExpGained);
			Assert.Equal(0, ServerShipHealth());
			Assert.Equal(0, _playerData.GetAchievementStat(AchievementStatKeys.BoltonsUsed));
			Assert.Equal(0, _playerData.GetAchievementStat(AchievementStatKeys.MissionsCompleted));
			Assert.True(EngineLoop.RunUntil(() => view.failureBackground.activeSelf, 60));
		}
	}
}
