namespace TouchScript
{
	/// <summary>
	/// Debuggable object implement this interface.
	/// </summary>
	public interface IDebuggable
	{
		/// <summary>
		/// Gets or sets the debug mode.
		/// </summary>
		/// <value><c>true</c> if debug mode; otherwise, <c>false</c>.</value>
		bool DebugMode { get; set; }
	}
}
