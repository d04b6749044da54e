using strange.extensions.command.impl;
using UnityEngine;
using strange.examples.multiplecontexts.main;

namespace strange.examples.multiplecontexts.game
{
	public class GameOverCommand : EventCommand
	{
		[Inject]
		public IScore scoreKeeper { get; set;}

		[Inject]
		public IGameTimer gameTimer{get;set;}

		/// <summary>
		/// The timer stops before the score is sent, so no ticks follow the main context learning
		/// the final score.
		/// </summary>
		public override void Execute()
		{
			//Stop the timer
			gameTimer.Stop();

			//Tell the Main context that Game is Complete
			dispatcher.Dispatch(MainEvent.GAME_COMPLETE, scoreKeeper.score);
		}
	}
}
