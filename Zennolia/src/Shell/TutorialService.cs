/*
 * Declares no members of its own; it adds nothing to BaseService.
 */
namespace Shell
{
	/// <summary>
	/// Empty body, so every behaviour comes from BaseService alone.
	/// </summary>
	public class TutorialService : BaseService, ITutorialService
	{
	}
}
