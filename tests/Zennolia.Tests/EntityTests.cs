using System.Collections.Generic;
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
		private static GameObject _prefabs;

		public static void Setup(string stats = "\"maxHealth\":100")
		{
			EngineLoop.Reset();
			CYTagsManager.Setup(Resources.Load<TextAsset>("CYTags"));
			Singleton<EntityStatManager>.Instance.LoadStatTables(new JSON("{\"TestUnit\":{" + stats + "},\"Hazard\":{\"areaDamage\":5}}"));
			_prefabs = new GameObject("Prefabs");
			_prefabs.SetActive(false);
		}

		public static GameObject Prefab<T>(string name) where T : Component
		{
			GameObject prefab = new GameObject(name);
			prefab.transform.parent = _prefabs.transform;
			prefab.AddComponent<T>();
			return prefab;
		}

		/// <summary>
		/// A socket child of a body prefab, with a box collider.
		/// </summary>
		public static Socket Socket(GameObject body, string name, Socket.InputType type)
		{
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
			GameObject unit = new GameObject(typeof(T).Name);
			unit.SetActive(false);
			unit.transform.position = position;
			T entity = unit.AddComponent<T>();
			entity.DataLookupKey = "TestUnit";
			for (int i = 0; i < entity.moduleDefs.Length; i++) entity.moduleDefs[i] = new Entity.ModuleDefinition();
			entity.moduleDefs[(int)Entity.ModuleType.Body].prefab = Prefab<BodyModule>("Body");
			if (slots != null)
			{
				foreach (KeyValuePair<Entity.ModuleType, GameObject> slot in slots) entity.moduleDefs[(int)slot.Key].prefab = slot.Value;
			}
			return entity;
		}

		public static T Start<T>(T entity) where T : Entity
		{
			entity.gameObject.SetActive(true);
			EngineLoop.Step();
			return entity;
		}

		/// <summary>
		/// A unit with a body (one damage collider socket), a damage module and a mobility module.
		/// </summary>
		public static Entity Fighter(Vector3 position, bool shields = false)
		{
			GameObject body = Prefab<BodyModule>("Body");
			Socket(body, "Hull", global::Socket.InputType.DamageCollider | global::Socket.InputType.Collider).gameObject.AddComponent<DamageCollider>();
			GameObject damage = Prefab<DamageModule>("Damage");
			damage.AddComponent<DamageModuleStatusEffectHandler>();
			if (shields) damage.AddComponent<ShipShields>();
			GameObject mobility = Prefab<MobilityModule>("Mobility");
			Entity entity = Unit<Entity>(position, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Damage, damage }, { Entity.ModuleType.Mobility, mobility } });
			entity.moduleDefs[(int)Entity.ModuleType.Body].prefab = body;
			entity.gameObject.AddComponent<Rigidbody>();
			return Start(entity);
		}

		public static DamageInfo Hit(int id, float value, params DamageTypes[] types)
		{
			DamageInfo damage = DamageInfo.NewObject();
			damage._damageID = id;
			damage._damageValue = value;
			foreach (DamageTypes type in types) damage._damageTypes.Add(type);
			return damage;
		}
	}

	public class EntityTests
	{
		[Fact]
		public void AUnitBuildsItsModulesUnderItselfAndInitializesThem()
		{
			Units.Setup();
			GameObject energy = Units.Prefab<EnergyModule>("Energy");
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
	}
}
