/*
 * Timer styles with explicit values: 0 for Normal and 1 for ExpertSector.
 */
namespace Zennolia
{
	public enum CountdownTimerStyle
	{
		Normal = 0,
		ExpertSector = 1,
	}
}
