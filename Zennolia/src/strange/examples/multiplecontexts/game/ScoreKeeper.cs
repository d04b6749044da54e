/*
 * Tracks score and lives for one game; lives start at three, and Reset restores them.
 */
namespace strange.examples.multiplecontexts.game
{
	public class ScoreKeeper : IScore
	{
		const int kStartLives = 3;

		int _lives = kStartLives;

		public int score { get; private set; }

		public int LoseLife()
		{
			// The decrement happens before the return, so the count returned already leaves out
			// the lost life: three lives give 2.
			return --_lives;
		}

		public void Reset()
		{
			score = 0;
			_lives = kStartLives;
		}
	}
}
