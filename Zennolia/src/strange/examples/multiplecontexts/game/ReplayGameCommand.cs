using strange.extensions.command.impl;
using UnityEngine;
using strange.examples.multiplecontexts.main;

namespace strange.examples.multiplecontexts.game
{
	public class ReplayGameCommand : EventCommand
	{
		[Inject]
		public IScore scoreKeeper { get; set;}

		[Inject]
		public IGameTimer gameTimer{get;set;}

		/// <summary>
		/// The score is reset before the restart event, so listeners see 0. The timer starts last,
		/// once the game has restarted.
		/// </summary>
		public override void Execute()
		{
			//Reset the score to 0
			scoreKeeper.Reset();

			//Tell the game to restart itself
			dispatcher.Dispatch(GameEvent.RESTART_GAME);

			//Restart the timer
			gameTimer.Start();
		}
	}
}
