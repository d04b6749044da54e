using System.Collections.Generic;
using UnityEngine;

namespace CustomExtensions
{
	/// <summary>
	/// Entities that make up one unit (a ship and the turret entities under it) form an entity list,
	/// gathered from the unit's top transform the first time it is asked for.
	/// </summary>
	public static class EntityGameObjectExtensions
	{
		private static Dictionary<Entity, List<Entity>> _entityLists = new Dictionary<Entity, List<Entity>>();

		/// <summary>
		/// False for null, destroyed and inactive objects.
		/// </summary>
		public static bool IsValid(GameObject gameObject)
		{
			return gameObject != null && gameObject.activeInHierarchy;
		}

		public static List<Entity> GetEntityList(this Entity entity)
		{
			List<Entity> entityList;
			if (!_entityLists.TryGetValue(entity, out entityList))
			{
				entityList = new List<Entity>(entity.transform.root.GetComponentsInChildren<Entity>());
				foreach (Entity member in entityList)
				{
					_entityLists[member] = entityList;
				}
				if (!_entityLists.ContainsKey(entity)) _entityLists[entity] = entityList;
			}
			return entityList;
		}

		public static void RemoveEntityFromEntityList(this Entity entity)
		{
			List<Entity> entityList;
			if (_entityLists.TryGetValue(entity, out entityList))
			{
				entityList.Remove(entity);
				_entityLists.Remove(entity);
			}
		}
	}
}
