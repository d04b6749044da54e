using UnityEngine;

/// <summary>
/// Eases a renderer's colour property toward colorAnimationTarget each update.
/// </summary>
public class MaterialColorAnimatorHelper : MonoBehaviour
{
	public Renderer rendererRef;

	public string propertyName = "_Color";

	public Color colorAnimationTarget = Color.white;

	/// <summary>
	/// Fraction of the remaining difference covered per second.
	/// </summary>
	public float animationSpeed = 4f;

	private void Update()
	{
		UpdateManaged();
	}

	public void UpdateManaged()
	{
		if (!rendererRef)
		{
			rendererRef = GetComponent<Renderer>();
			if (!rendererRef)
			{
				return;
			}
		}
		Material material = rendererRef.material;
		material.SetColor(propertyName, Color.Lerp(material.GetColor(propertyName), colorAnimationTarget, Mathf.Clamp01(animationSpeed * Time.deltaTime)));
	}
}
