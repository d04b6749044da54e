/*
 * An empty service; BaseService reports full progress one frame later.
 */
namespace Shell
{
	public class AudioListenerService : BaseService, IAudioListenerService
	{
	}
}
