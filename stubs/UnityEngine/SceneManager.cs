// Stands in for the Unity engine: UnityEngine.SceneManagement, one scene made of the GameObjects the program creates.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal string _name;

		public string name { get { return _name; } }
		public bool isLoaded { get { return _name != null; } }
		public bool IsValid() { return _name != null; }
		public GameObject[] GetRootGameObjects() { return GameObject._roots.ToArray(); }
	}

	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public static class SceneManager
	{
		static Scene _active = new Scene { _name = "Main" };
		static string _loading;
		static LoadSceneMode _loadingMode;

		/// <summary>Raised by the first frame for the first scene, and at the end of the frame that asked for LoadScene.</summary>
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() { return _active; }

		/// <summary>Loads at the end of the frame: a Single load destroys every root not kept by DontDestroyOnLoad.</summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			_loading = sceneName;
			_loadingMode = mode;
		}

		internal static void RaiseSceneLoaded() { Raise(LoadSceneMode.Single); }

		static void Raise(LoadSceneMode mode)
		{
			if (sceneLoaded == null)
			{
				return;
			}
			foreach (Action<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
			{
				try
				{
					handler(_active, mode);
				}
				catch (Exception e)
				{
					EngineLoop.Report(e);
				}
			}
		}

		internal static void FinishLoad()
		{
			if (_loading == null)
			{
				return;
			}
			if (_loadingMode == LoadSceneMode.Single)
			{
				foreach (GameObject root in GameObject._roots.ToArray())
				{
					if (!root._dontDestroyOnLoad)
					{
						EngineLoop.DestroyNow(root);
					}
				}
				_active = new Scene { _name = _loading };
				Time._levelLoadTime = Time._time;
			}
			_loading = null;
			Raise(_loadingMode);
		}

		internal static void Reset()
		{
			sceneLoaded = null;
			_active = new Scene { _name = "Main" };
			_loading = null;
		}
	}
}
