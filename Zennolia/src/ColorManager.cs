using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The named colours of unit states (burning, frozen, invincible flashes); white for an unknown
/// name.
/// </summary>
public static class ColorManager
{
	private static Dictionary<string, Color> _stateColors = new Dictionary<string, Color>
	{
		{ "FlamingEnemy", new Color(1f, 0.45f, 0.1f) },
		{ "FlamingEnemyOutline", new Color(1f, 0.8f, 0.2f) },
		{ "FrozenEnemy", new Color(0.5f, 0.8f, 1f) },
		{ "FrozenEnemyOutline", new Color(0.85f, 0.95f, 1f) },
		{ "Invincible", new Color(1f, 1f, 1f) },
		{ "Invincible2", new Color(0.6f, 0.6f, 1f) },
		{ "InvincibleOutline", new Color(1f, 1f, 0.6f) },
		{ "StatusColor", new Color(0f, 0f, 0f, 0f) },
		{ "StatusOutlineColor", new Color(0f, 0f, 0f, 0f) }
	};

	public static Color GetColorForState(string state)
	{
		Color color;
		return _stateColors.TryGetValue(state, out color) ? color : Color.white;
	}
}
