using CustomExtensions;
using UnityEngine;

/// <summary>
/// A thrown object (spores): launched with a velocity, it takes effect on the first thing it hits
/// and goes back to the pool after its lifetime.
/// </summary>
public class LaunchedObjectScript : MonoBehaviour
{
	public string _lookupKey;

	public float _lifetime = 5f;

	public float _fadeTime = 0.5f;

	public AudioClipReference _impactSound;

	protected Collider _collider;

	protected Rigidbody _rigidbody;

	protected Entity _triggeringObject;

	private bool _impacted;

	private Vector3 _baseScale;

	protected virtual void Awake()
	{
		_collider = GetComponent<Collider>();
		_rigidbody = GetComponent<Rigidbody>();
		_baseScale = transform.localScale;
	}

	/// <summary>
	/// Sends the object off with the launch velocity; the parent (the launcher) is not hit.
	/// </summary>
	public virtual void Launch(Vector3 launchDir, float growthScale, Entity triggeringObject, GameObject parent)
	{
		_triggeringObject = triggeringObject;
		_impacted = false;
		if (parent && _collider)
		{
			foreach (Collider parentCollider in parent.GetComponentsInChildren<Collider>())
			{
				Physics.IgnoreCollision(_collider, parentCollider);
			}
		}
		_rigidbody.velocity = launchDir;
		Invoke("DestroyAfterTime", _lifetime);
	}

	protected virtual void OnCollisionEnter(Collision collision)
	{
		if (_impacted)
		{
			return;
		}
		_impacted = true;
		ApplyOnImpactEffects(collision.collider, collision.collider.transform.GetRootParent().gameObject);
	}

	protected virtual void ApplyOnImpactEffects(Collider otherObj, GameObject otherObjRoot)
	{
	}

	protected virtual void OnPoolDisable()
	{
		CancelInvoke();
		StopAllCoroutines();
		_impacted = false;
		_triggeringObject = null;
		transform.localScale = _baseScale;
		if (_rigidbody)
		{
			_rigidbody.isKinematic = false;
		}
		if (_collider)
		{
			_collider.enabled = true;
		}
	}

	protected virtual void DestroyAfterTime()
	{
		gameObject.DestroyPooled(gameObject);
	}

	/// <summary>
	/// Shrinks to nothing over the fade time, then goes back to the pool.
	/// </summary>
	protected System.Collections.IEnumerator FadeDeath()
	{
		Vector3 startScale = transform.localScale;
		for (float t = 0f; t < _fadeTime; t += Time.deltaTime)
		{
			transform.localScale = startScale * (1f - t / _fadeTime);
			yield return null;
		}
		gameObject.DestroyPooled(gameObject);
	}
}
