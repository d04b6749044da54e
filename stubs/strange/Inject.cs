// Stands in for StrangeIoC: the [Inject] and [PostConstruct] attributes (global namespace, as in StrangeIoC).
using System;

/// <summary>
/// Marks a settable property to be filled by the injector, by its type and the optional name.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class Inject : Attribute
{
	public Inject()
	{
	}

	public Inject(object n)
	{
		name = n;
	}

	public object name { get; set; }
}

/// <summary>
/// Marks a method that the injector calls once the properties of a new instance are filled.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public class PostConstruct : Attribute
{
}
