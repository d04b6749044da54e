using UnityEngine;

/// <summary>
/// Marks the root component of a Valrinix object: what an object is, named in logs.
/// </summary>
public class BaseType : MonoBehaviour
{
}
