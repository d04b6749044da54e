// Stands in for StrangeIoC: the injection binder interfaces (strange.extensions.injector.api).
using System;

namespace strange.extensions.injector.api
{
	public interface IInjectionBinder
	{
		IInjector injector { get; }
		IInjectionBinding Bind<T>();
		IInjectionBinding Bind(Type key);
		object GetInstance(Type key);
		object GetInstance(Type key, object name);
		T GetInstance<T>();
		T GetInstance<T>(object name);
		IInjectionBinding GetBinding<T>();
		IInjectionBinding GetBinding<T>(object name);
		IInjectionBinding GetBinding(Type key, object name);
		void Unbind<T>();
		void Unbind<T>(object name);
		void Unbind(Type key, object name = null);
	}

	public interface IInjectionBinding
	{
		Type key { get; }
		object name { get; }
		IInjectionBinding To<T>();
		IInjectionBinding To(Type type);
		IInjectionBinding ToValue(object value);
		IInjectionBinding ToSingleton();
		IInjectionBinding ToName(object name);
		IInjectionBinding ToInject(bool value);
		IInjectionBinding CrossContext();
	}

	public interface IInjector
	{
		object Inject(object target);
	}
}

namespace strange.extensions.injector
{
	/// <summary>
	/// Thrown when an instance is asked for a type and name that nothing is bound to.
	/// </summary>
	public class InjectionException : Exception
	{
		public InjectionException(string message) : base(message)
		{
		}
	}
}
