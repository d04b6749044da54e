/*
 * Routes GameObject spawning and removal through the ObjectPool singleton while the game is
 * playing, and falls back to plain Unity Instantiate and Destroy outside play mode. Overloads that
 * take a GameObjectReference first need a successful AssetBundleManager lookup and then pass the
 * reference's contentID to the pool, while overloads that take a GameObject pass a null string
 * instead. During play with no pool instance, the instantiate overloads return null and the
 * destroy overloads do nothing.
 */
using UnityEngine;

namespace CustomExtensions
{
    public static class ObjectPoolExtensions
    {
        #region Instantiate Extensions

        /// <summary>
        /// During play, null comes back either when there is no pool instance or when the asset
        /// lookup for the reference fails, so callers must handle a null result.
        /// </summary>
        public static GameObject InstantiatePooled(this GameObject gameObject, GameObjectReference original)
        {
            // Outside play mode the pool is skipped entirely and an ordinary unpooled copy is
            // made, which is what edit-time callers get.
            if (Application.isPlaying)
            {
                ObjectPool manager = Singleton<ObjectPool>.Instance;

                if (manager != null)
                {
                    if (AssetBundleManager.GetAsset(original))
                    {
                        // The reference's contentID goes to the pool along with the prefab.
                        return manager.Instantiate((GameObject)original, original.contentID, true);
                    }
                    else
                    {
                        return null;
                    }
                }
                else return null;
            }
            else return GameObject.Instantiate((GameObject)original);
        }

        /// <summary>
        /// Same flow as the reference overload but with no asset lookup; the null string means no
        /// content ID is handed to the pool.
        /// </summary>
        public static GameObject InstantiatePooled(this GameObject gameObject, GameObject original)
        {
            if (Application.isPlaying)
            {
                ObjectPool manager = Singleton<ObjectPool>.Instance;

                if (manager != null)
                {
                    return manager.Instantiate(original, (string)null, true);
                }
                else return null;
            }
            else return GameObject.Instantiate(original);
        }

        /// <summary>
        /// Positioned variant of the reference overload; position and rotation are forwarded
        /// unchanged, and it fails with null in the same two cases.
        /// </summary>
        public static GameObject InstantiatePooled(this GameObject gameObject, GameObjectReference original, Vector3 position, Quaternion rotation)
        {
            if (Application.isPlaying)
            {
                ObjectPool manager = Singleton<ObjectPool>.Instance;

                if (manager != null)
                {
                    if (AssetBundleManager.GetAsset(original))
                    {
                        return manager.Instantiate((GameObject)original, position, rotation, original.contentID, true);
                    }
                    else
                    {
                        return null;
                    }
                }
                else return null;
            }
            else return GameObject.Instantiate((GameObject)original, position, rotation);
        }

        /// <summary>
        /// Positioned variant of the plain GameObject overload.
        /// </summary>
        public static GameObject InstantiatePooled(this GameObject gameObject, GameObject original, Vector3 position, Quaternion rotation)
        {
            if (Application.isPlaying)
            {
                ObjectPool manager = Singleton<ObjectPool>.Instance;

                if (manager != null)
                {
                    return manager.Instantiate(original, position, rotation, (string)null, true);
                }
                else return null;
            }
            else return GameObject.Instantiate(original, position, rotation);
        }

        #endregion

        #region Destroy Extensions

        /// <summary>
        /// During play obj is handed back to the pool only when a pool instance exists; without one
        /// the call returns and obj stays alive.
        /// </summary>
        public static void DestroyPooled(this GameObject gameObject, GameObject obj)
        {
            if (Application.isPlaying)
            {
                ObjectPool manager = Singleton<ObjectPool>.Instance;

                if (manager != null)
                {
                    Singleton<ObjectPool>.Instance.Destroy(obj, true);
                }
            }
            else
            {
                GameObject.Destroy(obj);
            }
        }

        /// <summary>
        /// Hands the object itself back to the pool.
        /// </summary>
        public static void DestroyPooled(this GameObject gameObject)
        {
            // The receiver is passed as both arguments, so the object returns itself to the pool.
            DestroyPooled(gameObject, gameObject);
        }

        /// <summary>
        /// The delay is forwarded unchanged to the pool during play or to Unity's timed Destroy
        /// outside play mode.
        /// </summary>
        public static void DestroyPooled(this GameObject gameObject, GameObject obj, float delay)
        {
            if (Application.isPlaying)
            {
                ObjectPool manager = Singleton<ObjectPool>.Instance;

                if (manager != null)
                {
                    Singleton<ObjectPool>.Instance.Destroy(obj, delay);
                }
            }
            else
            {
                GameObject.Destroy(obj, delay);
            }
        }

        #endregion
    }
}
