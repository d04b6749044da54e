using UnityEngine;

/// <summary>
/// Marks a transform under a body whose children keep their own hierarchy when the body flattens
/// its tree.
/// </summary>
public class TransformHierarchyRoot : MonoBehaviour
{
}
