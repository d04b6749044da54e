// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component). SKELETON: to be filled.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null); }
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return default(T); }
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return null; }
	}

	public sealed class Coroutine { }

	public class Transform : Component, IEnumerable
	{
		public Vector3 position { get; set; }
		public Vector3 localPosition { get; set; }
		public Quaternion rotation { get; set; }
		public Transform parent { get; set; }
		public IEnumerator GetEnumerator() { yield break; }
	}

	public sealed class GameObject : Object
	{
		public Transform transform { get; private set; }
		public GameObject() { }
		public GameObject(string name, params Type[] components) { this.name = name; }
		public T AddComponent<T>() where T : Component, new() { return null; }
	}
}
