/*
 * Names the Game context's events: a restart, a change of lives, and game over.
 */
namespace strange.examples.multiplecontexts.game
{
	public enum GameEvent
	{
		RESTART_GAME,
		LIVES_CHANGE,
		GAME_OVER
	}
}
