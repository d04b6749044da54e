namespace strange.examples.multiplecontexts.game
{
	/// <summary>
	/// The score and lives of one game.
	/// </summary>
	public interface IScore
	{
		int score { get; }

		/// <summary>Takes one life and returns the lives left.</summary>
		int LoseLife();

		/// <summary>Back to no score and full lives, for a new game.</summary>
		void Reset();
	}
}
