using UnityEngine;

/// <summary>
/// Shows an inspector button that calls the named method.
/// </summary>
public class InspectorButtonAttribute : PropertyAttribute
{
	public readonly string MethodName;
	public float ButtonWidth = 80;

	public InspectorButtonAttribute(string methodName)
	{
		MethodName = methodName;
	}
}
