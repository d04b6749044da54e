/// <summary>
/// The widgets that a tutorial can point at.
/// </summary>
public enum TutorialTargets
{
	LabExpediteButton,
	FirstCrystalSlot,
	DroidShipButton,
	FighterShipButton,
	DroidPackButton,
	LoadoutItemBuyButton,
}
