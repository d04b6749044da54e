/// <summary>
/// Three ordered levels from Low to High; Low is 0, the default.
/// </summary>
public enum UrgencyEnum
{
	Low,
	Medium,
	High
}
