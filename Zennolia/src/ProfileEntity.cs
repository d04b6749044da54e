/// <summary>
/// An entity shown in the menus (the hangar), built in one of several variants.
/// </summary>
public class ProfileEntity : Entity
{
	public int selectedSubEntityIndex;
}
