/*
 * Builds ships, guns, shots, bombs, effect ports and death scripts the way the game assembles
 * them, runs them in the frame loop and checks health, effects, spawned objects and physics. Ship
 * assembles a unit from body, damage, mobility and brain prefabs, letting a test edit those
 * prefabs before Units.Start. Fire puts a gun of a given shot on such a ship and fires once.
 * Physics contacts and animation events are delivered with SendMessage, and time moves through
 * EngineLoop. Logged captures console output so tests can check what the game logs.
 */
using System.Collections.Generic;
using CustomExtensions;
using UnityEngine;
using Xunit;

namespace Zennolia.Tests
{
	/// <summary>
	/// Weapons, projectiles, area damage, ports, shields, passives and death scripts, run by the
	/// frame loop on units built as the game builds them.
	/// </summary>
	public class CombatTests
	{
		/// <summary>
		/// A started unit with a hull damage collider, a damage module (with shields when asked, and
		/// a death system) and a brain with a passives controller; setup edits the body, damage and
		/// brain prefabs first.
		/// </summary>
		private static Entity Ship(Vector3 position, bool shields = false, System.Action<GameObject, GameObject, GameObject> setup = null, params GameObject[] abilities)
		{
			// The body prefab is given a hull socket; later helpers find the hull through its
			// DamageCollider.
			GameObject body = Units.Body();
			Units.Socket(body, "Hull", Socket.InputType.DamageCollider | Socket.InputType.Collider).gameObject.AddComponent<DamageCollider>();
			GameObject damage = Units.Prefab<DamageModule>("Damage");
			// An empty handled-effects list means this ship accepts no status effects unless setup
			// replaces the list.
			damage.AddComponent<DamageModuleStatusEffectHandler>()._handledStatusEffects = new StatusEffectProperties[0];
			if (shields) damage.AddComponent<ShipShields>();
			GameObject brain = Units.Prefab<Brain>("Brain");
			brain.AddComponent<PassivesController>();
			// setup runs before the default death system is added. If setup adds any component
			// that GetComponent<UnitDeathBase> finds, the plain UnitDeathBase is not added.
			if (setup != null) setup(body, damage, brain);
			if (!damage.GetComponent<UnitDeathBase>()) damage.AddComponent<UnitDeathBase>();
			Entity entity = Units.Unit<Entity>(position, new Dictionary<Entity.ModuleType, GameObject>
			{
				{ Entity.ModuleType.Damage, damage },
				{ Entity.ModuleType.Mobility, Units.Prefab<MobilityModule>("Mobility") },
				{ Entity.ModuleType.Brain, brain }
			});
			// The body goes into the Body module definition by index, before Units.Start runs.
			entity.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			// Ability prefabs become ability definitions in argument order, so abilityDefs[i] is
			// the i-th ability passed.
			foreach (GameObject ability in abilities) entity.abilityDefs.Add(new Entity.ModuleDefinition { prefab = ability });
			entity.gameObject.AddComponent<Rigidbody>();
			return Units.Start(entity);
		}

		/// <summary>
		/// Adds an empty child under parent with a T component and returns the child GameObject,
		/// not the component.
		/// </summary>
		private static GameObject Child<T>(GameObject parent, string name) where T : Component
		{
			GameObject child = new GameObject(name);
			child.transform.parent = parent.transform;
			child.AddComponent<T>();
			return child;
		}

		/// <summary>
		/// A reference to an effect prefab that carries a GenericShieldEffect of the given kind.
		/// </summary>
		private static GameObjectReference Effect(ShieldEffects type)
		{
			// The prefab is named after the effect kind, and its effectType is set so Effects can
			// count instances of it.
			GameObject prefab = Units.Prefab<GenericShieldEffect>(type + "Effect");
			prefab.GetComponent<GenericShieldEffect>().effectType = type;
			return new GameObjectReference(type.ToString()) { Reference = prefab };
		}

		private static int Effects(Transform parent, ShieldEffects type)
		{
			// GetComponentsInChildren without includeInactive skips inactive objects. An effect
			// whose object is deactivated or destroyed drops out of the count.
			int count = 0;
			foreach (GenericShieldEffect effect in parent.GetComponentsInChildren<GenericShieldEffect>())
			{
				if (effect.effectType == type) count++;
			}
			return count;
		}

		private static ShieldEffectsScript ShieldVisuals(GameObject holder)
		{
			// Shield visuals with a radius of 4. Pop, down, recharge-start and directional-hit
			// each get a countable effect prefab. Recharge-complete is a reference named "none"
			// with no prefab set, and there are no directional-hit clips.
			holder.AddComponent<ShieldRadiusScript>()._radius = 4f;
			ShieldEffectsScript visuals = holder.AddComponent<ShieldEffectsScript>();
			visuals.shieldPopEffect = Effect(ShieldEffects.Pop);
			visuals.shieldDownEffect = Effect(ShieldEffects.Down);
			visuals.shieldRechargeStartEffect = Effect(ShieldEffects.Recharge);
			visuals.shieldRechargeCompleteEffect = new GameObjectReference("none");
			visuals.directionalHitEffect = Effect(ShieldEffects.DirectionalHit);
			visuals.directionalHitEffectClips = new AnimationClip[0];
			return visuals;
		}

