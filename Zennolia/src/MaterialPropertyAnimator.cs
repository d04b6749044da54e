using UnityEngine;

/// <summary>
/// Puts a material in one slot of a renderer (the override) and gives it back on reset. The
/// property animators with the same material index animate the material in use.
/// </summary>
public class MaterialPropertyAnimator : MonoBehaviour
{
	public Renderer rendererRef;
	public int materialIndex;

	private Material _originalMaterial;
	private bool _overridden;

	public Material currentMaterial
	{
		get
		{
			if (!rendererRef) return null;
			Material[] materials = rendererRef.sharedMaterials;
			return materialIndex < materials.Length ? materials[materialIndex] : null;
		}
	}

	/// <summary>
	/// Null puts the original material back.
	/// </summary>
	public void SetMaterialOverride(Material material)
	{
		if (!rendererRef) return;
		Material[] materials = rendererRef.sharedMaterials;
		if (materialIndex >= materials.Length) return;
		if (!_overridden)
		{
			_originalMaterial = materials[materialIndex];
			_overridden = true;
		}
		materials[materialIndex] = material != null ? material : _originalMaterial;
		rendererRef.sharedMaterials = materials;
		if (material == null) _overridden = false;
	}

	public void ResetAnimator()
	{
		if (_overridden) SetMaterialOverride(null);
	}

	/// <summary>
	/// The animator of the given material slot on this object, if any.
	/// </summary>
	public static Material GetMaterial(GameObject owner, int materialIndex)
	{
		foreach (MaterialPropertyAnimator animator in owner.GetComponents<MaterialPropertyAnimator>())
		{
			if (animator.materialIndex == materialIndex) return animator.currentMaterial;
		}
		return null;
	}
}
