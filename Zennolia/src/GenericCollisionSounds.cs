using UnityEngine;

/// <summary>
/// The shared collision sounds: a hit plays the soft or the hard sound by how fast the two bodies
/// met.
/// </summary>
public class GenericCollisionSounds : ScriptableObject
{
	public AudioClipReference _softImpact;
	public AudioClipReference _hardImpact;
	public float _hardImpactSpeed = 10f;
	public float _minImpactSpeed = 1f;

	public void PlayCollisionSound(Collision collision, GameObject otherObject, GameObject thisObject)
	{
		float speed = collision.relativeVelocity.magnitude;
		if (speed < _minImpactSpeed)
		{
			return;
		}
		AudioSourceManager.PlayClipAtPoint(speed >= _hardImpactSpeed ? _hardImpact : _softImpact, collision.contacts[0].point);
	}
}
