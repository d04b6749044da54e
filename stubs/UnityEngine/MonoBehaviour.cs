// Stands in for the Unity engine: MonoBehaviour (script messages, coroutines, Invoke) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool _awoken;
		[NonSerialized] internal bool _started;
		[NonSerialized] internal bool _enabledCalled;

		internal void Activate()
		{
			if (!_awoken)
			{
				_awoken = true;
				EngineLoop.Call(this, "Awake");
			}
			if (enabled && !_enabledCalled && !_destroyed && _gameObject.activeInHierarchy)
			{
				_enabledCalled = true;
				EngineLoop.Call(this, "OnEnable");
			}
		}

		internal void Disable()
		{
			if (_enabledCalled)
			{
				_enabledCalled = false;
				EngineLoop.Call(this, "OnDisable");
			}
		}

		internal void Deactivate()
		{
			Disable();
			StopAllCoroutines();
		}

		public static void print(object message) { Debug.Log(message); }

		//	Coroutines
		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, false, null); }

		public Coroutine StartCoroutine(string methodName, object value) { return StartCoroutine(methodName, true, value); }

		Coroutine StartCoroutine(string methodName, bool withArg, object value)
		{
			object routine = EngineLoop.Invoke(this, methodName, withArg, value, out bool found);
			if (!found)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			}
			return routine is IEnumerator e ? StartCoroutine(e, methodName) : null;
		}

		Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (!_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine, methodName);
			EngineLoop._coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine._owner == this)
			{
				routine.Stop();
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in EngineLoop._coroutines.ToArray())
			{
				if (c._owner == this && c._stack.Count > 0 && c._stack.ToArray()[c._stack.Count - 1] == routine)
				{
					c.Stop();
				}
			}
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in EngineLoop._coroutines.ToArray())
			{
				if (c._owner == this && c._methodName == methodName)
				{
					c.Stop();
				}
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in EngineLoop._coroutines.ToArray())
			{
				if (c._owner == this)
				{
					c.Stop();
				}
			}
		}

		//	Invoke
		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineLoop._invokes.Add(new EngineLoop.InvokeEntry { owner = this, method = methodName, due = Time.time + time, repeat = repeatRate });
		}

		public void CancelInvoke() { EngineLoop._invokes.RemoveAll(i => i.owner == this); }

		public void CancelInvoke(string methodName) { EngineLoop._invokes.RemoveAll(i => i.owner == this && i.method == methodName); }

		public bool IsInvoking() { return EngineLoop._invokes.Exists(i => i.owner == this); }

		public bool IsInvoking(string methodName) { return EngineLoop._invokes.Exists(i => i.owner == this && i.method == methodName); }
	}

	/// <summary>A running coroutine: a stack of enumerators (nested IEnumerator yields) and what it waits for.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour _owner;
		internal readonly string _methodName;
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal bool _done;
		internal object _waitFor;
		internal float _resumeAt;
		internal int _stepFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			_owner = owner;
			_methodName = methodName;
			_stack.Push(routine);
		}

		internal void Stop()
		{
			_done = true;
			EngineLoop._coroutines.Remove(this);
		}

		/// <summary>True when the coroutine can go on in the phase named by <paramref name="phase"/> (null: after Update).</summary>
		internal bool Ready(Type phase)
		{
			if (_done || _stepFrame == Time.frameCount && phase == null)
			{
				return false;
			}
			switch (_waitFor)
			{
				case WaitForSeconds w:
					return phase == null && Time.time >= _resumeAt;
				case Coroutine c:
					return phase == null && c._done;
				case WaitForEndOfFrame _:
				case WaitForFixedUpdate _:
					return _waitFor.GetType() == phase;
				default:
					return phase == null;
			}
		}

		/// <summary>Runs the coroutine to its next yield.</summary>
		internal void Step()
		{
			_stepFrame = Time.frameCount;
			_waitFor = null;
			while (!_done)
			{
				IEnumerator top = _stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					EngineLoop.Report(e);
					more = false;
					_stack.Clear();
				}
				if (!more)
				{
					if (_stack.Count > 0)
					{
						_stack.Pop();
					}
					if (_stack.Count == 0)
					{
						Stop();
						foreach (Coroutine waiting in EngineLoop._coroutines.ToArray())
						{
							if (waiting._waitFor == this && waiting._stepFrame != Time.frameCount)
							{
								waiting.Step();
							}
						}
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					_stack.Push(nested);
					continue;
				}
				if (current is Coroutine c && c._done)
				{
					continue;
				}
				_waitFor = current;
				if (current is WaitForSeconds w)
				{
					_resumeAt = Time.time + w._seconds;
				}
				return;
			}
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;

		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>A yield that waits while keepWaiting is true; Unity runs it as a nested enumerator.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		/// <summary>
		/// The wait here is timed from construction and never restarts. Unity's
		/// WaitForSecondsRealtime starts timing when it is first checked and resets once done, so
		/// the same instance can be yielded again. Its waitTime also reports the set duration, not
		/// the time left.
		/// </summary>
		float _until;

		public WaitForSecondsRealtime(float time) { waitTime = time; }

		public float waitTime
		{
			get { return _until - Time.realtimeSinceStartup; }
			set { _until = Time.realtimeSinceStartup + value; }
		}

		public override bool keepWaiting { get { return Time.realtimeSinceStartup < _until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> _predicate;

		public WaitUntil(Func<bool> predicate) { _predicate = predicate; }

		public override bool keepWaiting { get { return !_predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> _predicate;

		public WaitWhile(Func<bool> predicate) { _predicate = predicate; }

		public override bool keepWaiting { get { return _predicate(); } }
	}
}
