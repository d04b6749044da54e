public enum PickupType
{
	health
}
