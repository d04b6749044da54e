// Stands in for the Unity engine: Application (a player that is always playing; Quit sets EngineLoop.quitRequested).
namespace UnityEngine
{
	public static class Application
	{
		public static bool isPlaying { get { return true; } }

		public static void Quit()
		{
			EngineLoop.SendToAll("OnApplicationQuit");
			EngineLoop.quitRequested = true;
		}
	}
}
