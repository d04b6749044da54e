using UnityEngine;

/// <summary>
/// A colour that runs from the empty colour to the full colour with a percentage (the shield
/// colour from 0 to 100 %).
/// </summary>
[System.Serializable]
public class ColorPercents
{
	public Color emptyColor = Color.red;
	public Color fullColor = Color.cyan;

	private float _percent = 1f;

	public void UpdatePercent(float percent)
	{
		_percent = Mathf.Clamp01(percent);
	}

	public Color GetCurrentColor()
	{
		return Color.Lerp(emptyColor, fullColor, _percent);
	}
}
