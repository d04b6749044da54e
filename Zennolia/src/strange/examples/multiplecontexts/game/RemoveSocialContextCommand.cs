/*
 * Fires MainEvent.REMOVE_SOCIAL_CONTEXT through the command's dispatcher with no payload.
 */
using strange.extensions.command.impl;
using strange.examples.multiplecontexts.main;

namespace strange.examples.multiplecontexts.game
{
	public class RemoveSocialContextCommand : EventCommand
	{
		public override void Execute()
		{
			dispatcher.Dispatch(MainEvent.REMOVE_SOCIAL_CONTEXT);
		}
	}
}
