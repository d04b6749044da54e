namespace Shell
{
	/// <summary>
	/// The expert level pack now offered.
	/// </summary>
	public class ExpertEpisodeRotation
	{
		public string levelPackId;
	}
}
