/*
 * A timer that callers start and stop; in GameLoop, Start zeroes the elapsed time and counting
 * begins.
 */
namespace strange.examples.multiplecontexts.game
{
	public interface IGameTimer
	{
		void Start();
		void Stop();
	}
}
