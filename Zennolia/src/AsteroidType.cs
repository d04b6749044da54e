using UnityEngine;

/// <summary>
/// What kind of rock an asteroid is, as named by its prefab.
/// </summary>
public class AsteroidType : MonoBehaviour
{
	public string asteroidType;
}
