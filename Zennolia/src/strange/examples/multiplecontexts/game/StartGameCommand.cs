/*
 * Starts the injected game timer when executed; the command does nothing else.
 */
using strange.extensions.command.impl;
using UnityEngine;

namespace strange.examples.multiplecontexts.game
{
	public class StartGameCommand : Command
	{
		[Inject]
		public IGameTimer timer{ get; set;}
		
		// Start the game timer
		public override void Execute()
		{
			timer.Start();
		}
	}
}
