/*
 * Reuses GameObjects per key: the contentID when one is given, otherwise the prefab. Instantiate
 * pops a pooled instance or creates one and records its key. Destroy uses that record to
 * deactivate the object and push it back, and destroys anything the pool did not create. Pool
 * messages go out by BroadcastMessage only when the caller asks for them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CustomExtensions
{
	/// <summary>
	/// Keeps destroyed instances of a prefab inactive for reuse. Objects coming out get OnPoolEnable,
	/// going back OnPoolDisable, on every component of their hierarchy.
	/// </summary>
	public class ObjectPool : Singleton<ObjectPool>
	{
		private Dictionary<object, Stack<GameObject>> _pools = new Dictionary<object, Stack<GameObject>>();
		private Dictionary<GameObject, object> _poolKeys = new Dictionary<GameObject, object>();

		public GameObject Instantiate(GameObject original, string contentID, bool sendPoolMessages)
		{
			return Instantiate(original, original.transform.position, original.transform.rotation, contentID, sendPoolMessages);
		}

		public GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, string contentID, bool sendPoolMessages)
		{
			object key = contentID != null ? (object)contentID : original;
			Stack<GameObject> pool;
			GameObject instance = null;
			// Pops until a live instance turns up, skipping entries that read as null because they
			// were destroyed while pooled.
			if (_pools.TryGetValue(key, out pool))
			{
				while (pool.Count > 0 && instance == null) instance = pool.Pop();
			}
			if (instance != null)
			{
				// Placed before activation so OnEnable sees the new pose; the parent stays the
				// pool's transform.
				instance.transform.position = position;
				instance.transform.rotation = rotation;
				instance.SetActive(true);
			}
			else
			{
				instance = Object.Instantiate(original, position, rotation);
				instance.SetActive(true);
				_poolKeys[instance] = key;
			}
			if (sendPoolMessages) instance.BroadcastMessage("OnPoolEnable", SendMessageOptions.DontRequireReceiver);
			return instance;
		}

		/// <summary>
		/// An object that did not come from the pool is destroyed.
		/// </summary>
		public void Destroy(GameObject obj, bool sendPoolMessages)
		{
			if (obj == null) return;
			object key;
			if (!_poolKeys.TryGetValue(obj, out key))
			{
				Object.Destroy(obj);
				return;
			}
			// An inactive object is not pushed again, so a second Destroy cannot put it in the
			// stack twice.
			if (!obj.activeSelf) return;
			if (sendPoolMessages) obj.BroadcastMessage("OnPoolDisable", SendMessageOptions.DontRequireReceiver);
			obj.SetActive(false);
			obj.transform.parent = transform;
			Stack<GameObject> pool;
			if (!_pools.TryGetValue(key, out pool))
			{
				pool = new Stack<GameObject>();
				_pools.Add(key, pool);
			}
			pool.Push(obj);
		}

		public void Destroy(GameObject obj, float delay)
		{
			StartCoroutine(DestroyAfter(obj, delay));
		}

		private IEnumerator DestroyAfter(GameObject obj, float delay)
		{
			// Waits in scaled time on this pool's coroutine, then always sends pool messages.
			yield return new WaitForSeconds(delay);
			Destroy(obj, true);
		}
	}
}
