namespace strange.examples.multiplecontexts.main
{
	/// <summary>
	/// Events for the Main context, sent from the Game context.
	/// </summary>
	public enum MainEvent
	{
		REMOVE_SOCIAL_CONTEXT,
		GAME_COMPLETE
	}
}
