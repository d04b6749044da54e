namespace Zennolia
{
	/// <summary>
	/// State of the curtain doors, the data of ZennoliaEvent.CurtainDidChange after a
	/// ZennoliaViewRequest.CurtainDoorsOpen or CurtainDoorsClose.
	/// </summary>
	public enum CurtainDoorsState
	{
		Closed,
		Opening,
		Open,
		Closing
	}
}
