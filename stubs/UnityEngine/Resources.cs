// Stands in for the Unity engine: Resources (reading the Resources/ folder beside the program), ResourceRequest,
// AsyncOperation, TextAsset and ScriptableObject. A missing asset is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<(string, Type), Object> _loaded = new Dictionary<(string, Type), Object>();
		/// <summary>
		/// Unity also reads .xml, .csv, .html and other text extensions as text assets; here only
		/// these three are found.
		/// </summary>
		static readonly string[] _textExtensions = { ".json", ".txt", ".bytes" };

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		/// <summary>A TextAsset from path.json/.txt/.bytes; a ScriptableObject filled from path.json; otherwise a blank
		/// placeholder of the type (a prefab: an inactive template GameObject named after the path), or null.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (_loaded.TryGetValue((path, systemTypeInstance), out Object asset) && asset != null)
			{
				return asset;
			}
			string file = FindFile(path);
			string name = Path.GetFileName(path);
			Type type = systemTypeInstance;
			if (file != null && type.IsAssignableFrom(typeof(TextAsset)))
			{
				asset = new TextAsset(File.ReadAllBytes(file));
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
			{
				asset = ScriptableObject.Create(type, file != null && file.EndsWith(".json") ? File.ReadAllText(file) : null);
			}
			else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
			{
				GameObject go = new GameObject(name, false);
				go._isTemplate = true;
				go.Attach(new Transform());
				asset = type == typeof(GameObject) ? go : (Object)go.AddComponent(type);
			}
			else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Object) && type != typeof(TextAsset)
				&& !typeof(Component).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				asset = (Object)Activator.CreateInstance(type);
			}
			if (asset != null)
			{
				asset.name = name;
				_loaded[(path, systemTypeInstance)] = asset;
			}
			return asset;
		}

		static string FindFile(string path)
		{
			foreach (string ext in _textExtensions)
			{
				string file = Path.Combine(Root, path + ext);
				if (File.Exists(file))
				{
					return file;
				}
			}
			return null;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

		/// <summary>
		/// Loads at once, so the request is done on return; Unity completes it over later frames.
		/// </summary>
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { asset = Load(path, type) }; }

		public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

		/// <summary>The files of the folder, and of the folders under it, loaded as the type.</summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var found = new List<Object>();
			string dir = Path.Combine(Root, path);
			if (Directory.Exists(dir))
			{
				foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				{
					if (Array.IndexOf(_textExtensions, Path.GetExtension(file)) >= 0)
					{
						string relative = Path.GetRelativePath(Root, file).Replace('\\', '/');
						Object asset = Load(relative.Substring(0, relative.Length - Path.GetExtension(file).Length), systemTypeInstance);
						if (asset != null)
						{
							found.Add(asset);
						}
					}
				}
			}
			return found.ToArray();
		}

		/// <summary>
		/// Frees nothing; Unity unloads assets no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		internal static void Reset()
		{
			foreach (Object asset in _loaded.Values)
			{
				if (asset is GameObject go)
				{
					EngineLoop.DestroyNow(go);
				}
			}
			_loaded.Clear();
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class TextAsset : Object
	{
		readonly byte[] _bytes;

		public TextAsset() : this("") { }

		public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text); }

		internal TextAsset(byte[] bytes) { _bytes = bytes; }

		public string text { get { return new UTF8Encoding(false).GetString(_bytes).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return _bytes; } }

		public override string ToString() { return text; }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type) { return Create(type, null); }

		/// <summary>Creates the object, fills it from JSON when given, then sends Awake and OnEnable as Unity does.</summary>
		internal static ScriptableObject Create(Type type, string json)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			if (json != null)
			{
				JsonUtility.FromJsonOverwrite(json, so);
			}
			EngineLoop.Call(so, "Awake");
			EngineLoop.Call(so, "OnEnable");
			return so;
		}
	}
}
