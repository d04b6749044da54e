// Stands in for the Unity engine: GameObject, its components, activation, tags, layers and the scene's roots.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		/// <summary>The root GameObjects of the scene, in order.</summary>
		internal static readonly List<GameObject> _roots = new List<GameObject>();

		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal string _tag = "Untagged";
		internal bool _isTemplate;
		internal bool _dontDestroyOnLoad;

		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Stores any int, whereas Unity accepts only layers 0 to 31 and reports an error for any
		/// other value.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		/// <summary>
		/// Always gives the active scene, unlike Unity, which gives the scene the object belongs
		/// to, such as the DontDestroyOnLoad scene for objects moved there.
		/// </summary>
		public Scene scene { get { return SceneManager.GetActiveScene(); } }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false)
		{
			Attach(new Transform());
			_roots.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		internal GameObject(string name, bool unused) { _name = name; }

		internal void Attach(Component c)
		{
			c._gameObject = this;
			if (c is Transform t)
			{
				transform = t;
			}
			_components.Add(c);
			EngineLoop.Register(c);
		}

		public string tag
		{
			get { return _tag; }
			// Stores any string, whereas Unity throws a UnityException when the tag is not defined
			// in the project's tag list.
			set { _tag = value; }
		}

		/// <summary>
		/// This is a plain string comparison, while Unity also reports an error when the tag is not
		/// defined in the project.
		/// </summary>
		public bool CompareTag(string tag) { return _tag == tag; }

		//	Activation
		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				Transform p = transform._parent;
				return _activeSelf && !_destroyed && (p == null ? !_isTemplate : p.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
			{
				return;
			}
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy)
			{
				PropagateActive(!was);
			}
		}

		/// <summary>Sends Awake/OnEnable (or OnDisable, stopping coroutines) through this tree once its activeInHierarchy changed.</summary>
		internal void PropagateActive(bool active)
		{
			foreach (Component c in _components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb._destroyed || activeInHierarchy != active)
				{
					continue;
				}
				if (active)
				{
					mb.Activate();
				}
				else
				{
					mb.Deactivate();
				}
			}
			foreach (Transform child in transform._children.ToArray())
			{
				if (child.gameObject._activeSelf && child._parent == transform)
				{
					child.gameObject.PropagateActive(active);
				}
			}
		}

		//	Components
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>
		/// Honours RequireComponent but not DisallowMultipleComponent, so a second copy of such a
		/// type is added here, where Unity refuses it and logs an error.
		/// </summary>
		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (t != null && GetComponent(t) == null)
					{
						AddComponent(t);
					}
				}
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				return componentType.IsInstanceOfType(transform) ? transform : ReplaceTransform(componentType);
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (c is MonoBehaviour mb && activeInHierarchy)
			{
				mb.Activate();
			}
			return c;
		}

		Transform ReplaceTransform(Type type)
		{
			Transform old = transform;
			Transform t = (Transform)Activator.CreateInstance(type, true);
			t._localPosition = old._localPosition;
			t._localRotation = old._localRotation;
			t._localScale = old._localScale;
			t._parent = old._parent;
			t._children.AddRange(old._children);
			foreach (Transform child in t._children)
			{
				child._parent = t;
			}
			if (t._parent != null)
			{
				t._parent._children[t._parent._children.IndexOf(old)] = t;
			}
			t._gameObject = this;
			_components[_components.IndexOf(old)] = t;
			transform = t;
			old._destroyed = true;
			return t;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in _components)
			{
				if (c is T t)
				{
					return t;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in _components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in _components)
			{
				if (c.GetType().Name == type)
				{
					return c;
				}
			}
			return null;
		}

		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			GetComponents(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in _components)
			{
				if (c is T t)
				{
					results.Add(t);
				}
			}
		}

		public Component[] GetComponents(Type type)
		{
			return _components.FindAll(type.IsInstanceOfType).ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			CollectInChildren(list, includeInactive, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component[] all = GetComponentsInChildren(type, includeInactive);
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			CollectInChildren(list, includeInactive, false);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			CollectInChildren(results, includeInactive, false);
		}

		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var list = new List<Component>();
			CollectInChildren(list, includeInactive, false);
			return list.FindAll(type.IsInstanceOfType).ToArray();
		}

		void CollectInChildren<T>(List<T> list, bool includeInactive, bool first)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component c in _components)
			{
				if (c is T t)
				{
					list.Add(t);
					if (first)
					{
						return;
					}
				}
			}
			foreach (Transform child in transform._children)
			{
				child.gameObject.CollectInChildren(list, includeInactive, first);
				if (first && list.Count > 0)
				{
					return;
				}
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t._parent)
			{
				if (t.gameObject.activeInHierarchy)
				{
					T c = t.gameObject.GetComponent<T>();
					if (c != null)
					{
						return c;
					}
				}
			}
			return default(T);
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transform; t != null; t = t._parent)
			{
				Component c = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent(type) : null;
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			var list = new List<T>();
			for (Transform t = transform; t != null; t = t._parent)
			{
				if (includeInactive || t.gameObject.activeInHierarchy)
				{
					list.AddRange(t.gameObject.GetComponents<T>());
				}
			}
			return list.ToArray();
		}

		/// <summary>Adds the objects of this tree (active ones) that are of the type, for FindObjectsOfType.</summary>
		internal void Collect(Type type, List<Object> found)
		{
			if (!activeInHierarchy)
			{
				return;
			}
			if (type.IsInstanceOfType(this))
			{
				found.Add(this);
			}
			foreach (Component c in _components)
			{
				if (type.IsInstanceOfType(c))
				{
					found.Add(c);
				}
			}
			foreach (Transform child in transform._children)
			{
				child.gameObject.Collect(type, found);
			}
		}

		//	Messages
		/// <summary>Marks a message sent with no value: only methods without a parameter receive it, as in Unity.</summary>
		static readonly object NoValue = new object();

		public void SendMessage(string methodName) { SendMessage(methodName, NoValue, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, NoValue, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (!activeInHierarchy)
			{
				return;
			}
			foreach (Component c in _components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb._destroyed)
				{
					received |= EngineLoop.Call(mb, methodName, value != NoValue, value == NoValue ? null : value);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, NoValue, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, NoValue, options); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			// The options argument is ignored, so nothing is reported when no object in the tree
			// receives the message, whereas Unity logs an error under RequireReceiver.
			SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
			foreach (Transform child in transform._children.ToArray())
			{
				child.gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
			}
		}

		//	Finding
		public static GameObject Find(string name)
		{
			foreach (GameObject root in _roots.ToArray())
			{
				if (!root.activeInHierarchy)
				{
					continue;
				}
				if (name.Contains("/"))
				{
					string path = name.TrimStart('/');
					int slash = path.IndexOf('/');
					if (root._name == path.Substring(0, slash))
					{
						Transform t = root.transform.Find(path.Substring(slash + 1));
						if (t != null && t.gameObject.activeInHierarchy)
						{
							return t.gameObject;
						}
					}
				}
				else
				{
					GameObject found = root.FindInTree(go => go._name == name);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var found = new List<Object>();
			foreach (GameObject root in _roots)
			{
				root.Collect(typeof(GameObject), found);
			}
			// Gives an empty array for a tag nobody uses, even an undefined one, whereas Unity
			// throws a UnityException when the tag is not defined.
			return found.ConvertAll(o => (GameObject)o).FindAll(go => go._tag == tag).ToArray();
		}

		GameObject FindInTree(Predicate<GameObject> match)
		{
			if (!activeInHierarchy)
			{
				return null;
			}
			if (match(this))
			{
				return this;
			}
			foreach (Transform child in transform._children)
			{
				GameObject found = child.gameObject.FindInTree(match);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}
}
