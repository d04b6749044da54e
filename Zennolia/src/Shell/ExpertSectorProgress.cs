namespace Shell
{
	/// <summary>
	/// The player's progress through one sector of an expert level pack.
	/// </summary>
	public class ExpertSectorProgress
	{
		public string sector;
	}
}
