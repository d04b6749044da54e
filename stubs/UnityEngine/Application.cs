// Stands in for the Unity engine: Application (a player that is always playing; Quit sets EngineLoop.quitRequested)
// and Cursor (its visibility is held, nothing is drawn).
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

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}
}
