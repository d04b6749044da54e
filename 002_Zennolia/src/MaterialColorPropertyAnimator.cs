using UnityEngine;

/// <summary>
/// Writes colorVal to a colour property of the renderer's material every frame, so scripts and
/// animations can drive it through the field.
/// </summary>
public class MaterialColorPropertyAnimator : MonoBehaviour
{
	public string propertyName = "_Color";
	public Color colorVal = Color.white;

	void LateUpdate()
	{
		Renderer target = GetComponent<Renderer>();
		if (target != null && target.material != null)
		{
			target.material.SetColor(propertyName, colorVal);
		}
	}
}
