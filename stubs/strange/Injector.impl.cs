// Stands in for StrangeIoC: the injection binder and the reflection injector (strange.extensions.injector.impl).
using System;
using System.Collections.Generic;
using System.Reflection;
using strange.extensions.injector.api;

namespace strange.extensions.injector.impl
{
	/// <summary>
	/// Holds bindings by type and name. Bindings marked CrossContext live in the binder shared by
	/// all contexts, which lookups fall back to.
	/// </summary>
	public class InjectionBinder : IInjectionBinder
	{
		readonly Dictionary<(Type, object), InjectionBinding> _bindings = new Dictionary<(Type, object), InjectionBinding>();

		public InjectionBinder()
		{
			injector = new Injector(this);
		}

		public IInjector injector { get; private set; }
		public InjectionBinder crossContextBinder { get; set; }

		public IInjectionBinding Bind<T>()
		{
			return Bind(typeof(T));
		}

		public IInjectionBinding Bind(Type key)
		{
			return new InjectionBinding(this, key);
		}

		public object GetInstance(Type key)
		{
			return GetInstance(key, null);
		}

		public object GetInstance(Type key, object name)
		{
			InjectionBinding binding = (InjectionBinding)GetBinding(key, name);
			if (binding == null)
			{
				throw new InjectionException("No binding for " + key + (name == null ? "" : " named " + name));
			}
			return ((Injector)injector).Instantiate(binding);
		}

		public T GetInstance<T>()
		{
			return (T)GetInstance(typeof(T), null);
		}

		public T GetInstance<T>(object name)
		{
			return (T)GetInstance(typeof(T), name);
		}

		public IInjectionBinding GetBinding<T>()
		{
			return GetBinding(typeof(T), null);
		}

		public IInjectionBinding GetBinding<T>(object name)
		{
			return GetBinding(typeof(T), name);
		}

		public IInjectionBinding GetBinding(Type key, object name)
		{
			InjectionBinding binding;
			if (_bindings.TryGetValue((key, name), out binding))
			{
				return binding;
			}
			return crossContextBinder != null && crossContextBinder != this ? crossContextBinder.GetBinding(key, name) : null;
		}

		public void Unbind<T>()
		{
			Unbind(typeof(T), null);
		}

		public void Unbind<T>(object name)
		{
			Unbind(typeof(T), name);
		}

		public void Unbind(Type key, object name = null)
		{
			if (!_bindings.Remove((key, name)) && crossContextBinder != null && crossContextBinder != this)
			{
				crossContextBinder.Unbind(key, name);
			}
		}

		/// <summary>
		/// Files a binding under its current key and name, each time its chain changes it. A binding
		/// that moves away (ToName, CrossContext) gives its old place back to the one it displaced.
		/// </summary>
		internal void Register(InjectionBinding binding)
		{
			InjectionBinder target = binding.isCrossContext && crossContextBinder != null ? crossContextBinder : this;
			(Type, object) slot = (binding.key, binding.name);
			if (binding.registeredIn != null && (binding.registeredIn != target || !Equals(binding.registeredSlot, slot)))
			{
				InjectionBinding current;
				if (binding.registeredIn._bindings.TryGetValue(binding.registeredSlot, out current) && current == binding)
				{
					binding.registeredIn._bindings.Remove(binding.registeredSlot);
					if (binding.displaced != null)
					{
						binding.registeredIn._bindings[binding.registeredSlot] = binding.displaced;
					}
				}
				binding.displaced = null;
			}
			InjectionBinding previous;
			if (target._bindings.TryGetValue(slot, out previous) && previous != binding)
			{
				binding.displaced = previous;
			}
			target._bindings[slot] = binding;
			binding.registeredIn = target;
			binding.registeredSlot = slot;
		}
	}

	public class InjectionBinding : IInjectionBinding
	{
		readonly InjectionBinder _binder;
		internal InjectionBinder registeredIn;
		internal (Type, object) registeredSlot;
		internal InjectionBinding displaced;

		public InjectionBinding(InjectionBinder binder, Type key)
		{
			_binder = binder;
			this.key = key;
		}