		[Fact]
		public void TheLegacyHealthScriptCyclesInDebugAndDiesOfARealHit()
		{
			Units.Setup();
			GameObject ship = new GameObject("OldShip");
			HealthScript health = ship.AddComponent<HealthScript>();
			// 3 health with the debug cycle on, which changes health without any hit.
			health._maxHealth = health._curHealth = 3;
			health.debugHealthCycle = true;
			ship.AddComponent<UnitDeathBase>();

			// One frame of the cycle takes 3 → 2, so the percentage reads 2/3. Two more frames
			// bring it back to 3.
			EngineLoop.Step();
			Assert.Equal(2, health._curHealth);
			Assert.Equal(2f / 3f, health._healthPercentage, 3);
			EngineLoop.Run(2);
			Assert.Equal(3, health._curHealth);
			health.debugHealthCycle = false;
			// With the cycle off, UpdateHealth(5) leaves health at 0. The script marks itself
			// dead, and the death system destroys the ship.
			health.UpdateHealth(5);
			EngineLoop.Step();

			Assert.Equal(0, health._curHealth);
			Assert.False(health._alive);
			Assert.True(ship == null);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void TheLegacyShieldPopsThroughItsEffectsAndRechargesAfterCooling()
		{
			Units.Setup();
			GameObject ship = new GameObject("OldShip");
			ShieldScript shield = ship.AddComponent<ShieldScript>();
			// 100 shield that recharges at 50 a second after a cooldown of 1 second.
			shield._maxShield = 100f;
			shield._rechargeRate = 50f;
			shield._coolDownRate = 1f;
			GameObject shieldCollider = new GameObject("ShieldCollider");
			shieldCollider.transform.parent = ship.transform;
			// The visuals go on a child object, and the effect counts below are taken under it.
			ShieldVisuals(shieldCollider);
			EngineLoop.Step();

			// DamageShields applies at once, with no step needed: 100 − 30 = 70.
			shield.DamageShields(30, Vector3.forward);
			Assert.Equal(70f, shield._curShield);
			// 100 more against the remaining 70 pops the shield to 0. One pop effect and one down
			// effect appear under the collider.
			shield.DamageShields(100, Vector3.forward);
			EngineLoop.Step();
			Assert.True(shield.ShieldsDown());
			Assert.Equal(0f, shield._curShield);
			Assert.Equal(1, Effects(shieldCollider.transform, ShieldEffects.Pop));
			Assert.Equal(1, Effects(shieldCollider.transform, ShieldEffects.Down));

			// By 1.2 seconds the 1-second cooldown is over. The shield is recharging, partway
			// between 0 and 100, the down effect is gone and one recharge effect shows.
			EngineLoop.RunUntil(() => Time.time > 1.2f, 200);
			Assert.False(shield.ShieldsDown());
			Assert.True(shield._curShield > 0f && shield._curShield < 100f);
			Assert.Equal(0, Effects(shieldCollider.transform, ShieldEffects.Down));
			Assert.Equal(1, Effects(shieldCollider.transform, ShieldEffects.Recharge));
			// The shield recharges until ShieldsFull, then reads exactly 100.
			EngineLoop.RunUntil(() => shield.ShieldsFull(), 400);
			Assert.Equal(100f, shield._curShield);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ShipShieldsDriveTheVisualsOnTheShieldSocket()
		{
			// 100 shield regenerating at 50 a second after a 1-second wait, over 100 health.
			Units.Setup("\"maxHealth\":100,\"maxShield\":100,\"shieldRegenSpeed\":50,\"shieldsRestoreWaitTime\":1");
			// setup adds a ShipShield socket to the body prefab; the visuals are then put on the
			// instantiated socket.
			Entity unit = Ship(Vector3.zero, true, (body, damage, brain) => Units.Socket(body, "Shield", Socket.InputType.ShipShield));
			Transform socket = unit.body.GetSockets(Socket.InputType.ShipShield)[0].transform;
			ShieldVisuals(socket.gameObject);

			// 150 against 100 shield leaves the shield at 0 and health at 100, so the 50 over is
			// not passed on. One pop and one down effect show on the socket.
			unit.damage.DealDamage(Units.Hit(1, 150f, DamageTypes.Laser));
			EngineLoop.Run(2);
			Assert.Equal(0f, unit.damage.currentShields);
			Assert.Equal(100f, unit.damage.currentEffectiveHealth);
			Assert.Equal(1, Effects(socket, ShieldEffects.Pop));
			Assert.Equal(1, Effects(socket, ShieldEffects.Down));

			// Once recharge starts, the down effect is gone and a recharge effect shows.
			EngineLoop.RunUntil(() => unit.damage.currentShields > 0f, 200);
			Assert.Equal(0, Effects(socket, ShieldEffects.Down));
			Assert.Equal(1, Effects(socket, ShieldEffects.Recharge));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void RegenHealsAPointAtItsRateAfterTheCooldownAndAHitStopsIt()
		{
			Units.Setup();
			GameObject glow = Units.Prefab<Transform>("RegenGlow");
			Entity unit = Ship(Vector3.zero, false, (body, damage, brain) =>
			{
				Units.Socket(body, "Status", Socket.InputType.StatusEffect);
				RegenScript regen = damage.AddComponent<RegenScript>();
				// Regen of 4 a second after a 2-second wait. The glow prefab appears under the
				// StatusEffect socket while healing.
				regen.healthRegenPerSecond = 4f;
				regen.cooldownBeforeRegen = 2f;
				regen.regenParticle = glow;
			});
			float start = Time.time;

			// The 10-point hit leaves 90. Points then come one at a time every 0.25 seconds,
			// starting 2.5 seconds after the hit: 90 at 2.4, 91 by 2.6, and 93 by 3.1 after points
			// at 2.75 and 3.0.
			unit.damage.DealDamage(Units.Hit(1, 10f, DamageTypes.Laser));
			EngineLoop.RunUntil(() => Time.time - start > 2.4f, 400);
			Assert.Equal(90f, unit.damage.currentEffectiveHealth);
			// Exactly one regen glow sits under the status socket.
			Assert.Single(unit.body.GetSockets(Socket.InputType.StatusEffect)[0].GetComponentsInChildren<Transform>(), t => t.name.StartsWith("RegenGlow"));
			EngineLoop.RunUntil(() => Time.time - start > 2.6f, 400);
			Assert.Equal(91f, unit.damage.currentEffectiveHealth);
			EngineLoop.RunUntil(() => Time.time - start > 3.1f, 400);
			Assert.Equal(93f, unit.damage.currentEffectiveHealth);

			// A second 10-point hit at about 3.1 gives 93 − 10 + 1 = 84 by 5 seconds. No later
			// point has landed yet, because the 2-second wait restarts at the hit.
			unit.damage.DealDamage(Units.Hit(2, 10f, DamageTypes.Laser));
			EngineLoop.RunUntil(() => Time.time - start > 5f, 400);
			// The point whose wait was under way when the hit came still lands.
			Assert.Equal(84f, unit.damage.currentEffectiveHealth);
			// Regen then carries health back to full.
			EngineLoop.RunUntil(() => unit.damage.currentEffectiveHealth >= 100f, 1000);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ShieldVampireRestoresShieldsWhenItsUnitKills()
		{
			// Shield regen is 1000 a second but only after a 100-second wait, so the shields stay
			// at 0 unless a kill restores them. The recharge-on-kill chance is 2.
			Units.Setup("\"maxHealth\":100,\"maxShield\":100,\"shieldRegenSpeed\":1000,\"shieldsRestoreWaitTime\":100,\"shieldRechargeOnEnemyKillChance\":2");
			// The vampire passive is a child of the brain, where the PassivesController is.
			Entity vampire = Ship(Vector3.zero, true, (body, damage, brain) => Child<PassiveAbilityShieldVampire>(brain, "Vampire"));
			Entity victim = Ship(new Vector3(10f, 0f, 0f));
			// 150 damage knocks the vampire's 100 shield to 0.
			vampire.damage.DealDamage(Units.Hit(1, 150f, DamageTypes.Laser));
			EngineLoop.Run(5);
			Assert.Equal(0f, vampire.damage.currentShields);

			DamageInfo kill = Units.Hit(2, 500f, DamageTypes.Laser);
			// The kill is credited to the vampire through both the dealing entity and the dealing
			// object.
			kill._damageDealingEntity = vampire;
			kill._damageDealingObject = vampire.gameObject;
			victim.damage.DealDamage(kill);
			EngineLoop.Run(10);

			Assert.True(victim == null);
			Assert.Equal(100f, vampire.damage.currentShields);
			Assert.Empty(EngineLoop.exceptions);
		}

		private static GameObject Spore()
		{
			// A launchable spore: a rigidbody, a collider and a LaunchedObjectScript.
			GameObject spore = Units.Prefab<Rigidbody>("Spore");
			spore.AddComponent<SphereCollider>();
			spore.AddComponent<LaunchedObjectScript>();
			return spore;
		}

		private static int Launched()
		{
			// Only spores with non-zero velocity count. An idle spore, such as the prefab, is left
			// out.
			int count = 0;
			foreach (LaunchedObjectScript spore in Object.FindObjectsOfType<LaunchedObjectScript>())
			{
				if (spore.GetComponent<Rigidbody>().velocity.sqrMagnitude > 0f) count++;
			}
			return count;
		}

		[Fact]
		public void SporeMissilesLaunchThreeSporesFromAnExplodingMissile()
		{
			Units.Setup("\"maxHealth\":100,\"secondaryMakesStickySpores\":1");
			// The owner sits 50 away, outside the missile's 5-unit push radius. Its spore passive
			// launches the spore prefab built here.
			Entity owner = Ship(new Vector3(-50f, 0f, 0f), false, (body, damage, brain) => Child<PassiveAbilitySporeMissiles>(brain, "Spores").GetComponent<PassiveAbilitySporeMissiles>()._missileSporeObject = Spore());
			Entity target = Ship(new Vector3(0f, 0f, 1f));
			GameObject missileObj = new GameObject("Missile");
			missileObj.AddComponent<SphereCollider>();
			MissileProperties missile = missileObj.AddComponent<MissileProperties>();
			// The missile's explosion does exactly 20 within a radius of 5.
			missile._explosion._minDamage = missile._explosion._maxDamage = 20f;
			missile._explosion._pushRadius = 5f;
			EngineLoop.Step();
			// The owner is set after one frame, once the missile's components have started.
			missile.SetOwner(owner);

			// The missile is triggered on the target's first collider. Afterwards it is destroyed,
			// three spores are moving, and the target has lost exactly 20.
			missileObj.SendMessage("OnTriggerEnter", target.body.GetComponentInChildren<Collider>());
			EngineLoop.Run(5);

			Assert.True(missileObj == null);
			Assert.Equal(3, Launched());
			Assert.Equal(80f, target.damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AGrappleMineStuckToAReleasedUnitBlowsUpWithItAndSporesFollow()
		{
			Units.Setup("\"maxHealth\":100,\"secondaryMakesStickySpores\":1,\"areaDamage\":30,\"primaryAttackRange\":100,\"rangedVelocity\":1");
			GameObject mine = Units.Prefab<ProjectileEffectDieWithTarget>("GrappleMine");
			ProjectileEffectExplodeOnDeath explode = mine.AddComponent<ProjectileEffectExplodeOnDeath>();
			// The mine's explosion does 30 within a radius of 6 when it dies with its target.
			explode._explosionProperties = new DamageExplosionBase { _minDamage = 30f, _pushRadius = 6f };
			explode._explosionEffectObj = new GameObjectReference();
			explode._damageData = new DirectDamage { _statLookupAttackCategory = AttackCategories.Area, _damageTypes = new DamageTypes[0] };
			mine.AddComponent<ProjectileScript>()._hitTagTargets = new ProjectileScript.HitTagTarget[0];
			mine.AddComponent<ProjectileWeaponModule>();
			GameObject brain = Units.Prefab<Brain>("Brain");
			brain.AddComponent<PassivesController>();
			// Both passives sit under the grappler's brain: one sticks the mine on what it
			// grapples, one adds spores to the bomb.
			Child<PassiveAbilityGrappleMineStick>(brain, "Mine").GetComponent<PassiveAbilityGrappleMineStick>()._grappleMine = mine;
			Child<PassiveAbilitySporeGrappleBomb>(brain, "Spores").GetComponent<PassiveAbilitySporeGrappleBomb>()._bombSporeObject = Spore();
			GrappleModule grapple = Units.Grappler(new Vector3(0f, 0f, -14f), brain);
			Entity owner = grapple.entity;
			Entity held = Ship(Vector3.zero);
			// The bystander stays at 100 through the throw. When the held ship is killed, the
			// mine's blast costs the bystander 30, leaving 70.
			Entity bystander = Ship(new Vector3(2f, 0f, -10f));

			// The owner's grapple reels the held ship in to its nose; a press throws it.
			grapple.TriggerGrapple();
			EngineLoop.Run(40);
			grapple.ActivateAbility();
			EngineLoop.Run(3);
			// The thrown ship records the grappler's entity as its last thrower.
			Assert.Same(owner, held.damage.LastThrownByEntity);
			Assert.Equal(100f, bystander.damage.currentEffectiveHealth);

			held.damage.DealDamage(Units.Hit(1, 500f, DamageTypes.Laser));
			EngineLoop.Run(10);

			Assert.True(held == null);
			Assert.Equal(70f, bystander.damage.currentEffectiveHealth);
			// Six moving spores are expected after the held ship dies.
			Assert.Equal(6, Launched());
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AnEmbeddedCrystalDropsItsPickupsAndGoes()
		{
			Units.Setup();
			GameObject shard = Units.Prefab<Transform>("Shard");
			Entity crystal = Ship(new Vector3(3f, 2f, 3f), false, (body, damage, brain) =>
			{
				// The crystal drops the shard prefab when it dies; its death effect reference has
				// no prefab.
				damage.AddComponent<PickupDropScript>()._pickups.Add(shard);
				damage.AddComponent<EmbeddedCrystalDeathScript>()._deathEffectRef = new GameObjectReference();
			});

			crystal.damage.DealDamage(Units.Hit(1, 500f, DamageTypes.Laser));
			EngineLoop.Run(3);

			Assert.True(crystal == null);
			// The clone is placed on the ground plane (y 0) within 1 of the point under the
			// crystal, (3,0,3).
			Transform dropped = GameObject.Find("Shard(Clone)").transform;
			Assert.Equal(0f, dropped.position.y);
			Assert.True(Vector3.Distance(new Vector3(3f, 0f, 3f), dropped.position) <= 1f);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ThePirateKingExplodesOverItsMarkersThenShedsItsPartsAndDies()
		{
			Units.Setup();
			GameObject blast = Units.Prefab<Transform>("Blast");
			GameObject subBlast = Units.Prefab<Transform>("SubBlast");
			Entity king = Ship(Vector3.zero, false, (body, damage, brain) =>
			{
				Socket markers = Units.Socket(body, "Markers", Socket.InputType.TransformPositionMarker);
				// Three marker points, each also listed in the socket's referenceTransforms.
				for (int i = 0; i < 3; i++) markers.referenceTransforms.Add(Child<Transform>(markers.gameObject, "Point" + i).transform);
				GameObject wing = Units.Socket(body, "Wing", Socket.InputType.DamageCollider | Socket.InputType.Collider).gameObject;
				wing.transform.localPosition = new Vector3(3f, 0f, 0f);
				// The wing sits 3 to the side on +x and has 50 health of its own.
				wing.AddComponent<DestructibleDamageCollider>().maxHealth = 50f;
				PirateKingDeath death = damage.AddComponent<PirateKingDeath>();
				death.explosions = new[] { blast };
				death._subExplosionEffect = subBlast;
			});
			// The wing transform is kept before the king dies, because its
			// DestructibleDamageCollider is removed later.
			Transform wing = king.GetComponentInChildren<DestructibleDamageCollider>().transform;

			king.damage.DealDamage(Units.Hit(1, 500f, DamageTypes.Laser));
			EngineLoop.Run(3);
			// Three frames after a lethal hit the king still exists; its death runs over time.
			Assert.True(king != null);
			EngineLoop.RunUntil(() => king == null, 600);

			Assert.True(king == null);
			// One blast per marker: 3.
			Assert.Equal(3, CountNamed("Blast(Clone)"));
			// One over the plain hull collider, one on the wing as it flies off.
			Assert.Equal(2, CountNamed("SubBlast(Clone)"));
			// The wing ends up under an object named BrokenPieces, without its
			// DestructibleDamageCollider, and flies off toward +x, its own side.
			Assert.Equal("BrokenPieces", wing.parent.name);
			Assert.Null(wing.GetComponent<DestructibleDamageCollider>());
			Assert.True(wing.GetComponent<Rigidbody>().velocity.x > 0f);
			Assert.Empty(EngineLoop.exceptions);
		}

		private static int CountNamed(string name)
		{
			// FindObjectsOfType skips inactive objects, so only live clones are counted.
			int count = 0;
			foreach (Transform t in Object.FindObjectsOfType<Transform>())
			{
				if (t.name == name) count++;
			}
			return count;
		}

		[Fact]
		public void AutoDefenceRaisesTheShieldWhileIdleAndDropsItWhenAModuleLocks()
		{
			Units.Setup();
			GameObject shieldModule = Units.Prefab<DirectionalShieldModule>("Guard");
			shieldModule.GetComponent<DirectionalShieldModule>().shieldPrefab = Units.Prefab<DirectionalShieldProperties>("GuardShield");
			// Abilities in order: sword at index 0, secondary at 1, shield module at 2.
			Entity unit = Ship(Vector3.zero, false, (body, damage, brain) => brain.AddComponent<AutoDefenseScript>(),
				Units.Prefab<CrashSwordModule>("Sword"), Units.Prefab<AbilityModule>("Secondary"), shieldModule);
			DirectionalShieldModule guard = (DirectionalShieldModule)unit.abilityDefs[2].instance;

			// On the first frame the idle unit raises its guard, and the guard's shield prefab
			// appears under it.
			EngineLoop.Step();
			Assert.True(guard.abilityActive);
			Assert.NotNull(guard.GetComponentInChildren<DirectionalShieldProperties>());

			// Locking the secondary ability (index 1) drops the guard and removes its shield
			// object.
			unit.abilityDefs[1].instance.AddModuleState(ModuleStates.Locked);
			EngineLoop.Run(2);
			Assert.False(guard.abilityActive);
			Assert.Null(guard.GetComponentInChildren<DirectionalShieldProperties>());
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void TheCrashShieldPutsAnOwnerlessShieldAheadWithItsEnergyCost()
		{
			Units.Setup();
			GameObject ship = new GameObject("Ship");
			CrashShieldForwardScript crash = ship.AddComponent<CrashShieldForwardScript>();
			crash._childObjPrefab = Units.Prefab<DirectionalShieldProperties>("CrashShield");
			crash._forwardDistance = 3f;
			crash._shieldEnergyCostPerSecond = 12f;

			// One frame spawns the shield 3 ahead of the ship at the origin, at (0,0,3). The
			// per-second energy cost is copied to shieldEnergyCost.
			EngineLoop.Step();

			DirectionalShieldProperties shield = ship.GetComponentInChildren<DirectionalShieldProperties>();
			Assert.Equal(12f, shield.shieldEnergyCost);
			Assert.Equal(new Vector3(0f, 0f, 3f), shield.transform.position);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// Stat fields shared by the gun tests: 100 health, primary damage 20, range 100, ranged
		/// velocity 25 and attack size 1.
		/// </summary>
		private const string GunStats = "\"maxHealth\":100,\"primaryDamage\":20,\"primaryAttackRange\":100,\"rangedVelocity\":25,\"primaryAttackSize\":1";

		private static DirectDamage Damage(AttackCategories category)
		{
			// Damage data of one attack category with empty, non-null damage-type and per-tag
			// arrays.
			return new DirectDamage { _statLookupAttackCategory = category, _damageTypes = new DamageTypes[0], _extraDamagePerTag = new DamageInfo.ExtraDamagePerTag[0] };
		}

		/// <summary>
		/// A shot prefab: a trigger box with a rigidbody, the given effects, then the projectile
		/// script. setup edits the effects.
		/// </summary>
		private static GameObject Shot(System.Action<GameObject> setup, params System.Type[] effects)
		{
			GameObject shot = Units.Prefab<Rigidbody>("Shot");
			// Without gravity the shot flies in a straight line at its muzzle speed.
			shot.GetComponent<Rigidbody>().useGravity = false;
			shot.AddComponent<BoxCollider>().isTrigger = true;
			foreach (System.Type effect in effects) shot.AddComponent(effect);
			if (setup != null) setup(shot);
			// ProjectileScript goes on last, after the effect components and setup.
			shot.AddComponent<ProjectileScript>()._hitTagTargets = new ProjectileScript.HitTagTarget[0];
			return shot;
		}

		/// <summary>
		/// A unit at (0,0,-10) facing +z whose first ability is a gun of the shot; fires once.
		/// </summary>
		private static ProjectileScript Fire(GameObject shot, out ProjectileWeaponModule gun)
		{
			GameObject weapon = Units.Prefab<ProjectileWeaponModule>("Gun");
			weapon.GetComponent<ProjectileWeaponModule>().projectilePrefab = shot;
			weapon.GetComponent<ProjectileWeaponModule>().MuzzleVelocity = 10f;
			// The shooter sits at (0,0,-10), so a target at the origin is 10 ahead.
			Entity shooter = Ship(new Vector3(0f, 0f, -10f), false, null, weapon);
			gun = (ProjectileWeaponModule)shooter.abilityDefs[0].instance;
			gun.FireProjectile();
			// Expects the fired shot to be the only live ProjectileScript.
			return Object.FindObjectOfType<ProjectileScript>();
		}

		private static ProjectileScript Fire(GameObject shot)
		{
			ProjectileWeaponModule gun;
			return Fire(shot, out gun);
		}

		private static Collider Hull(Entity unit)
		{
			// The first DamageCollider under the body, which is the hull socket for a Ship.
			return unit.body.GetComponentInChildren<DamageCollider>().GetComponent<Collider>();
		}

		[Fact]
		public void AGunShotDealsItsShootersPrimaryDamageOnceAndDies()
		{
			Units.Setup(GunStats);
			Entity target = Units.Fighter(Vector3.zero);
			ProjectileWeaponModule gun;
			ProjectileScript shot = Fire(Shot(s => s.GetComponent<ProjectileEffectDamageOnHit>()._damageData = Damage(AttackCategories.Ranged), typeof(ProjectileEffectDamageOnHit)), out gun);
			// The velocity comes from the gun's muzzle velocity of 10, not rangedVelocity 25. The
			// asserted lifetime of 10 equals range 100 ÷ 10.
			Assert.Equal(new Vector3(0f, 0f, 10f), shot.GetComponent<Rigidbody>().velocity);
			Assert.Equal(10f, shot.GetLifetime());

			// Two trigger entries on the same hull give one hit. The target goes 100 → 80, the gun
			// records 20 dealt and one shot, and the shot is deactivated.
			shot.SendMessage("OnTriggerEnter", Hull(target));
			shot.SendMessage("OnTriggerEnter", Hull(target));
			EngineLoop.Run(2);

			Assert.Equal(80f, target.damage.currentEffectiveHealth);
			Assert.Equal(20f, gun.damageDealt);
			Assert.Equal(1, gun.shotsFired);
			Assert.False(shot.gameObject.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ElementShotsHurtAndInflictFireIceAndShock()
		{
			// GunStats plus effect-time modifiers of 1 for fire, frozen and elec.
			Units.Setup(GunStats + ",\"resistFireEffectTimeModifier\":1,\"resistFrozenEffectTimeModifier\":1,\"resistElecEffectTimeModifier\":1");
			StatusEffectProperties[] effects = { Handles(StatusEffects.Fire), Handles(StatusEffects.Frozen), Handles(StatusEffects.Electrified) };
			Entity target = Units.Fighter(Vector3.zero, effects: effects);
			ProjectileScript shot = Fire(Shot(s =>
			{
				ProjectileEffectElementFireOnHit fire = s.GetComponent<ProjectileEffectElementFireOnHit>();
				fire._damageData = Damage(AttackCategories.Ranged);
				fire._fireEffectNormalDamage = 5f;
				fire._fireEffectLifetime = 3f;
				fire._inflictChance = 1f;
				ProjectileEffectElementIceOnHit ice = s.GetComponent<ProjectileEffectElementIceOnHit>();
				ice._damageData = Damage(AttackCategories.Ranged);
				ice._iceEffectNormalDamage = 5f;
				ice._iceEffectLifetime = 3f;
				ice._inflictChance = 1f;
				ProjectileEffectElementElecOnHit elec = s.GetComponent<ProjectileEffectElementElecOnHit>();
				elec._damageData = Damage(AttackCategories.Ranged);
				elec._elecEffectNormalDamage = 5f;
				elec._elecEffectLifetime = 3f;
				elec._inflictChance = 1f;
			}, typeof(ProjectileEffectElementFireOnHit), typeof(ProjectileEffectElementIceOnHit), typeof(ProjectileEffectElementElecOnHit)));
			// Freezing and shocking wait out a short gap counted from the last expiry (time 0 at start).
			EngineLoop.RunUntil(() => Time.time > 3f, 400);

			// Each element effect carries a normal damage of 5. The asserted 85 is 100 − 3 × 5,
			// with fire, frozen and electrified all active.
			shot.SendMessage("OnTriggerEnter", Hull(target));
			EngineLoop.Step();

			Assert.Equal(85f, target.damage.currentEffectiveHealth);
			Assert.True(target.damage.StatusEffectActive(StatusEffects.Fire));
			Assert.True(target.damage.StatusEffectActive(StatusEffects.Frozen));
			Assert.True(target.damage.StatusEffectActive(StatusEffects.Electrified));
			Assert.Empty(EngineLoop.exceptions);
		}

		private static StatusEffectProperties Handles(StatusEffects type)
		{
			// An alternative lifetime of 1 and a maximum impact of 100; the other fields keep
			// their defaults.
			return new StatusEffectProperties { _effectType = type, _lifetimeScalar = 1f, _impactScalar = 1f, _maxImpact = 100f, _altLifetime = 1f };
		}

		[Fact]
		public void ABurningShipRammingAnotherHardSetsItBurning()
		{
			Units.Setup("\"maxHealth\":100,\"resistFireEffectTimeModifier\":1");
			System.Action<GameObject, GameObject, GameObject> burns = (body, damage, brain) =>
			{
				damage.AddComponent<CollisionDamageHandler>();
				damage.GetComponent<DamageModuleStatusEffectHandler>()._handledStatusEffects = new[] { Handles(StatusEffects.Fire) };
			};
			Entity rammer = Ship(Vector3.zero, false, burns);
			Entity rammed = Ship(new Vector3(0f, 0f, 2f), false, burns);
			// A zero-damage hit that carries only a 5-second fire effect sets the rammer burning.
			DamageInfo burn = Units.Hit(1, 0f, DamageTypes.Fire);
			FireStatusEffectData fire = FireStatusEffectData.NewObject();
			fire._lifetime = 5f;
			burn._statusEffects.Add(fire);
			rammer.damage.DealDamage(burn);
			EngineLoop.Step();
			Assert.True(rammer.damage.StatusEffectActive(StatusEffects.Fire));
			Assert.False(rammed.damage.StatusEffectActive(StatusEffects.Fire));

			// The engine tells both bodies of the contact, each from its own side.
			Vector3 point = new Vector3(0f, 0f, 1f);
			// The contact is at (0,0,1), halfway between the two ships, with a relative speed of
			// 25 along z.
			rammer.SendMessage("OnCollisionEnter", new Collision { collider = Hull(rammed), contacts = new[] { new ContactPoint(point, -Vector3.forward, Hull(rammer), Hull(rammed)) }, relativeVelocity = new Vector3(0f, 0f, 25f) });
			rammed.SendMessage("OnCollisionEnter", new Collision { collider = Hull(rammer), contacts = new[] { new ContactPoint(point, Vector3.forward, Hull(rammed), Hull(rammer)) }, relativeVelocity = new Vector3(0f, 0f, -25f) });
			EngineLoop.Step();

			// The rammed ship catches fire and loses 10.
			Assert.True(rammed.damage.StatusEffectActive(StatusEffects.Fire));
			Assert.Equal(90f, rammed.damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AGunkShotSlowsItsTargetWithGunk()
		{
			Units.Setup(GunStats);
			Entity target = Units.Fighter(Vector3.zero, effects: new[] { Handles(StatusEffects.Gunk) });
			ProjectileScript shot = Fire(Shot(s =>
			{
				ProjectileEffectGunkStatusEffectOnHit gunk = s.GetComponent<ProjectileEffectGunkStatusEffectOnHit>();
				gunk._lookupKey = "TestUnit";
				gunk._statusEffectDuration = 2f;
			}, typeof(ProjectileEffectGunkStatusEffectOnHit)));
			// The fade curve is set on the fired instance and rises from 0 to 1.
			shot.GetComponent<ProjectileEffectGunkStatusEffectOnHit>()._dragFadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

			shot.SendMessage("OnTriggerEnter", Hull(target));
			EngineLoop.Step();

			Assert.True(target.damage.StatusEffectActive(StatusEffects.Gunk));
			// The gunk lasts 2 seconds and is gone by time 3.
			EngineLoop.RunUntil(() => Time.time > 3f, 400);
			Assert.False(target.damage.StatusEffectActive(StatusEffects.Gunk));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AnExplodingShotBlastsEverythingAroundItsHitButNotTwiceInAQuarterSecond()
		{
			// GunStats plus areaDamage 10.
			Units.Setup(GunStats + ",\"areaDamage\":10");
			Entity target = Units.Fighter(Vector3.zero);
			Entity bystander = Units.Fighter(new Vector3(1f, 0f, 0f));
			ProjectileScript shot = Fire(Shot(s =>
			{
				ProjectileEffectExplodeOnHit explode = s.GetComponent<ProjectileEffectExplodeOnHit>();
				// The explosion does 10 within a radius of 5, which includes the bystander 1 away.
				explode._explosionProperties = new DamageExplosionBase { _minDamage = 10f, _pushRadius = 5f };
				explode._explosionEffectObj = new GameObjectReference();
			}, typeof(ProjectileEffectExplodeOnHit)));
			// Piercing, so the shot survives its first hit and can be triggered again.
			shot.piercing = true;
			shot.transform.position = new Vector3(0f, 0f, -0.5f);

			shot.SendMessage("OnTriggerEnter", Hull(target));
			// Clearing _hitTargets lets the second entry past the per-target check. The asserts
			// still expect one blast within the quarter second, so each unit loses only 10.
			shot._hitTargets.Clear();
			shot.SendMessage("OnTriggerEnter", Hull(target));
			EngineLoop.Step();

			Assert.Equal(90f, target.damage.currentEffectiveHealth);
			Assert.Equal(90f, bystander.damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AWallReflectingShotBouncesOffWallsUntilItsBouncesRunOut()
		{
			Units.Setup(GunStats);
			GameObject wall = new GameObject("Wall");
			wall.transform.position = new Vector3(0f, 0f, -5f);
			wall.AddComponent<BoxCollider>().size = new Vector3(10f, 1f, 1f);
			CYTagsManager.SetTag(wall, "wall");
			// A second tagged wall 20 further back, at z -25.
			GameObject otherWall = Object.Instantiate(wall, new Vector3(0f, 0f, -25f), Quaternion.identity);
			CYTagsManager.SetTag(otherWall, "wall");
			// The shot is allowed one reflection.
			ProjectileScript shot = Fire(Shot(s => s.GetComponent<ProjectileEffectWallReflection>()._reflections = 1, typeof(ProjectileEffectWallReflection)));
			// A bounce within 0.06 s of the last one (time 0 at start) is free; this one is counted.
			EngineLoop.RunUntil(() => Time.time > 0.5f, 100);
			// The shot is placed just behind the wall at z -5, on its near side.
			shot.transform.position = new Vector3(0f, 0f, -6f);

			shot.SendMessage("OnTriggerEnter", wall.GetComponent<Collider>());
			// The bounce reverses the 10 along z to −10 and keeps the shot alive.
			Assert.Equal(-10f, shot.GetComponent<Rigidbody>().velocity.z, 1);
			Assert.True(shot.gameObject.activeSelf);
			EngineLoop.RunUntil(() => Time.time > 1f, 200);
			// A second wall after the one allowed bounce ends the shot.
			shot.SendMessage("OnTriggerEnter", otherWall.GetComponent<Collider>());
			EngineLoop.Run(2);

			Assert.False(shot.gameObject.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void APiercingShotHitsWithoutMissingTagsAndDiesOnTheEnvironment()
		{
			// A pierce count of 1 lets the shot survive hitting one unit.
			Units.Setup(GunStats + ",\"rangedPierceCount\":1");
			Entity target = Units.Fighter(Vector3.zero);
			GameObject wall = new GameObject("Wall");
			wall.transform.position = new Vector3(0f, 0f, 5f);
			wall.AddComponent<BoxCollider>();
			CYTagsManager.SetTag(wall, "environment");
			ProjectileScript shot = Fire(Shot(s => s.GetComponent<ProjectileEffectDamageOnHit>()._damageData = Damage(AttackCategories.Ranged), typeof(ProjectileEffectDamageOnHit)));

			string log = Logged(() =>
			{
				shot.SendMessage("OnTriggerEnter", Hull(target));
				EngineLoop.Run(2);
			});
			// The shot deals 20 (100 → 80) and keeps flying.
			Assert.Equal(80f, target.damage.currentEffectiveHealth);
			Assert.True(shot.gameObject.activeSelf);
			shot.transform.position = new Vector3(0f, 0f, 4f);
			log += Logged(() =>
			{
				// A wall tagged "environment" ends the shot even though it pierces.
				shot.SendMessage("OnTriggerEnter", wall.GetComponent<Collider>());
				EngineLoop.Run(2);
			});

			Assert.False(shot.gameObject.activeSelf);
			// Neither hit logs a missing tag.
			Assert.DoesNotContain("cannot find tag", log);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AWavingShotSwaysSidewaysAlongItsPath()
		{
			Units.Setup(GunStats);
			ProjectileScript shot = Fire(Shot(null, typeof(ProjectileEffectAddWaveMotion)));
			// The wave curve swings between +5 and −5 over its span.
			shot.GetComponent<ProjectileEffectAddWaveMotion>().waveMotionCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 5f), new Keyframe(0.5f, 0f), new Keyframe(0.75f, -5f), new Keyframe(1f, 0f));
			float maxSideways = 0f;
			// Thirty frames record the largest sideways speed. Forward speed stays the muzzle
			// velocity of 10.
			for (int i = 0; i < 30; i++)
			{
				EngineLoop.Step();
				maxSideways = Mathf.Max(maxSideways, Mathf.Abs(shot.GetComponent<Rigidbody>().velocity.x));
			}

			Assert.True(maxSideways > 1f);
			Assert.Equal(10f, shot.GetComponent<Rigidbody>().velocity.z, 3);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ACurvedShotTakesItsSpeedFromTheMovementCurves()
		{
			Units.Setup(GunStats);
			// Both movement curves fall linearly from 40 to 20 over 0 to 1. The asserted speed of
			// 30 is their value at 0.5.
			CurvesManager.Instance._projectileMovementCurves = new[] { AnimationCurve.Linear(0f, 40f, 1f, 20f), AnimationCurve.Linear(0f, 40f, 1f, 20f) };
			ProjectileScript shot = Fire(Shot(s =>
			{
				ProjectileEffectMovementByCurve curve = s.GetComponent<ProjectileEffectMovementByCurve>();
				curve._sizeRandomScalarMin = curve._sizeRandomScalarMax = Vector3.one;
			}, typeof(ProjectileEffectMovementByCurve)));
			float start = Time.time;

			EngineLoop.RunUntil(() => Time.time - start >= 0.5f, 200);

			Assert.Equal(30f, shot.GetComponent<Rigidbody>().velocity.magnitude, 0);
			Assert.True(shot.GetComponent<Rigidbody>().velocity.z > 0f);
			Assert.Empty(EngineLoop.exceptions);
		}

		private static GameObject Bomb<T>(float timer) where T : BombProperties
		{
			// A bomb prefab with a gravity-free rigidbody, a collider and a renderer child. It
			// explodes for exactly 20 within 5, spawns a Boom effect, and its fuse is timer
			// seconds.
			GameObject bomb = Units.Prefab<Rigidbody>("Bomb");
			bomb.GetComponent<Rigidbody>().useGravity = false;
			bomb.AddComponent<SphereCollider>();
			Child<MeshRenderer>(bomb, "Model");
			T properties = bomb.AddComponent<T>();
			properties._explosionProperties = new DamageExplosionBase { _minDamage = 20f, _maxDamage = 20f, _pushRadius = 5f };
			properties._explosionEffect = Units.Prefab<Transform>("Boom");
			properties._preExplodeSound = new AudioClipCollection();
			properties._bombTimer = timer;
			return bomb;
		}

		[Fact]
		public void ABombGoesOffOnItsFuseHurtingAllButItsThrower()
		{
			Units.Setup();
			Entity thrower = Units.Fighter(new Vector3(-2f, 0f, 0f));
			Entity target = Units.Fighter(new Vector3(2f, 0f, 0f));
			GameObject prefab = Bomb<BombProperties>(1f);
			GameObject bomb = thrower.gameObject.InstantiatePooled(prefab, Vector3.zero, Quaternion.identity);
			// SetParent names the thrower, whom the blast leaves unhurt.
			bomb.GetComponent<BombProperties>().SetParent(thrower.gameObject);

			// Nothing happens by 0.9 seconds. By 1.2 the 1-second fuse has burnt down: the target
			// 2 away loses 20 and the thrower 2 away on the other side keeps 100.
			EngineLoop.RunUntil(() => Time.time > 0.9f, 200);
			Assert.Equal(100f, target.damage.currentEffectiveHealth);
			EngineLoop.RunUntil(() => Time.time > 1.2f, 200);

			Assert.Equal(80f, target.damage.currentEffectiveHealth);
			Assert.Equal(100f, thrower.damage.currentEffectiveHealth);
			Assert.False(bomb.activeSelf);
			Assert.NotNull(GameObject.Find("Boom(Clone)"));

			// Taken from the pool again, the bomb shows and flies.
			Assert.Same(bomb, thrower.gameObject.InstantiatePooled(prefab, Vector3.zero, Quaternion.identity));
			bomb.GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 5f);
			EngineLoop.Run(10);
			Assert.True(bomb.GetComponentInChildren<Renderer>().enabled);
			Assert.True(bomb.transform.position.z > 0.5f);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AStickyBombRidesWhatItTouchesUntilItsFuseRunsOut()
		{
			Units.Setup();
			GameObject prefab = Bomb<StickyBombProperties>(1f);
			// ObjectMagnet and a stick sound let the bomb cling to what it hits.
			prefab.AddComponent<ObjectMagnet>();
			prefab.GetComponent<StickyBombProperties>()._stickSound = new AudioClipCollection();
			Entity target = Units.Fighter(new Vector3(0f, 0f, 1f));
			GameObject bomb = target.gameObject.InstantiatePooled(prefab, Vector3.zero, Quaternion.identity);
			EngineLoop.Step();

			// On contact the bomb drops its rigidbody and follows the target: moving the target 3
			// along x carries the bomb to (3,0,0).
			bomb.SendMessage("OnCollisionEnter", new Collision { collider = Hull(target) });
			EngineLoop.Step();
			Assert.True(bomb.activeSelf);
			Assert.Null(bomb.GetComponent<Rigidbody>());
			target.transform.position += new Vector3(3f, 0f, 0f);
			EngineLoop.Step();
			Assert.Equal(new Vector3(3f, 0f, 0f), bomb.transform.position);

			// The bomb goes off when its 1-second fuse runs out, costing the target 20.
			EngineLoop.RunUntil(() => !bomb.activeSelf, 200);
			Assert.True(Time.time >= 1f);
			Assert.Equal(80f, target.damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AShotFuelTankCountsDownThenBlowsUpAndScattersItsLoad()
		{
			Units.Setup();
			Entity target = Units.Fighter(new Vector3(3f, 0f, 0f));
			GameObject tankObj = new GameObject("FuelTank");
			// The tank stays inactive until configured, then one frame starts it.
			tankObj.SetActive(false);
			tankObj.AddComponent<BoxCollider>();
			Animation animation = tankObj.AddComponent<Animation>();
			AnimationClip buildup = new AnimationClip { name = "Buildup", length = 1f };
			AnimationClip hit = new AnimationClip { name = "Hit", length = 0.2f };
			animation.AddClip(buildup, buildup.name);
			animation.AddClip(hit, hit.name);
			FuelTankExplosiveEmit tank = tankObj.AddComponent<FuelTankExplosiveEmit>();
			tank.maxHealth = 30f;
			tank.animationRoot = animation;
			tank.buildupAnimClip = buildup;
			tank.hitAnimClip = hit;
			tank.objectCenter = tank.hitEffectPoint = tankObj.transform;
			tank.hitEffect = Units.Prefab<Transform>("Sparks");
			tank.explosionEffect = Units.Prefab<Transform>("Boom");
			tank.explosionProperties = new DamageExplosionBase { _minDamage = 25f, _maxDamage = 25f, _pushRadius = 5f };
			tank._delayTimeToExplode = 1f;
			tank._emissionPrefab = Spore();
			tank._emitCount = 4;
			tankObj.SetActive(true);
			EngineLoop.Step();

			// The 10-point hit is accepted. The buildup clip's normalised time becomes 1/3, which
			// is 10 damage ÷ 30 max health.
			Assert.True(tank.DealDamage(Units.Hit(1, 10f, DamageTypes.Laser), true));
			Assert.Equal(1f / 3f, animation["Buildup"].normalizedTime, 3);
			// After the 1-second delay the tank explodes. The target 3 away loses 25, leaving 75,
			// and four spores are launched.
			EngineLoop.RunUntil(() => tankObj == null || !tankObj.activeSelf, 200);

			Assert.True(Time.time >= 1f);
			Assert.Equal(75f, target.damage.currentEffectiveHealth);
			Assert.Equal(4, Launched());
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AnAntiShieldSporeShocksTheUnitItLandsOn()
		{
			// An elec-element chance of 1 with a stun time of 2.
			Units.Setup("\"maxHealth\":100,\"primaryElecElementChance\":1,\"primaryElecElementStunTime\":2,\"resistElecEffectTimeModifier\":1");
			Entity target = Units.Fighter(Vector3.zero, effects: new[] { Handles(StatusEffects.Electrified) });
			GameObject prefab = Units.Prefab<Rigidbody>("AntiShieldSpore");
			prefab.AddComponent<SphereCollider>();
			AntiShieldSporeScript script = prefab.AddComponent<AntiShieldSporeScript>();
			script._lookupKey = "TestUnit";
			script._damageData = Damage(AttackCategories.Ranged);
			EngineLoop.RunUntil(() => Time.time > 2f, 200);
			GameObject spore = target.gameObject.InstantiatePooled(prefab, new Vector3(0f, 0f, -3f), Quaternion.identity);
			// The spore is launched toward the target, which is 3 ahead along z.
			spore.GetComponent<LaunchedObjectScript>().Launch(new Vector3(0f, 0f, 5f), 0f, null, null);
			EngineLoop.Step();

			// On contact the target becomes electrified, and the spore disables its collider and
			// turns kinematic, stopping where it is.
			spore.SendMessage("OnCollisionEnter", new Collision { collider = Hull(target) });
			EngineLoop.Step();

			Assert.True(target.damage.StatusEffectActive(StatusEffects.Electrified));
			Assert.False(spore.GetComponent<Collider>().enabled);
			Assert.True(spore.GetComponent<Rigidbody>().isKinematic);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void TheATakLaserHitsAlongItsLineAndReadsItsSpreadAsAmmo()
		{
			Units.Setup(GunStats);
			Entity target = Units.Fighter(Vector3.zero);
			// A second unit directly behind the first, along the line of fire.
			Entity behind = Units.Fighter(new Vector3(0f, 0f, 5f));
			GameObject laser = Units.Prefab<ProjectileEffectDamageOnHit>("Laser");
			laser.GetComponent<ProjectileEffectDamageOnHit>()._damageData = Damage(AttackCategories.Ranged);
			laser.AddComponent<InstantLaserScript>()._hitTagTargets = new ProjectileScript.HitTagTarget[0];
			GameObject weapon = Units.Prefab<ATakLaserModule>("ATak");
			ATakLaserModule atak = weapon.GetComponent<ATakLaserModule>();
			atak.projectilePrefab = laser;
			atak.MaxSpreadAngle = 10f;
			// A maximum spread of 10, gaining 5 per shot.
			atak.spreadPerShot = 5f;
			Entity shooter = Ship(new Vector3(0f, 0f, -10f), false, null, weapon);
			atak = (ATakLaserModule)shooter.abilityDefs[0].instance;

			// One shot hits the first unit (80). It does not reach the unit behind or the shooter.
			// A spread of 5 out of 10 reads as 50 ammo of 100.
			atak.FireProjectile();
			EngineLoop.Run(3);

			Assert.Equal(80f, target.damage.currentEffectiveHealth);
			Assert.Equal(100f, behind.damage.currentEffectiveHealth);
			Assert.Equal(100f, shooter.damage.currentEffectiveHealth);
			Assert.Equal(50, atak.ammoCount);
			Assert.Equal(100, atak.maxAmmo);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AConstantBeamRecastsAndHitsEachTargetOncePerInterval()
		{
			Units.Setup(GunStats + ",\"rangedPierceCount\":1");
			Entity target = Units.Fighter(Vector3.zero);
			GameObject beamPrefab = Units.Prefab<ProjectileEffectDamageOnHit>("Beam");
			beamPrefab.GetComponent<ProjectileEffectDamageOnHit>()._damageData = Damage(AttackCategories.Ranged);
			ConstantBeamScript beam = beamPrefab.AddComponent<ConstantBeamScript>();
			beam._hitTagTargets = new ProjectileScript.HitTagTarget[0];
			beam._startAnimation = new AnimationClip { name = "Start", length = 0.1f };
			beam._deathAnimation = new AnimationClip { name = "End", length = 0.1f };
			// The beam recasts every 0.1 seconds and hits each object at most once every 0.5
			// seconds.
			beam.beamRecalculateInterval = 0.1f;
			beam.damageIntervalPerObject = 0.5f;
			beam.piercing = true;
			ProjectileScript shot = Fire(beamPrefab);
			float start = Time.time;

			// The first hit lands by 0.15 seconds (80), none by 0.55, and the second by 0.75 (60).
			// The beam stays active throughout.
			EngineLoop.RunUntil(() => Time.time - start > 0.15f, 100);
			Assert.Equal(80f, target.damage.currentEffectiveHealth);
			EngineLoop.RunUntil(() => Time.time - start > 0.55f, 100);
			Assert.Equal(80f, target.damage.currentEffectiveHealth);
			EngineLoop.RunUntil(() => Time.time - start > 0.75f, 100);
			Assert.Equal(60f, target.damage.currentEffectiveHealth);
			Assert.True(shot.gameObject.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ADamageStreamHitsWhatItsRayMeetsOncePerIntervalAndStretchesToIt()
		{
			Units.Setup();
			Entity target = Units.Fighter(new Vector3(0f, 0f, 6f));
			GameObject particles = Units.Prefab<ParticleStream>("Spray");
			GameObject prefab = Units.Prefab<DamageStream>("Stream");
			DamageStream stream = prefab.GetComponent<DamageStream>();
			stream._lookupKey = "Hazard";
			stream.lifetime = -1f;
			stream.damageIntervalPerObject = 0.5f;
			stream.damageData = Damage(AttackCategories.Area);
			stream.stunCameraShake = new SimpleCameraShakeEvent();
			// The prefab's mask is -1; the instance's mask is set to 1 below.
			stream.raycastLayerMask = -1;
			stream.streamParticles = particles;
			stream.collisionMaxLength = 20f;
			// Large length coefficients and change rate let the collider reach its length within a
			// few frames.
			stream.lengthPositionCoefficient = 20f;
			stream.lengthSpeedCoefficient = 20f;
			stream.impactDistanceChangeRate = 1000f;
			BoxCollider scaled = prefab.AddComponent<BoxCollider>();
			scaled.isTrigger = true;
			stream.scaledColliders.Add(scaled);
			// The stream spawns at the origin from the target's pool, pointing toward the target 6
			// ahead.
			stream = target.gameObject.InstantiatePooled(prefab, Vector3.zero, Quaternion.identity).GetComponent<DamageStream>();
			scaled = stream.GetComponent<BoxCollider>();
			stream.raycastLayerMask = 1;
			// With the scaled box disabled, the ray is what finds the target.
			scaled.enabled = false;

			// One hit of 5 by 0.3 seconds. The scaled box stretches to 5.5 along z, short of the
			// unit centred 6 away.
			EngineLoop.RunUntil(() => Time.time > 0.3f, 100);
			Assert.Equal(95f, target.damage.currentEffectiveHealth);
			Assert.Equal(5.5f, scaled.size.z, 1);
			// A second hit after the 0.5-second interval: 90.
			EngineLoop.RunUntil(() => Time.time > 0.7f, 100);
			Assert.Equal(90f, target.damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AZoneKeyedToNoStatTableLogsItAndDealsNothing()
		{
			Units.Setup();
			Entity unit = Units.Fighter(Vector3.zero);
			GameObject feeler = new GameObject("Feeler");
			feeler.transform.parent = unit.body.transform;
			feeler.AddComponent<SphereCollider>().isTrigger = true;
			feeler.AddComponent<EntityTriggerCollider>();
			Collider zoneCollider = null;

			// The zone is created inside Logged, so any message from its setup is captured.
			string log = Logged(() =>
			{
				zoneCollider = Units.Zone("NoSuchHazard");
				EngineLoop.Step();
			});
			feeler.SendMessage("OnTriggerEnter", zoneCollider);
			EngineLoop.RunUntil(() => Time.time > 1.5f, 200);

			// The key is looked up in lower case, so 'NoSuchHazard' is reported as 'nosuchhazard',
			// and the unit takes no damage.
			Assert.Contains("No stat table for 'nosuchhazard'", log);
			Assert.Equal(100f, unit.damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// What the game logs while run does its work.
		/// </summary>
		private static string Logged(System.Action run)
		{
			// Swaps Console.Out for a StringWriter while run works and restores it in finally,
			// even if run throws. Only output that reaches Console.Out is captured.
			System.IO.StringWriter log = new System.IO.StringWriter();
			System.IO.TextWriter console = System.Console.Out;
			System.Console.SetOut(log);
			try
			{
				run();
			}
			finally
			{
				System.Console.SetOut(console);
			}
			return log.ToString();
		}

		[Fact]
		public void AStickingShotRidesItsTargetLeavesItsMarkAndDiesWithIt()
		{
			Units.Setup(GunStats);
			Entity target = Units.Fighter(Vector3.zero, death: true);
			GameObject mark = Units.Prefab<Transform>("Mark");
			ProjectileScript shot = Fire(Shot(s =>
			{
				ProjectileEffectStickToTarget stick = s.GetComponent<ProjectileEffectStickToTarget>();
				stick._onStickCreatedObject = mark;
				stick._setNewObjLifetime = new ToggleableFloat();
				stick._stickSound = new AudioClipCollection();
				// The stuck shot must die when the object it sticks to dies.
				stick._killIfStuckObjectDies = true;
			}, typeof(ObjectMagnet), typeof(ProjectileEffectStickToTarget)));
			EngineLoop.Step();
			// The shot is placed at the contact point, 1 up and just in front of the hull.
			shot.transform.position = new Vector3(0f, 1f, -0.5f);

			Collider hull = Hull(target);
			shot.SendMessage("OnCollisionEnter", new Collision { collider = hull, contacts = new[] { new ContactPoint(new Vector3(0f, 1f, -0.5f), -Vector3.forward, shot.GetComponent<Collider>(), hull) } });
			EngineLoop.Step();
			// Sticking removes the shot's rigidbody.
			Assert.Null(shot.GetComponent<Rigidbody>());
			Transform placed = GameObject.Find("Mark(Clone)").transform;
			// The mark clone is parented to the target and placed on the ground (y 0).
			Assert.Same(target.transform, placed.parent);
			Assert.Equal(0f, placed.position.y);
			// Moving the target 4 along x carries the stuck shot to (4,1,-0.5).
			target.transform.position += new Vector3(4f, 0f, 0f);
			EngineLoop.Step();
			Assert.Equal(new Vector3(4f, 1f, -0.5f), shot.transform.position);

			// Killing the target deactivates the shot stuck to it.
			target.damage.DealDamage(Units.Hit(1, 500f, DamageTypes.Laser));
			EngineLoop.Run(4);
			Assert.False(shot.gameObject.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ABreakablePartTakesHitsThenBreaksOffAsDebrisThatShotsFinish()
		{
			Units.Setup();
			MainCameraManager.Instance.mainCamera = new GameObject("Camera").AddComponent<Camera>();
			GameObject debris = Units.Prefab<Rigidbody>("Debris");
			debris.AddComponent<ExplosionDebrisScript>();
			GameObject sound = Units.Prefab<MountWithoutRotationScript>("BreakSound");
			Entity unit = Ship(Vector3.zero, false, (body, damage, brain) =>
			{
				GameObject wing = Units.Socket(body, "Wing", Socket.InputType.DamageCollider | Socket.InputType.Collider).gameObject;
				wing.transform.localPosition = new Vector3(2f, 0f, 0f);
				DestructibleDamageCollider part = wing.AddComponent<DestructibleDamageCollider>();
				part.maxHealth = 100f;
				part._breakoffParentPrefab = debris;
				part._breakoffSoundObj = sound;
				part._debrisExplodePrefab = Units.Prefab<Transform>("DebrisBlast");
				// A flat break-force curve means the part breaks off with no upward push.
				part._breakForceYCurve = AnimationCurve.Linear(0f, 0f, 1f, 0f);
			});
			DestructibleDamageCollider wingPart = unit.GetComponentInChildren<DestructibleDamageCollider>();
			Transform wingObj = wingPart.transform;

			// 30 of the part's 100 gives a popup showing 0.7, the fraction left.
			Assert.True(wingPart.DealDamage(Units.Hit(1, 30f, DamageTypes.Laser)));
			Assert.Equal(0.7f, PopupNumbersManager.Instance.popups[PopupNumbersManager.Instance.popups.Count - 1].percentage, 3);
			// 80 more breaks the part off. The unit's own health stays 100, and the part's
			// collider component is gone.
			wingPart.DealDamage(Units.Hit(2, 80f, DamageTypes.Laser));
			EngineLoop.Step();

			Assert.Equal(100f, unit.damage.currentEffectiveHealth);
			Assert.True(wingPart == null);
			// The wing now sits under the debris clone, locked in y. Only the hull socket is still
			// listed as a damage collider.
			ExplosionDebrisScript piece = wingObj.parent.GetComponent<ExplosionDebrisScript>();
			Assert.NotNull(piece);
			Assert.Single(unit.body.GetSockets(Socket.InputType.DamageCollider));
			Assert.Equal(RigidbodyConstraints.FreezePositionY, piece.GetComponent<Rigidbody>().constraints);

			// A 5-point hit finishes the debris.
			piece.DealDamage(Units.Hit(3, 5f, DamageTypes.Laser));
			EngineLoop.Step();
			Assert.False(piece != null && piece.gameObject.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// A knockback port in the given mode on a ship at (0,0,-4), with a round region of radius 8.
		/// </summary>
		private static EffectPortKnockback KnockbackPort(EffectPortStatusEffect.StatusEffectMode mode)
		{
			GameObject region = Units.Prefab<TriggerCollisionRootHandler>("Region");
			region.AddComponent<SphereCollider>().isTrigger = true;
			// A full circle of radius 8 as the port's region.
			region.AddComponent<ArcTriggerCollider>().arcRegion = new ArcRegion { angle = 360f, distance = 8f };
			Entity owner = Ship(new Vector3(0f, 0f, -4f));
			GameObject holder = new GameObject("KnockbackPort");
			// The holder stays inactive until the knockback and the port are configured, then is
			// activated.
			holder.SetActive(false);
			holder.transform.parent = owner.transform;
			holder.transform.localPosition = Vector3.zero;
			EffectPortKnockback knockback = holder.AddComponent<EffectPortKnockback>();
			knockback.effectRegionColliderObj = region;
			knockback._statusEffectMode = mode;
			knockback.knockbackProperties = Damage(AttackCategories.Area);
			knockback.knockbackDistanceCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			Port(holder);
			holder.SetActive(true);
			return knockback;
		}

		private static EffectPort Port(GameObject holder)
		{
			// One start and one delay particle system, and empty arrays for every other effect
			// list.
			EffectPort port = holder.AddComponent<EffectPort>();
			port.startParticles = new[] { Child<ParticleSystem>(holder, "Flare").GetComponent<ParticleSystem>() };
			port.delayParticles = new[] { Child<ParticleSystem>(holder, "Glow").GetComponent<ParticleSystem>() };
			port.constantParticles = new ParticleSystem[0];
			port.startSprites = port.constantSprites = port.delaySprites = new GameObject[0];
			port.startAudio = port.constantAudio = port.delayedAudio = port.stopAudio = new AudioSourceClipReference[0];
			port.foleyAudio = new Audio17Foley[0];
			return port;
		}

		[Fact]
		public void AnEffectPortPlaysItsDelayedEffectsAfterItsStartOnesAndSpawnsOnTheGround()
		{
			Units.Setup();
			GameObject holder = new GameObject("Port");
			holder.SetActive(false);
			// The port sits 3 above the ground.
			holder.transform.position = new Vector3(1f, 3f, 2f);
			EffectPortObjectSpawner spawner = holder.AddComponent<EffectPortObjectSpawner>();
			spawner.spawnedObject = Units.Prefab<Transform>("Puddle");
			spawner.spawnInterval = 0.1f;
			EffectPort port = Port(holder);
			holder.SetActive(true);

			// After activation only the start particles play. The delayed ones begin after the
			// start ones are stopped.
			port.ActivatePort();
			EngineLoop.Run(2);
			Assert.True(port.portActive);
			Assert.True(port.startParticles[0].isPlaying);
			Assert.False(port.delayParticles[0].isPlaying);
			port.startParticles[0].Stop();
			EngineLoop.Run(2);
			Assert.True(port.delayParticles[0].isPlaying);

			// Puddles spawn every 0.1 seconds, at least three by 0.5 seconds, placed on the ground
			// under the port: (1,3,2) becomes (1,0,2).
			EngineLoop.RunUntil(() => Time.time > 0.5f, 100);
			Assert.True(CountNamed("Puddle(Clone)") >= 3);
			Assert.Equal(new Vector3(1f, 0f, 2f), GameObject.Find("Puddle(Clone)").transform.position);
			// Deactivating the port stops spawning; the count holds over 20 more frames.
			port.DeactivatePort();
			EngineLoop.Step();
			int spawned = CountNamed("Puddle(Clone)");
			EngineLoop.Run(20);
			Assert.Equal(spawned, CountNamed("Puddle(Clone)"));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AKnockbackPortPushesUnitsInsideItsRegionAwayFromIt()
		{
			// Area knockback of 20, with a knockback time modifier of 1.
			Units.Setup("\"maxHealth\":100,\"areaKnockback\":20,\"resistKnockbackEffectTimeModifier\":1");
			EffectPortKnockback knockback = KnockbackPort(EffectPortStatusEffect.StatusEffectMode.OnTriggerEntry);
			EffectPort port = knockback.GetComponent<EffectPort>();
			Entity target = Units.Fighter(Vector3.zero, effects: new[] { Handles(StatusEffects.Knockback) });

			port.ActivatePort();
			EngineLoop.Step();
			// The entry is reported straight to the knockback port.
			knockback.OnEntityTriggerEnter(target);
			EngineLoop.Run(5);

			// The target is pushed along +z, away from the owner at −4, and takes no damage.
			Assert.True(target.mobility.velocity.z > 0f);
			Assert.Equal(100f, target.damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void APunchLandsOnceAndAParryingPartThrowsTheAttackerBack()
		{
			Units.Setup("\"maxHealth\":100,\"primaryDamage\":30");
			Entity attacker = Ship(new Vector3(0f, 0f, -3f));
			Entity target = Units.Fighter(Vector3.zero);
			GameObject planeObj = new GameObject("PunchPlane");
			planeObj.SetActive(false);
			planeObj.transform.parent = attacker.transform;
			// The punch plane sits 2 ahead of the attacker at −3, at z −1, next to the target.
			planeObj.transform.localPosition = new Vector3(0f, 0f, 2f);
			planeObj.AddComponent<BoxCollider>().isTrigger = true;
			PunchPlaneProperties plane = planeObj.AddComponent<PunchPlaneProperties>();
			plane._damageTypes = new DamageTypes[0];
			plane._damageData = Damage(AttackCategories.Melee);
			plane._siblingPunchPlanes = new PunchPlaneProperties[0];
			planeObj.SetActive(true);
			plane.Initialize(attacker);

			// Two entries give one punch: 100 − 30 = 70.
			plane.SendMessage("OnTriggerEnter", Hull(target));
			EngineLoop.Step();
			plane.SendMessage("OnTriggerEnter", Hull(target));
			EngineLoop.Step();
			Assert.Equal(70f, target.damage.currentEffectiveHealth);

			// Once the punched list is reset, a parrying hull takes no damage. It shows a "Parry"
			// popup and throws the attacker back along −z.
			plane.ResetPunchedList();
			target.body.GetComponentInChildren<DamageCollider>().canParry = true;
			plane.SendMessage("OnTriggerEnter", Hull(target));
			EngineLoop.Run(3);

			Assert.Equal(70f, target.damage.currentEffectiveHealth);
			Assert.Contains(PopupNumbersManager.Instance.popups, p => p.text == "Parry");
			Assert.True(attacker.mobility.velocity.z < 0f);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ADestroyedObjectNotifiesItsListenersButNotWhileTheGameQuits()
		{
			Units.Setup();
			List<GameObject> notified = new List<GameObject>();
			GameObject rock = new GameObject("Rock");
			rock.AddComponent<OnDeathNotify>().OnDestroyNotify += notified.Add;
			GameObject quitting = new GameObject("Quitting");
			quitting.AddComponent<OnDeathNotify>().OnDestroyNotify += notified.Add;
			EngineLoop.Step();

			// Only the quitting object gets OnApplicationQuit. Its destruction goes unreported,
			// while the rock's is reported.
			quitting.SendMessage("OnApplicationQuit");
			Object.Destroy(rock);
			Object.Destroy(quitting);
			EngineLoop.Step();

			Assert.Equal(new List<GameObject> { rock }, notified);
			Assert.Empty(EngineLoop.exceptions);
		}


		[Fact]
		public void AChargedShotFiresWhenItsChargeIsUpAndALeftAimCancelsTheCharge()
		{
			Units.Setup(GunStats);
			Entity target = Units.Fighter(Vector3.zero);
			GameObject glowPrefab = Units.Prefab<ParticleSystem>("ChargeGlow");
			glowPrefab.AddComponent<ChargeScript>().chargeParticles = glowPrefab.GetComponent<ParticleSystem>();
			GameObject weapon = Units.Prefab<ChargingWeaponModule>("ChargeGun");
			ChargingWeaponModule gun = weapon.GetComponent<ChargingWeaponModule>();
			gun.projectilePrefab = Shot(s => s.GetComponent<ProjectileEffectDamageOnHit>()._damageData = Damage(AttackCategories.Ranged), typeof(ProjectileEffectDamageOnHit));
			gun.MuzzleVelocity = 10f;
			gun.chargeEffect = glowPrefab;
			gun.chargeDuration = 0.5f;
			GameObject body = Units.Body();
			GameObject rig = Units.Socket(body, "Rig", Socket.InputType.BodyAnimationSequencer).gameObject;
			rig.AddComponent<Animator>();
			rig.AddComponent<AnimationEventHandler>();
			// The sequencer's bool parameter is ChargeAttack, which the gun sets when activated.
			Units.Defaults(rig.AddComponent<BodyAnimationSequencer>()).boolParameters = new[] { "ChargeAttack" };
			Units.Socket(body, "Charge", Socket.InputType.ChargeEffect);
			AIEntity shooter = Units.Unit<AIEntity>(new Vector3(0f, 0f, -10f), new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Mobility, Units.Prefab<MobilityModule>("Mobility") } });
			shooter.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			shooter.abilityDefs.Add(new Entity.ModuleDefinition { prefab = weapon });
			// The game interface component lets the test read whether the primary weapon is
			// firing.
			shooter.gameObject.AddComponent<CYGameInterface>();
			Units.Start(shooter);
			gun = (ChargingWeaponModule)shooter.abilityDefs[0].instance;
			Animator animator = shooter.body.GetComponentInChildren<Animator>();
			ParticleSystem glow = shooter.body.GetComponentInChildren<ChargeScript>().chargeParticles;

			// Activation only sets ChargeAttack; the charge itself begins on the StartCharge
			// animation event.
			gun.ActivateAbility();
			Assert.True(animator.GetBool("ChargeAttack"));
			// The animator reaches its aim state, whose clip raises StartCharge.
			animator.Play("AimWeapon");
			animator.SendMessage("AnimationStringEvent", "StartCharge");
			float start = Time.time;
			EngineLoop.Step();
			Assert.True(glow.isPlaying);
			// While charging, the primary weapon reads as firing, one module is locked, and no
			// shot exists yet.
			Assert.True(shooter.CYGameInterfaceComponent.PrimaryWeaponFiring);
			Assert.Single(shooter.GetModulesWithState(ModuleStates.Locked));
			Assert.Null(Object.FindObjectOfType<ProjectileScript>());

			// After the 0.5-second charge the glow stops and one shot flies at the muzzle velocity
			// of 10 along z. It hits for 20, and leaving the aim state unlocks the module.
			EngineLoop.RunUntil(() => Time.time - start > 0.55f, 100);
			ProjectileScript shot = Object.FindObjectOfType<ProjectileScript>();
			Assert.False(glow.isPlaying);
			Assert.Equal(1, gun.shotsFired);
			Assert.Equal(new Vector3(0f, 0f, 10f), shot.GetComponent<Rigidbody>().velocity);
			shot.SendMessage("OnTriggerEnter", Hull(target));
			animator.Play("Idle");
			EngineLoop.Run(2);
			Assert.Equal(80f, target.damage.currentEffectiveHealth);
			Assert.Empty(shooter.GetModulesWithState(ModuleStates.Locked));

			// A second charge is cut short by returning to Idle. The glow stops, nothing stays
			// locked, and no shot is fired through 1.5 seconds.
			animator.Play("AimWeapon");
			animator.SendMessage("AnimationStringEvent", "StartCharge");
			EngineLoop.Step();
			Assert.True(glow.isPlaying);
			animator.Play("Idle");
			EngineLoop.Step();
			Assert.False(glow.isPlaying);
			Assert.Empty(shooter.GetModulesWithState(ModuleStates.Locked));
			EngineLoop.RunUntil(() => Time.time - start > 1.5f, 200);
			Assert.Equal(1, gun.shotsFired);
			Assert.Empty(EngineLoop.exceptions);
		}


		[Fact]
		public void TheStunHandlerStunsAndSpinsItsUnitAndARepeatStunRestartsTheTimer()
		{
			Units.Setup();
			Entity unit = Ship(Vector3.zero, false, (body, damage, brain) =>
			{
				EntityStunHandler handler = damage.AddComponent<EntityStunHandler>();
				// The handler's own stun duration of 1 second and a spin force of 10.
				handler.stunDurationOverride = 1f;
				handler.spinForce = 10f;
			});
			EntityStunHandler stun = unit.GetComponentInChildren<EntityStunHandler>();
			float start = Time.time;

			// A weakening stun marks the unit stunned and weakened, puts its modules in Stunned
			// and spins it at 10 about y.
			stun.Stun(0f, true);
			Assert.True(stun.isStunned && stun.isWeakened);
			Assert.NotEmpty(unit.GetModulesWithState(ModuleStates.Stunned));
			Assert.Equal(new Vector3(1f, 10f, 1f), unit.mobility.angularVelocity);
			EngineLoop.RunUntil(() => Time.time - start > 0.6f, 100);
			// A second stun at 0.6 seconds restarts the 1-second timer. The unit is still stunned
			// at 1.3, past the first end at 1.0, and free by 1.7, after 1.6.
			stun.Stun(0f, false);
			EngineLoop.RunUntil(() => Time.time - start > 1.3f, 100);
			Assert.True(stun.isStunned);
			EngineLoop.RunUntil(() => Time.time - start > 1.7f, 100);

			Assert.False(stun.isStunned);
			Assert.Empty(unit.GetModulesWithState(ModuleStates.Stunned));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ADeathDropLeavesItsPickupsBesideTheWreckOnTheGround()
		{
			Units.Setup();
			GameObject wreck = new GameObject("Wreck");
			wreck.transform.position = new Vector3(2f, 3f, 4f);
			EnemyDeathDrop drop = wreck.AddComponent<EnemyDeathDrop>();
			drop._pickupList = new[] { Units.Prefab<Transform>("Crate") };
			EngineLoop.Step();
			// A fixed seed makes the number and placement of the drops repeatable.
			Random.InitState(DropSeed);

			// The wreck's death clip raises DropDeath as an animation event.
			wreck.SendMessage("DropDeath");

			// Two crates, offset from the wreck at (2,3,4) by (1.2,·,1.2) and (0.6,·,0.6), with y
			// set to 0.
			Assert.Equal(2, CountNamed("Crate(Clone)"));
			List<Vector3> spots = new List<Vector3>();
			foreach (Transform t in Object.FindObjectsOfType<Transform>())
			{
				if (t.name == "Crate(Clone)") spots.Add(t.position);
			}
			Assert.Contains(new Vector3(3.2f, 0f, 5.2f), spots);
			Assert.Contains(new Vector3(2.6f, 0f, 4.6f), spots);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// A seed whose first integer draw in [0, 3) is 2.
		/// </summary>
		private const int DropSeed = 7;

		[Fact]
		public void APracticeBeamLocksOntoTargetsItTouchesAndPlaysItsEndBeforeGoing()
		{
			Units.Setup();
			GameObject target = new GameObject("PracticeTarget");
			target.AddComponent<PracticeTargetScript>();
			GameObject targetCollider = Child<BoxCollider>(target, "Hitbox");
			GameObject beamObj = new GameObject("Beam");
			beamObj.AddComponent<BoxCollider>().isTrigger = true;
			Animation animation = Child<Animation>(beamObj, "Model").GetComponent<Animation>();
			AnimationClip end = new AnimationClip { name = "End", length = 0.5f };
			animation.AddClip(end, end.name);
			PracticeTargetingBeamScript beam = beamObj.AddComponent<PracticeTargetingBeamScript>();
			beam._endAnim = end;
			EngineLoop.Step();

			// Touching the hitbox child locks on its parent target.
			beamObj.SendMessage("OnTriggerEnter", targetCollider.GetComponent<Collider>());
			Assert.True(target.GetComponent<PracticeTargetScript>().isLockedOn);
			// A second Kill and the exit that follows leave the target locked on.
			beam.Kill();
			beam.Kill();
			beamObj.SendMessage("OnTriggerExit", targetCollider.GetComponent<Collider>());

			Assert.True(target.GetComponent<PracticeTargetScript>().isLockedOn);
			// Killing the beam plays its End clip and disables its collider. The beam goes once
			// the 0.5-second clip is over.
			Assert.True(animation.IsPlaying("End"));
			Assert.False(beamObj.GetComponent<Collider>().enabled);
			EngineLoop.RunUntil(() => beamObj == null || !beamObj.activeSelf, 100);
			Assert.True(Time.time >= 0.5f);
			Assert.Empty(EngineLoop.exceptions);
		}


		[Fact]
		public void AStaticDischargeShotZapsTaggedUnitsAroundItOncePerCooldown()
		{
			Units.Setup(GunStats);
			// The target is tagged "entity" and sits 3 from the shot, inside the 5-unit contact
			// radius.
			Entity target = Units.Fighter(new Vector3(3f, 0f, -10f));
			CYTagsManager.SetTag(target.gameObject, "entity");
			ProjectileScript shot = Fire(Shot(s =>
			{
				StaticDischargeScript zap = s.GetComponent<StaticDischargeScript>();
				zap._damageData = Damage(AttackCategories.Ranged);
				zap._damageData._damageValue = 7f;
				zap._tagsToHit.Add("entity");
				zap._contactRadius = 5f;
				zap._contactCheckRate = 0.1f;
				zap._minTimeBetweenDischargesOnTarget = 0.5f;
				zap._dischargeBoltEffect = Units.Prefab<Transform>("Bolt");
				zap._dischargeImpactEffect = Units.Prefab<Transform>("Spark");
				zap._dischargeSound = new AudioClipReference();
			}, typeof(StaticDischargeScript)));
			// The shot is stopped so its distance to the target stays 3.
			shot.GetComponent<Rigidbody>().velocity = Vector3.zero;
			float start = Time.time;

			// The first zap of 7 lands by 0.3 seconds (93), and its bolt is scaled to 0.3 along z.
			EngineLoop.RunUntil(() => Time.time - start > 0.3f, 100);
			Assert.Equal(93f, target.damage.currentEffectiveHealth);
			Assert.Equal(0.3f, GameObject.Find("Bolt(Clone)").transform.localScale.z, 3);
			// The second zap waits out the 0.5-second per-target gap: 86 by 0.65.
			EngineLoop.RunUntil(() => Time.time - start > 0.65f, 100);
			Assert.Equal(86f, target.damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}


		[Fact]
		public void BrokenPiecesGoOnceEveryPieceRecordedUnderThemIsGone()
		{
			Units.Setup();
			GameObject broken = new GameObject("BrokenPieces");
			broken.SetActive(false);
			GameObject wing = Child<Transform>(broken, "Wing");
			GameObject tip = Child<Transform>(wing, "Tip");
			GameObject tail = Child<Transform>(broken, "Tail");
			Units.Defaults(broken.AddComponent<BrokenEnemyMaterialAssign>());
			broken.SetActive(true);
			// The pieces are recorded when the component starts.
			EngineLoop.Step();

			// Destroying Wing, and with it Tip, leaves Tail, so the group stays. Destroying Tail
			// as well ends it.
			Object.Destroy(wing);
			EngineLoop.Run(2);
			Assert.True(broken != null && broken.activeSelf);
			Object.Destroy(tail);
			EngineLoop.Run(2);

			Assert.True(broken == null || !broken.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ASustainedPortKeepsPushingWhatStaysInItsRegionAndStopsWhenItLeaves()
		{
			Units.Setup("\"maxHealth\":100,\"areaKnockback\":20");
			EffectPortKnockback knockback = KnockbackPort(EffectPortStatusEffect.StatusEffectMode.Sustained);
			EffectPort port = knockback.GetComponent<EffectPort>();
			GameObject holder = knockback.gameObject;
			GameObject rock = new GameObject("Rock");
			rock.AddComponent<Rigidbody>().useGravity = false;
			rock.AddComponent<SphereCollider>();
			rock.AddComponent<SimpleCollisionObject>();

			port.ActivatePort();
			EngineLoop.Step();
			Collider regionCollider = holder.GetComponentInChildren<ArcTriggerCollider>().GetComponent<Collider>();
			// The region collider is re-parented under the port's reference point.
			Assert.Same(port.referencePoint, regionCollider.transform.parent);
			// While the rock stays inside, its z velocity keeps growing.
			rock.SendMessage("OnTriggerEnter", regionCollider);
			EngineLoop.Run(3);
			float early = rock.GetComponent<Rigidbody>().velocity.z;
			EngineLoop.Run(3);
			float later = rock.GetComponent<Rigidbody>().velocity.z;
			Assert.True(early > 0f && later > early);

			// After the rock leaves, its velocity settles and stays the same over further frames.
			rock.SendMessage("OnTriggerExit", regionCollider);
			// The last push is spread over the knockback's lifetime.
			float exit = Time.time;
			EngineLoop.RunUntil(() => Time.time - exit > 2f, 200);
			float left = rock.GetComponent<Rigidbody>().velocity.z;
			EngineLoop.Run(3);
			Assert.Equal(left, rock.GetComponent<Rigidbody>().velocity.z, 4);
			// Deactivating the port hides the region.
			port.DeactivatePort();
			EngineLoop.Step();
			Assert.False(regionCollider.gameObject.activeInHierarchy);
			Assert.Empty(EngineLoop.exceptions);
		}


		[Fact]
		public void AShipOnScreenHittingAWallHardTakesScrapeDamageButNotFromABump()
		{
			Units.Setup();
			// A camera rig tagged MainCamera puts the ship on screen.
			Units.CameraRig().gameObject.tag = "MainCamera";
			Entity ship = Units.Fighter(Vector3.zero);
			ship.gameObject.tag = "scout";
			ship.gameObject.AddComponent<TakeDamage>();
			EnvironmentDamage scrape = ship.gameObject.AddComponent<EnvironmentDamage>();
			scrape._sparks = scrape._largesparks = Units.Prefab<Transform>("Sparks");
			GameObject wall = new GameObject("Wall");
			wall.tag = "wall";
			Collider wallCollider = wall.AddComponent<BoxCollider>();
			EngineLoop.Step();
			ContactPoint[] contact = { new ContactPoint(new Vector3(0f, 0f, 1f), -Vector3.forward, Hull(ship), wallCollider) };

			// A hit at 20 is only a bump and leaves health at 100.
			ship.SendMessage("OnCollisionEnter", new Collision { collider = wallCollider, contacts = contact, relativeVelocity = new Vector3(0f, 0f, 20f) });
			EngineLoop.Step();
			Assert.Equal(100f, ship.damage.currentEffectiveHealth);
			// At 80: 80 × 1/4 × 1/2 = 10, so health drops to 90. Sparks spawn at the contact
			// point.
			ship.SendMessage("OnCollisionEnter", new Collision { collider = wallCollider, contacts = contact, relativeVelocity = new Vector3(0f, 0f, 80f) });
			EngineLoop.Step();

			// A quarter of the speed, halved against a wall.
			Assert.Equal(90f, ship.damage.currentEffectiveHealth);
			Assert.Equal(new Vector3(0f, 0f, 1f), GameObject.Find("Sparks(Clone)").transform.position);

			// An untagged crate does no damage, whatever the ship hit before.
			ship.SendMessage("OnCollisionEnter", new Collision { collider = new GameObject("Crate").AddComponent<BoxCollider>(), contacts = contact, relativeVelocity = new Vector3(0f, 0f, 80f) });
			EngineLoop.Step();
			Assert.Equal(90f, ship.damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}


		[Fact]
		public void ABoostingShipsDeflectorPushesAsteroidsAheadAsideButNotAtCruisingSpeed()
		{
			Units.Setup();
			GameObject ship = new GameObject("OldShip");
			ship.SetActive(false);
			ship.AddComponent<Rigidbody>().useGravity = false;
			ship.AddComponent<RigidShipController>();
			BeamDeflectorShieldScript deflector = ship.AddComponent<BeamDeflectorShieldScript>();
			deflector._minDeflectionRange = 5f;
			deflector._maxDeflectionRange = 20f;
			// Range and force both scale linearly between their minimum and maximum.
			deflector._deflectionRangeCurve = deflector._deflectionForceCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			deflector._minDeflectionForce = 1f;
			deflector._maxDeflectionForce = 2f;
			deflector._raycastOriginPoints = new[] { ship.transform };
			ship.SetActive(true);
			GameObject rock = new GameObject("Asteroid");
			// The rock is on the Asteroids layer, 4 ahead and 1 to the side.
			rock.layer = LayerMask.NameToLayer("Asteroids");
			rock.transform.position = new Vector3(1f, 0f, 4f);
			rock.AddComponent<SphereCollider>().radius = 1.5f;
			rock.AddComponent<Rigidbody>().useGravity = false;
			// At 20 the rock is not pushed.
			ship.GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 20f);
			EngineLoop.Step();
			ship.transform.position = Vector3.zero;
			EngineLoop.Step();
			Assert.Equal(Vector3.zero, rock.GetComponent<Rigidbody>().velocity);

			ship.transform.position = Vector3.zero;
			// At 40 the rock is pushed aside along +x.
			ship.GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 40f);
			EngineLoop.Step();

			Assert.True(rock.GetComponent<Rigidbody>().velocity.x > 0f);
			Assert.Empty(EngineLoop.exceptions);
		}


		[Fact]
		public void TheMuzzleFlashesOnTheShotsItsSyncingAsksFor()
		{
			Units.Setup(GunStats);
			GameObject weapon = Units.Prefab<ProjectileWeaponModule>("Gun");
			weapon.GetComponent<ProjectileWeaponModule>().projectilePrefab = Shot(null);
			GameObject flash = Child<ParticleSystem>(weapon, "Flash");
			MuzzleScript muzzle = Units.Defaults(weapon.AddComponent<MuzzleScript>());
			// Flashes start on each burst.
			muzzle.SpriteSyncing = MuzzleScript.EffectSyncing.StartOnEachBurst;
			muzzle.MuzzleEffects.Add(new MuzzleScript.MuzzleEffect { EffectType = MuzzleScript.MuzzleEffectType.OnFire, MuzzleParticles = flash.GetComponent<ParticleSystem>() });
			Entity shooter = Ship(new Vector3(0f, 0f, -10f), false, null, weapon);
			ProjectileWeaponModule gun = (ProjectileWeaponModule)shooter.abilityDefs[0].instance;
			ParticleSystem particles = gun.GetComponentInChildren<ParticleSystem>();

			// In these three calls the flash plays exactly when the second argument is true.
			gun.FireProjectile(true, true);
			Assert.True(particles.isPlaying);
			gun.GetComponent<MuzzleScript>().HaltMuzzleFireEffects();
			Assert.False(particles.isPlaying);
			gun.FireProjectile(false, false);
			Assert.False(particles.isPlaying);
			gun.FireProjectile(false, true);
			Assert.True(particles.isPlaying);
			Assert.Empty(EngineLoop.exceptions);
		}


		[Fact]
		public void AnEnginePortFiresWhileItsShipThrustsAndStopsWhenItCoasts()
		{
			Units.Setup("\"maxHealth\":100,\"engineAcceleration\":50,\"engineMaxSpeed\":50,\"engineBoostSpeed\":100,\"rotationSpeed\":180");
			Units.CameraRig();
			GameObject body = Units.Body();
			GameObject exhaust = Units.Socket(body, "Exhaust", Socket.InputType.EngineEffectPort).gameObject;
			EngineEffectPort port = exhaust.AddComponent<EngineEffectPort>();
			// The port is used only in the Thrust state.
			port.statesUsedBy.Add(EngineStates.Thrust);
			port.startParticles = new[] { Child<ParticleSystem>(exhaust, "Flame").GetComponent<ParticleSystem>() };
			port.delayParticles = port.constantParticles = new ParticleSystem[0];
			port.startSprites = port.constantSprites = port.delaySprites = new GameObject[0];
			port.startAudio = port.constantAudio = port.delayedAudio = port.stopAudio = new AudioSourceClipReference[0];
			port.foleyAudio = new Audio17Foley[0];
			GameObject engine = Units.Prefab<ShipEngineModule>("Engine");
			engine.AddComponent<ShipEngineEffects>().effectStates = new[] { new ShipEngineEffects.EngineEffectState { state = EngineStates.Thrust, interpolationAxes = new ParticleInterpolationAxes[0] } };
			Entity ship = Units.Unit<Entity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Mobility, engine } });
			ship.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			ship.gameObject.AddComponent<Rigidbody>().useGravity = false;
			Units.Start(ship);
			ShipEngineModule engines = (ShipEngineModule)ship.mobility;
			port = ship.body.GetComponentInChildren<EngineEffectPort>();
			Assert.False(port.portActive);

			// Full throttle makes the port active and starts its flame; zero throttle turns it off
			// within three frames.
			engines.SetThrustThrottle(1f);
			EngineLoop.Run(3);
			Assert.True(port.portActive);
			Assert.True(port.startParticles[0].isPlaying);
			engines.SetThrustThrottle(0f);
			EngineLoop.Run(3);

			Assert.False(port.portActive);
			Assert.Empty(EngineLoop.exceptions);
		}


		[Fact]
		public void AGunkShotOnAPartWithTheLegacyDispatcherDragsItsUnitUntilTheGunkFades()
		{
			// GunStats plus a sticky-spore drag of 2.
			Units.Setup(GunStats + ",\"secondaryMakesStickySporesDrag\":2");
			Entity target = Ship(Vector3.zero, false, (body, damage, brain) =>
			{
				// A part of its own (marked root) beside the damage module, gunked through the old
				// dispatcher.
				damage.AddComponent<RootParentScript>();
				damage.AddComponent<BoxCollider>();
				damage.AddComponent<StatusEffectScript>()._handledStatusEffects = new[] { Handles(StatusEffects.Gunk) };
			});
			Rigidbody rigidbody = target.GetComponent<Rigidbody>();
			float baseDrag = rigidbody.drag;
			ProjectileScript shot = Fire(Shot(s =>
			{
				ProjectileEffectGunkStatusEffectOnHit gunk = s.GetComponent<ProjectileEffectGunkStatusEffectOnHit>();
				gunk._lookupKey = "TestUnit";
				gunk._statusEffectDuration = 1f;
			}, typeof(ProjectileEffectGunkStatusEffectOnHit)));
			// A flat fade curve at 1.
			shot.GetComponent<ProjectileEffectGunkStatusEffectOnHit>()._dragFadeCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);

			// The hit is on the damage module's own collider, so the gunk goes through its
			// StatusEffectScript. The rigidbody's drag rises by 2, but the damage module shows no
			// gunk effect.
			shot.SendMessage("OnTriggerEnter", target.GetComponentInChildren<StatusEffectScript>().GetComponent<Collider>());
			EngineLoop.Run(2);
			Assert.Equal(baseDrag + 2f, rigidbody.drag, 3);
			Assert.False(target.damage.StatusEffectActive(StatusEffects.Gunk));
			// By time 3 the 1-second gunk has faded, and drag is back to its base.
			EngineLoop.RunUntil(() => Time.time > 3f, 400);

			Assert.Equal(baseDrag, rigidbody.drag, 3);
			Assert.Empty(EngineLoop.exceptions);
		}
	}
}
