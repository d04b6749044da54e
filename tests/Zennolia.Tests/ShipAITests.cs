using UnityEngine;
using Xunit;

namespace Zennolia.Tests
{
	public class ShipAITests
	{
		private static GameObject _prefabs;

		private static void Setup(string stats = "\"maxHealth\":100")
		{
			Units.Setup(stats);
			Random.InitState(7);
			CYSoldierSquad.LevelOver();
			CYTraceManager.Lines.Clear();
			CYTraceManager.Tracing = true;
			CYTraceManager.TraceLevel = 1;
			_prefabs = new GameObject("Prefabs");
			_prefabs.SetActive(false);
		}

		private static CYSoldierSquad Squad(string name, Vector3 position)
		{
			GameObject prefab = new GameObject(name + "Prefab");
			prefab.transform.parent = _prefabs.transform;
			prefab.AddComponent<CYSoldierSquad>();
			prefab.AddComponent<CYPathFinder>();
			GameObject go = new GameObject(name);
			go.transform.position = position;
			CYSoldierSquad squad = go.AddComponent<CYSoldierSquad>();
			squad.SquadPrefab = prefab;
			go.AddComponent<CYPathFinder>();
			return squad;
		}

		/// <summary>
		/// A ship placed in the scene: an entity holding its body, its AI brain (the ship AI and its
		/// game interface) and its sensors as child modules, started by the frame loop; with an engine
		/// its mobility is an AI engine that the game interface steers.
		/// </summary>
		private static ShipAIBase Ship(CYSoldierSquad squad, string name, Vector3 position, int rank = 0, int faction = 0, bool engine = false)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			go.transform.parent = squad.transform;
			go.transform.position = position;
			Entity entity = go.AddComponent<Entity>();
			entity.DataLookupKey = "TestUnit";
			entity.isStatic = true;
			for (int i = 0; i < entity.moduleDefs.Length; i++) entity.moduleDefs[i] = new Entity.ModuleDefinition();
			GameObject body = Module(entity, Entity.ModuleType.Body, Units.Body());
			Units.Socket(body, "Eye", Socket.InputType.PrimarySensorField).GetComponent<BoxCollider>().enabled = false;
			GameObject sensors = Module(entity, Entity.ModuleType.Sensors, Units.Prefab<AISensorsModule>("Sensors"));
			sensors.GetComponent<AISensorsModule>().heatGainCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			sensors.AddComponent<SphereCollider>().isTrigger = true;
			sensors.AddComponent<TriggerCollisionRootHandler>();
			sensors.layer = LayerMask.NameToLayer("Ignore Raycast");
			GameObject brain = Module(entity, Entity.ModuleType.Brain, Units.Prefab<AIBrain>("Brain"));
			brain.layer = LayerMask.NameToLayer("Enemies");
			// The sensors look past their own field and the ships' hulls.
			sensors.GetComponent<AISensorsModule>().sightMask = ~((1 << sensors.layer) | (1 << brain.layer));
			brain.AddComponent<BoxCollider>();
			brain.AddComponent<CYGameInterface>().Faction = faction;
			brain.AddComponent<CYMover>();
			brain.AddComponent<CYLineOfSight>();
			ShipAIBase ship = brain.AddComponent<ShipAIBase>();
			ship.Rank = rank;
			if (engine)
			{
				AIShipEngineModule mobility = Module(entity, Entity.ModuleType.Mobility, Units.Prefab<AIShipEngineModule>("Engine")).GetComponent<AIShipEngineModule>();
				mobility._StrafeImpactCurve = mobility.thrustRumbleCurve = mobility.explicitRollCurve = mobility.rollSpeedCurve = mobility.rollSpeedDampenCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
				go.AddComponent<Rigidbody>().useGravity = false;
			}
			go.SetActive(true);
			return ship;
		}

		private static GameObject Module(Entity entity, Entity.ModuleType type, GameObject module)
		{
			module.transform.parent = entity.transform;
			module.transform.localPosition = Vector3.zero;
			entity.moduleDefs[(int)type].instance = module.GetComponent<Module>();
			return module;
		}

