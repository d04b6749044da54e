using TouchScript.Gestures;

namespace TouchScript
{
	/// <summary>
	/// Implement this interface to trigger some callbacks on gestures.
	/// </summary>
	public interface IGestureDelegate
	{
		/// <summary>
		/// Asks the delegate if the gesture wants to receive touch.
		/// </summary>
		/// <param name="gesture">The gesture.</param>
		/// <param name="touch">The touch.</param>
		/// <returns>true if the gesture should receive touch; otherwise, false.</returns>
		bool ShouldReceiveTouch (Gesture gesture, TouchPoint touch);

		/// <summary>
		/// Asks the delegate if the gesture should begin interaction.
		/// </summary>
		/// <param name="gesture">The gesture.</param>
		/// <returns>true to let the gesture start recognizing; otherwise, false.</returns>
		bool ShouldBegin (Gesture gesture);

		/// <summary>
		/// Asks the delegate if two gestures should be able to recognize simultaneously.
		/// </summary>
		/// <param name="first">The first gesture.</param>
		/// <param name="second">The second gesture.</param>
		/// <returns>true if the two gestures should be able to recognize simultaneously;</returns>
		bool ShouldRecognizeSimultaneously (Gesture first, Gesture second);
	}
}
