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
		/// A level-2 player (100 xp, 400 salvage) with a level-2 fighter (id 1, 120 xp) with loadout
		/// droids [5, 0, 9], where droid 0 is an empty slot; consumable 7 is a stack of two health
		/// bolt-ons, 8 a damage boost.
		/// </summary>
		const string kProfile = "{\"exp\":100,\"level\":2,\"freeSalvage\":400,\"offensiveShipId\":1,\"inventory\":[" +
			"{\"id\":1,\"type\":\"Ship\",\"gameData\":\"fighter_01\",\"level\":2,\"exp\":120,\"tier\":1,\"health\":150,\"offensiveLoadouts\":[{\"shipId\":1,\"droidIds\":[5,0,9]}]}," +
			"{\"id\":5,\"type\":\"Droid\",\"gameData\":\"droid_attack_01\"},{\"id\":9,\"type\":\"Droid\",\"gameData\":\"droid_attack_01\"}," +
			"{\"id\":7,\"type\":\"Consumable\",\"gameData\":\"bolton_health\",\"amount\":2},{\"id\":8,\"type\":\"Consumable\",\"gameData\":\"boost_damage\",\"amount\":1}]}";

		static GameObject _root;
		static IEventDispatcher _dispatcher;
		static IPlayerDataService _playerData;

		/// <summary>
		/// The first scene: the root context booted with its services, the player's profile on the
		/// server, the results popup's view, and the player's ship prefab on the level director.
		/// </summary>
		static MissionCompleteView Boot()
		{
			EngineLoop.Reset();
			// The scene's camera rig, which the engines of the level's bugs roll against.
			Units.CameraRig();
			ServicesManagerStatics.Clear();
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
			_playerData.HandlePlayerUpdated(new JSON(GameServer.Fund(Network.Instance.clientToken, kProfile)));

			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject ship = new GameObject("PlayerShip");
			ship.transform.parent = prefabs.transform;
			PlayerEntity entity = ship.AddComponent<PlayerEntity>();
			entity.DataLookupKey = "PlayerFighter";
			ship.AddComponent<CYGameInterface>().Faction = CYTagsManager.PlayerFaction;
			ship.AddComponent<TagsComponent>().Faction = Faction.Id.Imperial;
			ship.AddComponent<Rigidbody>().useGravity = false;
			for (int i = 0; i < entity.moduleDefs.Length; i++) entity.moduleDefs[i] = new Entity.ModuleDefinition();
			GameObject body = new GameObject("Body", typeof(BodyModule));
			body.transform.parent = prefabs.transform;
			body.GetComponent<BodyModule>().model = new GameObject("Model");
			body.GetComponent<BodyModule>().model.transform.parent = body.transform;
			GameObject hull = new GameObject("Hull", typeof(BoxCollider), typeof(DamageCollider), typeof(EntityTriggerCollider));
			hull.transform.parent = body.transform;
			hull.AddComponent<Socket>().inputType = Socket.InputType.DamageCollider | Socket.InputType.Collider;
			GameObject damage = new GameObject("Damage", typeof(DamageModule), typeof(UnitDeathBase));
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
		static PlayerEntity Play(string levelId, long[] consumables)
		{
			_dispatcher.Dispatch(ShellEvent.PlayMission, new PlayMissionContext(levelId, consumables));
			Assert.True(EngineLoop.RunUntil(() => MissionManager.Instance.activeMission != null, 600));
			return Object.FindObjectOfType<PlayerEntity>();
		}

		/// <summary>
		/// The player's profile as the server holds it.
		/// </summary>
		static JSON ServerPlayer()
		{
			JSON player = null;
			Network.Instance.Post("login", new JSON(), (ok, response) => player = response.ToJSON("player"));
			return player;
		}

		static JSON ServerItem(long id)
		{
			return ServerPlayer().ToArray<JSON>("inventory").FirstOrDefault(item => item.ToLong("id") == id);
		}

		static List<string> Modifiers(PlayerEntity player)
		{
			var modifiers = (List<EntityStatModifier>)typeof(ModifiedStatTable).GetField("_modifiers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player.statTable);
			return modifiers.Select(m => m.statKey + m.value).ToList();
		}

		[Fact]
		public void StoryMissionsOneAfterAnotherEachReportOnlyThemselves()
		{
			MissionCompleteView view = Boot();
			var curtain = new List<CurtainDoorsState>();
			var sites = new List<SiteType>();
			var results = new List<MissionCompleteContent>();
			_dispatcher.AddListener(ZennoliaEvent.CurtainDidChange, evt => { if (evt.data is CurtainDoorsState) curtain.Add((CurtainDoorsState)evt.data); });
			_dispatcher.AddListener(SiteEvent.Ready, evt => sites.Add((SiteType)evt.data));
			_dispatcher.AddListener(ShellEvent.MissionComplete, evt => results.Add((MissionCompleteContent)evt.data));
			_dispatcher.AddListener(ShellEvent.MissionFail, evt => results.Add((MissionCompleteContent)evt.data));

			// E1M1 with a bolt-on and the boost, lost: the pilot is shot dead.
			PlayerEntity player = Play("E1M1", new long[] { 7, 8 });

			Assert.Equal(new[] { CurtainDoorsState.Closing, CurtainDoorsState.Closed, CurtainDoorsState.Opening, CurtainDoorsState.Open }, curtain);
			Assert.Equal(new[] { SiteType.StoryMission }, sites);
			Assert.NotNull(GameObject.Find("ValrinixManager"));
			Assert.Equal(MusicEnvironment.Hulk, ((MusicService)RootContextView.rootContext.injectionBinder.GetInstance<IMusicService>()).environment);
			Assert.Equal(new long[] { 5, 9 }, System.Array.ConvertAll(player.droidPortraits, droid => droid.Id));
			// The level-2 fighter's max health with the bolt-on's 30; the health the server starts the
			// ship with.
			Assert.Equal(190f, player.damage.maximumHealth);
			Assert.Equal(150f, player.damage.currentEffectiveHealth);
			Assert.Equal(1, _playerData.GetAchievementStat(AchievementStatKeys.BoltonsUsed));
			// The ship's modifiers come before the consumables'.
			List<string> shipModifiers = _playerData.GetShipStatModifiers(_playerData.GetActiveShip()).Select(m => m.statKey + m.value).ToList();
			Assert.Equal(shipModifiers.Concat(new[] { "maxHealth30", "primaryDamage5" }), Modifiers(player));
			// One bolt-on of the two and the boost are spent, on the server and on the client.
			Assert.Equal(1, ServerItem(7).ToLong("amount"));
			Assert.Null(ServerItem(8));
			Assert.Equal(1, _playerData.GetConsumable(7).Quantity);
			Assert.Null(_playerData.GetConsumable(8));

			// The pilot flies up ahead of a squad the level spawned: its ships take the pilot for their
			// target and shoot it dead with their own guns. The contacts are the fight's alone: the
			// level's bugs would hunt the pilot into the squad's fire, and their deaths count for the
			// mission.
			ShipAIBase scout = Object.FindObjectOfType<ShipAIBase>();
			Entity[] fight = scout.Squad.GetComponentsInChildren<Entity>().Append(player).ToArray();
			player.transform.position = scout.transform.position + new Vector3(0f, 0f, 10f);
			Assert.True(Units.RunUntilTouching(() => scout.Squad.Target == player.transform, 600, fight));
			Assert.True(Units.RunUntilTouching(() => !player, 1800, fight));
			Assert.Contains(Object.FindObjectsOfType<ProjectileWeaponModule>(), gun => gun.shotsFired > 0);
			EngineLoop.Run(3);

			MissionCompleteContent lost = Assert.Single(results);
			Assert.False(lost.wasSuccessful);
			Assert.Equal("E1M1", lost.levelId);
			Assert.Equal(0, lost.playerExpGained);
			Assert.Equal(0, ServerItem(1).ToLong("health"));
			Assert.Equal(0, _playerData.GetActiveShip().Health);
			Assert.Equal(MissionState.Defeated, _playerData.GetMissionState("E1M1"));
			Assert.Equal(0, _playerData.GetAchievementStat(AchievementStatKeys.MissionsCompleted));
			Assert.True(EngineLoop.RunUntil(() => view.failureBackground.activeSelf, 60));
			// OK, pressed until the tally lets it close, goes to the mission map; the level goes down.
			Assert.True(EngineLoop.RunUntil(() => { view.okButton.onClick.Invoke(); return !view.frame.activeSelf; }, 600));
			EngineLoop.Step();
			Assert.Equal(SiteType.MissionMap, sites.Last());
			Assert.Null(GameObject.Find("Level E1M1"));
			Assert.Null(GameObject.Find("Mission"));
			Assert.Null(Object.FindObjectOfType<PlayerEntity>());

			// Repaired, the fighter flies E1M2 with no consumables and wins it: five of its Bugs
			// killed, then the warp out.
			bool repaired = false;
			_playerData.RepairShipRequest(1, true, (full, change) => repaired = full, null);
			Assert.True(repaired);
			results.Clear();
			player = Play("E1M2", new long[0]);

			// No bolt-on of the lost mission; the repaired health the server starts the ship with.
			Assert.Equal(160f, player.damage.maximumHealth);
			Assert.Equal(ServerItem(1).ToLong("health"), player.damage.currentEffectiveHealth);
			Assert.Equal(shipModifiers, Modifiers(player));
			Mission mission = MissionManager.Instance.activeMission;
			Assert.Equal(Mission.ObjectiveActionType.Kill, mission.objectives[0].data.actionType);
			Assert.Equal(Mission.ObjectiveActionType.Warp, mission.objectives[1].data.actionType);
			// Five of the level's bugs shot dead; their brains stop with them.
			foreach (Entity bug in Object.FindObjectsOfType<Entity>().Where(e => e.name == "Bug(Clone)").Take(5))
			{
				bug.damage.DealDamage(Units.Hit(1, 1000f, DamageTypes.Laser));
			}
			EngineLoop.Run(120);
			Assert.True(mission.objectives[0].isCompleted);
			Assert.Same(mission, MissionManager.Instance.activeMission);
			// The warp beacon's countdown ends as CountdownContextTrigger ends it.
			MissionManager.Instance._isMissionCompleteWarpedOut = true;
			EngineLoop.Step();
			Assert.Null(MissionManager.Instance.activeMission);

			MissionCompleteContent won = Assert.Single(results);
			Assert.True(won.wasSuccessful);
			Assert.Equal("E1M2", won.levelId);
			Assert.Equal(120, won.playerExpGained);
			Assert.Equal(120, won.shipExpGained);
			Assert.True(EngineLoop.RunUntil(() => view.playerExpText.text == "120", 600));
			Assert.True(view.successBackground.activeSelf);
			Assert.False(view.failureBackground.activeSelf);
			Assert.Equal("120", view.shipExpText.text);
			Assert.Equal(220, _playerData.GetPlayerData().Xp);
			Assert.Equal(240, _playerData.GetActiveShip().Xp);
			Assert.Equal(220, ServerPlayer().ToLong("exp"));
			Assert.Equal(240, ServerItem(1).ToLong("exp"));
			Assert.Equal(MissionState.Completed, _playerData.GetMissionState("E1M2"));
			Assert.Equal(1, _playerData.GetAchievementStat(AchievementStatKeys.MissionsCompleted));
			Assert.Equal(1, _playerData.GetAchievementStat(AchievementStatKeys.BoltonsUsed));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void LaunchWithTheLastBoltOnOfAStackCountsIt()
		{
			Boot();
			_playerData.HandlePlayerUpdated(new JSON(GameServer.Fund(Network.Instance.clientToken, "{\"inventory\":[{\"id\":7,\"type\":\"Consumable\",\"gameData\":\"bolton_health\",\"amount\":1}]}")));
			long boltonsUsed = _playerData.GetAchievementStat(AchievementStatKeys.BoltonsUsed);

			Play("E1M1", new long[] { 7 });

			Assert.Equal(boltonsUsed + 1, _playerData.GetAchievementStat(AchievementStatKeys.BoltonsUsed));
			Assert.Null(_playerData.GetConsumable(7));
			Assert.Null(ServerItem(7));
		}

		[Fact]
		public void ABuiltLevelsSquadsPatrolAndShootThePilotAndItsBugsHuntIt()
		{
			Boot();
			Level built = null;
			_dispatcher.AddListener(LevelEvent.FinishedBuilding, evt => built = (Level)evt.data);
			RootContextView.rootContext.injectionBinder.GetInstance<ILevelDirectorService>().BuildLevel(new LevelData { id = "HulkRun" });
			Assert.True(EngineLoop.RunUntil(() => built != null, 100));
			PlayerEntity player = Object.FindObjectOfType<PlayerEntity>();
			CYSoldierSquad squad = Object.FindObjectsOfType<CYSoldierSquad>().Single(s => s.PatrolWayPoint != null);
			Entity[] ships = squad.GetComponentsInChildren<Entity>();
			Entity bug = Object.FindObjectsOfType<Entity>().First(e => e.name == "Bug(Clone)");

			// The patrol flies on toward its path's next waypoint.
			Vector3 next = squad.PatrolWayPoint.Forward[0].transform.position;
			float toNext = Vector3.Distance(ships[0].transform.position, next);
			EngineLoop.Run(60);
			Assert.Equal(ShipAIBase.ActionEnum.patrol, ships[0].GetComponentInChildren<ShipAIBase>().CurrentAction);
			Assert.True(Vector3.Distance(ships[0].transform.position, next) < toNext - 1f);

			// A bug whose sensor field the pilot enters, 15 units to its side, flies toward it (the
			// bug's contacts alone, so that no squad takes up the fight yet).
			player.transform.position = bug.transform.position + bug.transform.right * 15f;
			Assert.True(Units.RunUntilTouching(() => Vector3.Distance(bug.transform.position, player.transform.position) < 10f, 90, bug, player));

			// Ahead of the patrol, with the fight's contacts alone, the pilot is its target within
			// seconds; its shots hurt the pilot and no ship of the squad.
			Entity[] fight = ships.Append(player).ToArray();
			float health = player.damage.currentEffectiveHealth;
			player.transform.position = ships[0].transform.position + new Vector3(0f, 0f, 10f);
			Assert.True(Units.RunUntilTouching(() => squad.Target == player.transform, 300, fight));
			Assert.True(Units.RunUntilTouching(() => player.damage.currentEffectiveHealth <= health - 20f, 180, fight));
			Assert.All(ships, ship => Assert.Equal(ship.damage.maximumHealth, ship.damage.currentEffectiveHealth));

			// The pilot's shot hurts a ship of the squad.
			DamageInfo shot = Units.Hit(1, 10f, DamageTypes.Laser);
			shot._damageDealingObject = player.gameObject;
			shot._damageDealingEntity = player;
			ships[1].damage.DealDamage(shot);
			EngineLoop.Step();
			Assert.True(ships[1].damage.currentEffectiveHealth < ships[1].damage.maximumHealth);
			Assert.Empty(EngineLoop.exceptions);
		}
	}
}
