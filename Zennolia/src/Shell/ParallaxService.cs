/*
 * Declares the parallax service, adding no members beyond BaseService.
 */
namespace Shell
{
	public class ParallaxService : BaseService, IParallaxService
	{
	}
}
