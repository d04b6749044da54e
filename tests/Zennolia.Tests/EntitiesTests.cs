using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Zennolia.Tests
{
	public class EntitiesTests
	{
		private static EnergyModule EnergyUnit(out Entity unit)
		{
			Units.Setup("\"maxHealth\":100,\"engineBoostRechargeTime\":0.1");
			GameObject energyPrefab = Units.Prefab<EnergyModule>("Energy");
			EnergyModule prefab = energyPrefab.GetComponent<EnergyModule>();
			prefab.rechargeRateCurve = new ToggleableAnimationCurve();
			prefab.cooldownRateCurve = new ToggleableAnimationCurve();
			prefab.maxEnergyBlocks = 3;
			prefab.energyBlockCooldownPeriod = 0.5f;
			prefab.energyBlockRechargePeriod = 1f;
			prefab.energyBlocksEmptyCooldownPeriod = 2f;
			unit = Units.Start(Units.Unit<Entity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Energy, energyPrefab } }));
			return (EnergyModule)unit.energy;
		}

		[Fact]
		public void EnergySpentOverADurationDrainsTheBarThenCoolsAndRecharges()
		{
			Entity unit;
			EnergyModule energy = EnergyUnit(out unit);
			Assert.Equal(250f, energy._currentEnergy);
			Assert.Equal(10f, energy.rechargeRate);

			Assert.True(energy.UseEnergy(30f, EnergyUseageType.SingleUse, 1.5f));
			Assert.Equal(220f, energy._currentEnergy);
			EngineLoop.Run(45);
			Assert.InRange(energy._visibleEnergy, 233f, 237f);
			Assert.True(energy.IsCooling());

			// The drain ends at 1.5 s; the bar cools 1 s, then refills at 10 per second.
			EngineLoop.Run(120);
			Assert.True(energy._recharging);
			Assert.True(energy._currentEnergy > 220f && energy._currentEnergy < 250f);
			EngineLoop.RunUntil(() => !energy._recharging, 600);
			Assert.Equal(250f, energy._currentEnergy);
			Assert.Equal(1f, energy.PercentageEnergyAvailable());
			Assert.False(energy.UseEnergy(300f, EnergyUseageType.SingleUse));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void EnergyBlocksCoolDownThenRechargeOneAtATimeAndALockFreezesTheCooldown()
		{
			Entity unit;
			EnergyModule energy = EnergyUnit(out unit);
			Module locker = unit.body;
			Assert.True(energy.UseEnergyBlock());
			Assert.True(energy.UseEnergyBlock(locker));
			Assert.Equal(1, energy.AvailableEnergyBlocksCount());

			EngineLoop.Run(60);
			Assert.Equal(0f, energy.EnergyBlockRechargePercent(1));
			energy.ReleaseLockingModule(locker);
			// 0.5 s cooldown, then half of the 1 s recharge.
			EngineLoop.Run(60);
			Assert.Equal(1f, energy.EnergyBlockRechargePercent(0));
			Assert.InRange(energy.EnergyBlockRechargePercent(1), 0.4f, 0.6f);
			Assert.Equal(0f, energy.EnergyBlockRechargePercent(2));
			EngineLoop.Run(40);
			Assert.Equal(2, energy.AvailableEnergyBlocksCount());

			energy.DrainEnergyBlocks();
			Assert.False(energy.UseEnergyBlock());
			// The empty penalty: 0.5 + 2 s before any block comes back.
			EngineLoop.Run(140);
			Assert.Equal(0, energy.AvailableEnergyBlocksCount());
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
			bodyModule.modelSpaceRoot = bodyModule.model.transform;
			Socket cone = Units.Socket(body, "Cone", Socket.InputType.PrimarySensorField);
			Object.DestroyImmediate(cone.GetComponent<BoxCollider>());
			GameObject sensors = Units.Prefab<TriggerCollisionRootHandler>("Sensors");
			sensors.AddComponent<AISensorsModule>().heatGainCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			Entity turret = Units.Unit<Entity>(position, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Brain, Units.Prefab<TBrain>("Brain") }, { Entity.ModuleType.Sensors, sensors } });
			turret.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			turret.gameObject.AddComponent<CYGameInterface>().Faction = 1;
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
			CYTagsManager.SetTag(target.gameObject, "validTarget");
			return Units.Start(target);
		}

		[Fact]
		public void PoweredTurretsWakeOnActivationAttackAndStepUpAsTheirPowerIsCut()
		{
			Units.Setup();
			Singleton<MusicManager>.Instance._curMusicTheme = MusicManager.MusicThemes.Cave;
			PoweredObjectManager manager = Singleton<PoweredObjectManager>.Instance;
			Entity[] turrets = new Entity[2];
			for (int i = 0; i < turrets.Length; i++)
			{
				turrets[i] = Units.Start(Turret<PoweredTurretBrain>(new Vector3(10f * i, 0f, 0f), Units.Prefab<AbilityModule>("Gun"), Units.Prefab<AbilityModule>("Laser"), Units.Prefab<AbilityModule>("Rockets")));
			}
			Entity player = Target<PlayerEntity>(new Vector3(5f, 0f, 20f));
			EngineLoop.Run(60);
			Assert.False(turrets[0].abilities[0].abilityActive);

			manager.ActivatePoweredObjects();
			Assert.Equal(MusicManager.MusicThemes.MechBoss, Singleton<MusicManager>.Instance._curMusicTheme);
			Assert.Equal(MusicManager.MusicTrigger.BossFightStart, Singleton<MusicManager>.Instance._curProgram);
			EngineLoop.RunUntil(() => turrets[0].abilities[0].abilityActive && turrets[1].abilities[0].abilityActive, 180);
			Assert.True(turrets[0].abilities[0].abilityActive && turrets[1].abilities[0].abilityActive);

			List<int> levels = new List<int>();
			PoweredTurretBrain second = (PoweredTurretBrain)turrets[1].brain;
			second.OnPowerLevelChanged += levels.Add;
			IAbilityModule laser = turrets[1].abilities[1];
			((IPoweredBrain)turrets[0].brain).CutBrainPower();
			Assert.Equal(new List<int> { 2 }, levels);
			Assert.Same(laser, turrets[1].abilities[0]);
			Assert.False(turrets[0].abilities[0].abilityActive);
			EngineLoop.Run(30);
			Assert.False(turrets[0].abilities[0].abilityActive);
			Assert.True(turrets[1].abilities[0].abilityActive);

			bool powerCut = false;
			manager.OnMainPowerCut += () => powerCut = true;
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
			body.isKinematic = true;
			body.velocity = new Vector3(5f, 0f, 0f);
			turret.sensors.SetTarget(target);

			// Shots at speed 0 meet a target 20 ahead moving 5 across after 4 s: aim at (20, 0, 20).
			EngineLoop.RunUntil(() => turret.abilities[0].abilityActive, 180);
			EngineLoop.Run(60);
			Assert.True(turret.abilities[0].abilityActive);
			Assert.InRange(Vector3.Angle(turret.body.modelSpaceRoot.forward, new Vector3(1f, 0f, 1f)), 0f, 2f);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// The engine's trigger contact between an entity's body and a zone's collider.
		/// </summary>
		private static void Touch(Entity entity, Component zone, bool enter = true)
		{
			EntityTriggerCollider trigger = entity.body.GetComponentInChildren<EntityTriggerCollider>();
			if (!trigger) trigger = entity.body.gameObject.AddComponent<EntityTriggerCollider>();
			Collider zoneCollider = zone.GetComponent<Collider>();
			if (!zoneCollider) zoneCollider = zone.gameObject.AddComponent<BoxCollider>();
			trigger.SendMessage(enter ? "OnTriggerEnter" : "OnTriggerExit", zoneCollider);
		}

		private static Animation Door(string name, out AnimationClip open, out AnimationClip close)
		{
			GameObject door = new GameObject(name);
			Animation animation = door.AddComponent<Animation>();
			open = new AnimationClip { name = "Open", length = 0.5f };
			close = new AnimationClip { name = "Close", length = 0.5f };
			foreach (AnimationClip clip in new[] { open, close, new AnimationClip { name = "Idle", length = 1f }, new AnimationClip { name = "Closed", length = 1f } }) animation.AddClip(clip, clip.name);
			return animation;
		}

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
			// The camera rig; its focuser (which follows the player) stays asleep, only its heights are read.
			GameObject rig = new GameObject("CameraRig");
			new GameObject("Camera").AddComponent<Camera>().transform.parent = rig.transform;
			GameObject focuserObject = new GameObject("Focuser");
			focuserObject.SetActive(false);
			DynamicCameraFocuser focuser = focuserObject.AddComponent<DynamicCameraFocuser>();
			focuser._maxCameraHeightDesired = 90f;
			rig.AddComponent<GameCameraController>().cameraFocuser = focuser;
			float maxHeight = focuser._maxCameraHeightDesired;

			GameObject coreObject = new GameObject("Core");
			coreObject.SetActive(false);
			Animation coreAnimation = coreObject.AddComponent<Animation>();
			coreAnimation.clip = new AnimationClip { name = "Pulse", length = 1f };
			PowerCore core = coreObject.AddComponent<PowerCore>();
			core.coreParticles = new GameObject("CoreParticles").AddComponent<ParticleSystem>();
			core.powerUpSpeedScalar = 2f;
			PowerCore.PowerConduit conduit = new PowerCore.PowerConduit { mountPoint = new GameObject("Mount").transform, conduitRootSystem = new GameObject("Conduit").AddComponent<ParticleSystem>(), conduitSubSystems = new List<ParticleSystem> { new GameObject("Sparks").AddComponent<ParticleSystem>() }, baseEmissionRate = 4f };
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
				plugs[i].textureSet = new BodyAnimationSequencer.BodyTextureSet { animatedSetProperties = new BodyAnimationSequencer.BodyTextureState.TextureStateAnimatedProperty[0], textureStates = new[] { new BodyAnimationSequencer.BodyTextureState { stateName = "PoweredUp" }, new BodyAnimationSequencer.BodyTextureState { stateName = "Disabled" } } };
				plugs[i].poweredUpSound = new AudioClipReference();
				plugs[i].poweredUpSound._collection._sounds = new[] { new AudioClip { length = 2.6f } };
			}
			Assert.Same(turrets[1].brain, conduit.poweredObj);
			PoweredRoomTrigger outer = RoomDoor("OuterDoor", true);
			PoweredRoomTrigger inner = RoomDoor("InnerDoor", false);
			outer.innerDoor = inner;
			Entity player = Target<PlayerEntity>(new Vector3(5f, 0f, 20f));
			EngineLoop.Step();

			Touch(player, outer);
			Assert.True(Singleton<PoweredObjectManager>.Instance.objectsEnabled);
			Assert.Equal(110f, focuser._maxCameraHeightDesired);
			Assert.Equal(80f, focuser._targetCameraHeightDesired);
			Assert.True(outer.doorAnim.IsPlaying("Close"));
			EngineLoop.Run(45);
			Assert.True(outer.doorAnim.IsPlaying("Closed"));
			Assert.True(inner.doorAnim.IsPlaying("Open"));
			EngineLoop.RunUntil(() => turrets[1].abilities[0].abilityActive, 180);
			Assert.True(turrets[1].abilities[0].abilityActive);

			// The plug resists for half a second, then the turret loses power and the other powers up.
			plugs[0].GrabObject(new GameObject("Grapple").AddComponent<Grabber>());
			EngineLoop.Run(40);
			Assert.Equal("Disabled", plugs[0].textureSet.currentState);
			Assert.False(plugs[0].GetComponent<TrackableObject>().trackableByCamera);
			Assert.Equal("PoweredUp", plugs[1].textureSet.currentState);
			Assert.Equal(2f, coreAnimation["Pulse"].speed);
			Assert.False(turrets[0].abilities[0].abilityActive);
			Assert.Equal("Laser", ((Module)turrets[1].abilities[0]).name.Replace("(Clone)", ""));
			Assert.Equal(4f * 2f * 2.5f, conduit.conduitSubSystems[0].emission.rateOverTime.constant);

			Singleton<PoweredObjectManager>.Instance.CutMainPower();
			Assert.Equal("Disabled", plugs[1].textureSet.currentState);
			Assert.Equal(maxHeight, focuser._maxCameraHeightDesired);
			Assert.True(outer.doorAnim.IsPlaying("Open"));
			Assert.False(coreAnimation.isPlaying);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// The grapple that holds a prop (the grabbing ability is not in this code).
		/// </summary>
		private class Grabber : MonoBehaviour, IGrabbingObject
		{
			public GameObject rootObject => gameObject;
		}
	}
}
