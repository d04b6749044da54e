using UnityEngine;

/// <summary>
/// Finds the game camera rig of the scene.
/// </summary>
public static class GameCameraManager
{
	private static GameCameraController _controller;

	public static GameCameraController GetGameCameraController()
	{
		if (!_controller) _controller = Object.FindObjectOfType<GameCameraController>();
		return _controller;
	}
}
