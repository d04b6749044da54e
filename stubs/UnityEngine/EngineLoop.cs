// Stands in for the Unity engine's player loop: runs frames (Start, FixedUpdate with Rigidbody motion, Update,
// coroutines, Invoke, LateUpdate, end-of-frame destroys), which Unity gives no public call for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
			public float repeat;
		}

		internal static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		internal static readonly List<Rigidbody> _bodies = new List<Rigidbody>();
		internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
		static readonly List<Object> _pendingDestroy = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> _timedDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> _methods = new Dictionary<(Type, string, bool), MethodInfo>();

		/// <summary>Set by Application.Quit.</summary>
		public static bool quitRequested;

		/// <summary>Exceptions thrown by game code the loop called (Unity logs them and goes on).</summary>
		public static readonly List<Exception> exceptions = new List<Exception>();

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			Time.BeginFrame();
			Debug.linesThisFrame.Clear();
			if (Time.frameCount == 1)
			{
				SceneManager.RaiseSceneLoaded();
			}
			foreach (MonoBehaviour mb in _behaviours.ToArray())
			{
				if (!mb._started && mb._enabledCalled && !mb._destroyed)
				{
					mb._started = true;
					Call(mb, "Start");
				}
			}
			while (Time._fixedTime + Time.fixedDeltaTime <= Time._time)
			{
				Time._fixedTime += Time.fixedDeltaTime;
				Time._inFixedStep = true;
				SendToStarted("FixedUpdate");
				foreach (Rigidbody body in _bodies.ToArray())
				{
					if (!body._destroyed && body.gameObject.activeInHierarchy)
					{
						body.Simulate(Time.fixedDeltaTime);
					}
				}
				ResumeCoroutines(typeof(WaitForFixedUpdate));
				Time._inFixedStep = false;
			}
			SendToStarted("Update");
			ResumeCoroutines(null);
			foreach (InvokeEntry entry in _invokes.ToArray())
			{
				if (entry.due <= Time.time && _invokes.Contains(entry))
				{
					if (entry.repeat > 0f)
					{
						entry.due += entry.repeat;
					}
					else
					{
						_invokes.Remove(entry);
					}
					Invoke(entry.owner, entry.method, false, null, out bool found);
				}
			}
			SendToStarted("LateUpdate");
			ResumeCoroutines(typeof(WaitForEndOfFrame));
			foreach (KeyValuePair<Object, float> pair in _timedDestroy.ToArray())
			{
				if (pair.Value <= Time.time)
				{
					_timedDestroy.Remove(pair);
					_pendingDestroy.Add(pair.Key);
				}
			}
			while (_pendingDestroy.Count > 0)
			{
				Object o = _pendingDestroy[0];
				_pendingDestroy.RemoveAt(0);
				DestroyNow(o);
			}
			SceneManager.FinishLoad();
			_behaviours.RemoveAll(b => b._destroyed);
			_bodies.RemoveAll(b => b._destroyed);
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				Step();
			}
		}

		/// <summary>Runs frames until <paramref name="done"/> is true (checked before each frame); false if maxFrames ran out first.</summary>
		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done())
				{
					return true;
				}
				Step();
			}
			return done();
		}

		/// <summary>Destroys every object, clears the stand-in's statics and resets Time.</summary>
		public static void Reset()
		{
			foreach (GameObject root in GameObject._roots.ToArray())
			{
				DestroyNow(root);
			}
			GameObject._roots.Clear();
			_behaviours.Clear();
			_bodies.Clear();
			_coroutines.Clear();
			_invokes.Clear();
			_pendingDestroy.Clear();
			_timedDestroy.Clear();
			exceptions.Clear();
			quitRequested = false;
			Time.Reset();
			SceneManager.Reset();
			Resources.Reset();
			Physics.Reset();
			LayerMask.Reset();
		}

		static void SendToStarted(string message)
		{
			foreach (MonoBehaviour mb in _behaviours.ToArray())
			{
				if (mb._started && mb._enabledCalled && !mb._destroyed)
				{
					Call(mb, message);
				}
			}
		}

		static void ResumeCoroutines(Type phase)
		{
			foreach (Coroutine c in _coroutines.ToArray())
			{
				if (c.Ready(phase))
				{
					c.Step();
				}
			}
		}

		internal static void Register(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				_behaviours.Add(mb);
			}
			else if (c is Rigidbody body)
			{
				_bodies.Add(body);
			}
		}

		//	Messages
		/// <summary>The message method: with no parameter, or (withArg) preferably with one.</summary>
		static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			if (!_methods.TryGetValue((type, name, withArg), out MethodInfo found))
			{
				for (int count = withArg ? 1 : 0; found == null && count >= 0; count--)
				{
					for (Type t = type; found == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
					{
						found = Array.Find(t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
							m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == count);
					}
				}
				_methods[(type, name, withArg)] = found;
			}
			return found;
		}

		/// <summary>Calls a message by name, as Unity does; a message that returns IEnumerator runs as a coroutine.</summary>
		internal static bool Call(Object target, string name, bool withArg = false, object arg = null)
		{
			object result = Invoke(target, name, withArg, arg, out bool found);
			if (result is IEnumerator routine && target is MonoBehaviour mb && mb.isActiveAndEnabled)
			{
				mb.StartCoroutine(routine);
			}
			return found;
		}

		internal static object Invoke(Object target, string name, bool withArg, object arg, out bool found)
		{
			MethodInfo m = FindMethod(target.GetType(), name, withArg);
			found = m != null;
			if (m == null)
			{
				return null;
			}
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Report(e);
			}
			return null;
		}

		internal static void Report(Exception e)
		{
			exceptions.Add(e);
			// Unity only logs such exceptions; here each one is also kept in exceptions until
			// Reset.
			Debug.LogException(e);
		}

		/// <summary>Sends a message to every MonoBehaviour of the active objects.</summary>
		internal static void SendToAll(string message)
		{
			foreach (MonoBehaviour mb in _behaviours.ToArray())
			{
				if (!mb._destroyed && mb.gameObject.activeInHierarchy)
				{
					Call(mb, message);
				}
			}
		}

		//	Destroying
		internal static void QueueDestroy(Object obj, float t)
		{
			if (t > 0f)
			{
				_timedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
			}
			else if (!_pendingDestroy.Contains(obj))
			{
				_pendingDestroy.Add(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy)
				{
					// Inactive first, so the tree's behaviours hear OnDisable, as in Unity.
					go._activeSelf = false;
					go.PropagateActive(false);
				}
				var tree = new List<GameObject>();
				CollectTree(go, tree);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g._components.ToArray())
					{
						Unhook(c);
					}
				}
				Transform t = go.transform;
				if (t._parent != null)
				{
					t._parent._children.Remove(t);
				}
				GameObject._roots.Remove(go);
				foreach (GameObject g in tree)
				{
					g._components.ForEach(c => c._destroyed = true);
					g._destroyed = true;
				}
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					mb.Deactivate();
				}
				Unhook(c);
				c._gameObject._components.Remove(c);
				c._destroyed = true;
			}
			else
			{
				// A ScriptableObject or other non-component is only marked destroyed here; Unity
				// also sends it OnDestroy.
				obj._destroyed = true;
			}
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform._children)
			{
				CollectTree(child.gameObject, tree);
			}
		}

		static void Unhook(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				mb.StopAllCoroutines();
				mb.CancelInvoke();
				if (mb._awoken)
				{
					Call(mb, "OnDestroy");
				}
				mb.StopAllCoroutines();
				mb.CancelInvoke();
			}
		}
	}
}
