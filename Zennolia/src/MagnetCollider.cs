using UnityEngine;
using CustomExtensions;

/// <summary>
/// The range trigger of an ObjectMagnet: whatever enters it becomes a target for the magnet.
/// </summary>
[RequireComponent(typeof(Collider))]
public class MagnetCollider : MonoBehaviour
{
	private ObjectMagnet _magnet;

	private void Awake()
	{
		_magnet = GetComponentInParent<ObjectMagnet>();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (_magnet) _magnet.ActivateContact(this, other.transform.GetRootParent().gameObject);
	}

	private void OnTriggerExit(Collider other)
	{
		if (_magnet) _magnet.DeactivateContact(other.transform.GetRootParent().gameObject);
	}
}
