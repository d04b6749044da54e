/*
 * Declares a data type in Shell with no members yet.
 */
namespace Shell
{
	public class DogfightCrystalData
	{
	}
}
