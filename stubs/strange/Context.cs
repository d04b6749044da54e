// Stands in for StrangeIoC: contexts and the context view (strange.extensions.context.api/impl).
using System;
using System.Collections.Generic;
using strange.extensions.command.api;
using strange.extensions.command.impl;
using strange.extensions.context.api;
using strange.extensions.dispatcher.api;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.dispatcher.eventdispatcher.impl;
using strange.extensions.injector.api;
using strange.extensions.injector.impl;
using strange.extensions.mediation.api;
using strange.extensions.mediation.impl;
using UnityEngine;

namespace strange.extensions.context.api
{
	public enum ContextKeys
	{
		CONTEXT,
		CONTEXT_VIEW,
		CONTEXT_DISPATCHER,
		CROSS_CONTEXT_DISPATCHER
	}

	public enum ContextEvent
	{
		START
	}

	[Flags]
	public enum ContextStartupFlags
	{
		AUTOMATIC = 0,
		MANUAL_MAPPING = 1,
		MANUAL_LAUNCH = 2
	}

	public interface IContext
	{
		IContext Start();
		void Launch();
		IContext AddContext(IContext context);
		IContext RemoveContext(IContext context);
		GameObject GetContextView();
		void AddView(object view);
		void RemoveView(object view);
		void OnRemove();
	}
}

namespace strange.extensions.context.impl
{
	/// <summary>
	/// The root GameObject's component that holds its context. Destroying it removes the context.
	/// </summary>
	public class ContextView : MonoBehaviour
	{
		public IContext context { get; set; }

		protected virtual void OnDestroy()
		{
			if (context != null && Context.firstContext != null)
			{
				Context.firstContext.RemoveContext(context);
			}
		}
	}

	/// <summary>
	/// Unless told otherwise by the flags, the constructor maps the bindings (Start) and launches.
	/// The first context made (while its view lives) is firstContext; later ones are added to it.
	/// </summary>
	public class Context : IContext
	{
		public static IContext firstContext;
		public bool autoStartup;

		public Context(MonoBehaviour view, ContextStartupFlags flags)
		{
			if (firstContext == null || firstContext.GetContextView() == null)
			{
				firstContext = this;
			}
			else
			{
				firstContext.AddContext(this);
			}
			contextView = view.gameObject;
			ContextView owner = view as ContextView;
			if (owner != null)
			{
				owner.context = this;
			}
			addCoreComponents();
			autoStartup = (flags & ContextStartupFlags.MANUAL_LAUNCH) == 0;
			if ((flags & ContextStartupFlags.MANUAL_MAPPING) == 0)
			{
				Start();
			}
		}

		public Context(MonoBehaviour view) : this(view, ContextStartupFlags.AUTOMATIC)
		{
		}

		public Context(MonoBehaviour view, bool autoMapping) : this(view, autoMapping ? ContextStartupFlags.MANUAL_MAPPING : ContextStartupFlags.MANUAL_MAPPING | ContextStartupFlags.MANUAL_LAUNCH)
		{
		}

		public GameObject contextView { get; set; }

		protected virtual void addCoreComponents()
		{
		}

		protected virtual void instantiateCoreComponents()
		{
		}

		protected virtual void mapBindings()
		{
		}

		protected virtual void postBindings()
		{
		}

		public virtual IContext Start()
		{
			instantiateCoreComponents();
			mapBindings();
			postBindings();
			if (autoStartup)
			{
				Launch();
			}
			return this;
		}

		public virtual void Launch()
		{
		}

		public virtual IContext AddContext(IContext context)
		{
			return this;
		}

		public virtual IContext RemoveContext(IContext context)
		{
			if (context == firstContext)
			{
				firstContext = null;
			}
			else
			{
				context.OnRemove();
			}
			return this;
		}

		public virtual GameObject GetContextView()
		{
			return contextView;
		}

		public virtual void AddView(object view)
		{
		}

		public virtual void RemoveView(object view)
		{
		}

		public virtual void OnRemove()
		{
		}
	}

	/// <summary>
	/// Events bound here pass from any context's dispatcher to the cross-context dispatcher, and on
	/// to every context. One bridge is shared by all contexts.
	/// </summary>
	public class CrossContextBridge : ITriggerable
	{
		readonly HashSet<object> _keys = new HashSet<object>();
		readonly HashSet<object> _inProgress = new HashSet<object>();

		[Inject(ContextKeys.CROSS_CONTEXT_DISPATCHER)] public IEventDispatcher crossContextDispatcher { get; set; }

		public CrossContextBridge Bind(object key)
		{
			_keys.Add(key);
			return this;
		}

		public void Unbind(object key)
		{
			_keys.Remove(key);
		}

		public bool Trigger(object key, object data)
		{
			if (_keys.Contains(key) && _inProgress.Add(key))
			{
				try
				{
					crossContextDispatcher.Dispatch(key, data);
				}
				finally
				{
					_inProgress.Remove(key);
				}
			}
			return true;
		}
	}

	/// <summary>
	/// A context whose CrossContext bindings, cross-context dispatcher and bridge are shared with the
	/// other contexts under the first.
	/// </summary>
	public class CrossContext : Context
	{
		InjectionBinder _injectionBinder;
		IEventDispatcher _contextDispatcher;

		public CrossContext(MonoBehaviour view) : base(view)
		{
		}

		public CrossContext(MonoBehaviour view, ContextStartupFlags flags) : base(view, flags)
		{
		}

