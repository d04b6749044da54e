using Shell;
using UnityEngine;

/// <summary>
/// One instance per manager type. Instance finds the component in the scene (a prefab that
/// ServicesManager.RegisterManager built sets it in Awake), or creates a GameObject named after the
/// type.
/// </summary>
public class Singleton<T> : MonoBehaviour, ISingleton, IDestroyOnLoad where T : Singleton<T>
{
	protected static T _instance;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<T>();
				if (_instance == null)
				{
					_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			return _instance;
		}
	}

	public static bool Exists
	{
		get { return _instance != null; }
	}

	/// <summary>True once an instance has awoken; unlike Instance, asking creates none.</summary>
	public static bool IsInitialized
	{
		get { return _instance != null; }
	}

	public static System.Collections.IEnumerator WaitForInitialized()
	{
		while (!IsInitialized)
		{
			yield return null;
		}
	}

	public virtual bool DestroyOnLoad
	{
		get { return true; }
	}

	protected virtual void Awake()
	{
		if (_instance == null)
		{
			_instance = (T)this;
		}
	}

	protected virtual void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
			ServicesManager.ManagerDestroyed<T>();
		}
	}
}