		private static GameObject Player(Vector3 position, string name = "Player1")
		{
			GameObject player = new GameObject(name);
			player.transform.position = position;
			player.AddComponent<BoxCollider>();
			CYGameInterface cy = player.AddComponent<CYGameInterface>();
			cy.Faction = 1;
			cy.Health = cy.MaxHealth = 1000f;
			CYTagsManager.SetTag(player, "player");
			return player;
		}

		/// <summary>
		/// An enemy ship that a ship's sensors see: its trigger touches their sensor field.
		/// </summary>
		private static GameObject Sighted(ShipAIBase ship, Vector3 position)
		{
			Entity intruder = Units.Fighter(position);
			intruder.name = "Intruder";
			CYGameInterface cy = intruder.gameObject.AddComponent<CYGameInterface>();
			cy.Faction = 1;
			cy.Health = cy.MaxHealth = 1e6f;
			CYTagsManager.SetTag(intruder.gameObject, "player");
			Units.Sees(ship.GetComponent<AIBrain>().entity, intruder);
			return intruder.gameObject;
		}

		private static CYWayPoint WayPoint(string name, Vector3 position)
		{
			GameObject go = new GameObject(name);
			go.transform.position = position;
			return go.AddComponent<CYWayPoint>();
		}

		private static bool Comm(string comm)
		{
			return CYTraceManager.Lines.Exists(l => l.Contains("COMM " + comm + " "));
		}

