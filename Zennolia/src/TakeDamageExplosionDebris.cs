using UnityEngine;

/// <summary>
/// Marks a piece broken off a body: the body socket it came from.
/// </summary>
public class TakeDamageExplosionDebris : MonoBehaviour
{
	public Socket socket;
}
