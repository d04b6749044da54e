/*
 * Data class that declares no members of its own.
 */
namespace Shell
{
	public class LabDroidData
	{
	}
}