		public Type key { get; private set; }
		public object name { get; private set; }
		/// <summary>The type to construct; the key itself when none is given.</summary>
		public Type valueType { get; private set; }
		public object value { get; internal set; }
		public bool isSingleton { get; private set; }
		public bool toInject { get; internal set; } = true;
		public bool isCrossContext { get; private set; }

		public IInjectionBinding To<T>()
		{
			return To(typeof(T));
		}

		public IInjectionBinding To(Type type)
		{
			valueType = type;
			return Resolve();
		}

		public IInjectionBinding ToValue(object value)
		{
			this.value = value;
			return Resolve();
		}

		public IInjectionBinding ToSingleton()
		{
			isSingleton = true;
			return Resolve();
		}

		public IInjectionBinding ToName(object name)
		{
			this.name = name;
			return Resolve();
		}

		public IInjectionBinding ToInject(bool value)
		{
			toInject = value;
			return Resolve();
		}

		public IInjectionBinding CrossContext()
		{
			isCrossContext = true;
			return Resolve();
		}

		IInjectionBinding Resolve()
		{
			_binder.Register(this);
			return this;
		}
	}

	/// <summary>
	/// Fills [Inject] properties by type and name and calls [PostConstruct] methods.
	/// </summary>
	public class Injector : IInjector
	{
		static readonly Dictionary<Type, InjectionPoints> _points = new Dictionary<Type, InjectionPoints>();
		readonly InjectionBinder _binder;

		public Injector(InjectionBinder binder)
		{
			_binder = binder;
		}

		public object Inject(object target)
		{
			return Inject(target, null, null);
		}

		/// <summary>
		/// Injects target; an unnamed property that extraType fits gets extraValue (the event of a
		/// command, the view of a mediator) instead of a binding.
		/// </summary>
		public object Inject(object target, Type extraType, object extraValue)
		{
			InjectionPoints points = GetPoints(target.GetType());
			foreach ((PropertyInfo property, object name) in points.setters)
			{
				object value = extraType != null && name == null && property.PropertyType.IsAssignableFrom(extraType) ? extraValue : GetInstance(property.PropertyType, name, target);
				property.SetValue(target, value);
			}
			foreach (MethodInfo method in points.postConstructors)
			{
				method.Invoke(target, null);
			}
			return target;
		}

		static InjectionPoints GetPoints(Type type)
		{
			lock (_points)
			{
				InjectionPoints points;
				if (!_points.TryGetValue(type, out points))
				{
					points = new InjectionPoints();
					foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
					{
						Inject attribute = (Inject)Attribute.GetCustomAttribute(property, typeof(Inject), true);
						if (attribute != null && property.CanWrite)
						{
							points.setters.Add((property, attribute.name));
						}
					}
					foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
					{
						if (Attribute.IsDefined(method, typeof(PostConstruct), true))
						{
							points.postConstructors.Add(method);
						}
					}
					_points[type] = points;
				}
				return points;
			}
		}

		class InjectionPoints
		{
			public readonly List<(PropertyInfo, object)> setters = new List<(PropertyInfo, object)>();
			public readonly List<MethodInfo> postConstructors = new List<MethodInfo>();
		}

		object GetInstance(Type type, object name, object target)
		{
			try
			{
				return _binder.GetInstance(type, name);
			}
			catch (InjectionException e)
			{
				throw new InjectionException(e.Message + " (injecting " + target.GetType() + ")");
			}
		}

		/// <summary>
		/// The value of a binding: its bound value (injected on first use), else a new instance of
		/// its type, kept when the binding is a singleton.
		/// </summary>
		public object Instantiate(InjectionBinding binding)
		{
			if (binding.value != null)
			{
				if (binding.toInject)
				{
					binding.toInject = false;
					Inject(binding.value);
				}
				return binding.value;
			}
			Type type = binding.valueType ?? binding.key;
			if (type.IsAbstract)
			{
				throw new InjectionException("Cannot construct " + type + " bound to " + binding.key);
			}
			// Only a parameterless constructor is used, so a bound type without one fails here;
			// StrangeIoC can also construct through a constructor whose parameters it fills from
			// bindings, which this stub never does.
			object instance = Activator.CreateInstance(type);
			if (binding.isSingleton)
			{
				binding.value = instance;
				binding.toInject = false;
			}
			return Inject(instance);
		}
	}
}
