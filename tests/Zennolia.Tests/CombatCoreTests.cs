/*
 * Drives single units through the frame loop to check damage, status effects, shields, projectiles
 * and hazards. Each test calls Units.Setup with a fragment of stat fields for the test unit, then
 * builds units with Units.Fighter. It deals hits or inflicts effects, and advances time with
 * EngineLoop.Step, Run or RunUntil before it asserts, so health is always read after at least one
 * frame. Most tests finish by asserting that EngineLoop.exceptions is empty, so an error raised
 * inside any frame fails the test even when every other assert passes.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Zennolia.Tests
{
	/// <summary>
	/// Hits, death, invincibility, status effects and shields on units built by the frame loop.
	/// </summary>
	public class CombatCoreTests
	{
		/// <summary>
		/// The cast gives the tests the DamageModule members they need, such as allowFriendlyFire,
		/// SetCurHealth, SetMaxHealth, ReceivePickup and HasState; it throws InvalidCastException
		/// if the unit's damage module is some other type.
		/// </summary>
		private static DamageModule Damage(Entity unit)
		{
			return (DamageModule)unit.damage;
		}

		[Fact]
		public void HitsLandOnceAFrameAfterResistancesFriendlyFireAndTheFloor()
		{
			// The unit has 100 health and a projectile-attack resistance of 0.5; the asserts below
			// expect that resistance to halve the laser hit and leave the impact hits whole.
			Units.Setup("\"maxHealth\":100,\"resistProjectileAttack\":0.5");
			Entity unit = Units.Fighter(Vector3.zero);
			int taken = 0;
			// Counts OnTakeDamage firings, so the test can show the duplicated hit raised the
			// event only once.
			unit.damage.OnTakeDamage += () => taken++;

			// Two hits built with the same arguments are dealt before a single step. Health drops
			// 100 → 80 rather than 60, and the counter reads 1.
			unit.damage.DealDamage(Units.Hit(1, 20f, DamageTypes.Impact));
			unit.damage.DealDamage(Units.Hit(1, 20f, DamageTypes.Impact));
			EngineLoop.Step();
			Assert.Equal(80f, unit.damage.currentEffectiveHealth);
			Assert.Equal(1, taken);

			// A fractional impact hit of 0.4 takes health from 80 to 79, so the asserted result is
			// a whole point lost.
			unit.damage.DealDamage(Units.Hit(2, 0.4f, DamageTypes.Impact));
			EngineLoop.Step();
			Assert.Equal(79f, unit.damage.currentEffectiveHealth);

			// 20 laser damage at 0.5 resistance costs 10: 79 → 69.
			unit.damage.DealDamage(Units.Hit(3, 20f, DamageTypes.Laser));
			EngineLoop.Step();
			Assert.Equal(69f, unit.damage.currentEffectiveHealth);

			// Friendly fire is turned off and both objects carry a TagsComponent, so a 30-damage
			// hit whose dealing object is the ally must leave health at 69.
			Damage(unit).allowFriendlyFire = false;
			GameObject ally = new GameObject("Ally");
			ally.AddComponent<TagsComponent>();
			unit.gameObject.AddComponent<TagsComponent>();
			DamageInfo friendly = Units.Hit(4, 30f, DamageTypes.Impact);
			friendly._damageDealingObject = ally;
			unit.damage.DealDamage(friendly);
			EngineLoop.Step();
			Assert.Equal(69f, unit.damage.currentEffectiveHealth);
			// Errors raised during frames are gathered in EngineLoop.exceptions; an empty list
			// means no frame threw.
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ALethalHitKillsTheUnitOnceAndCountsTheKill()
		{
			// 10 health and a death system, so the 30-point laser hit below is lethal.
			Units.Setup("\"maxHealth\":10");
			Entity unit = Units.Fighter(Vector3.zero, death: true);
			DamageModule damage = Damage(unit);
			List<Entity> destroyed = new List<Entity>();
			// Records the entity of each EntityDestroyedEvent. The listener is removed right after
			// the step so it does not outlive this test.
			System.Action<EntityDestroyedEvent> onDestroyed = e => destroyed.Add(e.entity);
			GameplayEventManager.AddListener(onDestroyed);
			// The kill count is taken before the hit, so the check is relative to whatever kills
			// were already recorded.
			int kills = Singleton<MissionManager>.Instance.missionStats.kills.Count;

			unit.damage.DealDamage(Units.Hit(1, 30f, DamageTypes.Laser));
			EngineLoop.Step();
			GameplayEventManager.RemoveListener(onDestroyed);

			// Exactly one destroyed event, for this unit, and exactly one more kill.
			Assert.Equal(new List<Entity> { unit }, destroyed);
			Assert.Equal(kills + 1, Singleton<MissionManager>.Instance.missionStats.kills.Count);
			Assert.True(damage.HasState(ModuleStates.Locked));
			// Unity's overloaded == makes a destroyed object compare equal to null, which is how
			// the test sees that the unit is gone.
			Assert.True(unit == null);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ToggledInvincibilityOutlastsSetInvincibleButNotAnInstantKill()
		{
			Units.Setup();
			Entity unit = Units.Fighter(Vector3.zero, death: true);

			// ToggleInvincible(true) grants an invincibility that the later SetInvincible(false)
			// does not clear, so the 30-point laser hit leaves health at 100.
			unit.damage.ToggleInvincible(true);
			unit.damage.SetInvincible(false);
			unit.damage.DealDamage(Units.Hit(1, 30f, DamageTypes.Laser));
			EngineLoop.Step();
			Assert.Equal(100f, unit.damage.currentEffectiveHealth);

			// A hit flagged _killInstantly still kills the toggled-invincible unit, even with only
			// 1 damage.
			DamageInfo kill = Units.Hit(2, 1f, DamageTypes.Laser);
			kill._killInstantly = true;
			unit.damage.DealDamage(kill);
			EngineLoop.Step();
			Assert.True(unit == null);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void PickupsAndMaxHealthChangesKeepHealthInRange()
		{
			Units.Setup();
			Entity unit = Units.Fighter(Vector3.zero);
			DamageModule damage = Damage(unit);

			// At 90 of 100, a 30-point health pickup is accepted but caps at 100. A second pickup
			// at full health is refused and returns false.
			damage.SetCurHealth(90f);
			Assert.True(damage.ReceivePickup(PickupType.health, 30f, null));
			Assert.Equal(100f, damage.currentEffectiveHealth);
			Assert.False(damage.ReceivePickup(PickupType.health, 30f, null));
			// Raising max health to 150 raises current health with it to 150. Lowering max health
			// to 50 clamps the current 80 down to 50.
			damage.SetMaxHealth(150f);
			Assert.Equal(150f, damage.currentEffectiveHealth);
			damage.SetCurHealth(80f);
			damage.SetMaxHealth(50f);
			Assert.Equal(50f, damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}
		/// <summary>
		/// Properties that let the unit's status-effect handler accept the given effect. The impact
		/// curve is flat at 1, and both reduction curves rise linearly from 0 to 1. Impact is
		/// capped at 600, and several instances of the effect may run at once.
		/// </summary>
		private static StatusEffectProperties Handles(StatusEffects effect)
		{
			return new StatusEffectProperties { _effectType = effect, _lifetimeScalar = 1f, _impactScalar = 1f, _maxImpact = 600f, _baseEffectImpact = 1f, _multipleStatusEffectInstancesAllowed = true, _impactCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f), _sustainedReductionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f), _reductionCooloffCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f) };
		}

		[Fact]
		public void EachStatusEffectLandsAndTicksOnTheUnit()
		{
			Units.Setup("\"maxHealth\":200,\"resistFireEffectTimeModifier\":1,\"resistFrozenEffectTimeModifier\":1,\"resistElecEffectTimeModifier\":1,\"resistStunEffectTimeModifier\":1");
			List<StatusEffectProperties> handled = new List<StatusEffectProperties>();
			// Each effect this test inflicts is listed as handled on the unit.
			foreach (StatusEffects effect in new[] { StatusEffects.Acid, StatusEffects.Electrified, StatusEffects.Fire, StatusEffects.Frozen, StatusEffects.Gunk, StatusEffects.Knockback, StatusEffects.Shockback, StatusEffects.Stun }) handled.Add(Handles(effect));
			Entity unit = Units.Fighter(Vector3.zero, effects: handled.ToArray());
			DamageModule damage = Damage(unit);
			MobilityModule mobility = (MobilityModule)unit.mobility;
			// Drag is read before any effect, so the final check can show it returns to this
			// value.
			float drag = mobility.drag;

			FireStatusEffectData fire = FireStatusEffectData.NewObject();
			fire._lifetime = 3f;
			// Fire burns 5% of max health per second, which is 200 × 0.05 = 10 a second. The
			// asserted 180 once time passes 1.5 means 20 lost, twice that rate.
			fire._percentHealthDamagePerSecond = 0.05f;
			Assert.True(unit.damage.InflictStatusEffect(fire));
			EngineLoop.RunUntil(() => Time.time > 1.5f, 200);
			Assert.Equal(180f, unit.damage.currentEffectiveHealth);
			// The fire's 3-second lifetime has not run out yet.
			Assert.True(unit.damage.StatusEffectActive(StatusEffects.Fire));

			FrozenStatusEffectData frozen = FrozenStatusEffectData.NewObject();
			frozen._lifetime = 1f;
			frozen._moveSpeedModifier = -0.5f;
			Assert.True(unit.damage.InflictStatusEffect(frozen));
			EngineLoop.Step();
			// Freezing shows up as the Frozen state on the mobility module after one frame.
			Assert.True(mobility.HasState(ModuleStates.Frozen));

			ElectrifiedStatusEffectData elec = ElectrifiedStatusEffectData.NewObject();
			elec._lifetime = 1f;
			Assert.True(unit.damage.InflictStatusEffect(elec));
			EngineLoop.Step();
			Assert.True(mobility.HasState(ModuleStates.Elec));
			// Electrified adds the mobility Elec state and also makes IsStunned report true.
			Assert.True(unit.damage.IsStunned());

			StunStatusEffectData stun = StunStatusEffectData.NewObject();
			stun._lifetime = 1f;
			Assert.True(unit.damage.InflictStatusEffect(stun));
			ShockbackStatusEffectData shock = ShockbackStatusEffectData.NewObject();
			shock._lifetime = 1f;
			Assert.True(unit.damage.InflictStatusEffect(shock));
			EngineLoop.Step();
			// Stun and shockback inflicted together leave mobility in the Stunned state.
			Assert.True(mobility.HasState(ModuleStates.Stunned));

			KnockbackStatusEffectData knockback = KnockbackStatusEffectData.NewObject();
			// A knockback of 10 along +x and a gunk of degree 2 are applied together. Ten frames
			// later the unit moves in +x and its drag is above the starting value.
			knockback._knockbackForce = new Vector3(10f, 0f, 0f);
			knockback._lifetime = 0.5f;
			Assert.True(unit.damage.InflictStatusEffect(knockback));
			GunkStatusEffectData gunk = GunkStatusEffectData.NewObject();
			gunk._lifetime = 2f;
			gunk._effectDegree = 2f;
			gunk._gunkType = GunkTypes.Gunk;
			gunk._gunkFadeCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			Assert.True(unit.damage.InflictStatusEffect(gunk));
			AcidStatusEffectData acid = AcidStatusEffectData.NewObject();
			acid._lifetime = 2f;
			acid._effectDegree = 1f;
			acid._gunkType = GunkTypes.Gunk;
			acid._gunkFadeCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			Assert.True(unit.damage.InflictStatusEffect(acid));
			EngineLoop.Run(10);
			Assert.True(unit.mobility.velocity.x > 0f);
			Assert.True(mobility.drag > drag);

			// By time 6, every effect has outlived its lifetime of at most 3 seconds, all of them
			// inflicted before time 2. Fire is over, no movement state remains, and drag is back
			// to its start within three decimal places.
			EngineLoop.RunUntil(() => Time.time > 6f, 400);
			Assert.False(unit.damage.StatusEffectActive(StatusEffects.Fire));
			Assert.False(mobility.HasState(ModuleStates.Frozen) || mobility.HasState(ModuleStates.Stunned) || mobility.HasState(ModuleStates.Elec));
			Assert.Equal(drag, mobility.drag, 3);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AHitThatReleasesAStunEndsItAfterItsOwnDuration()
		{
			// The stun time modifier is 1, and the unit handles only the stun effect.
			Units.Setup("\"maxHealth\":200,\"resistStunEffectTimeModifier\":1");
			Entity unit = Units.Fighter(Vector3.zero, effects: new[] { Handles(StatusEffects.Stun) });
			MobilityModule mobility = (MobilityModule)unit.mobility;
			DamageInfo stun = Units.Hit(1, 1f);
			// A 1-damage hit that stuns for 5 seconds.
			stun._stuns = true;
			stun._stunDuration = 5f;
			unit.damage.DealDamage(stun);
			EngineLoop.Step();
			Assert.True(mobility.HasState(ModuleStates.Stunned));

			// A second hit releases the stun with its own 0.5-second duration. About a second
			// later the stun is over, although the original 5 seconds have not passed.
			DamageInfo release = Units.Hit(2, 1f);
			release._releasesStun = true;
			release._stunDuration = 0.5f;
			unit.damage.DealDamage(release);
			float start = Time.time;
			EngineLoop.RunUntil(() => Time.time - start > 1f, 100);
			Assert.False(mobility.HasState(ModuleStates.Stunned));
			Assert.Empty(EngineLoop.exceptions);
		}
		[Fact]
		public void GunkDragsByItsDegreeTimesTheImpactScalarOnce()
		{
			Units.Setup();
			StatusEffectProperties handled = Handles(StatusEffects.Gunk);
			// With the handler's impact scalar at 2, gunk of degree 1.5 should add 1.5 × 2 = 3 to
			// drag. The add happens once, not again in each of the ten frames.
			handled._impactScalar = 2f;
			Entity unit = Units.Fighter(Vector3.zero, effects: new[] { handled });
			float drag = unit.mobility.drag;

			GunkStatusEffectData gunk = GunkStatusEffectData.NewObject();
			gunk._lifetime = 2f;
			gunk._effectDegree = 1.5f;
			gunk._gunkType = GunkTypes.Gunk;
			Assert.True(unit.damage.InflictStatusEffect(gunk));
			EngineLoop.Run(10);
			Assert.Equal(drag + 3f, unit.mobility.drag, 3);
			Assert.Empty(EngineLoop.exceptions);
		}
		[Fact]
		public void ShieldsTakeHitsFirstPopThenRechargeAfterTheCooldown()
		{
			// 50 shield that regenerates at 10 a second after a 1-second wait, over 100 health.
			Units.Setup("\"maxHealth\":100,\"maxShield\":50,\"shieldRegenSpeed\":10,\"shieldsRestoreWaitTime\":1");
			Entity unit = Units.Fighter(Vector3.zero, shields: true);
			// ShipShields sits on the instantiated damage module, reached through the Damage
			// module definition.
			ShipShields shields = unit.moduleDefs[(int)Entity.ModuleType.Damage].instance.GetComponent<ShipShields>();
			Assert.Equal(50f, unit.damage.currentShields);

			// A 30 laser hit is taken fully by the shield (50 → 20), and health is untouched.
			unit.damage.DealDamage(Units.Hit(1, 30f, DamageTypes.Laser));
			EngineLoop.Step();
			Assert.Equal(20f, shields._curShield);
			Assert.Equal(100f, unit.damage.currentEffectiveHealth);

			// 80 against the remaining 20 pops the shield to 0 and marks it down. The 60 left over
			// does not reach health, which stays at 100.
			unit.damage.DealDamage(Units.Hit(2, 80f, DamageTypes.Laser));
			EngineLoop.Step();
			Assert.Equal(0f, shields._curShield);
			Assert.True(shields._shieldsDown);
			Assert.Equal(100f, unit.damage.currentEffectiveHealth);

			// With the shield down, the next 30 reaches health: 100 → 70.
			unit.damage.DealDamage(Units.Hit(3, 30f, DamageTypes.Laser));
			EngineLoop.Step();
			Assert.Equal(70f, unit.damage.currentEffectiveHealth);

			// After the 1-second wait, 2.5 seconds leave up to 1.5 seconds of regen at 10 a
			// second, which is up to 15. The range 5–20 allows for frame timing.
			float hitTime = Time.time;
			EngineLoop.RunUntil(() => Time.time > hitTime + 2.5f, 400);
			Assert.InRange(shields._curShield, 5f, 20f);
			Assert.False(shields._shieldsDown);
			Assert.Empty(EngineLoop.exceptions);
		}
		[Fact]
		public void DirectDamageSplitsRangedDamageAndBuildsScaledStubHits()
		{
			// Ranged primary damage of 30 with rangedKnockback 10.
			Units.Setup("\"primaryDamage\":30,\"rangedKnockback\":10");
			DirectDamage damage = new DirectDamage { _statLookupAttackCategory = AttackCategories.Ranged, _distributedDamageDivider = 5f, _damageTypes = new[] { DamageTypes.Laser } };
			damage.SynchronizeValues("TestUnit");
			// SynchronizeValues reads the ranged stats for TestUnit. 30 split by the divider of 5
			// gives a _damageValue of 6.
			Assert.Equal(6f, damage._damageValue);
			Assert.False(damage.DamageDataHasStatusEffect(StatusEffects.Stun));

			// Adds a fire element worth 5 damage that inflicts a fire effect.
			damage._elementEffects.Add(new ElementEffect { _addedDamageValue = 5f, _effectDamageType = DamageTypes.Fire, _statusEffectToInflict = new StatusEffectDamageData(StatusEffects.Fire, 0f, 2f, 1f) });
			DamageInfo hit = damage.GenerateStubDamageInfo(new Vector3(0f, 0f, 3f), Vector3.one, 2f);

			// The asserted 17 equals 6 × 2 + 5. The base 6 is doubled by the scaled stub hit, and
			// the element's 5 is counted once.
			Assert.Equal(17f, hit._damageValue);
			Assert.Contains(DamageTypes.Fire, hit._damageTypes);
			// The hit's direction is the position (0,0,3) normalised, which is forward.
			Assert.Equal(Vector3.forward, hit._incomingDamageDirection);
			KnockbackStatusEffectData knockback = (KnockbackStatusEffectData)hit._statusEffects.Find(e => e._type == StatusEffects.Knockback);
			// The hit carries a knockback built from rangedKnockback 10 along that direction:
			// (0,0,10).
			Assert.Equal(new Vector3(0f, 0f, 10f), knockback._knockbackForce);
			// The element's fire effect comes first in the hit's effect list.
			Assert.Equal(StatusEffects.Fire, hit._statusEffects[0]._type);
		}
		[Fact]
		public void AFiredProjectileFliesAndDiesOnItsFirstHit()
		{
			// A range of 20 with a rangedVelocity of 25; the gun's own MuzzleVelocity of 10 is set
			// below.
			Units.Setup("\"maxHealth\":100,\"primaryAttackRange\":20,\"rangedVelocity\":25,\"primaryAttackSize\":1");
			GameObject shot = Units.Prefab<Rigidbody>("Shot");
			shot.AddComponent<SphereCollider>().isTrigger = true;
			shot.AddComponent<ProjectileScript>()._hitTagTargets = new ProjectileScript.HitTagTarget[0];
			GameObject gun = Units.Prefab<ProjectileWeaponModule>("Gun");
			gun.GetComponent<ProjectileWeaponModule>().projectilePrefab = shot;
			gun.GetComponent<ProjectileWeaponModule>().MuzzleVelocity = 10f;
			// A 10-second fire interval keeps this gun to a single shot during the test.
			gun.GetComponent<ProjectileWeaponModule>().fireInterval = 10f;
			Entity shooter = Units.Unit<Entity>(Vector3.zero);
			shooter.abilityDefs.Add(new Entity.ModuleDefinition { prefab = gun });
			Units.Start(shooter);
			Entity target = Units.Fighter(new Vector3(0f, 0f, 5f));
			List<GameObject> hits = new List<GameObject>();
			System.Action<ProjectileDestroyedEvent> onDestroyed = e => hits.Add(e.hitObject);
			GameplayEventManager.AddListener(onDestroyed);

			shooter.abilities[0].ActivateAbility();
			EngineLoop.Run(30);
			ProjectileScript projectile = Object.FindObjectOfType<ProjectileScript>();
			// The asserted lifetime of 2 equals the range 20 divided by the muzzle velocity 10.
			// After 30 frames the shot is expected between z 3 and 6.
			Assert.Equal(2f, projectile.GetLifetime());
			Assert.InRange(projectile.transform.position.z, 3f, 6f);
			Collider hull = target.body.GetSockets(Socket.InputType.DamageCollider)[0].GetComponent<Collider>();
			// The trigger is delivered with SendMessage, as the physics engine would deliver it,
			// against the target's damage-collider socket.
			projectile.SendMessage("OnTriggerEnter", hull);
			EngineLoop.Step();
			GameplayEventManager.RemoveListener(onDestroyed);

			Assert.Equal(new List<GameObject> { hull.gameObject }, hits);
			// The projectile is deactivated rather than destroyed after its first hit, and one
			// destroyed event names the hull it hit.
			Assert.False(projectile.gameObject.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}
		[Fact]
		public void AnAcidPoolBurnsWhatIsSubmergedOncePerInterval()
		{
			Units.Setup();
			GameObject poolObj = new GameObject("AcidPool");
			// The pool object stays inactive while its components are configured. Unity runs Awake
			// and OnEnable only once it is activated below.
			poolObj.SetActive(false);
			poolObj.AddComponent<BoxCollider>().size = new Vector3(10f, 1f, 10f);
			SphereCollider submersion = poolObj.AddComponent<SphereCollider>();
			submersion.isTrigger = true;
			poolObj.AddComponent<TriggerCollisionRootHandler>();
			AcidPool pool = Units.Defaults(poolObj.AddComponent<AcidPool>());
			pool.submersionCollider = submersion;
			pool.threatTriggerSpacing = 100f;
			pool._lookupKey = "Hazard";
			// Each object in the pool is damaged at most once every 0.5 seconds.
			pool._damageIntervalPerObject = 0.5f;
			pool._submersionDamage = new DirectDamage { _statLookupAttackCategory = AttackCategories.Area, _damageTypes = new[] { DamageTypes.Fire } };
			poolObj.SetActive(true);
			// A few frames let the pool set itself up before the unit arrives.
			EngineLoop.Run(5);
			Entity unit = Units.Fighter(Vector3.zero);
			GameObject feeler = new GameObject("Feeler");
			feeler.transform.parent = unit.body.transform;
			EntityTriggerCollider trigger = feeler.AddComponent<EntityTriggerCollider>();

			float entered = Time.time;
			// Entering the submersion trigger through a child feeler of the unit's body. The 85
			// asserted after 1.2 seconds fits three hits of 5, at entry and at each 0.5-second
			// mark after it.
			trigger.SendMessage("OnTriggerEnter", (Collider)submersion);
			EngineLoop.RunUntil(() => Time.time > entered + 1.2f, 200);
			Assert.Equal(85f, unit.damage.currentEffectiveHealth);

			// After the unit leaves the pool, 120 more frames bring no further damage.
			trigger.SendMessage("OnTriggerExit", (Collider)submersion);
			EngineLoop.Run(120);
			Assert.Equal(85f, unit.damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}
	}
}
