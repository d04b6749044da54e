/*
 * Removes its own GameObject one second after it starts.
 */
using UnityEngine;

public class DestroyedUnitPositionMarker : MonoBehaviour 
{
	private void Start ()
	{
		Destroy (gameObject, 1.0f);
	}
}
