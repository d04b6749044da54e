using UnityEngine;

/// <summary>
/// Tells objects destroyed at shutdown that the application is quitting, so they skip their
/// cleanup. The first question creates it.
/// </summary>
public class ApplicationStatusManager : Singleton<ApplicationStatusManager>
{
	private static bool _applicationHasQuit;

	public static bool ApplicationHasQuit
	{
		get
		{
			if (!_applicationHasQuit && !Exists)
			{
				// Created on the first question, so it is there to hear the application quit.
				ApplicationStatusManager manager = Instance;
			}
			return _applicationHasQuit;
		}
	}

	private void OnApplicationQuit()
	{
		_applicationHasQuit = true;
	}
}
