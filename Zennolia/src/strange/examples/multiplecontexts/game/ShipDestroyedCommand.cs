/*
 * Takes a life from the injected score keeper and broadcasts the remaining count with
 * LIVES_CHANGE. It raises GAME_OVER when the count is exactly zero.
 */
using strange.extensions.command.impl;
using UnityEngine;

namespace strange.examples.multiplecontexts.game
{
	public class ShipDestroyedCommand : EventCommand
	{
		[Inject]
		public IScore scoreKeeper { get; set; }

		public override void Execute()
		{
			int currLives = scoreKeeper.LoseLife();
			
			dispatcher.Dispatch(GameEvent.LIVES_CHANGE, currLives);
			
			if(currLives == 0)
			{
				dispatcher.Dispatch(GameEvent.GAME_OVER);
			}
		}
	}
}