		public CrossContext(MonoBehaviour view, bool autoMapping) : base(view, autoMapping)
		{
		}

		public IInjectionBinder injectionBinder
		{
			get { return _injectionBinder ?? (_injectionBinder = new InjectionBinder()); }
		}

		public IEventDispatcher crossContextDispatcher { get; set; }
		public CrossContextBridge crossContextBridge { get; set; }

		protected override void addCoreComponents()
		{
			base.addCoreComponents();
			InjectionBinder binder = (InjectionBinder)injectionBinder;
			if (binder.crossContextBinder == null)
			{
				binder.crossContextBinder = new InjectionBinder();
			}
			if (firstContext == this)
			{
				injectionBinder.Bind<IEventDispatcher>().To<EventDispatcher>().ToSingleton().ToName(ContextKeys.CROSS_CONTEXT_DISPATCHER).CrossContext();
				injectionBinder.Bind<CrossContextBridge>().ToSingleton().CrossContext();
			}
		}

		protected override void instantiateCoreComponents()
		{
			base.instantiateCoreComponents();
			crossContextBridge = injectionBinder.GetInstance<CrossContextBridge>();
			if (injectionBinder.GetBinding<IEventDispatcher>(ContextKeys.CONTEXT_DISPATCHER) != null)
			{
				_contextDispatcher = injectionBinder.GetInstance<IEventDispatcher>(ContextKeys.CONTEXT_DISPATCHER);
				crossContextDispatcher = injectionBinder.GetInstance<IEventDispatcher>(ContextKeys.CROSS_CONTEXT_DISPATCHER);
				((ITriggerProvider)crossContextDispatcher).AddTriggerable((ITriggerable)_contextDispatcher);
				((ITriggerProvider)_contextDispatcher).AddTriggerable(crossContextBridge);
			}
		}

		public override IContext AddContext(IContext context)
		{
			CrossContext child = context as CrossContext;
			if (child != null)
			{
				((InjectionBinder)child.injectionBinder).crossContextBinder = _injectionBinder.crossContextBinder;
			}
			return this;
		}

		public override void OnRemove()
		{
			if (crossContextDispatcher != null)
			{
				((ITriggerProvider)crossContextDispatcher).RemoveTriggerable((ITriggerable)_contextDispatcher);
			}
		}
	}

	/// <summary>
	/// The context of commands, mediators and one event bus: Launch dispatches ContextEvent.START.
	/// It binds IInjectionBinder, IContext (CONTEXT), GameObject (CONTEXT_VIEW), ICommandBinder,
	/// IEventDispatcher (a new one, and the bus as CONTEXT_DISPATCHER) and IMediationBinder.
	/// </summary>
	public class MVCSContext : CrossContext
	{
		public MVCSContext(MonoBehaviour view) : base(view)
		{
		}

		public MVCSContext(MonoBehaviour view, ContextStartupFlags flags) : base(view, flags)
		{
		}

		public MVCSContext(MonoBehaviour view, bool autoMapping) : base(view, autoMapping)
		{
		}

		public ICommandBinder commandBinder { get; set; }
		public IEventDispatcher dispatcher { get; set; }
		public IMediationBinder mediationBinder { get; set; }

		public override void Launch()
		{
			dispatcher.Dispatch(ContextEvent.START);
		}

		protected override void addCoreComponents()
		{
			base.addCoreComponents();
			injectionBinder.Bind<IInjectionBinder>().ToValue(injectionBinder);
			injectionBinder.Bind<IContext>().ToValue(this).ToName(ContextKeys.CONTEXT);
			// This binds the plain CommandBinder, whereas StrangeIoC's MVCSContext binds an
			// EventCommandBinder here and also binds a sequencer and an implicit binder, which
			// this stub does not have.
			injectionBinder.Bind<ICommandBinder>().To<CommandBinder>().ToSingleton();
			injectionBinder.Bind<IEventDispatcher>().To<EventDispatcher>();
			injectionBinder.Bind<IEventDispatcher>().To<EventDispatcher>().ToSingleton().ToName(ContextKeys.CONTEXT_DISPATCHER);
			injectionBinder.Bind<IMediationBinder>().To<MediationBinder>().ToSingleton();
		}

		protected override void instantiateCoreComponents()
		{
			injectionBinder.Bind<GameObject>().ToValue(contextView).ToName(ContextKeys.CONTEXT_VIEW);
			commandBinder = injectionBinder.GetInstance<ICommandBinder>();
			dispatcher = injectionBinder.GetInstance<IEventDispatcher>(ContextKeys.CONTEXT_DISPATCHER);
			mediationBinder = injectionBinder.GetInstance<IMediationBinder>();
			((ITriggerProvider)dispatcher).AddTriggerable((ITriggerable)commandBinder);
			base.instantiateCoreComponents();
		}

		/// <summary>
		/// Views under the context view that woke before the context existed get their mediators.
		/// </summary>
		protected override void postBindings()
		{
			foreach (View view in contextView.GetComponentsInChildren<View>())
			{
				view.RegisterWithContext(false);
			}
		}

		public override void AddView(object view)
		{
			// This has no fallback for a view that arrives while mediationBinder is still null,
			// whereas StrangeIoC's MVCSContext caches such views and mediates them once its
			// binders exist.
			mediationBinder.Trigger(MediationEvent.AWAKE, (MonoBehaviour)view);
		}

		public override void RemoveView(object view)
		{
			mediationBinder.Trigger(MediationEvent.DESTROYED, (MonoBehaviour)view);
		}
	}
}
