/// <summary>
/// Names the component type a module is linked to in the editor.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class)]
public class LinkedComponentAttribute : System.Attribute
{
	public System.Type linkedType;

	public LinkedComponentAttribute(System.Type linkedType)
	{
		this.linkedType = linkedType;
	}
}
