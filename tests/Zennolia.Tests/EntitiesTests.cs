/*
 * Builds small game scenes and drives them frame by frame to check how units, their modules and
 * level props behave. Every test starts with Units.Setup, either directly or through EnergyUnit,
 * and then builds prefabs whose fields are set before Units.Unit clones them and Units.Start wakes
 * them. It advances time with EngineLoop.Step, Run or RunUntil; the timings asserted here add up
 * at 60 steps to a second. Private helpers build setups that several tests share, such as turrets,
 * targets, pilots, ships, beacons and Reapers. Most tests end by checking that no exception was
 * gathered in EngineLoop.exceptions during their frames.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Zennolia.Tests
{
	/// <summary>
	/// Tests share singletons such as MusicManager, PoweredObjectManager and MissionManager, so
	/// each one sets the values it checks, for example the Cave theme, instead of relying on what
	/// an earlier test left behind.
	/// </summary>
	public class EntitiesTests
	{
		/// <summary>
		/// The fields are written to the energy prefab before Units.Unit clones it, so the started
		/// unit gets 3 blocks, a 0.5 s block cooldown, a 1 s block recharge and a 2 s penalty once
		/// all blocks are empty. The asserted recharge of 10 a second equals the 250 bar over the
		/// 25 s engineBoostRechargeTime given here.
		/// </summary>
		private static EnergyModule EnergyUnit(out Entity unit)
		{
			Units.Setup("\"maxHealth\":100,\"engineBoostRechargeTime\":25");
			GameObject energyPrefab = Units.Prefab<EnergyModule>("Energy");
			EnergyModule prefab = energyPrefab.GetComponent<EnergyModule>();
			prefab.rechargeRateCurve = new ToggleableAnimationCurve();
			prefab.cooldownRateCurve = new ToggleableAnimationCurve();
			prefab.maxEnergyBlocks = 3;
			prefab.energyBlockCooldownPeriod = 0.5f;
			prefab.energyBlockRechargePeriod = 1f;
			prefab.energyBlocksEmptyCooldownPeriod = 2f;
			// Only the energy module is mapped; Units.Unit supplies the rest, such as the body
			// that the block test uses as a locking module.
			unit = Units.Start(Units.Unit<Entity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Energy, energyPrefab } }));
			// The cast throws if the module built from this prefab is not an EnergyModule.
			return (EnergyModule)unit.energy;
		}

		/// <summary>
		/// The game camera rig looking down on the field; its focuser (which follows the player)
		/// stays asleep, only its heights are read.
		/// </summary>
		private static DynamicCameraFocuser CameraRig()
		{
			GameObject rig = new GameObject("CameraRig");
			Camera camera = new GameObject("Camera").AddComponent<Camera>();
			camera.transform.parent = rig.transform;
			// The camera looks straight down, and its up vector is world +z, so +z is the top of
			// the view.
			camera.transform.rotation = Quaternion.LookRotation(-Vector3.up, Vector3.forward);
			GameObject focuserObject = new GameObject("Focuser");
			// The focuser's object is made inactive before the component is added, so Unity holds
			// back its Awake and updates and its height fields change only through calls from the
			// game.
			focuserObject.SetActive(false);
			DynamicCameraFocuser focuser = focuserObject.AddComponent<DynamicCameraFocuser>();
			// The 90 set here is the baseline that the powered room test expects to return after
			// the main power is cut.
			focuser._maxCameraHeightDesired = 90f;
			rig.AddComponent<GameCameraController>().cameraFocuser = focuser;
			return focuser;
		}

		/// <summary>
		/// As the inspector leaves a serialized object: every array and list field it shows is empty
		/// rather than missing.
		/// </summary>
		private static T Serialized<T>(T value)
		{
			foreach (System.Reflection.FieldInfo field in typeof(T).GetFields())
			{
				// Only public array fields that are still null get an empty array of their element
				// type; a field already set keeps its value, such as the Impact damage types at
				// 1786.
				if (field.GetValue(value) == null && field.FieldType.IsArray) field.SetValue(value, System.Array.CreateInstance(field.FieldType.GetElementType(), 0));
			}
			return value;
		}

		[Fact]
		public void EnergySpentOverADurationDrainsTheBarThenCoolsAndRecharges()
		{
			Entity unit;
			EnergyModule energy = EnergyUnit(out unit);
			// The starting bar is 250, with a refill rate of 10 a second.
			Assert.Equal(250f, energy._currentEnergy);
			Assert.Equal(10f, energy.rechargeRate);

			// The 30 leaves the stored value at once, going from 250 to 220, while the displayed
			// bar drains over the 1.5 s given.
			Assert.True(energy.UseEnergy(30f, EnergyUseageType.SingleUse, 1.5f));
			Assert.Equal(220f, energy._currentEnergy);
			EngineLoop.Run(45);
			// 45 steps are 0.75 s, half the drain, so the displayed bar sits near 250 − 30 / 2 =
			// 235.
			Assert.InRange(energy._visibleEnergy, 233f, 237f);
			Assert.True(energy.IsCooling());

			// The drain ends at 1.5 s; the bar cools 1 s, then refills at 10 per second.
			EngineLoop.Run(120);
			// After 165 steps (2.75 s), the drain has ended at 1.5 s and the cooling at 2.5 s,
			// leaving a quarter second of refill at 10 a second: about 222.5.
			Assert.True(energy._recharging);
			Assert.True(energy._currentEnergy > 220f && energy._currentEnergy < 250f);
			// Refilling the 30 spent takes 3 s (180 steps), well inside the 600-step cap. The
			// result of RunUntil is ignored here, so a timeout shows up in the next assert.
			EngineLoop.RunUntil(() => !energy._recharging, 600);
			Assert.Equal(250f, energy._currentEnergy);
			Assert.Equal(1f, energy.PercentageEnergyAvailable());
			// A request larger than the 250 in the bar is refused.
			Assert.False(energy.UseEnergy(300f, EnergyUseageType.SingleUse));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void EnergyBlocksCoolDownThenRechargeOneAtATimeAndALockFreezesTheCooldown()
		{
			Entity unit;
			EnergyModule energy = EnergyUnit(out unit);
			// The unit's body module serves as the locking module; the same module must be passed
			// back to ReleaseLockingModule.
			Module locker = unit.body;
			Assert.True(energy.UseEnergyBlock());
			Assert.True(energy.UseEnergyBlock(locker));
			// Three blocks less two spent leaves 1.
			Assert.Equal(1, energy.AvailableEnergyBlocksCount());

			EngineLoop.Run(60);
			// A full second with the lock held leaves the spent block at 0, even though 0.5 s of
			// cooldown would have passed.
			Assert.Equal(0f, energy.EnergyBlockRechargePercent(1));
			energy.ReleaseLockingModule(locker);
			// 0.5 s cooldown, then half of the 1 s recharge.
			EngineLoop.Run(60);
			// Percentages are read by index from full to empty: index 0 is the unspent block, 1
			// the block now recharging and 2 the one waiting its turn.
			Assert.Equal(1f, energy.EnergyBlockRechargePercent(0));
			Assert.InRange(energy.EnergyBlockRechargePercent(1), 0.4f, 0.6f);
			Assert.Equal(0f, energy.EnergyBlockRechargePercent(2));
			EngineLoop.Run(40);
			// 100 steps after the release are 1.67 s, past the 0.5 s cooldown plus the 1 s
			// recharge (1.5 s), so one block has returned and 2 are free.
			Assert.Equal(2, energy.AvailableEnergyBlocksCount());

			energy.DrainEnergyBlocks();
			Assert.False(energy.UseEnergyBlock());
			// The empty penalty: 0.5 + 2 s before any block comes back.
			EngineLoop.Run(140);
			Assert.Equal(0, energy.AvailableEnergyBlocksCount());
			// After 220 steps in all (3.67 s), the 2.5 s penalty plus one 1 s recharge (3.5 s) has
			// passed, which is enough for exactly one block.
			EngineLoop.Run(80);
			Assert.Equal(1, energy.AvailableEnergyBlocksCount());
		}

		/// <summary>
		/// An unstarted gun unit of faction 1: a body with a forward sensor cone, sensors that see
		/// through raycasts, the brain and the ability prefabs given.
		/// </summary>
		private static Entity Turret<TBrain>(Vector3 position, params GameObject[] abilities) where TBrain : Brain
		{
			GameObject body = Units.Body();
			BodyModule bodyModule = body.GetComponent<BodyModule>();
			// modelSpaceRoot is the model, so the turret's aim can be read from its forward
			// vector, as AShipTurretLeadsAMovingTarget does.
			bodyModule.modelSpaceRoot = bodyModule.model.transform;
			Socket cone = Units.Socket(body, "Cone", Socket.InputType.PrimarySensorField);
			// DestroyImmediate removes the socket's box collider at once, before the unit is
			// built; Object.Destroy would leave it in place until the end of the frame.
			Object.DestroyImmediate(cone.GetComponent<BoxCollider>());
			GameObject sensors = Units.Prefab<TriggerCollisionRootHandler>("Sensors");
			// The curve is flat at 1 from 0 to 1, so heat gain does not vary with the curve's
			// input.
			sensors.AddComponent<AISensorsModule>().heatGainCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			Entity turret = Units.Unit<Entity>(position, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Brain, Units.Prefab<TBrain>("Brain") }, { Entity.ModuleType.Sensors, sensors } });
			// This replaces the default body that Units.Unit put in the body slot with the body
			// built above, before the unit is started.
			turret.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			turret.gameObject.AddComponent<CYGameInterface>().Faction = 1;
			// Ability definitions follow the argument order, so abilities[0] starts as the first
			// prefab passed.
			foreach (GameObject ability in abilities) turret.abilityDefs.Add(new Entity.ModuleDefinition { prefab = ability });
			return turret;
		}

		/// <summary>
		/// A started target the sensors can see: a hull collider, a rigidbody and the validTarget tag.
		/// </summary>
		private static T Target<T>(Vector3 position) where T : Entity
		{
			GameObject body = Units.Body();
			Units.Socket(body, "Hull", Socket.InputType.Collider);
			T target = Units.Unit<T>(position);
			target.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			target.gameObject.AddComponent<Rigidbody>();
			// The tag is set after the body is attached and before Start.
			CYTagsManager.SetTag(target.gameObject, "validTarget");
			return Units.Start(target);
		}

		[Fact]
		public void PoweredTurretsWakeOnActivationAttackAndStepUpAsTheirPowerIsCut()
		{
			Units.Setup();
			// Setting Cave first shows the activation switching to MechBoss and the power cut
			// switching back.
			Singleton<MusicManager>.Instance._curMusicTheme = MusicManager.MusicThemes.Cave;
			PoweredObjectManager manager = Singleton<PoweredObjectManager>.Instance;
			Entity[] turrets = new Entity[2];
			for (int i = 0; i < turrets.Length; i++)
			{
				turrets[i] = Units.Start(Turret<PoweredTurretBrain>(new Vector3(10f * i, 0f, 0f), Units.Prefab<AbilityModule>("Gun"), Units.Prefab<AbilityModule>("Laser"), Units.Prefab<AbilityModule>("Rockets")));
			}
			Entity player = Target<PlayerEntity>(new Vector3(5f, 0f, 20f));
			// A second of frames with the player in front of both turrets, before activation, must
			// leave the guns idle.
			EngineLoop.Run(60);
			Assert.False(turrets[0].abilities[0].abilityActive);

			manager.ActivatePoweredObjects();
			// The theme and the BossFightStart trigger change within the ActivatePoweredObjects
			// call itself, without a frame.
			Assert.Equal(MusicManager.MusicThemes.MechBoss, Singleton<MusicManager>.Instance._curMusicTheme);
			Assert.Equal(MusicManager.MusicTrigger.BossFightStart, Singleton<MusicManager>.Instance._curProgram);
			EngineLoop.RunUntil(() => turrets[0].abilities[0].abilityActive && turrets[1].abilities[0].abilityActive, 180);
			Assert.True(turrets[0].abilities[0].abilityActive && turrets[1].abilities[0].abilityActive);

			List<int> levels = new List<int>();
			PoweredTurretBrain second = (PoweredTurretBrain)turrets[1].brain;
			// The handler records each power level that the second turret reports.
			second.OnPowerLevelChanged += levels.Add;
			IAbilityModule laser = turrets[1].abilities[1];
			((IPoweredBrain)turrets[0].brain).CutBrainPower();
			Assert.Equal(new List<int> { 2 }, levels);
			Assert.Same(laser, turrets[1].abilities[0]);
			Assert.False(turrets[0].abilities[0].abilityActive);
			// The extra 30 steps show that the cut turret stays off, and the remaining turret
			// keeps attacking.
			EngineLoop.Run(30);
			Assert.False(turrets[0].abilities[0].abilityActive);
			Assert.True(turrets[1].abilities[0].abilityActive);

			bool powerCut = false;
			manager.OnMainPowerCut += () => powerCut = true;
			// The OnMainPowerCut event, the stopped turret and the BossFightComplete trigger all
			// follow within the call; the theme returns to Cave only after frames pass.
			manager.CutMainPower();
			Assert.True(powerCut);
			Assert.False(turrets[1].abilities[0].abilityActive);
			Assert.Equal(MusicManager.MusicTrigger.BossFightComplete, Singleton<MusicManager>.Instance._curProgram);
			EngineLoop.Run(150);
			Assert.Equal(MusicManager.MusicThemes.Cave, Singleton<MusicManager>.Instance._curMusicTheme);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AShipTurretLeadsAMovingTarget()
		{
			Units.Setup();
			Entity turret = Units.Start(Turret<ShipTurretBrain>(Vector3.zero, Units.Prefab<AbilityModule>("Gun")));
			Entity target = Target<Entity>(new Vector3(0f, 0f, 20f));
			Rigidbody body = target.GetComponent<Rigidbody>();
			// Being kinematic, the body is not moved by the physics step, so the target stays at
			// (0, 0, 20) while reporting 5 across; this gives a fixed lead to check.
			body.isKinematic = true;
			body.velocity = new Vector3(5f, 0f, 0f);
			// Setting the target directly skips detection by the sensors.
			turret.sensors.SetTarget(target);

			// Shots at speed 0 meet a target 20 ahead moving 5 across after 4 s: aim at (20, 0, 20).
			EngineLoop.RunUntil(() => turret.abilities[0].abilityActive, 180);
			EngineLoop.Run(60);
			Assert.True(turret.abilities[0].abilityActive);
			// The aim point (20, 0, 20) from the origin is the direction (1, 0, 1); the turret
			// must face within 2 degrees of it.
			Assert.InRange(Vector3.Angle(turret.body.modelSpaceRoot.forward, new Vector3(1f, 0f, 1f)), 0f, 2f);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// The engine's trigger contact between an entity's body and a zone's collider.
		/// </summary>
		private static void Touch(Entity entity, Component zone, bool enter = true)
		{
			// The contact is made from the body's EntityTriggerCollider, adding one to the body if
			// there is none.
			EntityTriggerCollider trigger = entity.body.GetComponentInChildren<EntityTriggerCollider>();
			if (!trigger) trigger = entity.body.gameObject.AddComponent<EntityTriggerCollider>();
			Collider zoneCollider = zone.GetComponent<Collider>();
			if (!zoneCollider) zoneCollider = zone.gameObject.AddComponent<BoxCollider>();
			// SendMessage calls OnTriggerEnter or OnTriggerExit on every component of the
			// trigger's object, with the zone's collider as the argument, just as a physics
			// contact would.
			trigger.SendMessage(enter ? "OnTriggerEnter" : "OnTriggerExit", zoneCollider);
		}

		private static Animation Door(string name, out AnimationClip open, out AnimationClip close)
		{
			GameObject door = new GameObject(name);
			Animation animation = door.AddComponent<Animation>();
			open = new AnimationClip { name = "Open", length = 0.5f };
			close = new AnimationClip { name = "Close", length = 0.5f };
			// Clips are added under their own names, so IsPlaying("Close") and animation["Idle"]
			// can find them. Open and Close last 0.5 s, while Idle and Closed last 1 s.
			foreach (AnimationClip clip in new[] { open, close, new AnimationClip { name = "Idle", length = 1f }, new AnimationClip { name = "Closed", length = 1f } }) animation.AddClip(clip, clip.name);
			return animation;
		}

		/// <summary>
		/// The door's Animation lives on its own object, while the trigger zone carries the
		/// collider, the PoweredRoomTrigger and the root handler for contacts.
		/// </summary>
		private static PoweredRoomTrigger RoomDoor(string name, bool outer)
		{
			AnimationClip open, close;
			Animation animation = Door(name + "Anim", out open, out close);
			GameObject zone = new GameObject(name);
			zone.AddComponent<BoxCollider>().isTrigger = true;
			PoweredRoomTrigger door = zone.AddComponent<PoweredRoomTrigger>();
			zone.AddComponent<TriggerCollisionRootHandler>();
			door.doorAnim = animation;
			door.openClip = open;
			door.closeClip = close;
			door.idleClip = animation["Idle"].clip;
			door.closedClip = animation["Closed"].clip;
			door.outerDoor = outer;
			return door;
		}

		[Fact]
		public void ThePoweredRoomSealsOnEntryAndEachPulledPlugPowersTheOtherTurretsUp()
		{
			Units.Setup();
			Singleton<MusicManager>.Instance._curMusicTheme = MusicManager.MusicThemes.Cave;
			DynamicCameraFocuser focuser = CameraRig();
			float maxHeight = focuser._maxCameraHeightDesired;

			GameObject coreObject = new GameObject("Core");
			// The core stays inactive until its conduit is added at 920, so the PowerCore wakes
			// with its conduit list already filled.
			coreObject.SetActive(false);
			Animation coreAnimation = coreObject.AddComponent<Animation>();
			coreAnimation.clip = new AnimationClip { name = "Pulse", length = 1f };
			PowerCore core = coreObject.AddComponent<PowerCore>();
			core.coreParticles = new GameObject("CoreParticles").AddComponent<ParticleSystem>();
			core.powerUpSpeedScalar = 2f;
			PowerCore.PowerConduit conduit = new PowerCore.PowerConduit { mountPoint = new GameObject("Mount").transform, conduitRootSystem = new GameObject("Conduit").AddComponent<ParticleSystem>(), conduitSubSystems = new List<ParticleSystem> { new GameObject("Sparks").AddComponent<ParticleSystem>() }, baseEmissionRate = 4f };
			// The mount is 2 from turret 1 at (10, 0, 0) and 12 from turret 0 at the origin; 937
			// expects the conduit to power turret 1.
			conduit.mountPoint.position = new Vector3(12f, 0f, 0f);
			core.conduits.Add(conduit);
			coreObject.SetActive(true);

			Entity[] turrets = new Entity[2];
			PowerPlug[] plugs = new PowerPlug[2];
			for (int i = 0; i < 2; i++)
			{
				turrets[i] = Units.Start(Turret<PoweredTurretBrain>(new Vector3(10f * i, 0f, 0f), Units.Prefab<AbilityModule>("Gun"), Units.Prefab<AbilityModule>("Laser")));
				GameObject plugObject = new GameObject("Plug" + i);
				plugObject.AddComponent<TrackableObject>().isVisible = false;
				plugs[i] = plugObject.AddComponent<PowerPlug>();
				plugs[i].poweredObject = turrets[i];
				plugs[i].powerConduit = new GameObject("PlugConduit");
				// The two states are the names that currentState takes when a plug is pulled
				// (Disabled) or powered up (PoweredUp).
				plugs[i].textureSet = new BodyAnimationSequencer.BodyTextureSet { animatedSetProperties = new BodyAnimationSequencer.BodyTextureState.TextureStateAnimatedProperty[0], textureStates = new[] { new BodyAnimationSequencer.BodyTextureState { stateName = "PoweredUp" }, new BodyAnimationSequencer.BodyTextureState { stateName = "Disabled" } } };
				plugs[i].poweredUpSound = new AudioClipReference();
				plugs[i].poweredUpSound._collection._sounds = new[] { new AudioClip { length = 2.6f } };
			}
			Assert.Same(turrets[1].brain, conduit.poweredObj);
			PoweredRoomTrigger outer = RoomDoor("OuterDoor", true);
			PoweredRoomTrigger inner = RoomDoor("InnerDoor", false);
			outer.innerDoor = inner;
			Entity player = Target<PlayerEntity>(new Vector3(5f, 0f, 20f));
			// Both plugs stand at the origin, but only plug 0 gets a collider, so only it can be
			// caught by the grapple launched from 10 behind.
			plugs[0].gameObject.AddComponent<BoxCollider>();
			GrappleModule grapple = Units.Grappler(new Vector3(0f, 0f, -10f));
			// One step lets everything just built run its start-up before the player touches the
			// outer door.
			EngineLoop.Step();

			Touch(player, outer);
			Assert.True(Singleton<PoweredObjectManager>.Instance.objectsEnabled);
			// Entering raises the camera's maximum height from 90 to 110 and sets the target
			// height to 80, within the touch call itself.
			Assert.Equal(110f, focuser._maxCameraHeightDesired);
			Assert.Equal(80f, focuser._targetCameraHeightDesired);
			Assert.True(outer.doorAnim.IsPlaying("Close"));
			EngineLoop.Run(45);
			// 45 steps (0.75 s) outlast the 0.5 s Close clip, so the outer door holds Closed while
			// the inner one opens.
			Assert.True(outer.doorAnim.IsPlaying("Closed"));
			Assert.True(inner.doorAnim.IsPlaying("Open"));
			EngineLoop.RunUntil(() => turrets[1].abilities[0].abilityActive, 180);
			Assert.True(turrets[1].abilities[0].abilityActive);

			// A ship's grapple pulls the plug: the turret loses power and the other powers up.
			grapple.TriggerGrapple();
			EngineLoop.Run(40);
			Assert.Equal("Disabled", plugs[0].textureSet.currentState);
			Assert.False(plugs[0].GetComponent<TrackableObject>().trackableByCamera);
			Assert.Equal("PoweredUp", plugs[1].textureSet.currentState);
			Assert.Equal(2f, coreAnimation["Pulse"].speed);
			Assert.False(turrets[0].abilities[0].abilityActive);
			// Unity names a clone after its prefab with "(Clone)" appended, which is stripped
			// before comparing.
			Assert.Equal("Laser", ((Module)turrets[1].abilities[0]).name.Replace("(Clone)", ""));
			// The rate expected here is the conduit's base emission of 4, scaled up to 20.
			Assert.Equal(4f * 2f * 2.5f, conduit.conduitSubSystems[0].emission.rateOverTime.constant);

			// The effects checked after CutMainPower all hold at once, without a step.
			Singleton<PoweredObjectManager>.Instance.CutMainPower();
			Assert.Equal("Disabled", plugs[1].textureSet.currentState);
			// The maximum height returns to the 90 that was saved before the player entered.
			Assert.Equal(maxHeight, focuser._maxCameraHeightDesired);
			Assert.True(outer.doorAnim.IsPlaying("Open"));
			Assert.False(coreAnimation.isPlaying);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// A started unit with a brain, a damage module and a hull that takes hits.
		/// </summary>
		private static T Pilot<T>(Vector3 position) where T : Entity
		{
			GameObject body = Units.Body();
			// The hull socket carries both the DamageCollider and the Collider flags, plus a
			// DamageCollider component, so hits reach the damage module.
			Units.Socket(body, "Hull", Socket.InputType.DamageCollider | Socket.InputType.Collider).gameObject.AddComponent<DamageCollider>();
			GameObject damage = Units.Prefab<DamageModule>("Damage");
			damage.AddComponent<DamageModuleStatusEffectHandler>()._handledStatusEffects = new StatusEffectProperties[0];
			T unit = Units.Unit<T>(position, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Damage, damage }, { Entity.ModuleType.Brain, Units.Prefab<Brain>("Brain") } });
			unit.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			unit.gameObject.AddComponent<Rigidbody>();
			return Units.Start(unit);
		}

		/// <summary>
		/// A warp beacon, left inactive so that conditions can be set up before it wakes.
		/// </summary>
		private static CountdownContextTrigger Beacon()
		{
			GameObject beaconObject = new GameObject("Beacon");
			beaconObject.SetActive(false);
			beaconObject.AddComponent<BoxCollider>().isTrigger = true;
			CountdownContextTrigger beacon = beaconObject.AddComponent<CountdownContextTrigger>();
			beaconObject.AddComponent<TriggerCollisionRootHandler>();
			// The chained assignment gives all seven fields one shared empty array; likewise the
			// three sounds at 1002 share one AudioClipReference.
			beacon._idleAnims = beacon._onEnterAnims = beacon._onEnterIdleAnims = beacon._onExitAnims = beacon._countdownAnims = beacon._disruptedAnims = beacon._completedAnims = new AnimationController.AnimationCollection.AnimationObject[0];
			beacon._countdownSound = beacon._disruptedSound = beacon._completedSound = new AudioClipReference();
			beacon._rumbleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			return beacon;
		}

		[Fact]
		public void AWarpBeaconCountsDownWhileTheShipStaysUndamagedThenWarpsItOut()
		{
			Units.Setup();
			CountdownContextTrigger beacon = Beacon();
			GameObject beaconObject = beacon.gameObject;
			beaconObject.SetActive(true);
			bool triggered = false;
			beacon.OnTriggered += trigger => triggered = true;
			Entity ship = Pilot<Entity>(Vector3.zero);
			EntityOverlayHUDController hud = EntityOverlayHUDController.Instance;

			// The condition is added after the beacon is active and before the ship touches it,
			// with the body already locked.
			beaconObject.AddComponent<NoLockedModulesCondition>();
			ship.body.ApplyState(ModuleStates.Locked);

			// A locked module (a juke in progress) holds the beacon back until it clears.
			Touch(ship, beacon);
			EngineLoop.Run(30);
			// The HUD has no bar target while the lock holds.
			Assert.Null(hud.warpBeaconBarTarget);
			ship.body.UnApplyState(ModuleStates.Locked);
			EngineLoop.Run(181);
			// 181 steps are about 3 s; at about 60% fill, the countdown here spans about 5 s.
			Assert.InRange(hud.warpBeaconBarFill, 0.55f, 0.65f);
			Assert.Same(beaconObject, hud.warpBeaconBarTarget);
			ship.damage.DealDamage(Units.Hit(1, 5f));
			// A single 5-damage hit empties the bar within one step.
			EngineLoop.Step();
			Assert.InRange(hud.warpBeaconBarFill, 0f, 0.05f);
			EngineLoop.Run(240);
			// 240 steps (4 s) after the reset fall short of the 5 s countdown; 70 more (5.17 s)
			// complete it.
			Assert.False(triggered);
			EngineLoop.Run(70);
			Assert.True(triggered);
			Assert.True(Singleton<MissionManager>.Instance._isMissionCompleteWarpedOut);
			Assert.False(hud.warpBeaconBarRegistered);
			// Unity's == is true against null for a destroyed object, so this checks that the warp
			// removed both the ship and the beacon.
			Assert.True(ship == null && beacon == null);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AReturnedKeyUnlocksItsDoorAndADestroyedKeyUnlocksOnItsDestruction()
		{
			Units.Setup();
			DoorLock[] locks = new DoorLock[2];
			GameObject[] barriers = new GameObject[2];
			for (int i = 0; i < 2; i++)
			{
				GameObject lockObject = new GameObject("Lock" + i);
				// Each lock is configured while inactive and wakes at 1057 in its default, locked
				// state, with its barrier shown.
				lockObject.SetActive(false);
				barriers[i] = new GameObject("Barrier" + i);
				locks[i] = lockObject.AddComponent<DoorLock>();
				locks[i].onLocked = new DoorLock.ToggledItemsCollection { colliders = new Collider[0], gameObjects = new[] { barriers[i] }, animations = new Animation[0] };
				// The same barrier appears in both lists; asserts show it shown while locked, and
				// both hidden and with its collider off once unlocked.
				locks[i].onUnlocked = new DoorLock.ToggledItemsCollection { colliders = new[] { barriers[i].AddComponent<BoxCollider>() }, gameObjects = new[] { barriers[i] }, animations = new Animation[0] };
				lockObject.SetActive(true);
			}
			DoorKey returned = new GameObject("Key").AddComponent<DoorKey>();
			returned.keyType = DoorKey.KeyType.Return;
			returned.matchingLock = locks[0];
			DoorKey destroyed = new GameObject("Crystal").AddComponent<DoorKey>();
			destroyed.keyType = DoorKey.KeyType.Destroy;
			destroyed.matchingLock = locks[1];
			Assert.True(locks[0].isLocked && barriers[0].activeSelf);

			// Any collider entering the returned key counts; after one step the lock opens and the
			// key is destroyed.
			returned.SendMessage("OnTriggerEnter", new GameObject("Socket").AddComponent<BoxCollider>());
			EngineLoop.Step();
			Assert.False(locks[0].isLocked);
			Assert.False(barriers[0].activeSelf || barriers[0].GetComponent<BoxCollider>().enabled);
			Assert.True(returned == null);
			Assert.True(locks[1].isLocked);

			Object.Destroy(destroyed.gameObject);
			// Object.Destroy takes effect at the end of a frame, so a step is needed before the
			// lock reacts to the destroyed key.
			EngineLoop.Step();
			Assert.False(locks[1].isLocked);
			locks[1].Lock();
			// Relocking brings the barrier back.
			Assert.True(barriers[1].activeSelf);

			// A lock that begins open takes its barrier down as it wakes.
			GameObject openObject = new GameObject("OpenLock");
			openObject.SetActive(false);
			DoorLock open = openObject.AddComponent<DoorLock>();
			// Set while the object is inactive, so the lock wakes already open.
			open.beginLocked = false;
			open.onUnlocked = new DoorLock.ToggledItemsCollection { colliders = new Collider[0], gameObjects = new[] { new GameObject("OpenBarrier") }, animations = new Animation[0] };
			openObject.SetActive(true);
			Assert.False(open.isLocked || open.onUnlocked.gameObjects[0].activeSelf);
		}

		[Fact]
		public void AMinibossShowsTheMissionsPortraitAndThePlayerPushesItsOwnToTheHud()
		{
			Units.Setup();
			AnimatorOverrideController own = new AnimatorOverrideController { name = "Own" };
			AnimatorOverrideController miniboss = new AnimatorOverrideController { name = "Miniboss" };
			Singleton<MissionManager>.Instance.minibossPortraitAnims = miniboss;
			// The portrait field is private, so it is written by reflection into both HUD prefabs
			// before any unit clones them.
			System.Reflection.FieldInfo portrait = typeof(HUDRendererModule).GetField("_hudPortraitAnimator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			GameObject hud = Units.Prefab<HUDRendererModule>("Hud");
			portrait.SetValue(hud.GetComponent<HUDRendererModule>(), own);
			GameObject playerHud = Units.Prefab<PlayerHUDRendererModule>("PlayerHud");
			portrait.SetValue(playerHud.GetComponent<HUDRendererModule>(), own);

			AIEntity grunt = Units.Start(Units.Unit<AIEntity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.HUDRenderer, hud } }));
			AIEntity boss = Units.Unit<AIEntity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.HUDRenderer, hud } });
			// The flag is set between Units.Unit and Units.Start, so the boss wakes as a miniboss
			// and shows the mission's portrait instead of its own.
			boss.isMiniboss = true;
			Units.Start(boss);
			Units.Start(Units.Unit<PlayerEntity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.HUDRenderer, playerHud } }));

			Assert.Same(own, grunt.hudRenderer.GetHudPortraitAnimator());
			Assert.Same(miniboss, boss.hudRenderer.GetHudPortraitAnimator());
			Assert.Same(own, PlayerHUDController.Instance.portraitLeftAnimator);
		}

		/// <summary>
		/// Clears the start flag a boot of an earlier test left set (its setter is protected).
		/// </summary>
		private class ServicesManagerStatics : Shell.ServicesManager
		{
			/// <summary>
			/// The nested class inherits from ServicesManager only to reach the protected setter;
			/// it is never instantiated.
			/// </summary>
			public static void Clear()
			{
				servicesDidStart = false;
			}
		}

		[Fact]
		public void AShipBodyShowsTheMeshOfThePlayersShipTier()
		{
			Units.Setup();
			// Clearing the flag first makes the RunUntil below wait for this boot rather than pass
			// on one from an earlier test.
			ServicesManagerStatics.Clear();
			// The GameObject constructor adds a RootContextView, whose boot is what sets
			// servicesDidStart.
			new GameObject("RootContextView", typeof(Shell.RootContextView));
			Assert.True(EngineLoop.RunUntil(() => Shell.ServicesManager.servicesDidStart, 200));
			Shell.IPlayerDataService service = Shell.ServicesManager.playerDataService;
			service.HandlePlayerUpdated(new WyrmTale.JSON(GameServer.Fund(Shell.Network.Instance.clientToken, "{\"offensiveShipId\":1,\"inventory\":[{\"id\":1,\"type\":\"Ship\",\"gameData\":\"fighter_01\",\"level\":1,\"tier\":3}]}")));
			Assert.Equal(3, service.GetActiveShip().Tier);

			// Meshes are indexed by tier − 1, so the tier 3 ship must show meshes[2], named T3.
			Mesh[] meshes = { new Mesh { name = "T1" }, new Mesh { name = "T2" }, new Mesh { name = "T3" }, new Mesh { name = "T4" } };
			GameObject body = Units.Prefab<ShipBodyModule>("ShipBody");
			GameObject model = new GameObject("Model");
			model.transform.parent = body.transform;
			model.AddComponent<MeshFilter>();
			body.GetComponent<ShipBodyModule>().model = model;
			body.GetComponent<ShipBodyModule>()._shipTierMeshes = meshes;
			PlayerEntity ship = Units.Unit<PlayerEntity>(Vector3.zero);
			ship.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			Units.Start(ship);
			EngineLoop.Step();
			Assert.Same(meshes[2], ship.body.model.GetComponent<MeshFilter>().mesh);

			// The prefab now has a single mesh, for tier 1, so a tier 3 ship finds none and its
			// filter's shared mesh stays null.
			body.GetComponent<ShipBodyModule>()._shipTierMeshes = new[] { meshes[0] };
			PlayerEntity other = Units.Unit<PlayerEntity>(Vector3.zero);
			other.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			Units.Start(other);
			EngineLoop.Step();
			Assert.Null(other.body.model.GetComponent<MeshFilter>().sharedMesh);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// A started ship of type T flying on the engine module E, with a damage module.
		/// </summary>
		private static E Ship<T, E>(out T ship, System.Action<E> configure = null, System.Action<GameObject> bodySetup = null) where T : Entity where E : ShipEngineModule
		{
			// The camera rig is only needed to exist; its focuser is not used here.
			CameraRig();
			GameObject damage = Units.Prefab<DamageModule>("Damage");
			damage.AddComponent<DamageModuleStatusEffectHandler>()._handledStatusEffects = new StatusEffectProperties[0];
			GameObject engine = Units.Prefab<E>("Engine");
			E prefab = engine.GetComponent<E>();
			// The chained assignment gives all five curves one shared linear curve.
			prefab._StrafeImpactCurve = prefab.thrustRumbleCurve = prefab.explicitRollCurve = prefab.rollSpeedCurve = prefab.rollSpeedDampenCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			// configure and bodySetup run on prefabs before Units.Start, so their changes reach
			// the started ship's modules.
			configure?.Invoke(prefab);
			ship = Units.Unit<T>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Mobility, engine }, { Entity.ModuleType.Damage, damage } });
			BodyModule body = ship.moduleDefs[(int)Entity.ModuleType.Body].prefab.GetComponent<BodyModule>();
			body.modelSpaceRoot = body.model.transform;
			bodySetup?.Invoke(body.gameObject);
			ship.gameObject.AddComponent<Rigidbody>().useGravity = false;
			Units.Start(ship);
			// This cast throws if the mobility module is not of type E.
			return (E)ship.mobility;
		}

		private const string kEngineStats = "\"maxHealth\":100,\"engineAcceleration\":40,\"engineMaxSpeed\":20,\"engineBoostSpeed\":40,\"rotationSpeed\":360,\"dodgeCooldownTime\":1";

		[Fact]
		public void AnAIEngineHoldsEachCommandForItsDurationThenDropsIt()
		{
			Units.Setup(kEngineStats);
			Entity ship;
			AIShipEngineModule engine = Ship<Entity, AIShipEngineModule>(out ship);
			// Full thrust is held for 0.5 s (30 steps): after 20 steps it still holds and the ship
			// has moved forward, and after 50 it is back to 0.
			engine.SetThrustThrottle(1f, 0.5f);
			engine.SetHeading(Vector3.forward, 0.5f);
			EngineLoop.Run(20);
			Assert.Equal(1f, engine.thrustThrottle);
			Assert.True(ship.transform.position.z > 0.5f);
			EngineLoop.Run(30);
			Assert.Equal(0f, engine.thrustThrottle);

			// A ramp follows its curve; without one the command goes straight to its end value.
			engine.SetStrafeThrottle(0f, 1f, 1f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
			engine.SetThrustThrottle(0f, 0.5f, 1f);
			EngineLoop.Run(30);
			// 30 steps are half of the 1 s ramp, so the linear curve gives about 0.5.
			Assert.InRange(engine.strafeThrottle, 0.4f, 0.6f);
			Assert.Equal(0.5f, engine.thrustThrottle);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AJukeLocksTheEngineAndShieldsTheShipThenWaitsOutItsCooldown()
		{
			Units.Setup(kEngineStats);
			Entity ship;
			JukeEngineModule engine = Ship<Entity, JukeEngineModule>(out ship, juke => juke._jukeRollCurve = juke._jukeHeightCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
			// This matches dodgeCooldownTime 1 in kEngineStats.
			Assert.Equal(1f, engine.jukeCooldownDuration);

			Assert.True(engine.AttemptJuke());
			Assert.True(engine.HasState(ModuleStates.Locked));
			// A second juke is refused while the first is running.
			Assert.False(engine.AttemptJuke());
			ship.damage.DealDamage(Units.Hit(1, 10f, DamageTypes.Impact));
			EngineLoop.Step();
			// A 10-damage impact during the juke leaves health at its full 100.
			Assert.Equal(100f, ship.damage.currentEffectiveHealth);
			EngineLoop.Run(40);
			Assert.False(engine.HasState(ModuleStates.Locked));
			// After 40 steps the lock is gone, but the cooldown still refuses a new juke, and the
			// same hit now lowers health to 90.
			Assert.False(engine.AttemptJuke());
			ship.damage.DealDamage(Units.Hit(2, 10f, DamageTypes.Impact));
			EngineLoop.Step();
			Assert.Equal(90f, ship.damage.currentEffectiveHealth);
			EngineLoop.Run(60);
			// 100 steps (1.67 s) after the first juke, its 1 s cooldown has ended.
			Assert.True(engine.AttemptJuke());
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ASwarmBugAcceleratesAlongItsHeadingNotItsFacing()
		{
			// With 0.1 acceleration and 10 rotation, neither ship turns far in 3 steps, so the
			// direction of each velocity shows which way its engine pushes.
			Units.Setup("\"maxHealth\":100,\"engineAcceleration\":0.1,\"engineMaxSpeed\":20,\"rotationSpeed\":10");
			Entity bug;
			SwarmBugEngineModule engine = Ship<Entity, SwarmBugEngineModule>(out bug);
			Entity fighter;
			ShipEngineModule fighterEngine = Ship<Entity, ShipEngineModule>(out fighter);
			foreach (ShipEngineModule each in new[] { engine, fighterEngine })
			{
				each.SetHeading(Vector3.right);
				each.SetThrustThrottle(1f);
			}
			EngineLoop.Run(3);
			Assert.InRange(Vector3.Angle(engine.velocity, Vector3.right), 0f, 1f);
			// The fighter, which faces forward, moves more than 45 degrees away from its heading,
			// while the bug moves within 1 degree of it.
			Assert.True(Vector3.Angle(fighterEngine.velocity, Vector3.right) > 45f);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ScrapPickupsTallyForTheMissionAndRaiseThePitchWhileTheComboLasts()
		{
			Units.Setup();
			GameObject brain = Units.Prefab<Brain>("Brain");
			PlayerResourcesScript prefab = brain.AddComponent<PlayerResourcesScript>();
			prefab._spaceBucksPickupSound = new AudioClipReference();
			prefab._spaceBucksPickupSound._collection._sounds = new[] { new AudioClip { name = "Coin", length = 1f } };
			PlayerEntity player = Units.Start(Units.Unit<PlayerEntity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Brain, brain } }));
			PlayerResourcesScript resources = ((Brain)player.brain).GetComponent<PlayerResourcesScript>();

			List<float> pitches = new List<float>();
			EngineLoop.Run(40);
			for (int i = 0; i < 3; i++)
			{
				// Pickups come 6 steps (0.1 s) apart, well inside the 0.5 s combo. Each new pitch
				// heard is collected: 1, then 1.01, then 1.02.
				resources.PickupSpaceBucks(5, null);
				EngineLoop.Step();
				foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>()) if (source.isPlaying && !pitches.Contains(source.pitch)) pitches.Add(source.pitch);
				EngineLoop.Run(5);
			}
			Assert.Equal(new List<float> { 1f, 1.01f, 1.02f }, pitches);
			// Three pickups of 5 give 15 in the mission stats and on the HUD, with one popup each.
			Assert.Equal(15, Singleton<MissionManager>.Instance.missionStats.spaceBucks);
			Assert.Equal(15, PlayerHUDController.Instance.salvageCount);
			Assert.Equal(3, Singleton<PopupNumbersManager>.Instance.popups.Count);

			// Slower than the 0.5 s timeout: the combo starts over.
			EngineLoop.Run(40);
			resources.PickupSpaceBucks(5, null);
			EngineLoop.Step();
			Assert.Contains(Object.FindObjectsOfType<AudioSource>(), source => source.isPlaying && source.pitch == 1f);
			// The count keeps growing across combos: 15 + 5 = 20.
			Assert.Equal(20, resources._spaceBucksCount);
		}

		[Fact]
		public void DamagedPropsBreakOrReleaseTheirEffectOnceEnoughDamageBuildsUp()
		{
			Units.Setup();
			GameObject effect = Units.Prefab<Transform>("Burst");
			GameObject crate = new GameObject("Crate");
			GenericDestructibleInteractable destructible = crate.AddComponent<GenericDestructibleInteractable>();
			destructible.destructible = true;
			destructible.destroyedEffect = effect;
			destructible.effectSpawnPoint = crate.transform;
			// A destructible with no threshold breaks on a 0.1 hit; after one step the crate is
			// out of play and one Burst is active.
			Assert.True(destructible.DealDamage(Units.Hit(1, 0.1f), true));
			EngineLoop.Step();
			Assert.False(crate.activeSelf && crate);
			Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Burst") && t.gameObject.activeInHierarchy);

			GameObject tank = new GameObject("Tank");
			GenericEffectTriggerInteractable valve = tank.AddComponent<GenericEffectTriggerInteractable>();
			valve.effectObj = effect;
			valve.effectPoint = valve.objCenter = tank.transform;
			valve.damageToTrigger = 50f;
			valve.cooldownTime = 1f;
			EngineLoop.Step();
			valve.DealDamage(Units.Hit(2, 30f), true);
			// 30 of the 50 needed releases nothing; the one Burst counted is still the crate's.
			Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Burst") && t.gameObject.activeInHierarchy);
			valve.DealDamage(Units.Hit(3, 30f), true);
			// The second 30 brings the total to 60, past 50, and releases a second Burst.
			Assert.Equal(2, System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Burst") && t.gameObject.activeInHierarchy).Length);
			// Damage during the cooldown is not banked.
			valve.DealDamage(Units.Hit(4, 60f), true);
			EngineLoop.Run(70);
			valve.DealDamage(Units.Hit(5, 30f), true);
			// The 60 dealt during the 1 s cooldown was dropped, so 70 steps later the next 30
			// alone falls short of 50.
			Assert.Equal(2, System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Burst") && t.gameObject.activeInHierarchy).Length);
		}

		[Fact]
		public void HidingGrassHidesThePlayerWhileItIsInsideAndRadioWavesKeepFlashing()
		{
			Units.Setup();
			GameObject grass = new GameObject("Grass");
			grass.AddComponent<BoxCollider>().isTrigger = true;
			grass.AddComponent<HideableGrassScript>();
			grass.AddComponent<TriggerCollisionRootHandler>();
			GameObject brain = Units.Prefab<PlayerBrain>("Brain");
			PlayerEntity player = Units.Start(Units.Unit<PlayerEntity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Brain, brain } }));
			// The player tag is set after Start and before any contact with the grass.
			CYTagsManager.SetTag(player.gameObject, "player");
			Entity crab = Pilot<Entity>(Vector3.zero);

			Touch(crab, grass.GetComponent<HideableGrassScript>());
			Touch(player, grass.GetComponent<HideableGrassScript>());
			// The crab, which is not tagged player, touched the grass first; the player still
			// hides when it enters and stops when it leaves.
			Assert.True(((PlayerBrain)player.brain).isHiding);
			Touch(player, grass.GetComponent<HideableGrassScript>(), false);
			Assert.False(((PlayerBrain)player.brain).isHiding);

			GameObject wave = new GameObject("Wave");
			wave.AddComponent<RadioWave>();
			GameObject ring = new GameObject("Ring");
			ring.transform.parent = wave.transform;
			Renderer renderer = ring.AddComponent<MeshRenderer>();
			renderer.enabled = false;
			EngineLoop.Step();
			// One step shows the wave's child renderer, which was off; the two waits then see it
			// go off and on again within 60 steps each.
			Assert.True(renderer.enabled);
			Assert.True(EngineLoop.RunUntil(() => !renderer.enabled, 60));
			Assert.True(EngineLoop.RunUntil(() => renderer.enabled, 60));
			Assert.Empty(EngineLoop.exceptions);
		}

		private static GameObject ChainSegment(string name, string part = null)
		{
			GameObject segment = Units.Prefab<ObjectChainSegment>(name);
			GameObject shifter = new GameObject("Shifter");
			shifter.transform.parent = segment.transform;
			segment.GetComponent<ObjectChainSegment>().visualShifter = shifter.transform;
			segment.GetComponent<ObjectChainSegment>().segmentRadius = 1f;
			// The optional marker child lets the test tell a segment's kind by name with Find,
			// such as the Thruster and the Stinger.
			if (part != null) new GameObject(part).transform.parent = segment.transform;
			return segment;
		}

		[Fact]
		public void AChainCreatureBuildsItsSegmentsWithEnginesAtIntervalsAndTheyFollowTheHead()
		{
			Units.Setup();
			GameObject head = new GameObject("Head");
			// The head is configured while inactive, so the chain is built with all these fields
			// set when it wakes at 1375.
			head.SetActive(false);
			ObjectChainController chain = head.AddComponent<ObjectChainController>();
			chain.visualShifter = new GameObject("HeadShifter").transform;
			chain.visualShifter.parent = head.transform;
			chain.segmentRadius = 1f;
			chain.segmentCount = 20;
			chain.sizeScalar = 1f;
			chain.maxRadiusReduction = 0.5f;
			chain.bigBodySegmentPrefab = ChainSegment("Big");
			chain.smallBodySegmentPrefab = ChainSegment("Small");
			chain.engineSegmentPrefab = ChainSegment("Engine", "Thruster");
			chain.penultimateTailSegmentPrefab = ChainSegment("Penultimate");
			chain.tailSegmentPrefab = ChainSegment("Tail", "Stinger");
			head.SetActive(true);
			EngineLoop.Step();

			Assert.Equal(20, chain.segmentList.Count);
			List<int> engines = new List<int>();
			for (int i = 1; i < 20; i++) if (chain.segmentList[i].transform.Find("Thruster")) engines.Add(i);
			// Engine segments come at every fifth index of the 20 entries: 5, 10 and 15.
			Assert.Equal(new List<int> { 5, 10, 15 }, engines);
			Assert.NotNull(chain.segmentList[19].transform.Find("Stinger"));
			// The tail's radius is 1 × (1 − 0.5) = 0.5, the full reduction from
			// maxRadiusReduction.
			Assert.Equal(0.5f, chain.segmentList[19].segmentRadius, 3);

			float before = chain.segmentList[1].transform.position.z;
			head.transform.position = new Vector3(0f, 0f, 10f);
			EngineLoop.Step();
			// Moving the head 10 forward drags segment 1 more than 5 in a single step.
			Assert.True(chain.segmentList[1].transform.position.z > before + 5f);
			// Each segment keeps its spacing behind the one ahead (about two radii).
			for (int i = 1; i < 20; i++)
			{
				Assert.InRange(Vector3.Distance(chain.segmentList[i].transform.position, chain.segmentList[i - 1].transform.position), 0.9f, 2f);
			}
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ASpawnerLaunchesPooledObjectsOnItsTimerThatRandomizeAndExpire()
		{
			Units.Setup();
			GameObject spore = Units.Prefab<Rigidbody>("Drifter");
			spore.GetComponent<Rigidbody>().useGravity = false;
			DestroyAfterTime lifetime = spore.AddComponent<DestroyAfterTime>();
			lifetime.lifetime = 1f;
			lifetime.destroyAsPooled = true;
			RandomizeTransformPropertiesScript randomize = spore.AddComponent<RandomizeTransformPropertiesScript>();
			randomize._randomizeOnPoolEnable = true;
			randomize._randomizeLocalPosition = new RandomizeTransformPropertiesScript.XYZRange();
			randomize._randomizeLocalRotation = new RandomizeTransformPropertiesScript.XYZRange();
			// Only the scale range is enabled; each spawn gets a scale between 2 and 3 on every
			// axis.
			randomize._randomizeLocalScale = new RandomizeTransformPropertiesScript.XYZRange { _enabled = true, _min = new Vector3(2f, 2f, 2f), _max = new Vector3(3f, 3f, 3f) };
			GameObject vent = new GameObject("Vent");
			vent.SetActive(false);
			PrefabSpawnOverTime spawner = vent.AddComponent<PrefabSpawnOverTime>();
			spawner._prefabToSpawn = spore;
			spawner._timeBetweenSpawns = 2f;
			spawner._adjustedScale = 1f;
			spawner._addObjectForce = new ToggleableVector3 { _active = true, _data = new Vector3(0f, 0f, 5f) };
			vent.SetActive(true);
			System.Func<Rigidbody[]> live = () => System.Array.FindAll(Object.FindObjectsOfType<Rigidbody>(), body => body.name.StartsWith("Drifter") && body.gameObject.activeInHierarchy);

			// After 2 steps there is one spawn, moving at the (0, 0, 5) force given.
			EngineLoop.Run(2);
			Rigidbody first = Assert.Single(live());
			Assert.Equal(new Vector3(0f, 0f, 5f), first.velocity);
			Assert.InRange(first.transform.localScale.x, 2f, 3f);
			EngineLoop.Run(70);
			// 72 steps (1.2 s) outlast the 1 s lifetime, so the spawn is gone. 132 steps (2.2 s)
			// pass the 2 s between spawns, so a second one has come.
			Assert.Empty(live());
			EngineLoop.Run(60);
			Assert.Single(live());

			// A tracking spawner keeps one spawn: the next comes only after it is gone.
			GameObject guard = Units.Prefab<Rigidbody>("Guard");
			GameObject post = new GameObject("Post");
			post.SetActive(false);
			PrefabSpawnAndTrack tracker = Units.Defaults(post.AddComponent<PrefabSpawnAndTrack>());
			tracker._prefabToSpawn = guard;
			tracker._timeBetweenSpawns = 2f;
			post.SetActive(true);
			System.Func<Rigidbody[]> guards = () => System.Array.FindAll(Object.FindObjectsOfType<Rigidbody>(), body => body.name.StartsWith("Guard") && body.gameObject.activeInHierarchy);
			EngineLoop.Run(300);
			// 300 steps (5 s) at 2 s intervals still leave a single guard, since the tracker waits
			// for its spawn to go.
			Object.Destroy(Assert.Single(guards()).gameObject);
			EngineLoop.Run(200);
			// Once the guard is destroyed, a new one comes within 200 steps.
			Assert.Single(guards());
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ARandomChildPickerPlacesDistinctChildren()
		{
			Units.Setup();
			GameObject rock = new GameObject("Rock");
			rock.SetActive(false);
			InstantiateRandomChildPrefabs picker = rock.AddComponent<InstantiateRandomChildPrefabs>();
			picker._numChildrenToInstantiate = 2;
			picker._childPrefabsList = new InstantiateRandomChildPrefabs.ChildToInstantiate[5];
			// Each crystal i is placed at local x = i.
			for (int i = 0; i < 5; i++) picker._childPrefabsList[i] = new InstantiateRandomChildPrefabs.ChildToInstantiate { _childPrefab = Units.Prefab<Transform>("Crystal" + i), _localPosition = new Vector3(i, 0f, 0f) };
			rock.SetActive(true);

			Assert.Equal(2, rock.transform.childCount);
			Transform a = rock.transform.GetChild(0), b = rock.transform.GetChild(1);
			Assert.NotEqual(a.name, b.name);
			// "Crystal" has 7 letters, so name[7] is the digit of the clone's name, such as the 3
			// of "Crystal3(Clone)". Subtracting '0' gives i, which must equal the local x.
			Assert.Equal((float)(a.name[7] - '0'), a.localPosition.x);
		}

		[Fact]
		public void AnAvoidableObjectGivesItsEntityTheAreaPathFindingAvoids()
		{
			Units.Setup();
			GameObject body = Units.Body();
			EntityAvoidableObject avoid = body.AddComponent<EntityAvoidableObject>();
			avoid.areaType = CYCollisionInfo.AreaEnum.Ellipse;
			avoid.radiusWidth = 4f;
			avoid.radiusLength = 6f;
			avoid.lengthOffset = 1f;
			avoid.priority = 2f;
			avoid.useTransformScale = true;
			Entity pool = Units.Unit<Entity>(new Vector3(10f, 0f, 0f));
			pool.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			pool.transform.localScale = new Vector3(2f, 1f, 3f);
			Units.Start(pool);
			EntityAvoidableObject placed = pool.body.GetComponent<EntityAvoidableObject>();
			// Initialize is called by hand on the started body's component.
			placed.Initialize();

			CYCollisionInfo area = pool.GetComponent<CYCollisionInfo>();
			Assert.Equal(8f, area.ExtentX);
			Assert.Equal(18f, area.ExtentZ);
			// With the scale (2, 1, 3): ExtentX = 4 × 2 = 8, ExtentZ = 6 × 3 = 18 and OffsetZ = 1
			// × 3 = 3.
			Assert.Equal(3f, area.OffsetZ, 3);

			placed.areaType = CYCollisionInfo.AreaEnum.Circle;
			placed.radius = 5f;
			placed.SetProperties();
			// A circle of radius 5 scaled by the x scale of 2 gives 10.
			Assert.Equal(10f, area.Radius);
			placed.Uninitialize();
			EngineLoop.Step();
			// Uninitialize removes the CYCollisionInfo, and the Destroy takes effect after the
			// step.
			Assert.Null(pool.GetComponent<CYCollisionInfo>());
		}

		[Fact]
		public void DisablingComponentsSavesTheRigidbodyAndObjectsAreEnabledAFewPerFrame()
		{
			Units.Setup();
			GameObject crate = new GameObject("Crate");
			Rigidbody body = crate.AddComponent<Rigidbody>();
			body.mass = 3f;
			Light lamp = crate.AddComponent<Light>();
			GameObject sparks = new GameObject("Sparks");
			sparks.transform.parent = crate.transform;
			DisableComponentsScript disabler = crate.AddComponent<DisableComponentsScript>();
			disabler._componentsToDisable = new List<Component> { body, lamp };
			disabler._childObjectsToDisable = new List<GameObject> { sparks };
			// The child object it hides has a disabler of its own, which is enabled again too.
			Light glow = sparks.AddComponent<Light>();
			DisableComponentsScript sparksDisabler = sparks.AddComponent<DisableComponentsScript>();
			sparksDisabler._componentsToDisable = new List<Component> { glow };
			sparksDisabler._childObjectsToDisable = new List<GameObject>();

			disabler.SetEnabledState(false);
			EngineLoop.Step();
			// A Rigidbody cannot be disabled, so it is removed; re-enabling creates a new one with
			// the saved mass of 3, which makes body a stale reference.
			Assert.Null(crate.GetComponent<Rigidbody>());
			Assert.False(lamp.enabled || sparks.activeSelf || glow.enabled);
			disabler.SetEnabledState(true);
			Assert.Equal(3f, crate.GetComponent<Rigidbody>().mass);
			// Re-enabling is immediate and reaches the child's own disabler, turning glow back on
			// too.
			Assert.True(lamp.enabled && sparks.activeSelf && glow.enabled);

			GameObject field = new GameObject("Field");
			field.SetActive(false);
			DistributedObjectEnable enabler = field.AddComponent<DistributedObjectEnable>();
			enabler.enableMode = DistributedObjectEnable.DistributedEnableMode.TotalFrames;
			enabler.interval = 4f;
			enabler.enableAsteroidRegions = false;
			for (int i = 0; i < 100; i++)
			{
				GameObject rock = new GameObject("Rock" + i);
				rock.SetActive(false);
				enabler.objects.Add(rock);
			}
			field.SetActive(true);
			List<int> counts = new List<int>();
			for (int frame = 0; frame < 5; frame++)
			{
				counts.Add(enabler.objects.FindAll(rock => rock.activeSelf).Count);
				EngineLoop.Step();
			}
			// TotalFrames with interval 4 spreads the 100 objects over 4 frames, 25 per frame.
			// Each count is taken before its step, so the counts read 0, 25, 50, 75, 100.
			Assert.Equal(new List<int> { 0, 25, 50, 75, 100 }, counts);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AnimationEventsReachEveryReceiverAndABeetleIsCounteredWhenStunnedMidAttack()
		{
			Units.Setup(kEngineStats);
			Entity beetle;
			ShipEngineModule engine = Ship<Entity, ShipEngineModule>(out beetle, null, body =>
			{
				// Everything in the callback is added to the body prefab before Start, so the
				// cloned socket carries the handler and the sequencer.
				Socket socket = Units.Socket(body, "Animation", Socket.InputType.BodyAnimationSequencer);
				socket.bodyModule = body.GetComponent<BodyModule>();
				socket.gameObject.AddComponent<AnimationEventHandler>();
				BeetleAnimationSequencer prefab = socket.gameObject.AddComponent<BeetleAnimationSequencer>();
				prefab.triggerParameters = new[] { "Attack", "Countered", "MeleeStrike" };
				prefab.boolParameters = new[] { "Awake", "Stunned" };
				prefab.floatParameters = prefab.intParameters = new string[0];
				prefab.states = new BodyAnimationSequencer.SequencerState[0];
				prefab.textureSets = new BodyAnimationSequencer.BodyTextureSet[0];
				prefab._takeOffAudioQueuer = new GameObject("TakeOff").AddComponent<AudioSourceClipReference>();
				prefab._takeOffAudioQueuer.transform.parent = socket.transform;
				prefab._attackAudioQueuer = new GameObject("Attack").AddComponent<AudioSourceClipReference>();
				prefab._attackAudioQueuer.transform.parent = socket.transform;
			});
			BeetleAnimationSequencer sequencer = beetle.body.GetComponentInChildren<BeetleAnimationSequencer>();
			AnimationEventHandler events = sequencer.GetComponent<AnimationEventHandler>();
			// The handler has registered the sequencer, so events sent to it reach the sequencer.
			Assert.Contains(sequencer, events.eventReceivers);

			sequencer.SetBool("Awake", true);
			// Setting Awake plays the take-off audio within the call, and the Attack trigger plays
			// the attack audio.
			Assert.True(sequencer._takeOffAudioQueuer.isPlaying);
			sequencer.SetTrigger("Attack");
			Assert.True(sequencer._attackAudioQueuer.isPlaying);
			engine.SetThrustThrottle(1f);
			EngineLoop.Run(2);
			Assert.Equal(1f, engine.thrustThrottle);

			// Stunned before the attack is ready: no counter. Once the clip says it is ready, it is.
			sequencer.SetBool("Stunned", true);
			EngineLoop.Run(2);
			Assert.Equal(1f, engine.thrustThrottle);
			sequencer.SetBool("Stunned", false);
			events.AnimationStringEvent("AttackReady");
			sequencer.SetBool("Stunned", true);
			EngineLoop.Run(2);
			// A stun once the attack is ready counters it, cutting thrust to 0.
			Assert.Equal(0f, engine.thrustThrottle);
			// The counter ended the attack, so a later stun leaves the thrust alone.
			sequencer.SetBool("Stunned", false);
			engine.SetThrustThrottle(1f);
			sequencer.SetBool("Stunned", true);
			EngineLoop.Run(2);
			Assert.Equal(1f, engine.thrustThrottle);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AnEmitterReleasesBubblesWhileOnscreenThatPopWhenHit()
		{
			Units.Setup();
			GameObject bubble = Units.Prefab<Rigidbody>("Bubble");
			bubble.GetComponent<Rigidbody>().useGravity = false;
			bubble.AddComponent<MeshRenderer>();
			Bubble prefab = bubble.AddComponent<Bubble>();
			prefab.lifetime = 30f;
			prefab.popEffect = Units.Prefab<Transform>("Pop");
			GameObject vent = new GameObject("Vent");
			BubbleEmitter emitter = vent.AddComponent<BubbleEmitter>();
			emitter.bubblePrefab = bubble;
			emitter.emissionPoint = vent.transform;
			emitter.spreadDriftCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			System.Func<Bubble[]> live = () => System.Array.FindAll(Object.FindObjectsOfType<Bubble>(), b => b.gameObject.activeInHierarchy);

			EngineLoop.Run(180);
			Assert.Empty(live());
			// For 180 steps the emitter releases nothing; once it is set active as a trackable
			// object, a bubble appears within 10 steps.
			emitter.ToggleTrackableObjectActive(true);
			Assert.True(EngineLoop.RunUntil(() => live().Length > 0, 10));
			Bubble first = live()[0];
			Assert.InRange(first.GetComponent<Rigidbody>().velocity.magnitude, 4.4f, 5.6f);
			// The speed must be 5 within 12%, and the direction within about 10 degrees of
			// forward.
			Assert.InRange(Vector3.Angle(first.GetComponent<Rigidbody>().velocity, Vector3.forward), 0f, 10.01f);

			Assert.True(first.DealDamage(Units.Hit(1, 1f), true));
			// A bubble that has been hit refuses further damage at once; it is gone after the
			// step, leaving an active Pop.
			Assert.False(first.CanReceiveDamage(Vector3.forward));
			EngineLoop.Step();
			Assert.DoesNotContain(first, live());
			Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Pop") && t.gameObject.activeInHierarchy);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ALaunchedSporeSticksToTheFirstShipItHits()
		{
			// The fragment closes the unit's stats after maxHealth and opens a Spore entry, which
			// is the key named by _lookupKey at 1639.
			Units.Setup("\"maxHealth\":100},\"Spore\":{\"secondaryMakesStickySporesDrag\":0.5");
			GameObject sporeObject = new GameObject("Spore");
			sporeObject.AddComponent<SphereCollider>();
			sporeObject.AddComponent<Rigidbody>().useGravity = false;
			SporeScript spore = sporeObject.AddComponent<SporeScript>();
			spore._lookupKey = "Spore";
			// Serialized fills the DirectDamage's null arrays with empty ones.
			spore._damageData = Serialized(new DirectDamage());
			spore._statusEffectDuration = 2f;
			spore._dragFadeCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
			Entity ship = Pilot<Entity>(new Vector3(0f, 0f, 10f));
			EngineLoop.Step();

			spore.Launch(new Vector3(0f, 0f, 20f), 1f, null, null);
			Assert.Equal(new Vector3(0f, 0f, 20f), sporeObject.GetComponent<Rigidbody>().velocity);
			Collider hull = ship.body.GetComponentInChildren<DamageCollider>().GetComponent<Collider>();
			// The collision is simulated by calling OnCollisionEnter with the ship's hull
			// collider.
			sporeObject.SendMessage("OnCollisionEnter", new Collision { collider = hull });
			Assert.Same(ship.transform, sporeObject.transform.parent);
			Assert.True(sporeObject.GetComponent<Rigidbody>().isKinematic);
			// A stuck spore is parented to the ship itself, turned kinematic and has its collider
			// disabled.
			Assert.False(sporeObject.GetComponent<Collider>().enabled);
			// It falls off once the slow it applied has run out.
			EngineLoop.Run(100);
			Assert.True(sporeObject && sporeObject.activeInHierarchy);
			// 100 steps (1.67 s) fall inside the 2 s effect, so the spore stays on; at 200 steps
			// (3.33 s) it has fallen off.
			EngineLoop.Run(100);
			Assert.True(sporeObject == null || !sporeObject.activeInHierarchy);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AGrappleThatReachesNothingReturnsItsHandAndEndsTheAbility()
		{
			Units.Setup();
			GrappleModule grapple = Units.Grappler(Vector3.zero);
			// The hand starts 2 ahead of the ship; distances below are measured from this point.
			Vector3 nose = new Vector3(0f, 0f, 2f);

			grapple.TriggerGrapple();
			Assert.True(grapple.abilityActive);
			GrappleHandScript hand = Object.FindObjectOfType<GrappleHandScript>();
			Assert.Same(grapple, hand.grappleModule);
			Assert.Equal(2f, hand._RopeLaunchAnimation.DefaultClip.fps);
			EngineLoop.Run(3);
			Assert.True(hand._RopeLaunchAnimation.gameObject.activeSelf);
			Assert.NotNull(hand._RopeLaunchAnimation.CurrentClip);
			// The rope's x scale times 4 equals the hand's distance from the nose, so each unit of
			// scale covers 4.
			Assert.Equal(hand.transform.position.z - nose.z, hand._RopeHitAnimation.transform.localScale.x * 4f, 3);

			// Half a second out at 40 a second: the hand has gone 20 and comes back empty.
			EngineLoop.RunUntil(() => !grapple.abilityActive, 60);
			Assert.False(grapple.abilityActive);
			Assert.InRange(hand.transform.position.z - nose.z, 19f, 21f);
			Assert.False(hand._RopeLaunchAnimation.gameObject.activeSelf);
			Assert.True(hand._RopeHitAnimation.gameObject.activeSelf);
			EngineLoop.Run(40);
			// 40 steps after the return, the hand is put away.
			Assert.False(hand.gameObject.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AGrappleHoldsTheSparkTankItReachesAndABeaconThatNeedsTheTankFires()
		{
			Units.Setup();
			GrappleModule grapple = Units.Grappler(Vector3.zero);
			Entity ship = grapple.entity;
			SparkTankInteractable tank = new GameObject("SparkTank").AddComponent<SparkTankInteractable>();
			tank.gameObject.AddComponent<BoxCollider>();
			tank.transform.position = new Vector3(0f, 0f, 12f);
			CountdownContextTrigger beacon = Beacon();
			// The 0.5 s countdown counts only while the tank is held; 60 steps of standing in the
			// beacon without it must not fire.
			beacon._timeToCountdown = 0.5f;
			beacon.gameObject.AddComponent<HeldObjectContextTriggerCondition>().grabbableObject = tank.gameObject;
			beacon.gameObject.SetActive(true);
			bool triggered = false;
			beacon.OnTriggered += trigger => triggered = true;
			Touch(ship, beacon);
			EngineLoop.Run(60);
			Assert.False(triggered);

			grapple.TriggerGrapple();
			EngineLoop.Run(40);
			Assert.True(tank.isHeld);
			Assert.True(tank.IsGrabbedBy(ship.gameObject));
			Assert.True(grapple.abilityActive);
			// 40 steps after the grapple, the tank is held at the nose at (0, 0, 2), and the
			// 30-step countdown then fires.
			Assert.Equal(new Vector3(0f, 0f, 2f), tank.transform.position);
			EngineLoop.RunUntil(() => triggered, 60);
			Assert.True(triggered);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AGrappleHoldsAnEntityThroughItsMobilityAndThrowingItArmsTheGrappleMinePassive()
		{
			Units.Setup();
			GameObject mine = Units.Prefab<ProjectileEffectDieWithTarget>("GrappleMine");
			mine.AddComponent<ProjectileScript>()._hitTagTargets = new ProjectileScript.HitTagTarget[0];
			mine.AddComponent<ProjectileWeaponModule>();
			GameObject brain = Units.Prefab<Brain>("Brain");
			brain.AddComponent<PassivesController>();
			GameObject passive = new GameObject("MineStick");
			passive.transform.parent = brain.transform;
			// The passive is a child of the brain prefab, so it is cloned with the brain and can
			// spawn the mine it was given.
			passive.AddComponent<PassiveAbilityGrappleMineStick>()._grappleMine = mine;
			GrappleModule grapple = Units.Grappler(Vector3.zero, brain);
			Entity ship = grapple.entity;
			Entity target = Units.Fighter(new Vector3(0f, 0f, 12f));

			grapple.TriggerGrapple();
			EngineLoop.Run(40);
			Assert.Same(target, ((MobilityModule)ship.mobility).GetHeldEntity());
			Assert.True(target.isHeld && target.IsGrabbedBy(ship.gameObject));
			Assert.True(((MobilityModule)target.mobility).HasState(ModuleStates.Grabbed));
			// A held entity is parented to the ship's body, marked Grabbed on its mobility and
			// recorded as held by the ship's mobility.
			Assert.Same(ship.body.transform, target.transform.parent);

			// A press while holding throws it along the heading and tells the passives.
			grapple.ActivateAbility();
			Assert.False(grapple.abilityActive);
			Assert.Null(((MobilityModule)ship.mobility).GetHeldEntity());
			Assert.False(target.isHeld || ((MobilityModule)target.mobility).HasState(ModuleStates.Grabbed));
			// The throw goes along the ship's +z heading at 30, credits the ship as the thrower
			// and attaches a mine to the target's body.
			Assert.Equal(new Vector3(0f, 0f, 30f), target.GetComponent<Rigidbody>().velocity);
			Assert.Same(ship, target.damage.LastThrownByEntity);
			Assert.Same(target.body.gameObject, Object.FindObjectOfType<ProjectileEffectDieWithTarget>().TargetObj);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ACaveSpiderMovesThroughItsMountAndGrabsAShipThatComesInReach()
		{
			Units.Setup();
			GameObject body = Units.Body();
			BodyModule bodyModule = body.GetComponent<BodyModule>();
			bodyModule.modelSpaceRoot = bodyModule.model.transform;
			TransformPositionMarkerSocket markers = new GameObject("Markers").AddComponent<TransformPositionMarkerSocket>();
			markers.transform.parent = body.transform;
			markers.inputType = Socket.InputType.TransformPositionMarker;
			GameObject mount = new GameObject("Mount");
			mount.transform.parent = markers.transform;
			mount.AddComponent<Rigidbody>().useGravity = false;
			// Reference transform 0 is the mount, whose Rigidbody the spider's mobility uses in
			// place of the entity's (checked at 1801).
			markers.referenceTransforms.Add(mount.transform);
			BodyAnimationSequencerSocket animationSocket = new GameObject("Animation").AddComponent<BodyAnimationSequencerSocket>();
			animationSocket.transform.parent = body.transform;
			animationSocket.inputType = Socket.InputType.BodyAnimationSequencer;
			animationSocket.bodyModule = bodyModule;
			BodyAnimationSequencer sequencer = animationSocket.gameObject.AddComponent<BodyAnimationSequencer>();
			sequencer.triggerParameters = sequencer.floatParameters = sequencer.intParameters = new string[0];
			sequencer.boolParameters = new[] { "HasTarget" };
			sequencer.states = new BodyAnimationSequencer.SequencerState[0];
			sequencer.textureSets = new BodyAnimationSequencer.BodyTextureSet[0];
			FrontFiringWeaponSocket jaws = new GameObject("Jaws").AddComponent<FrontFiringWeaponSocket>();
			jaws.transform.parent = body.transform;
			jaws.inputType = Socket.InputType.FrontFiringWeapon;
			jaws.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			jaws.gameObject.AddComponent<TriggerCollisionSubHandler>();

			GameObject grab = Units.Prefab<CaveSpiderGrabModule>("Grab");
			grab.AddComponent<TriggerCollisionRootHandler>();
			CaveSpiderGrabModule grabPrefab = grab.GetComponent<CaveSpiderGrabModule>();
			grabPrefab.playerDamageInfo = Serialized(new DirectDamage());
			// _damageTypes is already set here, so Serialized keeps it and fills only the
			// remaining null arrays.
			grabPrefab.initialDamageInfo = Serialized(new DirectDamage { _damageValue = 10f, _damageTypes = new[] { DamageTypes.Impact } });
			grabPrefab.periodicDamageInfo = Serialized(new DirectDamage());
			GameObject damage = Units.Prefab<DamageModule>("Damage");
			damage.AddComponent<DamageModuleStatusEffectHandler>()._handledStatusEffects = new StatusEffectProperties[0];
			Entity spider = Units.Unit<AIEntity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Mobility, Units.Prefab<CaveSpiderMobilityModule>("Legs") }, { Entity.ModuleType.Damage, damage } });
			spider.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			spider.abilityDefs.Add(new Entity.ModuleDefinition { prefab = grab });
			spider.gameObject.AddComponent<Rigidbody>().useGravity = false;
			Units.Start(spider);
			GameObject fly = Units.Prefab<MobilityModule>("Flight");
			Entity ship = Units.Unit<Entity>(new Vector3(0f, 0f, 3f), new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Mobility, fly } });
			ship.gameObject.AddComponent<Rigidbody>().useGravity = false;
			Units.Start(ship);

			Transform spiderMount = spider.body.GetComponentInChildren<TransformPositionMarkerSocket>().referenceTransforms[0];
			Assert.Same(spiderMount.GetComponent<Rigidbody>(), ((MobilityModule)spider.mobility).entityRigidbody);
			Assert.False(spider.mobility.IsGrabbable());

			CaveSpiderGrabModule jawsModule = (CaveSpiderGrabModule)spider.abilities[0];
			jawsModule.ActivateAbility();
			Touch(ship, jawsModule);
			EngineLoop.Run(2);
			Assert.True(jawsModule.hasTarget);
			// The grabbed ship is parented to the spider's mount and marked held.
			Assert.Same(spiderMount, ship.transform.parent);
			Assert.True(ship.mobility.isHeld);
			Assert.Empty(EngineLoop.exceptions);
		}

		private static CharacterAnimationController.CharacterAnimationState PortraitState(CharacterAnimationStates state, string prefix, int priority, Animation body, Animation mouth, Animation face)
		{
			CharacterAnimationController.CharacterAnimationClipSequence sequence = new CharacterAnimationController.CharacterAnimationClipSequence();
			// The local function makes a 0.5 s clip named prefix + name and adds it to the given
			// Animation under that name.
			AnimationClip Clip(Animation animation, string name, WrapMode mode)
			{
				AnimationClip clip = new AnimationClip { name = prefix + name, length = 0.5f, wrapMode = mode };
				animation.AddClip(clip, clip.name);
				return clip;
			}
			sequence.introClip = Clip(body, "Intro", WrapMode.Once);
			sequence.idleClip = Clip(body, "Idle", WrapMode.Loop);
			sequence.outroClip = Clip(body, "Outro", WrapMode.Once);
			sequence.mouthIntroClip = Clip(mouth, "MouthIntro", WrapMode.Once);
			sequence.mouthLoopClip = Clip(mouth, "MouthLoop", WrapMode.Loop);
			sequence.mouthOutroClip = Clip(mouth, "MouthOutro", WrapMode.Once);
			sequence.faceIntroClip = Clip(face, "FaceIntro", WrapMode.Once);
			sequence.faceLoopClip = Clip(face, "FaceLoop", WrapMode.Loop);
			sequence.faceOutroClip = Clip(face, "FaceOutro", WrapMode.Once);
			// One sequence serves both normal and low health, and all three priorities share the
			// value passed, so the later state with the higher number wins.
			return new CharacterAnimationController.CharacterAnimationState { stateName = prefix, state = state, bodyPriority = priority, mouthPriority = priority, eyePriority = priority, possibleClips = new[] { sequence }, possibleClips_lowHealth = new[] { sequence } };
		}

		private static string Playing(Animation animation)
		{
			string playing = "";
			// The names of the playing states are joined in iteration order; the result is "" when
			// nothing plays, and the exact-match asserts need a single one.
			foreach (AnimationState state in animation) if (animation.IsPlaying(state.name)) playing += state.name;
			return playing;
		}

		[Fact]
		public void APortraitTalksForTheGivenTimeThenGoesBackToIdle()
		{
			Units.Setup();
			GameObject portrait = new GameObject("Portrait");
			portrait.SetActive(false);
			CharacterAnimationController character = portrait.AddComponent<CharacterAnimationController>();
			character.bodyAnim = new GameObject("Body").AddComponent<Animation>();
			character.mouthAnim = new GameObject("Mouth").AddComponent<Animation>();
			character.faceAnim = new GameObject("Face").AddComponent<Animation>();
			character._backgroundStates = new[]
			{
				PortraitState(CharacterAnimationStates.Idle, "Calm", 0, character.bodyAnim, character.mouthAnim, character.faceAnim),
				PortraitState(CharacterAnimationStates.Talking, "Talk", 1, character.bodyAnim, character.mouthAnim, character.faceAnim)
			};
			portrait.SetActive(true);
			EngineLoop.Run(15);
			// 15 steps are 0.25 s into the 0.5 s intro, and 75 are past it, into the loop.
			Assert.Equal("CalmMouthIntro", Playing(character.mouthAnim));
			EngineLoop.Run(60);
			Assert.Equal("CalmMouthLoop", Playing(character.mouthAnim));

			// The talking state comes over the idle one for the two seconds asked, then the mouth
			// goes back to idle.
			character.TalkForTime(0f, 2f, 0f);
			EngineLoop.Run(15);
			Assert.StartsWith("Talk", Playing(character.mouthAnim));
			EngineLoop.Run(60);
			Assert.Equal("TalkMouthLoop", Playing(character.mouthAnim));
			EngineLoop.Run(90);
			// 165 steps (2.75 s) after TalkForTime, the 2 s talk is over and the Calm loop is
			// back.
			Assert.Equal("CalmMouthLoop", Playing(character.mouthAnim));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ABlastDoorOpensAtStartClosesOnceThePlayerLeavesAndTakesDamageOnlyWhileClosed()
		{
			Units.Setup();
			AnimationClip open, close;
			Animation animation = Door("BlastDoor", out open, out close);
			GameObject doorObject = animation.gameObject;
			doorObject.SetActive(false);
			doorObject.AddComponent<BoxCollider>().isTrigger = true;
			doorObject.AddComponent<TriggerCollisionRootHandler>();
			BlastDoor door = Units.Defaults(doorObject.AddComponent<BlastDoor>());
			door.openDoorClip = open;
			door.closeDoorClip = close;
			door.openSound = new AudioClipReference();
			door.closeSound = new AudioClipReference();
			door.maxDamage = 100f;
			door.controlBoxCollider = new GameObject("ControlBox").AddComponent<BoxCollider>();
			// The out arguments write the control clips straight into the door's fields.
			Animation control = Door("Control", out door.controlOpen, out door.controlClose);
			door.controlAnimator = control;
			door.pinchColliders.Add(new GameObject("Pinch").AddComponent<BoxCollider>());
			door.colorAnimators.Add(new GameObject("Lamp").AddComponent<MaterialColorAnimatorHelper>());
			doorObject.SetActive(true);
			EngineLoop.Step();
			Assert.True(animation.IsPlaying("Open"));
			Assert.False(door.controlBoxCollider.enabled);
			// While the door is open at start, its control box and pinch colliders are off.
			Assert.False(door.pinchColliders[0].enabled);

			// Damage to the open door is dropped.
			door.DealDamage(Units.Hit(1, 60f), true);
			Entity player = Target<PlayerEntity>(Vector3.zero);
			CYTagsManager.SetTag(player.gameObject, "player");
			Touch(player, door);
			door.CloseDoorWaitForPlayer();
			EngineLoop.Run(45);
			// 45 steps with the player inside leave the door open; it closes on the step after the
			// player leaves.
			Assert.False(door.controlBoxCollider.enabled);
			Touch(player, door, false);
			EngineLoop.Step();
			Assert.True(animation.IsPlaying("Close"));
			Assert.True(door.controlBoxCollider.enabled);
			Assert.True(door.pinchColliders[0].enabled);

			door.DealDamage(Units.Hit(2, 60f), true);
			// 60 of the 100 maxDamage gives the lamp the point 0.6 of the way from red to cyan.
			Assert.Equal(Color.Lerp(Color.red, Color.cyan, 0.6f), door.colorAnimators[0].colorAnimationTarget);
			Assert.False(animation.IsPlaying("Open"));
			door.DealDamage(Units.Hit(3, 40f), true);
			// A further 40 brings the total to 100 and reopens the door.
			Assert.True(animation.IsPlaying("Open"));
			Assert.False(door.controlBoxCollider.enabled);
			// Shut again, the door takes its damage from nothing: one small hit leaves it shut.
			door.CloseDoorWaitForPlayer();
			door.DealDamage(Units.Hit(4, 10f), true);
			Assert.True(door.controlBoxCollider.enabled);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// A started AI ship of the faction: its brain carries the CY AI and the game interface, and
		/// it is tracked in open space.
		/// </summary>
		private static AIEntity Scout(Vector3 position, Faction.Id faction, bool reportToMe)
		{
			GameObject brain = Units.Prefab<AIBrain>("Brain");
			brain.AddComponent<CYGameInterface>();
			brain.AddComponent<ShipAIBase>();
			AIEntity scout = Units.Unit<AIEntity>(position, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Brain, brain } });
			scout.gameObject.AddComponent<TagsComponent>().Faction = faction;
			// A dungeonID of −1 is open space; the report test moves it into a dungeon at 1962.
			scout.gameObject.AddComponent<TrackableObject>().dungeonID = -1;
			if (reportToMe) CYTagsManager.SetTag(scout.gameObject, "ReportToMe");
			return Units.Start(scout);
		}

		[Fact]
		public void AShipReportsToTheNearestShipOfItsFactionThatTakesReports()
		{
			Units.Setup();
			AIEntity self = Scout(Vector3.zero, Faction.Id.Raider, false);
			GameObject squadObject = new GameObject("Squad");
			squadObject.SetActive(false);
			((AIBrain)self.brain).shipAiBase.Squad = squadObject.AddComponent<CYSoldierSquad>();
			AIEntity commander = Scout(new Vector3(0f, 0f, 30f), Faction.Id.Raider, true);
			Scout(new Vector3(0f, 0f, 50f), Faction.Id.Raider, true);
			Scout(new Vector3(10f, 0f, 0f), Faction.Id.Imperial, true);
			Scout(new Vector3(5f, 0f, 0f), Faction.Id.Raider, false);
			// Candidates: the Raider with the tag at 30, another at 50, an Imperial with the tag
			// at 10 and an untagged Raider at 5. The nearest of the faction that takes reports is
			// the one at 30.
			Assert.Same(commander.transform, ((AIBrain)self.brain).aiGameInterface.GetReportTarget());
			// In the level's dungeon the ships are tracked in it and ranked by the rooms between.
			Level level = new Level { width = 1, height = 1, cells = new LevelCell[1, 1] };
			// The single cell spans −100 to 100 on x and z, so every scout falls inside it.
			level.cells[0, 0] = new LevelCell(new LevelCellData(0, 0)) { worldRect = new Rect(-100f, -100f, 200f, 200f) };
			level.dungeon = new DungeonGenerator.DungeonDefinition { level = level };
			LevelDirector.Instance.level = level;
			EngineLoop.Step();
			Assert.Equal(0, self.trackableObject.dungeonID);
			Assert.Same(commander.transform, ((AIBrain)self.brain).aiGameInterface.GetReportTarget());
			// A ship its squad has not started yet leaves it cleanly.
			Object.Destroy(self.gameObject);
			EngineLoop.Step();
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// A started Reaper: its brain with the CY AI in a squad, a ship engine, a damage module, an
		/// animated body and two abilities.
		/// </summary>
		private static ReaperBrain Reaper(Vector3 position)
		{
			Units.CameraRig();
			GameObject brainPrefab = Units.Prefab<ReaperBrain>("Brain");
			brainPrefab.AddComponent<ShipAIBase>();
			brainPrefab.GetComponent<ReaperBrain>().activatedSound = new AudioClipReference();
			GameObject damage = Units.Prefab<ReaperDamageModule>("Damage");
			damage.AddComponent<DamageModuleStatusEffectHandler>()._handledStatusEffects = new StatusEffectProperties[0];
			GameObject engine = Units.Prefab<ShipEngineModule>("Engine");
			ShipEngineModule enginePrefab = engine.GetComponent<ShipEngineModule>();
			enginePrefab._StrafeImpactCurve = enginePrefab.thrustRumbleCurve = enginePrefab.explicitRollCurve = enginePrefab.rollSpeedCurve = enginePrefab.rollSpeedDampenCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			AIEntity reaper = Units.Unit<AIEntity>(position, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Brain, brainPrefab }, { Entity.ModuleType.Mobility, engine }, { Entity.ModuleType.Damage, damage } });
			GameObject body = reaper.moduleDefs[(int)Entity.ModuleType.Body].prefab;
			body.GetComponent<BodyModule>().modelSpaceRoot = body.GetComponent<BodyModule>().model.transform;
			Socket socket = Units.Socket(body, "Rig", Socket.InputType.BodyAnimationSequencer);
			// The rig's box collider is switched off.
			socket.GetComponent<BoxCollider>().enabled = false;
			socket.gameObject.AddComponent<Animator>();
			Units.Defaults(socket.gameObject.AddComponent<BodyAnimationSequencer>()).boolParameters = new[] { "Activated", "Invisible" };
			body.GetComponent<BodyModule>().model.AddComponent<Renderer>();
			// Ram becomes abilities[0] and Dash abilities[1].
			foreach (string ability in new[] { "Ram", "Dash" }) reaper.abilityDefs.Add(new Entity.ModuleDefinition { prefab = Units.Prefab<AbilityModule>(ability) });
			reaper.gameObject.AddComponent<Rigidbody>().useGravity = false;
			reaper.gameObject.AddComponent<CYGameInterface>();
			reaper.gameObject.AddComponent<TrackableObject>();
			Units.Start(reaper);
			GameObject squadObject = new GameObject("Squad");
			squadObject.SetActive(false);
			((AIBrain)reaper.brain).shipAiBase.Squad = squadObject.AddComponent<CYSoldierSquad>();
			return (ReaperBrain)reaper.brain;
		}

		/// <summary>
		/// The active mission: its first objective wakes a Reaper, its last puts it to sleep.
		/// </summary>
		private static Mission ReaperMission(params Mission.Objective[] objectives)
		{
			// Objectives are added before ActivateMission, so the mission starts with all of them.
			Mission mission = new GameObject("Mission").AddComponent<Mission>();
			mission.objectives.AddRange(objectives);
			Singleton<MissionManager>.Instance.ActivateMission(mission);
			return mission;
		}

		[Fact]
		public void TheReaperWakesHiddenAndHeldThenTheFirstObjectiveActivatesItOnce()
		{
			Units.Setup(kEngineStats);
			Mission mission = ReaperMission(new Mission.Objective(), new Mission.Objective());
			ReaperBrain reaper = Reaper(new Vector3(0f, 0f, 40f));
			PlayerEntity player = Units.Unit<PlayerEntity>(Vector3.zero);
			player.gameObject.AddComponent<TrackableObject>();
			Units.Start(player);
			BodyAnimationSequencer sequencer = reaper.entity.body.GetComponentInChildren<BodyAnimationSequencer>();
			Assert.True(((DamageModule)reaper.entity.damage).forcedInvincible);
			Assert.True(((MobilityModule)reaper.entity.mobility).forceKinematic);
			Assert.True(reaper.aiGameInterface.EngineOverride);
			Assert.False(reaper.entity.trackableObject.isVisible);
			// Before its wake, the Reaper is invincible, kinematic, under engine override,
			// invisible and has every ability disabled.
			Assert.All(reaper.entity.abilityDefs, ability => Assert.False(ability.instance.enabled));

			mission.objectives[0].Complete();
			Assert.Equal(MusicManager.MusicTrigger.BossFightIntensify, Singleton<MusicManager>.Instance._curProgram);
			// Completing the first objective wakes it within the call: the music intensifies, the
			// Activated bool is set and it becomes visible.
			Assert.True(sequencer.GetComponent<Animator>().GetBool("Activated"));
			Assert.True(reaper.entity.trackableObject.isVisible);
			Singleton<MusicManager>.Instance._curProgram = null;
			reaper.ActivateReaper(mission.objectives[0]);
			// The cleared music trigger staying null shows that a second ActivateReaper call does
			// nothing.
			Assert.Null(Singleton<MusicManager>.Instance._curProgram);
			EngineLoop.Run(5);
			Assert.Empty(EngineLoop.exceptions);
		}

		private static BazookaSentinelAnimationSequencer.AttackObject.AttackAction.AttackColliderSet PunchSet(Transform parent, string name)
		{
			GameObject set = new GameObject(name);
			set.transform.parent = parent;
			GameObject punch = new GameObject(name + "Punch");
			punch.transform.parent = set.transform;
			punch.AddComponent<BoxCollider>().isTrigger = true;
			Units.Defaults(punch.AddComponent<PunchPlaneProperties>());
			// The returned set points at the parent object, and its child carries the trigger
			// collider and PunchPlaneProperties.
			return new BazookaSentinelAnimationSequencer.AttackObject.AttackAction.AttackColliderSet { _attackObject = set };
		}

		[Fact]
		public void ASentinelSwingsAtATargetInReachAndDropsTheSwingWhenItGetsAway()
		{
			Units.Setup(kEngineStats);
			Units.CameraRig();
			GameObject brain = Units.Prefab<AIBrain>("Brain");
			brain.AddComponent<ShipAIBase>();
			GameObject engine = Units.Prefab<ShipEngineModule>("Engine");
			ShipEngineModule enginePrefab = engine.GetComponent<ShipEngineModule>();
			enginePrefab._StrafeImpactCurve = enginePrefab.thrustRumbleCurve = enginePrefab.explicitRollCurve = enginePrefab.rollSpeedCurve = enginePrefab.rollSpeedDampenCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			AIEntity sentinel = Units.Unit<AIEntity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Brain, brain }, { Entity.ModuleType.Mobility, engine } });
			GameObject body = sentinel.moduleDefs[(int)Entity.ModuleType.Body].prefab;
			body.GetComponent<BodyModule>().modelSpaceRoot = body.GetComponent<BodyModule>().model.transform;
			Socket socket = Units.Socket(body, "Rig", Socket.InputType.BodyAnimationSequencer);
			socket.GetComponent<BoxCollider>().enabled = false;
			socket.bodyModule = body.GetComponent<BodyModule>();
			socket.gameObject.AddComponent<Animator>();
			socket.gameObject.AddComponent<AnimationEventHandler>();
			BazookaSentinelAnimationSequencer prefab = Units.Defaults(socket.gameObject.AddComponent<BazookaSentinelAnimationSequencer>());
			prefab.triggerParameters = new[] { "MeleeAttack", "Countered" };
			prefab.boolParameters = new[] { "Stunned", "Alerted" };
			prefab.rotationSpeedCurve = prefab.profileCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			BazookaSentinelAnimationSequencer.AttackObject.AttackAction swing = new BazookaSentinelAnimationSequencer.AttackObject.AttackAction { _normalAttackObject = PunchSet(socket.transform, "Normal"), _mirrorAttackObject = PunchSet(socket.transform, "Mirror") };
			prefab._attacks.Add(new BazookaSentinelAnimationSequencer.AttackObject { _attackActions = { swing } });
			sentinel.gameObject.AddComponent<Rigidbody>().useGravity = false;
			sentinel.gameObject.AddComponent<CYGameInterface>();
			Units.Start(sentinel);
			GameObject squadObject = new GameObject("Squad");
			squadObject.SetActive(false);
			CYSoldierSquad squad = squadObject.AddComponent<CYSoldierSquad>();
			((AIBrain)sentinel.brain).shipAiBase.Squad = squad;
			BazookaSentinelAnimationSequencer sequencer = sentinel.body.GetComponentInChildren<BazookaSentinelAnimationSequencer>();
			// The punches are found by their set's name under the sequencer, and both start
			// inactive.
			GameObject[] punches = { sequencer.transform.Find("Normal").GetChild(0).gameObject, sequencer.transform.Find("Mirror").GetChild(0).gameObject };
			Assert.All(punches, punch => Assert.False(punch.activeSelf));

			GameObject target = new GameObject("Target");
			target.transform.position = new Vector3(0f, 0f, 10f);
			squad.SetTarget(target);
			EngineLoop.Step();
			Assert.True(sentinel.body.HasState(ModuleStates.Locked));
			sequencer.GetComponent<AnimationEventHandler>().AnimationStringEvent("meleeAttackReady");
			// A target 10 ahead locks the body, and the meleeAttackReady event turns on exactly
			// one of the two punches.
			Assert.Single(punches, punch => punch.activeSelf);

			target.transform.position = new Vector3(0f, 0f, 30f);
			EngineLoop.Step();
			Assert.All(punches, punch => Assert.False(punch.activeSelf));
			// Once the target moves to 30 away, the next step drops the swing: both punches go off
			// and the lock clears.
			Assert.False(sentinel.body.HasState(ModuleStates.Locked));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AnActiveReaperRamsWhatBlocksItsWayButNotAWall()
		{
			Units.Setup(kEngineStats);
			Mission mission = ReaperMission(new Mission.Objective(), new Mission.Objective());
			ReaperBrain reaper = Reaper(Vector3.zero);
			// The mask ~0 has every bit set, so any layer can count as an obstruction.
			reaper.obstructionMask = ~0;
			PlayerEntity player = Units.Unit<PlayerEntity>(new Vector3(0f, 0f, -60f));
			player.gameObject.AddComponent<TrackableObject>();
			Units.Start(player);
			GameObject wall = new GameObject("Wall");
			wall.transform.position = new Vector3(0f, 0f, 10f);
			// The wall is 20 wide, 4 high and 2 deep at z 10, straight ahead of the Reaper, which
			// is moving at 5 along +z.
			wall.AddComponent<BoxCollider>().size = new Vector3(20f, 4f, 2f);
			CYTagsManager.SetTag(wall, "wall");
			reaper.shipAiBase.Squad.SetTarget(new GameObject("Prey"));
			reaper.GetComponentInParent<Rigidbody>().velocity = new Vector3(0f, 0f, 5f);
			mission.objectives[0].Complete();
			EngineLoop.Step();
			// Something tagged wall in the way does not trigger a ram.
			Assert.False(reaper.entity.abilities[0].abilityActive);

			wall.transform.position = new Vector3(0f, 0f, 200f);
			GameObject crate = new GameObject("Crate");
			crate.transform.position = new Vector3(0f, 0f, 10f);
			crate.AddComponent<BoxCollider>();
			EngineLoop.Step();
			// An untagged crate at the same spot does trigger Ram, the first ability.
			Assert.True(reaper.entity.abilities[0].abilityActive);
			Assert.Empty(EngineLoop.exceptions);
		}
	

		[Fact]
		public void TheReaperHidesAndSleepsWhenTheMissionsLastObjectiveIsDone()
		{
			Units.Setup(kEngineStats);
			// The Kill objective comes first and the Warp objective last.
			Mission mission = ReaperMission(new Mission.Objective(new ObjectiveData { actionType = Mission.ObjectiveActionType.Kill, quantity = 1 }), new Mission.Objective(new ObjectiveData { actionType = Mission.ObjectiveActionType.Warp, quantity = 1 }));
			ReaperBrain reaper = Reaper(new Vector3(0f, 0f, 40f));
			reaper.reaperWarpEffect = new GameObject("Warp");
			PlayerEntity player = Units.Unit<PlayerEntity>(Vector3.zero);
			player.gameObject.AddComponent<TrackableObject>();
			Units.Start(player);
			// A unit shot dead completes the first objective, which wakes the Reaper.
			Units.Fighter(new Vector3(30f, 0f, 0f), death: true).damage.DealDamage(Units.Hit(1, 1000f, DamageTypes.Laser));
			EngineLoop.Run(2);
			Assert.True(reaper.entity.trackableObject.isVisible);
			Assert.Equal(MusicManager.MusicTrigger.BossFightIntensify, Singleton<MusicManager>.Instance._curProgram);

			// The warp out completes the last: the visible Reaper hides, then sleeps.
			Singleton<MissionManager>.Instance._isMissionCompleteWarpedOut = true;
			EngineLoop.Step();
			Assert.Null(Singleton<MissionManager>.Instance.activeMission);
			Assert.True(reaper.entity.trackableObject.isTracking);
			// The Reaper is still tracking right after the mission ends; it hides within 600
			// steps, then takes the Background state, gets the dummy brain and the music plays
			// Victory.
			Assert.True(EngineLoop.RunUntil(() => !reaper.entity.trackableObject.isTracking, 600));
			Assert.False(reaper.entity.trackableObject.isVisible);
			Assert.True(reaper.entity.body.HasState(ModuleStates.Background));
			Assert.Same(Brain.dummyModule, reaper.entity.brain);
			Assert.Equal(MusicManager.MusicTrigger.Victory, Singleton<MusicManager>.Instance._curProgram);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void TheReaperIsFreedWhenThePlayerMovesIntoAnotherRoomOfTheDungeonAndOnlyThenHides()
		{
			Units.Setup(kEngineStats);
			Mission mission = ReaperMission(new Mission.Objective(), new Mission.Objective());
			Level level = new Level { width = 2, height = 1, cells = new LevelCell[2, 1] };
			level.cells[0, 0] = new LevelCell(new LevelCellData(0, 0)) { worldRect = new Rect(-50f, -50f, 100f, 100f) };
			// Two cells side by side: the first spans x from −50 to 50, the second from 50 to 150.
			level.cells[1, 0] = new LevelCell(new LevelCellData(1, 0)) { worldRect = new Rect(50f, -50f, 100f, 100f) };
			level.dungeon = new DungeonGenerator.DungeonDefinition { level = level };
			LevelDirector.Instance.level = level;
			ReaperBrain reaper = Reaper(new Vector3(0f, 0f, 40f));
			reaper.reaperWarpEffect = new GameObject("Warp");
			reaper.warpOutSound = new AudioClipReference();
			PlayerEntity player = Units.Unit<PlayerEntity>(Vector3.zero);
			List<string> rooms = new List<string>();
			// Each change is logged as "dungeon:x,y".
			player.gameObject.AddComponent<TrackableObject>().OnCellChanged += (trackable, dungeonID, x, y) => rooms.Add(dungeonID + ":" + x + "," + y);
			Units.Start(player);
			EngineLoop.Step();
			mission.objectives[0].Complete();
			reaper.shipAiBase.Squad.SetTarget(player.gameObject);
			EngineLoop.Run(300);
			Assert.Equal(new[] { "0:0,0" }, rooms);
			Assert.All(reaper.entity.abilityDefs, ability => Assert.False(ability.instance.enabled));
			// With the player staying in the first cell for 300 steps, the active Reaper stays
			// visible with its abilities off.
			Assert.True(reaper.entity.trackableObject.isVisible);

			player.transform.position = new Vector3(100f, 0f, 0f);
			EngineLoop.Step();
			// At x 100 the player is in the second cell, and one step fires the change that frees
			// the Reaper.
			Assert.Equal(new[] { "0:0,0", "0:1,0" }, rooms);
			Assert.All(reaper.entity.abilityDefs, ability => Assert.True(ability.instance.enabled));
			Assert.False(((MobilityModule)reaper.entity.mobility).forceKinematic);
			Assert.False(reaper.aiGameInterface.EngineOverride);
			Assert.True(EngineLoop.RunUntil(() => !reaper.entity.trackableObject.isVisible, 600));
			// Freed, it drops kinematic and the engine override, then hides within 600 steps with
			// the Invisible bool set.
			Assert.True(reaper.entity.body.GetComponentInChildren<Animator>().GetBool("Invisible"));
			// Hidden, it sleeps as soon as the mission's last objective is done.
			mission.objectives[1].Complete();
			// Being already hidden, it stops tracking within the Complete call.
			Assert.False(reaper.entity.trackableObject.isTracking);
			Assert.Same(Brain.dummyModule, reaper.entity.brain);
			Assert.Empty(EngineLoop.exceptions);
		}
	}
}
