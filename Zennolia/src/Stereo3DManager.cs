/// <summary>
/// Whether the game renders for a stereo (two-eye) display.
/// </summary>
public class Stereo3DManager : Singleton<Stereo3DManager>
{
	public bool stereo3DEnabled;
}
