using UnityEngine;

/// <summary>
/// Pauses the game by stopping scaled time, and restores the time scale on unpause.
/// </summary>
public class PauseManager : Singleton<PauseManager>
{
	protected float _timeScale = 1f;

	public bool isPaused { get; protected set; }

	/// <summary>
	/// Does nothing while already paused.
	/// </summary>
	public void TryPause()
	{
		if (!isPaused)
		{
			isPaused = true;
			_timeScale = Time.timeScale;
			Time.timeScale = 0f;
		}
	}

	public void TryUnpause()
	{
		if (isPaused)
		{
			isPaused = false;
			Time.timeScale = _timeScale;
		}
	}
}
