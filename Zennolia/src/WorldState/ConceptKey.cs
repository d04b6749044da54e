namespace WorldState
{
	/// <summary>
	/// Names what a line of dialogue is about. none is 0, the default for an unset field.
	/// </summary>
	public enum ConceptKey
	{
		none,
		ObjectiveSpotted
	}
}
