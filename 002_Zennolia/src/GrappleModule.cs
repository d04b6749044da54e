/// <summary>
/// A grapple ability; the module it hands a grabbed object to (the other arm) shares its state.
/// </summary>
public class GrappleModule : AbilityModule
{
	public Module _otherModule;

	/// <summary>
	/// The grapple came back empty: the ability ends.
	/// </summary>
	public void GrappleRelease()
	{
		DeactivateAbility();
	}
}
