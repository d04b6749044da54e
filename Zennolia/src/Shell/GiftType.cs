namespace Shell
{
	/// <summary>
	/// Kinds of gift the server hands out through GiftRequest.
	/// </summary>
	public enum GiftType
	{
	}
}
