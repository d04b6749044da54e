using UnityEngine;

namespace strange.examples.multiplecontexts.game
{
	/// <summary>
	/// The game's timer: counts the time of the game from Start until Stop. Start is implemented
	/// explicitly so that the engine does not start the timer on the component's first frame.
	/// </summary>
	public class GameLoop : MonoBehaviour, IGameTimer
	{
		bool _running;

		public float elapsed { get; private set; }

		void IGameTimer.Start()
		{
			elapsed = 0f;
			_running = true;
		}

		public void Stop()
		{
			_running = false;
		}

		void Update()
		{
			if (_running)
			{
				elapsed += Time.deltaTime;
			}
		}
	}
}
