/// <summary>
/// Kinds of popup numbers that are not damage.
/// </summary>
public enum PopupNumberTypes
{
	ScrapPickup
}
