using UnityEngine;

/// <summary>
/// Pauses the game by stopping scaled time, and restores the time scale on unpause.
/// </summary>
public class PauseManager : Singleton<PauseManager>
{
	protected float _timeScale = 1f;

	public bool isPaused { get; protected set; }

	public event System.Action<bool> OnPausedEvent;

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
			if (OnPausedEvent != null) OnPausedEvent(true);
		}
	}

	public void TryUnpause()
	{
		if (isPaused)
		{
			isPaused = false;
			Time.timeScale = _timeScale;
			if (OnPausedEvent != null) OnPausedEvent(false);
		}
	}
}
