// Stands in for the Unity engine: UnityEngine.Object, the base of every engine object, with Unity's
// "destroyed equals null", Instantiate (cloning a GameObject tree) and Destroy at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int _nextId;

		[NonSerialized] internal int _instanceId = --_nextId;
		[NonSerialized] internal string _name;
		[NonSerialized] internal bool _destroyed;

		public string name
		{
			get { Component c = this as Component; return c != null && c._gameObject != null ? c._gameObject._name : _name; }
			set { Component c = this as Component; if (c != null && c._gameObject != null) c._gameObject._name = value; else _name = value; }
		}

		public int GetInstanceID() { return _instanceId; }

		public override int GetHashCode() { return _instanceId; }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return this == (Object)other;
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		//	Instantiate
		public static Object Instantiate(Object original) { return Clone(original, null, true, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, true, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, false, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

		static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			Component comp = original as Component;
			GameObject src = comp != null ? comp.gameObject : original as GameObject;
			if (src == null)
			{
				// An Object outside any GameObject is copied field by field with MemberwiseClone
				// in this stub, so its arrays, lists and other reference fields stay shared with
				// the original. Unity's Instantiate copies the serialized data, so the copy gets
				// lists and arrays of its own.
				Object copy = (Object)original.MemberwiseClone();
				copy._instanceId = --_nextId;
				copy._name = original._name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(src, null, map);
			foreach (KeyValuePair<object, object> pair in map)
			{
				if (pair.Key is Component)
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			clone._name = src._name + "(Clone)";
			if (!setPose && (parent == null || worldStays))
			{
				position = src.transform.position;
				rotation = src.transform.rotation;
				setPose = true;
			}
			clone.transform.SetParent(parent, false);
			if (setPose)
			{
				clone.transform.position = position;
				clone.transform.rotation = rotation;
			}
			if (clone.activeInHierarchy)
			{
				clone.PropagateActive(true);
			}
			return comp != null ? (Object)map[comp] : clone;
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src._name, false);
			map[src] = go;
			go._activeSelf = src._activeSelf;
			go._tag = src._tag;
			go.layer = src.layer;
			go.isStatic = src.isStatic;
			foreach (Component c in src._components)
			{
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				map[c] = cc;
				go.Attach(cc);
			}
			go.transform._parent = parent;
			if (parent != null)
			{
				parent._children.Add(go.transform);
			}
			foreach (Transform child in src.transform._children)
			{
				CloneTree(child.gameObject, go.transform, map);
			}
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> _copiedFields = new Dictionary<Type, FieldInfo[]>();

		/// <summary>The fields a clone copies: all of an engine type's but [NonSerialized] ones, the serialized ones of the rest.</summary>
		static FieldInfo[] CopiedFields(Type type)
		{
			if (!_copiedFields.TryGetValue(type, out FieldInfo[] fields))
			{
				var list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				{
					bool engine = t.Assembly == typeof(Object).Assembly;
					foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					{
						if (engine ? !f.IsDefined(typeof(NonSerializedAttribute), false) : IsSerialized(f))
						{
							list.Add(f);
						}
					}
				}
				_copiedFields[type] = fields = list.ToArray();
			}
			return fields;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in CopiedFields(to.GetType()))
			{
				f.SetValue(to, CloneValue(f.GetValue(from), map, 0));
			}
		}

		static object CloneValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType)
			{
				return v;
			}
			object mapped;
			if (v is Object)
			{
				return map.TryGetValue(v, out mapped) ? mapped : v;
			}
			Type t = v.GetType();
			if (depth > 10)
			{
				return null;
			}
			if (v is Array a && a.Rank == 1)
			{
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					na.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
				}
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v)
				{
					nl.Add(CloneValue(item, map, depth + 1));
				}
				return nl;
			}
			if (IsSerializableClass(t))
			{
				object n = Activator.CreateInstance(t, true);
				foreach (FieldInfo f in CopiedFields(t))
				{
					f.SetValue(n, CloneValue(f.GetValue(v), map, depth + 1));
				}
				return n;
			}
			return v;
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly
				&& !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		/// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type.</summary>
		internal static bool IsSerialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
				&& IsSerializableType(f.FieldType);
		}

		internal static bool IsSerializableType(Type t)
		{
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializableType(t.GetGenericArguments()[0]);
			}
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| (t.IsValueType && (t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false)))
				|| IsSerializableClass(t);
		}

		//	Destroy
		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (!IsNull(obj))
			{
				EngineLoop.QueueDestroy(obj, t);
			}
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		/// <summary>
		/// allowDestroyingAssets is ignored in this stub. Unity refuses to destroy an asset unless
		/// it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { EngineLoop.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				go.transform.root.gameObject._dontDestroyOnLoad = true;
			}
		}

		//	Find
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject root in GameObject._roots)
			{
				root.Collect(type, found);
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return (Object[])result;
		}
	}
}
