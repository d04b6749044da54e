/*
 * ActivateContact and DeactivateContact take the root objects of contacts. The magnet locks onto
 * the first root and holds it until ReleaseTarget, DisableMagnet or a pool re-enable clears it.
 * While a target is held, FixedUpdate pulls toward it, and solid collisions go to the listener as
 * pickup contacts.
 */
using UnityEngine;
using CustomExtensions;

/// <summary>
/// Pulls its object toward the first thing that enters one of its MagnetColliders, and tells the
/// IMagnetListener beside it about targets and contacts. A magnet starts enabled; a disabled one
/// neither pulls nor tells.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class ObjectMagnet : MonoBehaviour
{
	public float pullAcceleration = 30f;

	private IMagnetListener _listener;

	private bool _enabled = true;

	private GameObject _target;

	public GameObject target
	{
		get { return _target; }
	}

	private void Awake()
	{
		_listener = gameObject.GetInterfaceComponent(typeof(IMagnetListener)) as IMagnetListener;
		if (_listener != null) _listener.magnetHandler = this;
	}

	private void OnPoolEnable()
	{
		_enabled = true;
		_target = null;
	}

	public void EnableMagnet()
	{
		_enabled = true;
	}

	public void DisableMagnet()
	{
		_enabled = false;
		_target = null;
	}

	public void ReleaseTarget()
	{
		_target = null;
	}

	public void ActivateContact(MagnetCollider magnetCollider, GameObject otherRoot)
	{
		// Only a contact made while no target is held becomes the target; the magnet's own object
		// is ignored.
		if (!_enabled || _target || otherRoot == gameObject) return;
		_target = otherRoot;
		if (_listener != null) _listener.OnMagnetActivateContact(magnetCollider, otherRoot);
	}

	public void DeactivateContact(GameObject otherRoot)
	{
		// Leaving the target only tells the listener; the target stays held until ReleaseTarget or
		// DisableMagnet.
		if (!_enabled || otherRoot != _target) return;
		if (_listener != null) _listener.OnMagnetDeactivateContact(otherRoot);
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (!_enabled || _listener == null) return;
		MagnetCollider magnetCollider = collision.contacts.Length > 0 && collision.contacts[0].thisCollider ? collision.contacts[0].thisCollider.GetComponent<MagnetCollider>() : null;
		_listener.OnMagnetPickupContact(magnetCollider, collision.collider.transform.GetRootParent().gameObject, collision);
	}

	private void FixedUpdate()
	{
		if (!_enabled || !_target) return;
		Rigidbody body = GetComponent<Rigidbody>();
		if (!body) return;
		Vector3 toTarget = _target.transform.position - transform.position;
		// Adds pullAcceleration per second toward the target at any distance. At 30 with a 0.02 s
		// step, that is 0.6 units/s each physics step.
		body.velocity += toTarget.normalized * pullAcceleration * Time.fixedDeltaTime;
	}
}
