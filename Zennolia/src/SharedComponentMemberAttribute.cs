/// <summary>
/// Marks a field that the components linked by [LinkedComponent] share.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property)]
public class SharedComponentMemberAttribute : System.Attribute
{
}
