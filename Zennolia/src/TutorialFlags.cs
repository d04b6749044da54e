/// <summary>
/// Player flags that tutorials set.
/// </summary>
public static class TutorialFlags
{
	public const string DroidShopUnlocked = "droid-shop-unlocked";
}
