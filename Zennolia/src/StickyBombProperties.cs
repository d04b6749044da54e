/*
 * Turns a magnet-handled bomb into one that sticks to the first non-projectile it touches. On
 * contact it drops its Rigidbody and disables the magnet. It parents a new anchor object to the
 * contacted root, and Update copies the anchor's position each frame so the bomb rides along. Pool
 * disable unsticks it and destroys the anchor.
 */
using UnityEngine;
using CustomExtensions;

public class StickyBombProperties : BombProperties, IMagnetListener
{
	public bool _sticky = true;

	public AudioClipReference _stickSound_new;

    public AudioClipCollection _stickSound;

    bool _stuck;

    Transform _stickyAnchor;

    public void OnPoolDisable()
    {
	    _stuck = false;

	    if (_stickyAnchor != null)
	    {
		    Destroy(_stickyAnchor.gameObject);
	    }
    }

    void Update()
    {
	    if (_stuck && _stickyAnchor != null)
	    {
		    transform.position = _stickyAnchor.position;
	    }
    }

    protected override void OnTriggerEnter(Collider other)
	{
		//do nothing!
	}

	public void OnMagnetPickupContact(MagnetCollider magnetCollider, GameObject otherRoot, Collision collisionInfo = null)
	{
		// Projectiles never hold the bomb; the magnet target is released instead.
		if (otherRoot.CheckTag("projectile"))
		{
			magnetHandler.ReleaseTarget();
			return;
		}

		if (_sticky && !_stuck)
		{
			_stuck = true;

			PlayStickEffects();

			// Removing the Rigidbody stops physics from pulling the bomb away from the anchor it
			// follows.
			Destroy(GetComponent<Rigidbody>());

			magnetHandler.DisableMagnet();			
			// The anchor becomes a child of the contacted object
			_stickyAnchor = new GameObject().transform;
			_stickyAnchor.name = "StickyBombAnchor";
			_stickyAnchor.transform.position = transform.position;
			_stickyAnchor.transform.parent = otherRoot.transform;
		}

		if (_explodeOnContact && !otherRoot.CheckTag("bomb"))
		{
			StartCoroutine(ExplodeOverMultipleFrames());
		}
	}

	void PlayStickEffects()
	{
		AudioSourceManager.PlayClipAtPoint(_stickSound, transform.position);
	}

	public void OnMagnetActivateContact(MagnetCollider magnetCollider, GameObject otherRoot, Collision collisionInfo = null)
	{
		// Touching the thrower while the magnet activates releases the hold.
		if (otherRoot == _parent)
		{
			magnetHandler.ReleaseTarget();
		}
	}

	public void OnMagnetDeactivateContact(GameObject otherRoot)
	{
		magnetHandler.ReleaseTarget();
	}

	public ObjectMagnet magnetHandler
	{ get; set; }
}