		[Fact]
		public void SquadPatrolsFindsAttacksAndReports()
		{
			Setup();
			CYWayPoint a = WayPoint("A", new Vector3(0f, 0f, 0f)), b = WayPoint("B", new Vector3(0f, 0f, 30f));
			a.Forward = new[] { b };
			b.Backward = new[] { a };
			CYSoldierSquad home = Squad("Home", new Vector3(0f, 0f, -200f));
			ShipAIBase commander = Ship(home, "Commander", new Vector3(0f, 0f, -200f));
			CYTagsManager.SetTag(commander.gameObject, "ReportToMe");
			CYSoldierSquad alpha = Squad("Alpha", new Vector3(0f, 0f, -10f));
			alpha.PatrolWayPoint = a;
			ShipAIBase leader = Ship(alpha, "Leader", new Vector3(-3f, 0f, -10f));
			ShipAIBase scout = Ship(alpha, "Scout", new Vector3(3f, 0f, -10f), 1);
			scout.ReportsTarget = true;
			GameObject player = Player(new Vector3(0f, 0f, 120f));

			EngineLoop.Run(120);
			Assert.Empty(EngineLoop.exceptions);
			Assert.Equal(ShipAIBase.ActionEnum.patrol, leader.CurrentAction);
			Assert.Equal(ShipAIBase.ActionEnum.patrol, scout.CurrentAction);
			Assert.True(leader.transform.position.z > -9f);

			alpha.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.known);
			Assert.True(EngineLoop.RunUntil(() => leader.CurrentAction == ShipAIBase.ActionEnum.search, 60));
			Assert.True(EngineLoop.RunUntil(() => leader.TargetStatus == ShipAIBase.TargetStatusEnum.clear, 1200));
			Assert.True(EngineLoop.RunUntil(() => scout.Squad != alpha, 30));
			Assert.True(scout.Squad.SquadIsReporting);
			Assert.True(EngineLoop.RunUntil(() => leader.CurrentAction == ShipAIBase.ActionEnum.attack, 60));
			Assert.True(EngineLoop.RunUntil(() => player.GetComponent<CYGameInterface>().Health < 1000f, 1200));
			Assert.True(EngineLoop.RunUntil(() => scout.Squad == home, 3000));
			Assert.Equal(player.transform, home.Target);
			Assert.True(Comm("ReportingTarget"));
			Assert.True(Comm("AcknowledgeNewTargetReport"));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AShipWithAnEngineMovesItsEntityNotItsBrain()
		{
			Setup("\"maxHealth\":100,\"engineAcceleration\":40,\"engineMaxSpeed\":20,\"engineBoostSpeed\":40,\"rotationSpeed\":360");
			// The engine rolls the ship against the game camera.
			Units.CameraRig();
			CYWayPoint a = WayPoint("A", new Vector3(0f, 0f, 0f)), b = WayPoint("B", new Vector3(0f, 0f, 30f));
			a.Forward = new[] { b };
			b.Backward = new[] { a };
			CYSoldierSquad alpha = Squad("Alpha", new Vector3(0f, 0f, -10f));
			alpha.PatrolWayPoint = a;
			ShipAIBase ship = Ship(alpha, "Leader", new Vector3(0f, 0f, -10f), engine: true);
			Transform entity = ship.transform.parent;

			EngineLoop.Run(120);
			Assert.Equal(ShipAIBase.ActionEnum.patrol, ship.CurrentAction);
			Assert.True(entity.position.z > -9f);
			Assert.Equal(Vector3.zero, ship.transform.localPosition);
			Assert.True(ship.GetComponent<CYGameInterface>().MyVelocity.magnitude > 0f);
			Assert.Empty(EngineLoop.exceptions);
		}
			[Fact]
		public void ShipDataLoadsManeuversAndDodgesWhenAShipJoins()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			Ship(squad, "Fighter", Vector3.zero).ShipData = "fighter";
			EngineLoop.Step();
			Maneuver dodge = Maneuver.Find("dodge");
			Assert.Equal(2, dodge.Steps);
			Assert.Equal(new[] { 1f, 0f }, dodge.Strafe);
			Assert.Equal(new[] { true, false }, dodge.Boost);
			Assert.Null(dodge.Thrust);
			Assert.Equal(2f, dodge.WaitInterval);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void SquadOrdersMembersByRankAndDropsTheDead()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", new Vector3(0f, 0f, 0f), 1), b = Ship(squad, "B", new Vector3(10f, 0f, 0f), 0), c = Ship(squad, "C", new Vector3(20f, 0f, 0f), 1);
			a.Points = 2f;
			b.Points = 3f;
			c.Points = 1f;
			EngineLoop.Step();
			Assert.Same(b, squad.Leader);
			Assert.Same(b, squad.Ships[0]);
			Assert.Equal(2, squad.GetShipCount(1));
			Assert.Equal(6f, squad.Points);
			Assert.Equal(new Vector3(10f, 0f, 0f), squad.CenterPoint);
			Object.Destroy(c.gameObject);
			EngineLoop.Run(2);
			Assert.Equal(2, squad.TotalCount);
			Assert.Equal(5f, squad.Points);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void LostTargetDecaysToUnsureThenKnown()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			Ship(squad, "A", Vector3.zero);
			GameObject player = Player(new Vector3(0f, 0f, 2000f));
			EngineLoop.Run(10);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			Assert.Equal(ShipAIBase.TargetStatusEnum.clear, squad.TargetStatus);
			Assert.True(EngineLoop.RunUntil(() => squad.TargetStatus == ShipAIBase.TargetStatusEnum.unsure, 600));
			Assert.True(EngineLoop.RunUntil(() => squad.TargetStatus == ShipAIBase.TargetStatusEnum.known, 900));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void SearchSplitsOffASearchSquad()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", new Vector3(-5f, 0f, 0f)), b = Ship(squad, "B", Vector3.zero), c = Ship(squad, "C", new Vector3(5f, 0f, 0f));
			GameObject player = Player(new Vector3(0f, 0f, 2000f));
			EngineLoop.Run(10);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.known);
			Assert.True(EngineLoop.RunUntil(() => squad.TotalCount == 2, 60));
			Assert.NotSame(squad, c.Squad);
			Assert.Equal(ShipAIBase.TargetStatusEnum.lost, c.Squad.TargetStatus);
			Assert.True(Comm("SearchHere"));
			Assert.True(Comm("SearchingHere"));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void IdentifiedEnemyOnTheSensorsBecomesTheSquadTarget()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", Vector3.zero);
			EngineLoop.Run(60);
			GameObject player = Sighted(a, new Vector3(0f, 0f, 30f));
			Assert.True(EngineLoop.RunUntil(() => squad.Target == player.transform, 60));
			Assert.Equal(ShipAIBase.TargetStatusEnum.clear, a.TargetStatus);
			Assert.True(Comm("NewTarget"));
			Assert.True(EngineLoop.RunUntil(() => a.CurrentAction == ShipAIBase.ActionEnum.attack, 30));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void DamageFromAnEnemyWhileCalmIsReportedAndTakenOn()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", Vector3.zero);
			GameObject player = Player(new Vector3(0f, 0f, 30f));
			CYTagsManager.SetTag(player, "validTarget");
			EngineLoop.Run(10);
			player.GetComponent<CYGameInterface>().FireWeapon(0, -Vector3.forward);
			Assert.True(EngineLoop.RunUntil(() => squad.Target == player.transform, 120));
			Assert.True(EngineLoop.RunUntil(() => a.CurrentAction == ShipAIBase.ActionEnum.attack, 120));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void FailSafeResetsACombatActionButNotAPatrol()
		{
			Setup();
			CYWayPoint a = WayPoint("A", new Vector3(0f, 0f, -50f));
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase ship = Ship(squad, "A", Vector3.zero);
			squad.PatrolWayPoint = a;
			GameObject player = Player(new Vector3(0f, 0f, 200f));
			EngineLoop.Run(60);
			Assert.Equal(ShipAIBase.ActionEnum.patrol, ship.CurrentAction);
			ship.TripFailSafe();
			Assert.Equal(ShipAIBase.ActionEnum.patrol, ship.CurrentAction);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			Assert.True(EngineLoop.RunUntil(() => ship.CurrentAction == ShipAIBase.ActionEnum.attack, 30));
			ship.TripFailSafe();
			Assert.Equal(ShipAIBase.ActionEnum.none, ship.CurrentAction);
			Assert.True(Comm("FailSafeReset"));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void PathFailureWhileReportingLeavesTheTargetUnsure()
		{
			Setup();
			CYSoldierSquad home = Squad("Home", new Vector3(0f, 0f, -300f));
			CYTagsManager.SetTag(Ship(home, "Commander", new Vector3(0f, 0f, -300f)).gameObject, "ReportToMe");
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase ship = Ship(squad, "A", Vector3.zero);
			ship.ReportsTarget = true;
			ship.ShipAttacks = false;
			EngineLoop.Run(60);
			Sighted(ship, new Vector3(0f, 0f, 30f));
			Assert.True(EngineLoop.RunUntil(() => ship.CurrentAction == ShipAIBase.ActionEnum.report, 60));
			ship.PathFailure();
			Assert.Equal(ShipAIBase.TargetStatusEnum.unsure, squad.TargetStatus);
			Assert.Equal(ShipAIBase.ActionEnum.none, ship.CurrentAction);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void PatrolSplitsOverBranchesAndMeetsAtTheRendezvous()
		{
			Setup();
			CYWayPoint a = WayPoint("A", new Vector3(0f, 0f, 10f)), b = WayPoint("B", new Vector3(-20f, 0f, 30f)), c = WayPoint("C", new Vector3(20f, 0f, 30f)), d = WayPoint("D", new Vector3(0f, 0f, 50f));
			a.Mode = CYWayPoint.ModeEnum.split;
			a.Forward = new[] { b, c };
			b.Forward = c.Forward = new[] { d };
			b.Backward = c.Backward = new[] { a };
			d.Backward = new[] { b, c };
			a.SetRendezvousPoints();
			Assert.Same(d, a.RendezvousForward);
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase left = Ship(squad, "L", new Vector3(-4f, 0f, 0f)), right = Ship(squad, "R", new Vector3(4f, 0f, 0f));
			squad.PatrolWayPoint = a;
			bool leftAtB = false, rightAtC = false;
			Assert.True(EngineLoop.RunUntil(() =>
			{
				leftAtB |= Vector3.Distance(left.transform.position, b.transform.position) < 4f;
				rightAtC |= Vector3.Distance(right.transform.position, c.transform.position) < 4f;
				return leftAtB && rightAtC;
			}, 1200));
			Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(left.transform.position, d.transform.position) < 5f && Vector3.Distance(right.transform.position, d.transform.position) < 5f, 1200));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void SearchHandsOutHidingPointsAndMovesOn()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			Ship(squad, "A", new Vector3(-3f, 0f, 0f));
			Ship(squad, "B", new Vector3(3f, 0f, 0f));
			GameObject player = Player(new Vector3(0f, 0f, 2000f));
			EngineLoop.Run(10);
			CYEventManager.Send(new CYEvent("MajorSound", new Vector3(0f, 0f, 20f), player, null, null, 0f, 100f), null);
			Assert.True(EngineLoop.RunUntil(() => Comm("AssignHidingPoints"), 900));
			Assert.True(Comm("LeaderTakesHidingPoint"));
			Assert.True(EngineLoop.RunUntil(() => Comm("NextSearch"), 1800));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void StingraysSurroundTheTargetAtCombatRange()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", new Vector3(-5f, 0f, 0f)), b = Ship(squad, "B", new Vector3(5f, 0f, 0f));
			GameObject player = Player(new Vector3(0f, 0f, 50f));
			player.GetComponent<CYGameInterface>().Health = 1e6f;
			EngineLoop.Run(10);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			EngineLoop.Run(900);
			Vector3 p = player.transform.position;
			Assert.InRange(Vector3.Distance(a.transform.position, p), 14f, 26f);
			Assert.InRange(Vector3.Distance(b.transform.position, p), 14f, 26f);
			Assert.True(Vector3.Angle(a.transform.position - p, b.transform.position - p) > 40f);
			Assert.True(player.GetComponent<CYGameInterface>().Health < 1e6f);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void BarracudasMakeAttackPasses()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", Vector3.zero);
			a.TacticalTypes = new[] { ShipAIBase.ShipTypeEnum.barracuda };
			GameObject player = Player(new Vector3(0f, 0f, 60f));
			player.GetComponent<CYGameInterface>().Health = 1e6f;
			EngineLoop.Run(10);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			Assert.True(EngineLoop.RunUntil(() => CYTraceManager.Lines.FindAll(l => l.Contains("COMM NewAttackPass ")).Count >= 2, 3000));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ANegatingThreatNearTheSquadIsTriggered()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			Ship(squad, "A", Vector3.zero);
			GameObject mine = new GameObject("Mine");
			mine.transform.position = new Vector3(0f, 0f, 10f);
			mine.layer = LayerMask.NameToLayer("Threats");
			mine.AddComponent<SphereCollider>();
			CYThreatInfo threat = mine.AddComponent<CYThreatInfo>();
			threat.CanTrigger = CYThreatInfo.TriggerEnum.NegatesThreat;
			threat.ThreatLevel = 1f;
			threat.EffectRadius = 3f;
			threat.SetRadius(1f, 0f, 0f);
			Assert.True(EngineLoop.RunUntil(() => Comm("NegateThreat"), 120));
			Assert.True(Comm("AcknowledgeNegateThreat"));
			Assert.True(EngineLoop.RunUntil(() => Comm("ThreatTriggered"), 300));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AShipWithShieldsDownDisengagesUnderCoverAndReengages()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", new Vector3(-5f, 0f, 0f)), b = Ship(squad, "B", new Vector3(5f, 0f, 0f));
			CYGameInterface body = a.GetComponent<CYGameInterface>();
			a.DisengageWhenDown = true;
			body.MaxShields = 10f;
			body.Health = 20f;
			GameObject player = Player(new Vector3(0f, 0f, 40f));
			player.GetComponent<CYGameInterface>().Health = 1e6f;
			EngineLoop.Run(10);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			Assert.True(EngineLoop.RunUntil(() => squad.ShipsAreDisengaged, 120));
			Assert.True(Comm("ProvidingCover"));
			Assert.True(EngineLoop.RunUntil(() => a.CurrentAction == ShipAIBase.ActionEnum.disengage, 60));
			body.Shields = 10f;
			Assert.True(EngineLoop.RunUntil(() => !squad.ShipsAreDisengaged, 120));
			Assert.True(Comm("Reengage"));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ATargetFacingTheShipMakesItDodge()
		{
			Setup();
			CYShipData.Setup(Resources.Load<TextAsset>("CYManeuvers"), new TextAsset("ship dodger\ndodge dodge\nchance Facing 100 100 100\nweight 0 1 1 1\n"));
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", Vector3.zero);
			a.ShipData = "dodger";
			GameObject player = Player(new Vector3(0f, 0f, 30f));
			player.transform.rotation = Quaternion.LookRotation(-Vector3.forward);
			player.GetComponent<CYGameInterface>().Health = 1e6f;
			EngineLoop.Run(10);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			Assert.True(EngineLoop.RunUntil(() => Comm("Dodging"), 120));
			float first = Time.time;
			EngineLoop.Run(20);
			Vector3 side = a.transform.InverseTransformDirection(a.GetComponent<CYGameInterface>().MyVelocity);
			Assert.True(Mathf.Abs(side.x) > 5f);
			// The dodge recovers (2 s after its 0.75 s of steps) before the next one.
			Assert.True(EngineLoop.RunUntil(() => CYTraceManager.Lines.FindAll(l => l.Contains("COMM Dodging ")).Count == 2, 600));
			Assert.True(Time.time - first >= 2.75f);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void TacticsFollowTheirConditions()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", Vector3.zero);
			a.TacticalTypes = new[] { ShipAIBase.ShipTypeEnum.stingray, ShipAIBase.ShipTypeEnum.sniper };
			a.TacticalConditions1 = new[] { ShipAIBase.TacticsEnum.DistanceLT, ShipAIBase.TacticsEnum.None };
			a.TacticalTriggerValues1 = new[] { 10f, 0f };
			a.TacticalMinTimes = new[] { 1f, 1f };
			GameObject player = Player(new Vector3(0f, 0f, 50f));
			player.GetComponent<CYGameInterface>().Health = 1e6f;
			EngineLoop.Run(10);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			EngineLoop.Run(600);
			Assert.InRange(Vector3.Distance(a.transform.position, player.transform.position), 28f, 36f);
			Assert.True(player.GetComponent<CYGameInterface>().Health < 1e6f);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ACoveringSquadTakesItsPointAndFacesApart()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase[] ships = { Ship(squad, "A", new Vector3(-5f, 0f, 0f)), Ship(squad, "B", new Vector3(0f, 0f, 5f)), Ship(squad, "C", new Vector3(5f, 0f, 0f)) };
			GameObject point = new GameObject("Cover");
			point.transform.position = new Vector3(0f, 0f, 40f);
			squad.CoverPoint = point.AddComponent<CYCoverPoint>();
			EngineLoop.Run(10);
			squad.AssignCoverPoint();
			EngineLoop.Run(900);
			foreach (ShipAIBase s in ships)
			{
				Assert.Equal(ShipAIBase.ActionEnum.cover, s.CurrentAction);
				Assert.InRange(Vector3.Distance(s.transform.position, point.transform.position), 0f, 12f);
			}
			Assert.InRange(Vector3.Angle(ships[0].transform.forward, ships[1].transform.forward), 100f, 140f);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void IdleSquadsNearByMerge()
		{
			Setup();
			CYSoldierSquad alpha = Squad("Alpha", Vector3.zero), beta = Squad("Beta", new Vector3(10f, 0f, 0f));
			Ship(alpha, "A", Vector3.zero);
			Ship(beta, "B", new Vector3(10f, 0f, 0f));
			Assert.True(EngineLoop.RunUntil(() => alpha.TotalCount == 2 || beta.TotalCount == 2, 300));
			Assert.Equal(0, alpha.TotalCount + beta.TotalCount - 2);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ACalmShipDyingPutsItsSquadOnAlert()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", new Vector3(-5f, 0f, 0f)), b = Ship(squad, "B", Vector3.zero), c = Ship(squad, "C", new Vector3(5f, 0f, 0f));
			EngineLoop.Run(10);
			Object.Destroy(b.gameObject);
			EngineLoop.Step();
			Assert.Equal(2, squad.TotalCount);
			Assert.Equal(ShipAIBase.TargetStatusEnum.known, a.TargetStatus);
			Assert.True(Comm("UnexpectedDeath"));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AShipToldToDestroyItselfLeavesCleanly()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", Vector3.zero), b = Ship(squad, "B", new Vector3(5f, 0f, 0f));
			EngineLoop.Run(10);
			b.DestroyYourself = true;
			EngineLoop.Run(3);
			Assert.True(b == null);
			Assert.Equal(1, squad.TotalCount);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ShipsOffScreenSwitchTheSquadToSimpleAI()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", Vector3.zero), b = Ship(squad, "B", new Vector3(5f, 0f, 0f));
			EngineLoop.Run(10);
			Assert.False(squad.SimpleAI);
			a.GetComponent<CYGameInterface>().IsVisible = false;
			b.GetComponent<CYGameInterface>().IsVisible = false;
			Assert.True(EngineLoop.RunUntil(() => squad.SimpleAI && a.SimpleAI && b.SimpleAI, 60));
			a.GetComponent<CYGameInterface>().IsVisible = true;
			Assert.True(EngineLoop.RunUntil(() => !squad.SimpleAI, 60));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void TheLeashHoldsAPursuitAtItsLimit()
		{
			Setup();
			GameObject anchor = new GameObject("Leash");
			CYLeash leash = anchor.AddComponent<CYLeash>();
			leash.Range = 30f;
			leash.Buffer = 5f;
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			squad.Leash = leash;
			ShipAIBase a = Ship(squad, "A", Vector3.zero);
			GameObject player = Player(new Vector3(0f, 0f, 200f));
			EngineLoop.Run(10);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.intel);
			EngineLoop.Run(600);
			Assert.InRange(a.transform.position.magnitude, 25f, 45f);
			Assert.Empty(EngineLoop.exceptions);
		}
			[Fact]
		public void AReporterWhoseTargetIsDestroyedRejoinsItsSquad()
		{
			Setup();
			CYSoldierSquad home = Squad("Home", new Vector3(0f, 0f, -400f));
			CYTagsManager.SetTag(Ship(home, "Commander", new Vector3(0f, 0f, -400f)).gameObject, "ReportToMe");
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase leader = Ship(squad, "Leader", new Vector3(-3f, 0f, 0f)), scout = Ship(squad, "Scout", new Vector3(3f, 0f, 0f), 1);
			scout.ReportsTarget = true;
			EngineLoop.Run(60);
			GameObject enemy = Sighted(leader, new Vector3(0f, 0f, 30f));
			Assert.True(EngineLoop.RunUntil(() => scout.Squad != squad && scout.CurrentAction == ShipAIBase.ActionEnum.report, 60));
			Object.Destroy(enemy);
			Assert.True(EngineLoop.RunUntil(() => scout.Squad == squad, 60));
			Assert.Empty(EngineLoop.exceptions);
		}
			[Fact]
		public void AWatchingSquadSendsAnIdlePatrolToSearch()
		{
			Setup();
			CYWayPoint a = WayPoint("A", new Vector3(40f, 0f, 0f));
			CYSoldierSquad watchers = Squad("Watchers", Vector3.zero), patrol = Squad("Patrol", new Vector3(30f, 0f, 0f));
			ShipAIBase watcher = Ship(watchers, "Watcher", Vector3.zero);
			watcher.ShipAttacks = false;
			watcher.ReportsTarget = true;
			ShipAIBase guard = Ship(patrol, "Guard", new Vector3(30f, 0f, 0f));
			patrol.PatrolWayPoint = a;
			GameObject player = Player(new Vector3(0f, 0f, -200f), "Intruder");
			EngineLoop.Run(60);
			watchers.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			Assert.True(EngineLoop.RunUntil(() => Comm("AcknowledgeGoSearch"), 120));
			Assert.True(Comm("GoSearch"));
			Assert.Equal(watcher.CurrentAction, ShipAIBase.ActionEnum.watch);
			Assert.True(EngineLoop.RunUntil(() => guard.CurrentAction == ShipAIBase.ActionEnum.search, 60));
			Assert.Empty(EngineLoop.exceptions);
		}
			[Fact]
		public void AShipThatNeitherFightsNorReportsFleesOnItsOwn()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase fighter = Ship(squad, "Fighter", new Vector3(-5f, 0f, 0f)), freighter = Ship(squad, "Freighter", new Vector3(5f, 0f, 0f), 1);
			freighter.ShipAttacks = false;
			GameObject player = Player(new Vector3(0f, 0f, 40f));
			player.GetComponent<CYGameInterface>().Health = 1e6f;
			EngineLoop.Run(60);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			Assert.True(EngineLoop.RunUntil(() => freighter.CurrentAction == ShipAIBase.ActionEnum.flee, 60));
			Assert.True(Comm("Fleeing"));
			EngineLoop.Run(300);
			Assert.True(Vector3.Distance(freighter.transform.position, player.transform.position) > 60f);
			Assert.Empty(EngineLoop.exceptions);
		}
	}
}
