namespace TouchScript
{
	/// <summary>
	/// Describes public interface of a gesture manager.
	/// </summary>
	public interface IGestureManager
	{
		/// <summary>
		/// Gets or sets the global gesture delegate.
		/// </summary>
		/// <value>The global gesture delegate.</value>
		/// <remarks>Delegate can be used to change how gestures work, get notifications about their state change and decide whether gesture should be able to recognize simultaneously.</remarks>
		IGestureDelegate GlobalGestureDelegate { get; set; }
	}
}
