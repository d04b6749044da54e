/*
 * Exercises the ship and squad AI end to end in a simulated scene. Each test first calls Setup to
 * reset the shared statics: unit stats, random seed, trace log, prefab holder and shot prefab. It
 * then builds squads, ships, waypoints and a player through the helper factories and drives frames
 * with EngineLoop or Units.RunUntilTouching. Assertions check actions, target status, squad
 * membership, positions and health. Many of them read behaviour off CYTraceManager.Lines through
 * Comm, so tracing has to be on before any ship starts. Every test ends by asserting that
 * EngineLoop.exceptions is empty, so an exception thrown inside a frame fails the test even when
 * the behaviour checks pass.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Zennolia.Tests
{
	/// <summary>
	/// All helper state lives in static fields, so each test must begin with Setup to replace what
	/// an earlier test left behind.
	/// </summary>
	public class ShipAITests
	{
		/// <summary>
		/// An inactive holder for the squad templates; anything parented under it is inactive in
		/// the hierarchy as well, so those template components stay dormant.
		/// </summary>
		private static GameObject _prefabs;

		/// <summary>
		/// The ships' stats: health, a gun's damage, knockback and range, and an engine.
		/// </summary>
		private const string Stats = "\"maxHealth\":1000,\"primaryDamage\":5,\"rangedKnockback\":1,\"resistKnockbackEffectTimeModifier\":1,\"primaryAttackRange\":60,\"rangedVelocity\":40,\"primaryAttackSize\":1,\"engineAcceleration\":40,\"engineMaxSpeed\":20,\"engineBoostSpeed\":40,\"rotationSpeed\":360";

		/// <summary>
		/// The stats string is a comma-separated list of JSON pairs with no braces, which is why
		/// the shields test can extend it by appending ",\"maxShield\":100,..." to the default.
		/// </summary>
		private static void Setup(string stats = Stats)
		{
			Units.Setup(stats);
			// Seeds Unity's random generator so that random choices in the AI repeat from run to
			// run.
			Random.InitState(7);
			CYSoldierSquad.LevelOver();
			// Comm and the FindAll counts scan the whole list, so lines left over from an earlier
			// test would let their conditions hold too early.
			CYTraceManager.Lines.Clear();
			// Tracing is switched on here, before any ship exists, because the COMM lines the
			// tests look for are only recorded while it is on.
			CYTraceManager.Tracing = true;
			CYTraceManager.TraceLevel = 1;
			_prefabs = new GameObject("Prefabs");
			// Deactivated right after creation, before Squad parents any template under it.
			_prefabs.SetActive(false);
			// Ship assigns _shot to every gun it builds, so Setup must run before the first Ship
			// call or the guns get a missing or stale prefab.
			_shot = Shot();
			// The ships' engines roll them against the game camera.
			Units.CameraRig();
		}

		/// <summary>
		/// Builds an active squad at the given position, plus a same-named template carrying the
		/// same two components under the inactive _prefabs holder, and links the template through
		/// SquadPrefab.
		/// </summary>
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
		/// A ship as its prefab holds it, placed in its squad object: the entity root (a valid target
		/// of its faction) with its modules (a body with a hull that takes damage, damage, an AI
		/// engine, sensors, a gun ahead of the hull) and the brain child with the ship AI and its game
		/// interface; started by the frame loop.
		/// </summary>
		private static ShipAIBase Ship(CYSoldierSquad squad, string name, Vector3 position, int rank = 0, int faction = 0, bool shields = false)
		{
			GameObject go = new GameObject(name);
			// The root stays inactive while its components and modules are attached, so none of
			// them is enabled against a half-built entity; it is activated at the end, once
			// everything is wired.
			go.SetActive(false);
			go.transform.parent = squad.transform;
			go.transform.position = position;
			AIEntity entity = go.AddComponent<AIEntity>();
			entity.DataLookupKey = "TestUnit";
			entity.isStatic = true;
			// Module writes moduleDefs[(int)type].instance, so every slot needs a definition
			// object in it first.
			for (int i = 0; i < entity.moduleDefs.Length; i++) entity.moduleDefs[i] = new Entity.ModuleDefinition();
			// Test faction f becomes Faction.Id f + 1 on the tags (0 becomes 1, 1 becomes 2),
			// while the brain's CYGameInterface further down keeps the raw f.
			go.AddComponent<TagsComponent>().Faction = (Faction.Id)(faction + 1);
			CYTagsManager.SetTag(go, "validTarget");
			go.AddComponent<Rigidbody>().useGravity = false;
			GameObject body = Units.Body();
			// The Eye socket's own box collider is switched off; the sensing volume built here is
			// the 40-unit sphere trigger on the sensors module.
			Units.Socket(body, "Eye", Socket.InputType.PrimarySensorField).GetComponent<BoxCollider>().enabled = false;
			// The socket flags are OR-ed, so the hull acts both as the collider and as the damage
			// receiver.
			GameObject hull = Units.Socket(body, "Hull", Socket.InputType.DamageCollider | Socket.InputType.Collider).gameObject;
			hull.AddComponent<DamageCollider>();
			hull.layer = LayerMask.NameToLayer("Enemies");
			hull.AddComponent<EntityTriggerCollider>();
			Module(entity, Entity.ModuleType.Body, body);
			GameObject damage = Units.Prefab<DamageModule>("Damage");
			// The damage module is given a single handled status effect, knockback, with lifetime
			// and impact scaled by 1 and impact capped at 100.
			damage.AddComponent<DamageModuleStatusEffectHandler>()._handledStatusEffects = new[] { new StatusEffectProperties { _effectType = StatusEffects.Knockback, _lifetimeScalar = 1f, _impactScalar = 1f, _maxImpact = 100f, _altLifetime = 1f } };
			// Only ships built with shields: true get a ShipShields component; the shield stats
			// come from the string passed to Setup.
			if (shields) damage.AddComponent<ShipShields>();
			Module(entity, Entity.ModuleType.Damage, damage);
			AIShipEngineModule mobility = Module(entity, Entity.ModuleType.Mobility, Units.Prefab<AIShipEngineModule>("Engine")).GetComponent<AIShipEngineModule>();
			// One identity curve from (0,0) to (1,1) is shared by all five engine curves, so
			// within that span each returns its input; for example 0.5 evaluates to 0.5.
			mobility._StrafeImpactCurve = mobility.thrustRumbleCurve = mobility.explicitRollCurve = mobility.rollSpeedCurve = mobility.rollSpeedDampenCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			GameObject sensors = Module(entity, Entity.ModuleType.Sensors, Units.Prefab<AISensorsModule>("Sensors"));
			// Flat at 1 between its keys, so the heat gain does not vary along the curve.
			sensors.GetComponent<AISensorsModule>().heatGainCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			sensors.AddComponent<SphereCollider>().isTrigger = true;
			// Side squads start 100 apart, well beyond this radius, so they only sense each other
			// after patrolling toward z 0.
			sensors.GetComponent<SphereCollider>().radius = 40f;
			sensors.AddComponent<TriggerCollisionRootHandler>();
			sensors.layer = LayerMask.NameToLayer("Ignore Raycast");
			// The sensor sphere sits on the Ignore Raycast layer, and the sight mask sets every
			// bit except that layer, so sight checks skip the ship's own sensor trigger.
			sensors.GetComponent<AISensorsModule>().sightMask = ~(1 << sensors.layer);
			GameObject brain = Module(entity, Entity.ModuleType.Brain, Units.Prefab<AIBrain>("Brain"));
			// The game interface gets the raw test faction, and GetObjectFaction in the first test
			// is compared against these values (0 and 1).
			brain.AddComponent<CYGameInterface>().Faction = faction;
			brain.AddComponent<CYMover>();
			brain.AddComponent<CYLineOfSight>();
			ShipAIBase ship = brain.AddComponent<ShipAIBase>();
			// In the ordering test, the rank-0 ship becomes leader ahead of rank-1 ships.
			ship.Rank = rank;
			GameObject gun = Units.Prefab<ProjectileWeaponModule>("Gun");
			gun.GetComponent<ProjectileWeaponModule>().projectilePrefab = _shot;
			// The gun is not a module slot: it hangs off the entity root 2 units ahead and is
			// registered as the first ability, which is why tests read abilityDefs[0] as the gun.
			gun.transform.parent = go.transform;
			gun.transform.localPosition = new Vector3(0f, 0f, 2f);
			entity.abilityDefs.Add(new Entity.ModuleDefinition { instance = gun.GetComponent<ProjectileWeaponModule>() });
			go.SetActive(true);
			return ship;
		}

		/// <summary>
		/// Parents the module at the entity's origin and stores its Module component in the slot
		/// for its type, returning the GameObject so callers can chain GetComponent. The brain
		/// therefore sits at local zero, which the engine test checks stays unchanged.
		/// </summary>
		private static GameObject Module(Entity entity, Entity.ModuleType type, GameObject module)
		{
			module.transform.parent = entity.transform;
			module.transform.localPosition = Vector3.zero;
			entity.moduleDefs[(int)type].instance = module.GetComponent<Module>();
			return module;
		}

		/// <summary>
		/// The shared shot prefab, rebuilt by each Setup and handed to every gun that Ship builds.
		/// </summary>
		private static GameObject _shot;

		/// <summary>
		/// The gun's shot: a trigger that deals its shooter's primary damage to what it hits.
		/// </summary>
		private static GameObject Shot()
		{
			GameObject shot = Units.Prefab<Rigidbody>("Shot");
			shot.GetComponent<Rigidbody>().useGravity = false;
			shot.AddComponent<BoxCollider>().isTrigger = true;
			// The damage is looked up under the Ranged attack category, and the type and per-tag
			// lists are given as empty arrays rather than left unset.
			shot.AddComponent<ProjectileEffectDamageOnHit>()._damageData = new DirectDamage { _statLookupAttackCategory = AttackCategories.Ranged, _damageTypes = new DamageTypes[0], _extraDamagePerTag = new DamageInfo.ExtraDamagePerTag[0] };
			shot.AddComponent<ProjectileScript>()._hitTagTargets = new ProjectileScript.HitTagTarget[0];
			return shot;
		}

		/// <summary>
		/// The player's ship as the game holds it: an entity with a hull, damage and mobility, of
		/// faction 1 (the game's Raider, as ships of faction f are the game's f + 1), tagged the player
		/// and a valid target.
		/// </summary>
		private static GameObject Player(Vector3 position, string name = "Player1")
		{
			// Its CYGameInterface faction 1 matches that of the faction-1 test ships, and it
			// carries the "player" tag that the faction-1 ships do not.
			Entity player = Units.Fighter(position);
			player.name = name;
			player.gameObject.AddComponent<CYGameInterface>().Faction = 1;
			player.gameObject.AddComponent<TagsComponent>().Faction = Faction.Id.Raider;
			CYTagsManager.SetTag(player.gameObject, "player");
			CYTagsManager.SetTag(player.gameObject, "validTarget");
			return player.gameObject;
		}

		private static CYWayPoint WayPoint(string name, Vector3 position)
		{
			GameObject go = new GameObject(name);
			go.transform.position = position;
			return go.AddComponent<CYWayPoint>();
		}

		/// <summary>
		/// Matches "COMM " + name + " " so neither a longer name nor a prefixed one counts:
		/// Comm("NegateThreat") does not match a line holding "COMM AcknowledgeNegateThreat ".
		/// </summary>
		private static bool Comm(string comm)
		{
			return CYTraceManager.Lines.Exists(l => l.Contains("COMM " + comm + " "));
		}

		/// <summary>
		/// A squad of two ships of the faction patrolling toward the other side.
		/// </summary>
		private static ShipAIBase[] Side(string name, int faction, float z, float toward)
		{
			// A two-point route from the squad's start z to the shared meeting z, linked both ways
			// so the patrol can turn back at either end.
			CYWayPoint a = WayPoint(name + "A", new Vector3(0f, 0f, z)), b = WayPoint(name + "B", new Vector3(0f, 0f, toward));
			a.Forward = new[] { b };
			b.Backward = new[] { a };
			CYSoldierSquad squad = Squad(name, new Vector3(0f, 0f, z));
			squad.PatrolWayPoint = a;
			// The two ships stand 6 apart across the route, with ranks 0 and 1.
			return new[] { Ship(squad, name + "1", new Vector3(-3f, 0f, z), 0, faction), Ship(squad, name + "2", new Vector3(3f, 0f, z), 1, faction) };
		}

		private static Entity EntityOf(ShipAIBase ship)
		{
			// GetComponentInParent walks up from the brain, which has no Entity of its own, to the
			// root that Ship built; tests use it to reach damage and abilities.
			return ship.GetComponentInParent<Entity>();
		}

		/// <summary>
		/// A commander's squad behind, tagged on its entity to take reports; ahead, a squad whose
		/// scout reports what it sees and, in sight, a ship of the other faction that does not fight
		/// and takes reports too. The squads: the commander's, the scout's, the enemy's.
		/// </summary>
		private static CYSoldierSquad[] Scouting(float home, out ShipAIBase scout)
		{
			// The commander sits at a negative z far beyond the 40-unit sensor range, so it can
			// only learn of the enemy through reports.
			CYSoldierSquad commanders = Squad("Home", new Vector3(0f, 0f, home));
			CYTagsManager.SetTag(EntityOf(Ship(commanders, "Commander", new Vector3(0f, 0f, home))).gameObject, "ReportToMe");
			CYSoldierSquad alpha = Squad("Alpha", Vector3.zero);
			Ship(alpha, "Leader", new Vector3(-3f, 0f, 0f));
			scout = Ship(alpha, "Scout", new Vector3(3f, 0f, 0f), 1);
			scout.ReportsTarget = true;
			// Beta's enemy stands 30 ahead, about 30.15 from the Alpha ships at x ±3, so it is
			// inside their sensor radius from the first frame.
			CYSoldierSquad beta = Squad("Beta", new Vector3(0f, 0f, 30f));
			ShipAIBase enemy = Ship(beta, "Enemy", new Vector3(0f, 0f, 30f), 0, 1);
			enemy.ShipAttacks = false;
			CYTagsManager.SetTag(EntityOf(enemy).gameObject, "ReportToMe");
			// Callers rely on this order: index 0 is the commander's squad, 1 the scout's original
			// squad and 2 the enemy's.
			return new[] { commanders, alpha, beta };
		}

		/// <summary>
		/// Traces a full engagement: both squads acquire targets of the other faction, ships
		/// attack, both sides lose health, a Navy gun fires, the single missile is launched toward
		/// the target, and a TakingDamage event is received.
		/// </summary>
		[Fact]
		public void TwoSquadsSeeEachOtherAndHitWithTheirShipsOwnGuns()
		{
			Setup();
			ShipAIBase[] navy = Side("Navy", 0, -50f, 0f), pirates = Side("Pirates", 1, 50f, 0f);

			// The first Navy ship also carries a missile system, with one missile.
			MissileSystemModule launcher = Units.Prefab<MissileSystemModule>("Launcher").GetComponent<MissileSystemModule>();
			launcher.missilePrefab = Units.Prefab<Rigidbody>("Missile");
			launcher.transform.parent = EntityOf(navy[0]).transform;
			// Added after the gun, so abilityDefs[0] stays the gun that the shotsFired check
			// reads.
			EntityOf(navy[0]).abilityDefs.Add(new Entity.ModuleDefinition { instance = launcher });
			navy[0].GetComponent<CYGameInterface>().MissileCount = 1;
			navy[0].MissileRange = 10f;

			Assert.True(Units.RunUntilTouching(() => navy[0].Squad != null && navy[0].Squad.Target != null && pirates[0].Squad.Target != null, 1200));
			Assert.Equal(1, CYGameInterface.GetObjectFaction(navy[0].Squad.Target));
			Assert.Equal(0, CYGameInterface.GetObjectFaction(pirates[0].Squad.Target));
			Assert.True(Comm("NewTarget"));
			Assert.True(Units.RunUntilTouching(() => System.Array.Exists(navy, s => s.CurrentAction == ShipAIBase.ActionEnum.attack) && System.Array.Exists(pirates, s => s.CurrentAction == ShipAIBase.ActionEnum.attack), 300));
			// 1000 is the maxHealth from the stats, so a value below it means at least one hit
			// landed on each side.
			Assert.True(Units.RunUntilTouching(() => System.Array.Exists(pirates, s => EntityOf(s).damage.currentEffectiveHealth < 1000f) && System.Array.Exists(navy, s => EntityOf(s).damage.currentEffectiveHealth < 1000f), 1800));
			Assert.Contains(navy, s => ((ProjectileWeaponModule)EntityOf(s).abilityDefs[0].instance).shotsFired > 0);
			Assert.Equal(0, navy[0].GetComponent<CYGameInterface>().MissileCount);
			// The missile must point within 30 degrees of the Navy squad's target, showing it was
			// aimed rather than just spawned.
			Assert.Contains(Object.FindObjectsOfType<Rigidbody>(), body => body.name.StartsWith("Missile") && Vector3.Angle(body.transform.forward, navy[0].Squad.Target.position - body.transform.position) < 30f);
			Assert.True(Units.RunUntilTouching(() => CYTraceManager.Lines.Exists(l => l.Contains("RECEIVED EVENT TakingDamage")), 60));
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// The scout leaves its original squad to report, its new squad is flagged as reporting,
		/// and the commander's squad ends up targeting the enemy's entity.
		/// </summary>
		[Fact]
		public void AScoutReportsToTheCommanderTaggedOnItsEntity()
		{
			Setup();
			ShipAIBase scout;
			CYSoldierSquad[] squads = Scouting(-150f, out scout);

			Assert.True(Units.RunUntilTouching(() => scout.Squad != squads[1] && scout.CurrentAction == ShipAIBase.ActionEnum.report, 300));
			Assert.True(scout.Squad.SquadIsReporting);
			Assert.True(Units.RunUntilTouching(() => squads[0].Target != null, 3000));
			// Ship parents each entity root under its squad, so Beta's first child is the enemy
			// ship's root.
			Assert.Same(squads[2].transform.GetChild(0), squads[0].Target);
			Assert.True(Comm("ReportingTarget"));
			Assert.True(Comm("AcknowledgeNewTargetReport"));
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// The engine moves the entity root forward from z -10 while the brain stays at the local
		/// zero that Module set.
		/// </summary>
		[Fact]
		public void AShipWithAnEngineMovesItsEntityNotItsBrain()
		{
			Setup();
			CYWayPoint a = WayPoint("A", new Vector3(0f, 0f, 0f)), b = WayPoint("B", new Vector3(0f, 0f, 30f));
			a.Forward = new[] { b };
			b.Backward = new[] { a };
			CYSoldierSquad alpha = Squad("Alpha", new Vector3(0f, 0f, -10f));
			alpha.PatrolWayPoint = a;
			ShipAIBase ship = Ship(alpha, "Leader", new Vector3(0f, 0f, -10f));
			Transform entity = ship.transform.parent;

			EngineLoop.Run(120);
			Assert.Equal(ShipAIBase.ActionEnum.patrol, ship.CurrentAction);
			Assert.True(entity.position.z > -9f);
			Assert.Equal(Vector3.zero, ship.transform.localPosition);
			Assert.True(ship.GetComponent<CYGameInterface>().MyVelocity.magnitude > 0f);
			Assert.Empty(EngineLoop.exceptions);
		}
			/// <summary>
			/// One frame after ShipData is set, the dodge maneuver is loaded with two steps, a
			/// strafe on the first step only, a boost on the first step only, no thrust, and a
			/// 2-second wait.
			/// </summary>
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

		/// <summary>
		/// B has rank 0 and becomes leader and first in Ships, while A and C are the two rank-1
		/// ships. Points sum as 2 + 3 + 1 = 6, and after C is gone they drop to 5.
		/// </summary>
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
			// (10,0,0) is both the mean of x 0, 10 and 20 and B's own position.
			Assert.Equal(new Vector3(10f, 0f, 0f), squad.CenterPoint);
			Object.Destroy(c.gameObject);
			// Object.Destroy takes effect after the current frame, so frames must run before the
			// count drops.
			EngineLoop.Run(2);
			Assert.Equal(2, squad.TotalCount);
			Assert.Equal(5f, squad.Points);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// The player is 2000 away, far beyond the sensors, so a clear target cannot be confirmed
		/// and its status falls to unsure and then to known.
		/// </summary>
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

		/// <summary>
		/// With a known target out of sight, one ship, C, is split into a new squad whose target is
		/// lost, leaving two in the original.
		/// </summary>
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

		/// <summary>
		/// Tripping the fail-safe leaves a patrol as it is but resets an attack to none. The lone
		/// waypoint has no links, and the player at 200 is out of sensor range until SetTarget is
		/// called.
		/// </summary>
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

		/// <summary>
		/// The reporter has no attack role and neither does the enemy 30 ahead, so it goes straight
		/// to reporting toward the commander at -300; a path failure then drops its action and
		/// leaves the target unsure.
		/// </summary>
		[Fact]
		public void PathFailureWhileReportingLeavesTheTargetUnsure()
		{
			Setup();
			CYSoldierSquad home = Squad("Home", new Vector3(0f, 0f, -300f));
			CYTagsManager.SetTag(EntityOf(Ship(home, "Commander", new Vector3(0f, 0f, -300f))).gameObject, "ReportToMe");
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase ship = Ship(squad, "A", Vector3.zero);
			ship.ReportsTarget = true;
			ship.ShipAttacks = false;
			Ship(Squad("Beta", new Vector3(0f, 0f, 30f)), "Enemy", new Vector3(0f, 0f, 30f), 0, 1).ShipAttacks = false;
			Assert.True(Units.RunUntilTouching(() => ship.CurrentAction == ShipAIBase.ActionEnum.report, 300));
			ship.PathFailure();
			Assert.Equal(ShipAIBase.TargetStatusEnum.unsure, squad.TargetStatus);
			Assert.Equal(ShipAIBase.ActionEnum.none, ship.CurrentAction);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void PatrolSplitsOverBranchesAndMeetsAtTheRendezvous()
		{
			Setup();
			// A splits into two branches, B at x -20 and C at x 20, which both lead to D, so D is
			// the forward rendezvous.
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
			// The flags latch with |= because ships pass their waypoint and move on, so testing
			// only the current frame could miss the visit.
			bool leftAtB = false, rightAtC = false;
			Assert.True(EngineLoop.RunUntil(() =>
			{
				leftAtB |= Vector3.Distance(left.transform.position, b.transform.position) < 4f;
				rightAtC |= Vector3.Distance(right.transform.position, c.transform.position) < 4f;
				return leftAtB && rightAtC;
			}, 2400));
			Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(left.transform.position, d.transform.position) < 6f && Vector3.Distance(right.transform.position, d.transform.position) < 6f, 2400));
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// A sound heard by a squad of three starts a search without splitting the squad, hands out
		/// hiding points, and later moves on to the next search.
		/// </summary>
		[Fact]
		public void ASquadOfThreeSearchesAfterASoundAndHandsOutHidingPoints()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			Ship(squad, "A", new Vector3(-3f, 0f, 0f));
			Ship(squad, "B", new Vector3(3f, 0f, 0f));
			Ship(squad, "C", new Vector3(0f, 0f, -3f));
			GameObject player = Player(new Vector3(0f, 0f, 2000f));
			EngineLoop.Run(10);
			// A sound gives the squad no target to split off a search squad for.
			CYEventManager.Send(new CYEvent("MajorSound", new Vector3(0f, 0f, 20f), player, null, null, 0f, 100f), null);
			Assert.True(EngineLoop.RunUntil(() => Comm("StartSearch"), 900));
			Assert.Equal(3, squad.TotalCount);
			Assert.True(EngineLoop.RunUntil(() => Comm("AssignHidingPoints"), 900));
			// Past two ships the leader leaves the hiding points to the others.
			Assert.False(Comm("LeaderTakesHidingPoint"));
			Assert.True(EngineLoop.RunUntil(() => Comm("NextSearch"), 1800));
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// Both ships settle 14 to 26 from the player and more than 40 degrees apart as seen from
		/// it, so they are not stacked on one side; they then damage the player.
		/// </summary>
		[Fact]
		public void StingraysSurroundTheTargetAtCombatRange()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", new Vector3(-5f, 0f, 0f)), b = Ship(squad, "B", new Vector3(5f, 0f, 0f));
			GameObject player = Player(new Vector3(0f, 0f, 50f));
			EngineLoop.Run(10);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			EngineLoop.Run(900);
			Vector3 p = player.transform.position;
			Assert.InRange(Vector3.Distance(a.transform.position, p), 14f, 26f);
			Assert.InRange(Vector3.Distance(b.transform.position, p), 14f, 26f);
			Assert.True(Vector3.Angle(a.transform.position - p, b.transform.position - p) > 40f);
			Assert.True(Units.RunUntilTouching(() => player.GetComponent<Entity>().damage.currentEffectiveHealth < 1000f, 300));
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
			EngineLoop.Run(10);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			// Counts the lines because Comm only reports whether one exists, while this test needs
			// at least two attack passes.
			Assert.True(EngineLoop.RunUntil(() => CYTraceManager.Lines.FindAll(l => l.Contains("COMM NewAttackPass ")).Count >= 2, 3000));
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// A mine on the Threats layer 10 ahead that negates threats is reported, acknowledged, and
		/// then triggered.
		/// </summary>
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
			// The appended pairs add a 100-point shield, its regeneration speed and its restore
			// wait on top of the default stats.
			Setup(Stats + ",\"maxShield\":100,\"shieldRegenSpeed\":50,\"shieldsRestoreWaitTime\":4");
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			// Only A has shields and disengages when they are down; B is the other squad member.
			ShipAIBase a = Ship(squad, "A", new Vector3(-5f, 0f, 0f), shields: true), b = Ship(squad, "B", new Vector3(5f, 0f, 0f));
			a.DisengageWhenDown = true;
			GameObject player = Player(new Vector3(0f, 0f, 40f));
			EngineLoop.Run(10);
			// The first hit pops the shields, the second leaves a fifth of the hull.
			EntityOf(a).damage.DealDamage(Units.Hit(1, 150f, DamageTypes.Laser));
			EntityOf(a).damage.DealDamage(Units.Hit(2, 800f, DamageTypes.Laser));
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			Assert.True(EngineLoop.RunUntil(() => squad.ShipsAreDisengaged, 120));
			Assert.True(Comm("ProvidingCover"));
			Assert.True(EngineLoop.RunUntil(() => a.CurrentAction == ShipAIBase.ActionEnum.disengage, 60));
			// The shields come back by themselves once they have cooled down.
			Assert.True(EngineLoop.RunUntil(() => !squad.ShipsAreDisengaged, 600));
			// The shields are back to their full 100 by the time the squad leaves the disengaged
			// state.
			Assert.Equal(100f, EntityOf(a).damage.currentShields);
			Assert.True(Comm("Reengage"));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ATargetFacingTheShipMakesItDodge()
		{
			Setup();
			// The ship table defines "dodger", whose dodge uses the maneuver named "dodge" from
			// the loaded maneuver asset.
			CYShipData.Setup(Resources.Load<TextAsset>("CYManeuvers"), new TextAsset("ship dodger\ndodge dodge\nchance Facing 100 100 100\nweight 0 1 1 1\n"));
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", Vector3.zero);
			a.ShipData = "dodger";
			GameObject player = Player(new Vector3(0f, 0f, 30f));
			// Turns the player to face -z, toward the ship at the origin, which is the facing
			// condition the dodge responds to.
			player.transform.rotation = Quaternion.LookRotation(-Vector3.forward);
			EngineLoop.Run(10);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			Assert.True(EngineLoop.RunUntil(() => Comm("Dodging"), 120));
			float first = Time.time;
			EngineLoop.Run(20);
			// The velocity is expressed in the ship's local frame, so its x part is sideways
			// motion; more than 5 means it is strafing.
			Vector3 side = a.transform.InverseTransformDirection(a.GetComponent<CYGameInterface>().MyVelocity);
			Assert.True(Mathf.Abs(side.x) > 5f);
			// The dodge recovers (2 s after its 0.75 s of steps) before the next one.
			Assert.True(EngineLoop.RunUntil(() => CYTraceManager.Lines.FindAll(l => l.Contains("COMM Dodging ")).Count == 2, 600));
			Assert.True(Time.time - first >= 2.75f);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ADodgeEndingOnAZeroIntervalStepWithoutRecoveryEndsAndComesAgain()
		{
			Setup();
			// Its last step waits on no ability, and no recover time follows.
			CYShipData.Setup(new TextAsset("maneuver hop\ntiming seconds\nstrafedir\ninterval 0.25\nstrafe 1\ninterval 0\nbrakes 1\n"), new TextAsset("ship dodger\ndodge hop\nchance Facing 100 100 100\nweight 0 1 1 1\n"));
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", Vector3.zero);
			a.ShipData = "dodger";
			GameObject player = Player(new Vector3(0f, 0f, 30f));
			player.transform.rotation = Quaternion.LookRotation(-Vector3.forward);
			EngineLoop.Run(10);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			// Each dodge ends, ready at once for the next.
			Assert.True(EngineLoop.RunUntil(() => CYTraceManager.Lines.FindAll(l => l.Contains("COMM Dodging ")).Count == 2, 300));
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// A stingray tactic guarded by DistanceLT 10 and a sniper tactic with no condition,
		/// against a player 50 away. The 28 to 36 band lies beyond the 14 to 26 that the stingray
		/// test checks, so the ship is not holding stingray range here.
		/// </summary>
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
			EngineLoop.Run(10);
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			EngineLoop.Run(600);
			Assert.InRange(Vector3.Distance(a.transform.position, player.transform.position), 28f, 36f);
			Assert.True(Units.RunUntilTouching(() => player.GetComponent<Entity>().damage.currentEffectiveHealth < 1000f, 300));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void WhenNoTacticalConditionHoldsTheShipKeepsItsTactic()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase a = Ship(squad, "A", Vector3.zero);
			a.TacticalTypes = new[] { ShipAIBase.ShipTypeEnum.stingray, ShipAIBase.ShipTypeEnum.sniper };
			// With the player at 50, neither condition holds, since 50 is not under 10 and not
			// over 100.
			a.TacticalConditions1 = new[] { ShipAIBase.TacticsEnum.DistanceLT, ShipAIBase.TacticsEnum.DistanceGT };
			a.TacticalTriggerValues1 = new[] { 10f, 100f };
			a.TacticalMinTimes = new[] { 1f, 1f };
			GameObject player = Player(new Vector3(0f, 0f, 50f));
			EngineLoop.Run(10);
			// Recorded before the target is set, so the comparison covers the whole engagement.
			ShipAIBase.ShipTypeEnum tactic = a.CurrentTacticalType;
			squad.SetTarget(player, TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum.clear);
			EngineLoop.Run(120);
			Assert.Equal(tactic, a.CurrentTacticalType);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// After AssignCoverPoint, all three ships take cover within 12 of the point, and A and B
		/// face 100 to 140 degrees apart.
		/// </summary>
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
			// A threat near both squads stays on the merged squad's records.
			GameObject mine = new GameObject("Mine");
			mine.transform.position = new Vector3(5f, 0f, 10f);
			mine.layer = LayerMask.NameToLayer("Threats");
			mine.AddComponent<SphereCollider>();
			CYThreatInfo threat = mine.AddComponent<CYThreatInfo>();
			Assert.True(EngineLoop.RunUntil(() => alpha.TotalCount == 2 || beta.TotalCount == 2, 300));
			// Zero means the other squad is left empty, so the two single-ship squads became one
			// squad of two.
			Assert.Equal(0, alpha.TotalCount + beta.TotalCount - 2);
			Assert.All((alpha.TotalCount == 2 ? alpha : beta).Threats, record => Assert.Same(threat, record.Threat));
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// Losing B while calm puts the surviving ships' target status to known and sends an
		/// UnexpectedDeath message.
		/// </summary>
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
			// Unity's overloaded == reports a destroyed object as null, so this confirms B is
			// gone.
			Assert.True(b == null);
			Assert.Equal(1, squad.TotalCount);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// When every ship is marked not visible, the squad and each ship switch to simple AI; one
		/// visible ship is enough to switch the squad back.
		/// </summary>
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
			// The anchor stays at the origin, so position.magnitude below is the ship's distance
			// from the leash.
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
			// The player is at 200, but the ship ends 25 to 45 from the anchor, around the 30-unit
			// range, instead of following.
			Assert.InRange(a.transform.position.magnitude, 25f, 45f);
			Assert.Empty(EngineLoop.exceptions);
		}
			[Fact]
		public void AReporterWhoseTargetIsDestroyedRejoinsItsSquad()
		{
			Setup();
			ShipAIBase scout;
			CYSoldierSquad[] squads = Scouting(-400f, out scout);
			Assert.True(Units.RunUntilTouching(() => scout.Squad != squads[1] && scout.CurrentAction == ShipAIBase.ActionEnum.report, 300));
			// Destroying Beta's squad object also destroys the enemy ship parented under it, so
			// the scout has nothing left to report.
			Object.Destroy(squads[2].gameObject);
			Assert.True(EngineLoop.RunUntil(() => scout.Squad == squads[1], 60));
			Assert.Empty(EngineLoop.exceptions);
		}
			/// <summary>
			/// A watcher with no attack role sees the intruder and sends the idle patrol squad 30
			/// away to search, while it stays watching.
			/// </summary>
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
			/// <summary>
			/// The freighter neither attacks nor is set to report, so it flees on its own. It
			/// starts about 40.3 from the player and must end more than 60 away.
			/// </summary>
			[Fact]
		public void AShipThatNeitherFightsNorReportsFleesOnItsOwn()
		{
			Setup();
			CYSoldierSquad squad = Squad("Alpha", Vector3.zero);
			ShipAIBase fighter = Ship(squad, "Fighter", new Vector3(-5f, 0f, 0f)), freighter = Ship(squad, "Freighter", new Vector3(5f, 0f, 0f), 1);
			freighter.ShipAttacks = false;
			GameObject player = Player(new Vector3(0f, 0f, 40f));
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
