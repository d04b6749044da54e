/*
 * An empty service; BaseService's default start finishes after one frame.
 */
namespace Shell
{
	public class CameraShakeService : BaseService, ICameraShakeService
	{
	}
}
