// Stands in for StrangeIoC: views, mediators and the mediation binder (strange.extensions.mediation.api/impl).
using System;
using System.Collections.Generic;
using strange.extensions.context.api;
using strange.extensions.context.impl;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.injector.api;
using strange.extensions.injector.impl;
using strange.extensions.mediation.api;
using UnityEngine;

namespace strange.extensions.mediation.api
{
	public enum MediationEvent
	{
		AWAKE,
		DESTROYED
	}

	public interface IMediationBinder
	{
		IMediationBinding Bind<T>();
		void Unbind<T>();
		void Trigger(MediationEvent evt, MonoBehaviour view);
	}

	public interface IMediationBinding
	{
		IMediationBinding To<T>();
		IMediationBinding To(Type mediator);
	}
}

namespace strange.extensions.mediation.impl
{
	/// <summary>
	/// A MonoBehaviour that registers with the context of the nearest ContextView above it (on
	/// Awake, or on Start if that context did not exist yet, falling back to the first context) and
	/// unregisters on OnDestroy.
	/// </summary>
	public class View : MonoBehaviour
	{
		IContext _context;

		protected virtual void Awake()
		{
			RegisterWithContext(false);
		}

		protected virtual void Start()
		{
			RegisterWithContext(true);
		}

		protected virtual void OnDestroy()
		{
			if (_context != null)
			{
				IContext context = _context;
				_context = null;
				context.RemoveView(this);
			}
		}

		internal void RegisterWithContext(bool finalTry)
		{
			if (_context != null)
			{
				return;
			}
			IContext context = null;
			for (Transform t = transform; t != null && context == null; t = t.parent)
			{
				ContextView contextView = t.GetComponent<ContextView>();
				context = contextView != null ? contextView.context : null;
			}
			if (context == null && finalTry)
			{
				context = Context.firstContext;
				if (context == null)
				{
					throw new InvalidOperationException("A view was added with no context: " + name);
				}
			}
			if (context != null)
			{
				_context = context;
				context.AddView(this);
			}
		}
	}

	public class Mediator : MonoBehaviour
	{
		/// <summary>Called before injection.</summary>
		public virtual void PreRegister()
		{
		}

		/// <summary>Called once the mediator is injected, its view among the rest.</summary>
		public virtual void OnRegister()
		{
		}

		/// <summary>Called when its view is destroyed.</summary>
		public virtual void OnRemove()
		{
		}
	}

	public class EventMediator : Mediator
	{
		[Inject(ContextKeys.CONTEXT_DISPATCHER)] public IEventDispatcher dispatcher { get; set; }
	}

	public class MediationBinding : IMediationBinding
	{
		public List<Type> mediators { get; } = new List<Type>();

		public IMediationBinding To<T>()
		{
			return To(typeof(T));
		}

		public IMediationBinding To(Type mediator)
		{
			mediators.Add(mediator);
			return this;
		}
	}

	/// <summary>
	/// When a view registers, injects it, then adds each mediator bound to its type to its
	/// GameObject, injects the mediator (a property of the view's type gets the view) and calls
	/// OnRegister. When the view is destroyed, calls OnRemove on them.
	/// </summary>
	public class MediationBinder : IMediationBinder
	{
		readonly Dictionary<Type, MediationBinding> _bindings = new Dictionary<Type, MediationBinding>();

		[Inject] public IInjectionBinder injectionBinder { get; set; }

		public IMediationBinding Bind<T>()
		{
			MediationBinding binding = new MediationBinding();
			_bindings[typeof(T)] = binding;
			return binding;
		}

		public void Unbind<T>()
		{
			_bindings.Remove(typeof(T));
		}

		public void Trigger(MediationEvent evt, MonoBehaviour view)
		{
			Injector injector = (Injector)injectionBinder.injector;
			if (evt == MediationEvent.AWAKE)
			{
				injector.Inject(view);
			}
			MediationBinding binding;
			if (!_bindings.TryGetValue(view.GetType(), out binding))
			{
				return;
			}
			foreach (Type type in binding.mediators)
			{
				if (evt == MediationEvent.AWAKE)
				{
					Mediator mediator = (Mediator)view.gameObject.AddComponent(type);
					mediator.PreRegister();
					injector.Inject(mediator, view.GetType(), view);
					mediator.OnRegister();
				}
				else
				{
					Mediator mediator = view.GetComponent(type) as Mediator;
					if (mediator != null)
					{
						mediator.OnRemove();
					}
				}
			}
		}
	}
}
