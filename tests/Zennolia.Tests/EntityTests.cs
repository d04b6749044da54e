/*
 * Builds test units from prefabs made in memory and drives them through EngineLoop to check entity
 * behaviour: modules and ability slots, dummy modules, background states, collisions, trigger
 * zones, stat modifiers, grabbing, mobility, sensors, animation, ship engines, the camera and bug
 * brains. Each test calls Units.Setup first. Setup resets the loop, seeds Random, loads tags and
 * stat tables, and creates the inactive root that Prefab parents every prefab under, so Prefab and
 * Unit need Setup to have run. Unit assembles an entity while it is inactive, and Start activates
 * it and runs two frames. Contacts stands in for trigger physics by testing bounding-box overlap,
 * keeps current pairs in the static _touching set, and RunUntilTouching calls it on every frame
 * check.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using WyrmTale;
using Xunit;

namespace Zennolia.Tests
{
	/// <summary>
	/// Builds units the way the game does: module prefabs on an Entity, started by the frame loop.
	/// </summary>
	internal static class Units
	{
		/// <summary>
		/// Inactive root for every prefab made by Prefab. Children of an inactive object are
		/// inactive in the hierarchy, so prefab components never wake there; only copies made from
		/// them can run.
		/// </summary>
		private static GameObject _prefabs;

		/// <summary>
		/// stats is spliced between the braces of the TestUnit object, so it must be
		/// comma-separated key:value pairs without outer braces. The default gives
		/// {"TestUnit":{"maxHealth":100},"Hazard":{"areaDamage":5}}, and the Hazard table is the
		/// key the trigger-zone test hands to Zone.
		/// </summary>
		public static void Setup(string stats = "\"maxHealth\":100")
		{
			EngineLoop.Reset();
			// A fixed seed makes Unity's random draws repeat from run to run, so the frame-driven
			// results below are deterministic.
			Random.InitState(7);
			CYTagsManager.Setup(Resources.Load<TextAsset>("CYTags"));
			Singleton<EntityStatManager>.Instance.LoadStatTables(new JSON("{\"TestUnit\":{" + stats + "},\"Hazard\":{\"areaDamage\":5}}"));
			// Each Setup call makes a new root, so prefabs from an earlier call stay under the old
			// one.
			_prefabs = new GameObject("Prefabs");
			_prefabs.SetActive(false);
		}

		/// <summary>
		/// A body prefab with its model child.
		/// </summary>
		public static GameObject Body()
		{
			// Both BodyModule fields are set on the prefab. Unity remaps references to objects
			// inside a cloned hierarchy, so each copy points at its own model child and its own
			// root.
			GameObject body = Prefab<BodyModule>("Body");
			GameObject model = new GameObject("Model");
			model.transform.parent = body.transform;
			body.GetComponent<BodyModule>().model = model;
			body.GetComponent<BodyModule>().modelSpaceRoot = body.transform;
			return body;
		}

		/// <summary>
		/// Parents under _prefabs, which needs Setup first. The added T is run through Defaults so
		/// it looks like a component loaded from a saved prefab.
		/// </summary>
		public static GameObject Prefab<T>(string name) where T : Component
		{
			GameObject prefab = new GameObject(name);
			prefab.transform.parent = _prefabs.transform;
			Defaults(prefab.AddComponent<T>());
			return prefab;
		}

		/// <summary>
		/// What a component loaded from a prefab holds where the inspector was left alone: empty
		/// curves, arrays and lists, and default instances of serializable classes.
		/// </summary>
		public static T Defaults<T>(T component) where T : Component
		{
			// Only public instance fields that are still null and not readonly are filled. Values
			// set by initializers or constructors are left as they are.
			foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (field.GetValue(component) != null || field.IsInitOnly) continue;
				System.Type type = field.FieldType;
				// A null array becomes a zero-length array of its element type; for example, a
				// null string[] becomes new string[0].
				if (type.IsArray) field.SetValue(component, System.Array.CreateInstance(type.GetElementType(), 0));
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) field.SetValue(component, System.Activator.CreateInstance(type));
				else if (type.IsClass && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(System.SerializableAttribute), false) && type.GetConstructor(System.Type.EmptyTypes) != null) field.SetValue(component, System.Activator.CreateInstance(type));
			}
			// Returned so callers can chain a field assignment, as CameraRig and Bug do.
			return component;
		}

		/// <summary>
		/// A socket child of a body prefab, with a box collider.
		/// </summary>
		public static Socket Socket(GameObject body, string name, Socket.InputType type)
		{
			// The socket is a child of the body prefab, so it is copied with it. A BoxCollider is
			// always added, and callers that don't want it disable it afterwards.
			GameObject child = new GameObject(name);
			child.transform.parent = body.transform;
			child.AddComponent<BoxCollider>();
			Socket socket = child.AddComponent<Socket>();
			socket.inputType = type;
			return socket;
		}

		/// <summary>
		/// An unstarted unit; slots holds a prefab per module type (the body is added when missing).
		/// </summary>
		public static T Unit<T>(Vector3 position, Dictionary<Entity.ModuleType, GameObject> slots = null) where T : Entity
		{
			// The object is deactivated before AddComponent. Unity doesn't wake components on an
			// inactive object, so the Entity stays dormant until Start while moduleDefs and
			// prefabs are filled in.
			GameObject unit = new GameObject(typeof(T).Name);
			unit.SetActive(false);
			unit.transform.position = position;
			T entity = unit.AddComponent<T>();
			entity.DataLookupKey = "TestUnit";
			// Each slot of the entity's own moduleDefs array gets a fresh definition, so nothing
			// is shared between slots or units.
			for (int i = 0; i < entity.moduleDefs.Length; i++) entity.moduleDefs[i] = new Entity.ModuleDefinition();
			// The body is filled in before slots are applied, so a Body entry in slots replaces
			// this default body.
			entity.moduleDefs[(int)Entity.ModuleType.Body].prefab = Body();
			if (slots != null)
			{
				// The key is cast to int to index moduleDefs, so every ModuleType used must fall
				// within the array's length.
				foreach (KeyValuePair<Entity.ModuleType, GameObject> slot in slots) entity.moduleDefs[(int)slot.Key].prefab = slot.Value;
			}
			return entity;
		}

		public static T Start<T>(T entity) where T : Entity
		{
			// Activation starts the entity. The two frames that follow are what the tests count on
			// before asserting that modules are built and initialized.
			entity.gameObject.SetActive(true);
			EngineLoop.Run(2);
			return entity;
		}

		/// <summary>
		/// A unit with a body (one damage collider socket), a damage module and a mobility module.
		/// </summary>
		public static Entity Fighter(Vector3 position, bool shields = false, StatusEffectProperties[] effects = null, bool death = false)
		{
			GameObject body = Body();
			// The hull socket carries both the DamageCollider and Collider flags plus a
			// DamageCollider component. The collision test finds it by the DamageCollider flag,
			// and Contacts pairs it with projectiles.
			Socket(body, "Hull", global::Socket.InputType.DamageCollider | global::Socket.InputType.Collider).gameObject.AddComponent<DamageCollider>();
			GameObject damage = Prefab<DamageModule>("Damage");
			// With no effects given, the handler gets an empty array rather than null.
			damage.AddComponent<DamageModuleStatusEffectHandler>()._handledStatusEffects = effects ?? new StatusEffectProperties[0];
			if (shields) damage.AddComponent<ShipShields>();
			if (death) damage.AddComponent<UnitDeathBase>();
			GameObject mobility = Prefab<MobilityModule>("Mobility");
			Entity entity = Unit<Entity>(position, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Damage, damage }, { Entity.ModuleType.Mobility, mobility } });
			// Replaces the plain body that Unit put in the Body slot with the one that carries the
			// hull socket.
			entity.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			// The rigidbody is added while the unit is still inactive and has gravity off, so
			// motion comes only from the mobility module.
			entity.gameObject.AddComponent<Rigidbody>().useGravity = false;
			return Start(entity);
		}

		/// <summary>
		/// The game camera rig, looking straight down with its top toward +z.
		/// </summary>
		public static GameCameraController CameraRig(bool focuser = false)
		{
			GameObject rig = new GameObject("GameCamera");
			// The rig stays inactive while its components are added, so the controller and focuser
			// wake only once the camera and skybox child are in place; SetActive(true) at the end
			// starts them.
			rig.SetActive(false);
			rig.transform.position = new Vector3(0f, 50f, 0f);
			// LookRotation(-up, forward) points the view down −y with the screen's top along +z,
			// from 50 above the origin.
			rig.transform.rotation = Quaternion.LookRotation(-Vector3.up, Vector3.forward);
			rig.AddComponent<Camera>();
			GameCameraController controller = rig.AddComponent<GameCameraController>();
			if (focuser)
			{
				Transform skybox = new GameObject("SkyboxCamera").transform;
				skybox.parent = rig.transform;
				// Defaults fills the focuser's null lists and arrays first; its skyboxCamera is
				// then set to the child transform.
				Defaults(rig.AddComponent<DynamicCameraFocuser>()).skyboxCamera = skybox;
			}
			rig.SetActive(true);
			return controller;
		}

		/// <summary>
		/// A bug that hunts by sight: a brain of type T, a ship engine, sensors and an animated body.
		/// </summary>
		public static Entity Bug<T>(Vector3 position, Transform parent = null) where T : Brain
		{
			GameObject body = Body();
			Socket(body, "Eye", global::Socket.InputType.PrimarySensorField).GetComponent<BoxCollider>().enabled = false;
			GameObject rig = Socket(body, "Rig", global::Socket.InputType.BodyAnimationSequencer).gameObject;
			// Like the eye, the animation socket's box is disabled; only its Animator and
			// sequencer are wanted.
			rig.GetComponent<BoxCollider>().enabled = false;
			rig.AddComponent<Animator>();
			// Defaults leaves the sequencer's other parameter arrays empty. Only the Awake bool is
			// declared, and the sleeper test reads it back from the Animator.
			Defaults(rig.AddComponent<BodyAnimationSequencer>()).boolParameters = new[] { "Awake" };
			GameObject sensors = Prefab<AISensorsModule>("Sensors");
			// A flat line at 1 over 0..1 makes the heat gain curve return 1 everywhere in that
			// range.
			sensors.GetComponent<AISensorsModule>().heatGainCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			sensors.AddComponent<SphereCollider>().isTrigger = true;
			sensors.AddComponent<TriggerCollisionRootHandler>();
			sensors.layer = LayerMask.NameToLayer("Ignore Raycast");
			// sightMask has every bit set except the sensor's own layer. Ignore Raycast is Unity's
			// layer 2, so the mask is ~(1<<2): all bits except the one worth 4.
			sensors.GetComponent<AISensorsModule>().sightMask = ~(1 << sensors.layer);
			GameObject brain = Prefab<T>("Brain");
			// Only HomingFlockBrain prefabs get an ObjectPathHandler.
			if (typeof(T) == typeof(HomingFlockBrain)) brain.AddComponent<ObjectPathHandler>();
			Entity bug = Unit<Entity>(position, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Brain, brain }, { Entity.ModuleType.Mobility, Prefab<ShipEngineModule>("Engine") }, { Entity.ModuleType.Sensors, sensors } });
			bug.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			// The parent is set while the bug is still inactive; the flock test groups its bugs
			// under one transform this way.
			bug.transform.parent = parent;
			bug.gameObject.AddComponent<Rigidbody>().useGravity = false;
			bug.gameObject.AddComponent<TrackableObject>();
			// Unlike Fighter, the bug is returned unstarted, so callers can change the brain
			// prefab before Start builds from it.
			return bug;
		}

		/// <summary>
		/// Lets a bug see a unit: the unit is made a valid target of another faction and its trigger
		/// touches the bug's sensor field.
		/// </summary>
		public static void Sees(Entity bug, Entity prey)
		{
			// A faction-1 CYGameInterface is added only when the prey has none, so an existing
			// faction is kept.
			if (!prey.GetComponent<CYGameInterface>()) prey.gameObject.AddComponent<CYGameInterface>().Faction = 1;
			CYTagsManager.SetTag(prey.gameObject, "validTarget");
			// Reuses an EntityTriggerCollider already under the prey's body if there is one;
			// otherwise a bare Feeler child gets one.
			EntityTriggerCollider feeler = prey.body.GetComponentInChildren<EntityTriggerCollider>();
			if (!feeler)
			{
				GameObject feelerObj = new GameObject("Feeler");
				feelerObj.transform.parent = prey.body.transform;
				feeler = feelerObj.AddComponent<EntityTriggerCollider>();
			}
			// Sends OnTriggerEnter by hand with the bug's sensor collider in place of a physics
			// contact. The cast reaches the Component so its Collider, the sphere Bug added, can
			// be looked up.
			feeler.SendMessage("OnTriggerEnter", ((Component)bug.sensors).GetComponent<Collider>());
		}

		/// <summary>
		/// A ship facing +z whose one ability is a grapple; its hand launches from a front socket 2
		/// ahead. The brain prefab is a plain brain when none is given.
		/// </summary>
		public static GrappleModule Grappler(Vector3 position, GameObject brain = null)
		{
			GameObject body = Body();
			// The nose socket sits at local z 2, so the hand launches 2 ahead of the body's origin
			// along its forward.
			Socket(body, "Nose", global::Socket.InputType.FrontFiringWeapon).transform.localPosition = new Vector3(0f, 0f, 2f);
			GameObject grapple = Prefab<GrappleModule>("Grapple");
			grapple.GetComponent<GrappleModule>()._grappleHand = GrappleHand();
			// When no brain prefab is given, a plain Brain prefab fills the slot.
			Entity ship = Unit<Entity>(position, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Mobility, Prefab<MobilityModule>("Mobility") }, { Entity.ModuleType.Brain, brain ?? Prefab<Brain>("Brain") } });
			ship.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			// The grapple is the only ability definition. After Start its built module is read
			// back from abilities[0] and cast to GrappleModule.
			ship.abilityDefs.Add(new Entity.ModuleDefinition { prefab = grapple });
			ship.gameObject.AddComponent<Rigidbody>().useGravity = false;
			return (GrappleModule)Start(ship).abilities[0];
		}

		/// <summary>
		/// The grapple hand prefab: launch and hit rope animations, a rope 4 long, sparks and a claw
		/// with its closing clip.
		/// </summary>
		private static GameObject GrappleHand()
		{
			GameObject handObject = Prefab<GrappleHandScript>("Hand");
			GrappleHandScript hand = handObject.GetComponent<GrappleHandScript>();
			// Both rope animators hang under the Sprites parent and start inactive; only the
			// launch animator gets tk2DAnimationHooks.
			hand._SpriteParent = new GameObject("Sprites").transform;
			hand._SpriteParent.parent = handObject.transform;
			hand._RopeLaunchAnimation = new GameObject("Launch").AddComponent<tk2dSpriteAnimator>();
			hand._RopeLaunchAnimation.transform.parent = hand._SpriteParent;
			hand._RopeLaunchAnimation.gameObject.AddComponent<tk2DAnimationHooks>();
			hand._RopeLaunchAnimation.gameObject.SetActive(false);
			hand._RopeHitAnimation = new GameObject("Hit").AddComponent<tk2dSpriteAnimator>();
			hand._RopeHitAnimation.transform.parent = hand._SpriteParent;
			hand._RopeHitAnimation.gameObject.SetActive(false);
			// The origin is the hand itself and the end is 4 along its local z, which makes the
			// rope 4 long.
			hand._OriginPoint = handObject.transform;
			hand._EndPoint = new GameObject("End").transform;
			hand._EndPoint.parent = handObject.transform;
			hand._EndPoint.localPosition = new Vector3(0f, 0f, 4f);
			new GameObject("Sparks").AddComponent<ParticleSystem>().transform.parent = handObject.transform;
			Animation claw = new GameObject("Claw").AddComponent<Animation>();
			claw.transform.parent = handObject.transform;
			// The claw's clip is registered under the name Closing with a length of 0.3.
			claw.AddClip(new AnimationClip { name = "Closing", length = 0.3f }, "Closing");
			return handObject;
		}

		/// <summary>
		/// An area damage zone reading the stat table of key, hurting what stays in it once a second.
		/// </summary>
		public static Collider Zone(string key)
		{
			GameObject zoneObj = new GameObject("Zone");
			// The zone is built inactive and switched on only after the lookup key, the 1-second
			// interval, an Area-category DirectDamage with no damage types and a camera shake are
			// all set.
			zoneObj.SetActive(false);
			Collider zoneCollider = zoneObj.AddComponent<BoxCollider>();
			zoneObj.AddComponent<TriggerCollisionRootHandler>();
			DealDamageCollider zone = zoneObj.AddComponent<DealDamageCollider>();
			zone._lookupKey = key;
			zone.damageIntervalPerObject = 1f;
			zone.damageData = new DirectDamage { _statLookupAttackCategory = AttackCategories.Area, _damageTypes = new DamageTypes[0] };
			zone.stunCameraShake = new SimpleCameraShakeEvent();
			zoneObj.SetActive(true);
			return zoneCollider;
		}

		/// <summary>
		/// Holds (receiver collider, other collider) pairs that Touch last judged to be in contact.
		/// It is static and shared by every Contacts run, so enter and exit are each sent once per
		/// change across frames.
		/// </summary>
		private static readonly HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

		/// <summary>
		/// The engine's contacts for a frame: a hull entering another ship's sensor field, a shot
		/// entering a hull; none between colliders that Physics.IgnoreCollision parted. Given units,
		/// only those of their hulls and fields.
		/// </summary>
		private static void Contacts(Entity[] only)
		{
			// Every EntityTriggerCollider is paired with every TriggerCollisionRootHandler. A pair
			// is ignored when both parts resolve to the same Entity, or when either part lies
			// outside only. Two parts with no Entity above them both resolve to null and are
			// therefore ignored as well.
			foreach (EntityTriggerCollider feeler in Object.FindObjectsOfType<EntityTriggerCollider>())
				foreach (TriggerCollisionRootHandler field in Object.FindObjectsOfType<TriggerCollisionRootHandler>())
					Touch(feeler.gameObject, feeler.GetComponent<Collider>(), field.GetComponent<Collider>(), feeler.GetComponentInParent<Entity>() == field.GetComponentInParent<Entity>() || Outside(feeler, only) || Outside(field, only));
			// Every projectile is checked against every DamageCollider. Here only the hull's
			// entity is tested against only; the shot is not.
			foreach (ProjectileScript shot in Object.FindObjectsOfType<ProjectileScript>())
				foreach (DamageCollider hull in Object.FindObjectsOfType<DamageCollider>())
					Touch(shot.gameObject, shot.GetComponent<Collider>(), hull.GetComponent<Collider>(), Outside(hull, only));
		}

		private static bool Outside(Component part, Entity[] only)
		{
			// An empty only means no restriction, so the result is false. Otherwise a part whose
			// Entity isn't listed is outside, and so is a part with no Entity above it: null isn't
			// in the array, so IndexOf gives −1.
			return only.Length > 0 && System.Array.IndexOf(only, part.GetComponentInParent<Entity>()) < 0;
		}

		private static void Touch(GameObject receiver, Collider a, Collider b, bool ignored)
		{
			// Contact needs all of these: the pair not ignored, not parted by IgnoreCollision,
			// both colliders enabled, both objects active in the hierarchy, and overlapping
			// world-space bounding boxes. Box overlap can report contacts the real shapes don't
			// make.
			bool touching = !ignored && !Physics.GetIgnoreCollision(a, b) && a.enabled && b.enabled && receiver.activeInHierarchy && b.gameObject.activeInHierarchy && a.bounds.Intersects(b.bounds);
			// Add and Remove report whether the set actually changed, so OnTriggerEnter is sent
			// only on a new contact and OnTriggerExit only when a recorded contact ends.
			if (touching && _touching.Add((a, b)))
				receiver.SendMessage("OnTriggerEnter", b);
			else if (!touching && _touching.Remove((a, b)))
				receiver.SendMessage("OnTriggerExit", b);
		}

		/// <summary>
		/// Runs frames with the engine's contacts (of the given units only, if any) until done.
		/// </summary>
		public static bool RunUntilTouching(System.Func<bool> done, int frames, params Entity[] only)
		{
			// Contacts runs inside the predicate before done is asked, once per check that
			// EngineLoop.RunUntil makes, with frames as the limit. The result is whatever RunUntil
			// returns.
			return EngineLoop.RunUntil(() =>
			{
				Contacts(only);
				return done();
			}, frames);
		}

		public static DamageInfo Hit(int id, float value, params DamageTypes[] types)
		{
			// Each listed type is added to the _damageTypes of the object NewObject returns; with
			// no types the list is left as NewObject gave it.
			DamageInfo damage = DamageInfo.NewObject();
			damage._damageID = id;
			damage._damageValue = value;
			foreach (DamageTypes type in types) damage._damageTypes.Add(type);
			return damage;
		}
	}

	/// <summary>
	/// Each test calls Units.Setup first, and most end by asserting that EngineLoop.exceptions is
	/// empty, so an exception thrown inside a frame fails them.
	/// </summary>
	public class EntityTests
	{
		[Fact]
		public void AUnitBuildsItsModulesUnderItselfAndInitializesThem()
		{
			Units.Setup();
			GameObject energy = Units.Prefab<EnergyModule>("Energy");
			// Only the energy slot is filled here; Unit adds the body.
			Entity unit = Units.Start(Units.Unit<Entity>(new Vector3(5f, 0f, 5f), new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Energy, energy } }));

			Module body = unit.moduleDefs[(int)Entity.ModuleType.Body].instance;
			Module energyModule = unit.moduleDefs[(int)Entity.ModuleType.Energy].instance;
			Assert.Equal(unit.transform, body.transform.parent);
			Assert.Equal(Vector3.zero, energyModule.transform.localPosition);
			Assert.Same(unit, energyModule.entity);
			Assert.True(body.isInitialized && energyModule.isInitialized);
			Assert.True(unit.isAlive);
			Assert.Same(energyModule, unit.energy);
			Assert.Equal(100f, unit.statTable.GetFloat(EntityStatKeys.MaxHealth));
			Assert.Empty(EngineLoop.exceptions);
		}
		[Fact]
		public void AbilitiesAttachToTheFirstEmptySlotAndDetachKeepingTheSlot()
		{
			Units.Setup();
			// Slot 1 is a definition without a prefab, so it stays empty after Start.
			Entity unit = Units.Unit<Entity>(Vector3.zero);
			unit.abilityDefs.Add(new Entity.ModuleDefinition { prefab = Units.Prefab<AbilityModule>("A") });
			unit.abilityDefs.Add(new Entity.ModuleDefinition());
			unit.abilityDefs.Add(new Entity.ModuleDefinition { prefab = Units.Prefab<AbilityModule>("B") });
			Units.Start(unit);
			// C is instantiated from its prefab, so it is an active root copy outside the inactive
			// prefab root.
			Module c = Object.Instantiate(Units.Prefab<AbilityModule>("C")).GetComponent<Module>();

			// C goes into the first empty slot, index 1, rather than being appended. Detaching B
			// then clears slot 2's instance but keeps the list at 3 entries.
			unit.AttachModule(Entity.ModuleType.Ability, c);
			Module b = unit.DetachAbilityModuleByName("B");

			Assert.Same(c, unit.abilityDefs[1].instance);
			Assert.Equal(unit.transform, c.transform.parent);
			Assert.Equal(3, unit.abilityDefs.Count);
			Assert.Null(unit.abilityDefs[2].instance);
			Assert.Null(b.transform.parent);
			Assert.False(b.isInitialized);
			Assert.Equal(0, unit.GetAbilityModuleIndexByName("A"));
		}

		[Fact]
		public void EmptySlotsAnswerWithDummyModules()
		{
			Units.Setup();
			// Only the body slot has a prefab, so energy, damage, sensors, brain and voice answer
			// with dummy modules. Out-of-range ability indexes such as −1 and 99 both give
			// AbilityModule.dummyModule.
			Entity unit = Units.Start(Units.Unit<Entity>(Vector3.zero));

			Assert.True(unit.energy.EnergyAvailable(100f, EnergyUseageType.SingleUse));
			Assert.Equal(1f, unit.energy.PercentageEnergyAvailable());
			Assert.Equal(1f, unit.damage.healthPercentage);
			Assert.False(unit.damage.InflictStatusEffect(FireStatusEffectData.NewObject()));
			Assert.False(unit.sensors.IsAlerted());
			Assert.False(unit.brain.IsPlayerTarget());
			Assert.Same(AbilityModule.dummyModule, unit.abilities[-1]);
			Assert.Same(AbilityModule.dummyModule, unit.abilities[99]);
			Assert.Null(unit.voice.GetDyingSound());
		}

		[Fact]
		public void BackgroundWaitsForLockedModulesAndActivationRestoresTheBody()
		{
			Units.Setup();
			Entity unit = Units.Start(Units.Unit<Entity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Energy, Units.Prefab<EnergyModule>("Energy") } }));
			Module energy = unit.moduleDefs[(int)Entity.ModuleType.Energy].instance;
			// A locked module holds the unit back from going to background: after three frames the
			// body is still active and energy isn't Background.
			energy.ApplyState(ModuleStates.Locked);

			unit.SetEntityActive(false);
			EngineLoop.Run(3);
			Assert.True(unit.body.gameObject.activeSelf);
			Assert.False(energy.HasState(ModuleStates.Background));

			energy.UnApplyState(ModuleStates.Locked);
			// Once unlocked, two frames are enough. The two Background modules are the unit's only
			// built ones, the body and energy.
			EngineLoop.Run(2);
			Assert.False(unit.body.gameObject.activeSelf);
			Assert.Equal(2, unit.GetModulesWithState(ModuleStates.Background).Count);

			// Reactivation shows at once, without running a frame.
			unit.SetEntityActive(true);
			Assert.True(unit.body.gameObject.activeSelf);
			Assert.Empty(unit.GetModulesWithState(ModuleStates.Background));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ACollisionOnARegisteredColliderReachesTheModuleAndCancelsItsSustainedForces()
		{
			Units.Setup();
			Entity unit = Units.Fighter(Vector3.zero);
			Collider hull = unit.body.GetSockets(Socket.InputType.DamageCollider)[0].GetComponent<Collider>();
			Assert.NotNull(unit.GetComponent<EntityOnCollisionEnterHandler>());
			Assert.Null(unit.GetComponent<EntityOnCollisionStayHandler>());

			// A velocity change of 50 is spread over 10 seconds, so after two frames only part of
			// it has been applied.
			unit.mobility.ApplyForce(new Vector3(0f, 0f, 50f), Vector3.zero, ForceMode.VelocityChange, 10f);
			EngineLoop.Run(2);
			Vector3 pushed = unit.mobility.velocity;
			GameObject rock = new GameObject("Rock");
			Collider rockCollider = rock.AddComponent<BoxCollider>();
			// A hand-built collision whose contact is on the hull with a −forward normal. The z
			// velocity then stays at its pushed value, which shows the rest of the sustained force
			// was cancelled.
			unit.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = rockCollider, contacts = new[] { new ContactPoint(Vector3.zero, -Vector3.forward, hull, rockCollider) } });
			EngineLoop.Run(5);

			Assert.True(pushed.z > 0f);
			Assert.Equal(pushed.z, unit.mobility.velocity.z, 3);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void TwoTriggerCollidersInAZoneMakeOneEntryAndTheLastToLeaveEndsIt()
		{
			Units.Setup();
			Entity unit = Units.Fighter(Vector3.zero);
			EntityTriggerCollider[] feelers = new EntityTriggerCollider[2];
			for (int i = 0; i < 2; i++)
			{
				GameObject feeler = new GameObject("Feeler" + i);
				feeler.transform.parent = unit.body.transform;
				feeler.AddComponent<SphereCollider>().isTrigger = true;
				feelers[i] = feeler.AddComponent<EntityTriggerCollider>();
			}
			Collider zoneCollider = Units.Zone("Hazard");
			// The zone has no entity; one step lets it start.
			EngineLoop.Step();

			// Both feelers enter the same zone but count as one entry. It deals Hazard's
			// areaDamage of 5 once: 100 → 95.
			foreach (EntityTriggerCollider feeler in feelers) feeler.SendMessage("OnTriggerEnter", zoneCollider);
			EngineLoop.Run(3);
			Assert.Equal(95f, unit.damage.currentEffectiveHealth);
			// One feeler is still inside, so another 5 lands by just past 1 second: 95 → 90.
			feelers[0].SendMessage("OnTriggerExit", zoneCollider);
			EngineLoop.RunUntil(() => Time.time > 1.1f, 200);
			Assert.Equal(90f, unit.damage.currentEffectiveHealth);
			// The last exit ends the entry, and health stays at 90 through 2.2 seconds.
			feelers[1].SendMessage("OnTriggerExit", zoneCollider);
			EngineLoop.RunUntil(() => Time.time > 2.2f, 200);
			Assert.Equal(90f, unit.damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void AStatModifierListChangesTheTableAndNotifiesOnce()
		{
			Units.Setup();
			Entity unit = Units.Unit<Entity>(Vector3.zero);
			// Added before Start, so the built table already has 100 + 50 = 150.
			unit.AddStatModifier(new EntityStatModifier(EntityStatKeys.MaxHealth, 50f));
			Units.Start(unit);
			int notified = 0;
			unit.onStatTableDidChange += () => notified++;

			// The null entry is skipped: 150 + 10 + 5 = 115. The null list that follows changes
			// nothing and doesn't notify, so the count stays 1.
			unit.AddStatModiferList(new List<EntityStatModifier> { new EntityStatModifier(EntityStatKeys.MaxHealth, 10f), new EntityStatModifier(EntityStatKeys.MaxHealth, 5f), null });
			unit.AddStatModiferList(null);

			Assert.Equal(1, notified);
			Assert.Equal(115f, unit.statTable.GetFloat(EntityStatKeys.MaxHealth));
		}

		[Fact]
		public void AGrabbedUnitIsLighterUntilReleased()
		{
			Units.Setup();
			Entity unit = Units.Fighter(Vector3.zero);
			MobilityModule mobility = (MobilityModule)unit.mobility;
			// A reduction of 0.5 halves baseMass while grabbed, for example m to m × 0.5, and
			// release restores m. A null grabbed object is accepted.
			mobility.grabbedMassReduction = 0.5f;
			float mass = mobility.baseMass;

			unit.GrabObject(null);
			Assert.True(mobility.HasState(ModuleStates.Grabbed));
			Assert.Equal(mass * 0.5f, mobility.baseMass);
			unit.ReleaseObject();
			Assert.False(mobility.HasState(ModuleStates.Grabbed));
			Assert.Equal(mass, mobility.baseMass);

			// A stun that comes and goes while held leaves the drag to come back on release.
			mobility.baseDrag = 2f;
			unit.GrabObject(null);
			// The stun is added and removed entirely inside the grab.
			unit.AddEntityState(ModuleStates.Stunned);
			unit.RemoveEntityState(ModuleStates.Stunned);
			unit.ReleaseObject();
			Assert.Equal(2f, mobility.baseDrag);
		}
		[Fact]
		public void MobilityCapsTheSpeedAndSpreadsASustainedForceOverItsDuration()
		{
			Units.Setup();
			Entity unit = Units.Fighter(Vector3.zero);

			// A speed of 300 along z is capped to a magnitude of 200 after one step.
			unit.mobility.velocity = new Vector3(0f, 0f, 300f);
			EngineLoop.Step();
			Assert.Equal(200f, unit.mobility.velocity.magnitude, 3);

			unit.mobility.velocity = Vector3.zero;
			// A change of 10 spread over 0.05 leaves x at 0.5, that is 10 × 0.05, after ten
			// frames, not the full 10.
			unit.mobility.ApplyForce(new Vector3(10f, 0f, 0f), Vector3.zero, ForceMode.VelocityChange, 0.05f);
			EngineLoop.Run(10);
			Assert.Equal(0.5f, unit.mobility.velocity.x, 3);
			Assert.Empty(EngineLoop.exceptions);
		}
		[Fact]
		public void ASeenTargetHeatsUpThroughCuriosityAndAwarenessToVisible()
		{
			Units.Setup();
			GameObject body = Units.Body();
			Units.Socket(body, "Eye", Socket.InputType.PrimarySensorField).GetComponent<BoxCollider>().enabled = false;
			GameObject sensorsPrefab = Units.Prefab<AISensorsModule>("Sensors");
			sensorsPrefab.GetComponent<AISensorsModule>().heatGainCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			sensorsPrefab.AddComponent<SphereCollider>().isTrigger = true;
			sensorsPrefab.layer = LayerMask.NameToLayer("Ignore Raycast");
			sensorsPrefab.GetComponent<AISensorsModule>().sightMask = ~(1 << sensorsPrefab.layer);
			// Set up like the sensors in Bug, but without a brain or engine.
			sensorsPrefab.AddComponent<TriggerCollisionRootHandler>();
			Entity watcher = Units.Unit<Entity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Sensors, sensorsPrefab } });
			watcher.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			Units.Start(watcher);
			Entity target = Units.Fighter(new Vector3(0f, 0f, 10f));
			GameObject feeler = new GameObject("Feeler");
			feeler.transform.parent = target.body.transform;
			EntityTriggerCollider trigger = feeler.AddComponent<EntityTriggerCollider>();
			AISensorsModule sensors = (AISensorsModule)watcher.sensors;
			// The target must be a faction-1 validTarget before the sensor accepts its entry.
			target.gameObject.AddComponent<CYGameInterface>().Faction = 1;
			CYTagsManager.SetTag(target.gameObject, "validTarget");

			// The entry is reported by hand with the watcher's sensor collider.
			trigger.SendMessage("OnTriggerEnter", sensors.GetComponent<Collider>());
			SightReference seen = sensors.InRangeList[target.gameObject.GetInstanceID()];
			// The entry is checked at once and again by the check loop it starts: 0.5 skips curiosity.
			Assert.Equal(0.5f, seen.curHeat, 3);
			Assert.Equal(VisibilityStates.AwareTriggered, seen.visibilityState);
			EngineLoop.RunUntil(() => seen.curHeat > 0.9f, 60);
			// 0.5 plus two gains of 0.25 reaches 1.0, which is past the 0.9 the loop waits for.
			Assert.Equal(0.5f + 0.25f * 2f, seen.curHeat, 3);
			Assert.Equal(VisibilityStates.VisibleTriggered, seen.visibilityState);
			Assert.True(sensors.HaveObjectsOfInterest);
			Assert.Empty(EngineLoop.exceptions);
		}
		[Fact]
		public void TheSequencerKeepsParametersSetWhileHiddenAndFollowsBodyStates()
		{
			Units.Setup();
			GameObject body = Units.Body();
			GameObject rig = Units.Socket(body, "Rig", Socket.InputType.BodyAnimationSequencer).gameObject;
			rig.AddComponent<Animator>();
			BodyAnimationSequencer rigSequencer = rig.AddComponent<BodyAnimationSequencer>();
			// The arrays are set by hand instead of through Defaults: one bool, one float, and no
			// triggers, ints, states or texture sets.
			rigSequencer.triggerParameters = new string[0];
			rigSequencer.boolParameters = new[] { "HasTarget" };
			rigSequencer.floatParameters = new[] { "Lean" };
			rigSequencer.intParameters = new string[0];
			rigSequencer.states = new BodyAnimationSequencer.SequencerState[0];
			rigSequencer.textureSets = new BodyAnimationSequencer.BodyTextureSet[0];
			Entity unit = Units.Unit<Entity>(Vector3.zero);
			unit.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			Units.Start(unit);
			BodyAnimationSequencer sequencer = unit.body.GetComponentInChildren<BodyAnimationSequencer>();
			Animator animator = sequencer.GetComponent<Animator>();

			unit.SetEntityActive(false);
			EngineLoop.Run(2);
			// Values set while hidden are held and applied one step after reactivation. Unknown
			// isn't a declared parameter, so it never reaches the Animator.
			sequencer.SetBool("HasTarget", true);
			sequencer.SetFloat("Lean", 0.5f);
			sequencer.SetBool("Unknown", true);
			Assert.False(animator.GetBool("HasTarget"));
			unit.SetEntityActive(true);
			EngineLoop.Step();
			Assert.True(animator.GetBool("HasTarget"));
			Assert.Equal(0.5f, animator.GetFloat("Lean"));
			Assert.False(animator.GetBool("Unknown"));

			// Frozen halves the animator speed, and removing it restores 1.
			unit.AddEntityState(ModuleStates.Frozen);
			Assert.Equal(0.5f, animator.speed);
			unit.RemoveEntityState(ModuleStates.Frozen);
			Assert.Equal(1f, animator.speed);
			Assert.Empty(EngineLoop.exceptions);
		}
		[Fact]
		public void AShipThrustsToItsTopSpeedAndTurnsToItsHeading()
		{
			// The stats string adds the engine's acceleration, top and boost speeds and rotation
			// speed to the TestUnit table.
			Units.Setup("\"maxHealth\":100,\"engineAcceleration\":50,\"engineMaxSpeed\":50,\"engineBoostSpeed\":100,\"rotationSpeed\":180");
			Units.CameraRig();
			Entity ship = Units.Unit<Entity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Mobility, Units.Prefab<ShipEngineModule>("Engine") } });
			ship.gameObject.AddComponent<Rigidbody>().useGravity = false;
			Units.Start(ship);
			ShipEngineModule engine = (ShipEngineModule)ship.mobility;

			engine.SetThrustThrottle(1f);
			EngineLoop.Run(30);
			float early = ship.mobility.velocity.z;
			EngineLoop.Run(600);
			Assert.True(early > 0f);
			// The asserted speed range of 15 to 20.5 sits well below engineMaxSpeed of 50.
			Assert.InRange(ship.mobility.velocity.magnitude, 15f, 20.5f);
			Assert.True(ship.transform.position.z > 50f);

			// With a +x heading, the body faces within 5° of it within 120 frames and the velocity
			// follows.
			engine.SetHeading(Vector3.right);
			EngineLoop.Run(120);
			Assert.True(Vector3.Angle(Vector3.right, ship.body.forward) < 5f);
			Assert.True(ship.mobility.velocity.x > 10f);
			Assert.Empty(EngineLoop.exceptions);
		}
		[Fact]
		public void TheCameraFollowsTheRegisteredPlayerShakesAndCorrectsForRotation()
		{
			Units.Setup();
			GameCameraController rig = Units.CameraRig(true);
			// The focuser rig gets one step before the player exists; right after Start the camera
			// is over the player's x and z.
			EngineLoop.Step();
			Entity player = Units.Unit<PlayerEntity>(new Vector3(10f, 0f, 20f), new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Mobility, Units.Prefab<MobilityModule>("Mobility") } });
			player.gameObject.AddComponent<Rigidbody>().useGravity = false;
			Units.Start(player);
			Transform camera = rig.transform;
			Assert.Equal(10f, camera.position.x, 1);
			Assert.Equal(20f, camera.position.z, 1);
			EngineLoop.Run(600);
			Assert.Equal(10f, camera.position.x, 1);
			Assert.InRange(camera.position.y, 60f, 90f);

			player.mobility.velocity = new Vector3(0f, 0f, 10f);
			EngineLoop.Run(240);
			Assert.InRange(camera.position.z, player.transform.position.z - 10f, player.transform.position.z + 10f);

			player.mobility.velocity = Vector3.zero;
			GameObject enemy = new GameObject("Enemy");
			// An enemy 48 to the side, tagged cameraTarget and trackable, is picked up within 10
			// frames. Adding it again leaves the count unchanged, so it isn't listed twice.
			enemy.transform.position = player.transform.position + new Vector3(48f, 0f, 0f);
			CYTagsManager.SetTag(enemy, "cameraTarget");
			enemy.AddComponent<TrackableObject>();
			EngineLoop.Run(10);
			Assert.Contains(enemy, rig.cameraFocuser._trackedObjects);
			int tracked = rig.cameraFocuser._trackedObjects.Count;
			DynamicCameraFocuser.AddCameraObjectTarget(enemy.GetComponent<TrackableObject>());
			Assert.Equal(tracked, rig.cameraFocuser._trackedObjects.Count);

			CameraShakeEvent shake = CameraShakeEvent.NewCameraShakeEvent();
			// A shake of intensity 0.5 produces a latest rumble event on player one starting at
			// 0.325. The shake then ends within 120 frames.
			shake.startingShakeIntensity = 0.5f;
			DynamicCameraFocuser.AddCameraShakeEvent(shake);
			List<ControllerRumbleEvent> rumbles = Singleton<InputManager>.Instance._PlayerInputManagers[(int)PlayerNumber.ONE].rumbleEvents;
			Assert.Equal(0.325f, rumbles[rumbles.Count - 1].startingLargeMotorIntensity, 3);
			EngineLoop.RunUntil(() => !shake.inUse, 120);
			Assert.False(shake.inUse);

			// Layers are keyed by priority, not counted from 0: a target on layer 5 updates like the rest.
			DynamicCameraFocuser.AddAbsolutePointTarget(new AbsolutePointTarget { absolutePoint = player.transform, priorityLayer = 5 });
			EngineLoop.Run(2);

			// With rotation enabled and the camera's up turned to +x, the input (0, 1) corrects to
			// (1, 0).
			rig.cameraFocuser.SetRotationEnabled(true);
			camera.rotation = Quaternion.LookRotation(-Vector3.up, Vector3.right);
			Vector2 heading = DynamicCameraFocuser.CorrectVec2ForRotation(new Vector2(0f, 1f));
			Assert.Equal(1f, heading.x, 3);
			Assert.Equal(0f, heading.y, 3);
			Assert.Empty(EngineLoop.exceptions);
		}
		[Fact]
		public void AHomingBugChasesTheTargetItSees()
		{
			Units.Setup("\"maxHealth\":100,\"engineAcceleration\":50,\"engineMaxSpeed\":50,\"engineBoostSpeed\":100,\"rotationSpeed\":360");
			Units.CameraRig();
			Entity bug = Units.Start(Units.Bug<SimpleHomingBrain>(Vector3.zero));
			// A second bug sleeps until it has something to attack.
			Entity sleeper = Units.Bug<SimpleHomingBrain>(new Vector3(-30f, 0f, 0f));
			// Changing the brain prefab before Start changes the brain that gets built for the
			// sleeper.
			sleeper.moduleDefs[(int)Entity.ModuleType.Brain].prefab.GetComponent<SimpleHomingBrain>()._idleTillAttacking = true;
			Units.Start(sleeper);
			Animator sleeperAnimator = sleeper.body.GetSockets(Socket.InputType.BodyAnimationSequencer)[0].GetComponent<Animator>();
			Entity prey = Units.Fighter(new Vector3(30f, 0f, 30f));
			EngineLoop.Run(5);
			// The sleeper's Awake bool is still false before it has seen anything.
			Assert.False(sleeperAnimator.GetBool("Awake"));

			// Both bugs see the prey. After 180 frames the first bug targets it and is more than
			// 10 closer, and the sleeper is awake.
			Units.Sees(bug, prey);
			Units.Sees(sleeper, prey);
			float start = Vector3.Distance(bug.transform.position, prey.transform.position);
			EngineLoop.Run(180);

			Assert.Same(prey.gameObject, ((SimpleHomingBrain)bug.brain).target.gameObject);
			Assert.True(Vector3.Distance(bug.transform.position, prey.transform.position) < start - 10f);
			Assert.True(sleeperAnimator.GetBool("Awake"));
			Assert.Empty(EngineLoop.exceptions);
		}
		[Fact]
		public void AFlockChasesTogetherWithoutCrowding()
		{
			Units.Setup("\"maxHealth\":100,\"engineAcceleration\":50,\"engineMaxSpeed\":50,\"engineBoostSpeed\":100,\"rotationSpeed\":360");
			Units.CameraRig();
			Transform flock = new GameObject("Flock").transform;
			// Three bugs 1 apart share a Flock parent. Each brain prefab is tuned before Start,
			// because the prefab is what gets built.
			Entity[] bugs = { Units.Bug<HomingFlockBrain>(new Vector3(-1f, 0f, 0f), flock), Units.Bug<HomingFlockBrain>(Vector3.zero, flock), Units.Bug<HomingFlockBrain>(new Vector3(1f, 0f, 0f), flock) };
			foreach (Entity bug in bugs)
			{
				HomingFlockBrain brain = bug.moduleDefs[(int)Entity.ModuleType.Brain].prefab.GetComponent<HomingFlockBrain>();
				brain.minProximityToOthers = 6f;
				brain.maxSeperationInfluence = 1f;
				brain.seperationInfluenceCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
				brain.maxTargetRange = 100f;
				brain.maxTargetHeadingInfluence = 1f;
				brain.maxDistanceFromCenter = 10f;
				Units.Start(bug);
			}
			Entity prey = Units.Fighter(new Vector3(0f, 0f, 40f));
			EngineLoop.Run(5);

			foreach (Entity bug in bugs) Units.Sees(bug, prey);
			EngineLoop.Run(120);

			// All three move past z 5 toward prey at z 40, and the outer two, which started 2
			// apart, end more than 3 apart.
			foreach (Entity bug in bugs) Assert.True(bug.transform.position.z > 5f);
			Assert.True(Vector3.Distance(bugs[0].transform.position, bugs[2].transform.position) > 3f);
			Assert.Empty(EngineLoop.exceptions);
		}
	}
}
