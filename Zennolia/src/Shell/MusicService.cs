namespace Shell
{
	/// <summary>
	/// The music environment now playing: the menu, a level's, or none.
	/// </summary>
	public class MusicService : BaseService, IMusicService
	{
		public MusicEnvironment environment { get; protected set; }

		public void Set(MusicEnvironment environment)
		{
			this.environment = environment;
		}
	}
}
