/*
 * Lets a projectile stick to the first non-projectile its magnet touches. The ObjectMagnet reports
 * contacts through the IMagnetListener methods. On a first real collision the projectile plays its
 * sound and creates any on-stick object. It then drops its Rigidbody, turns off the magnet and
 * parents an anchor to the hit object. Update keeps the projectile on that anchor, and
 * OnPoolEnable and OnPoolDisable restore the Rigidbody, magnet and stuck state for the next life.
 */
using CustomExtensions;
using UnityEngine;

[RequireComponent(typeof(ObjectMagnet))]
public class ProjectileEffectStickToTarget : ProjectileEffect, IMagnetListener
{
    public ObjectMagnet magnetHandler { get; set; }

    public AudioClipReference _stickSound_new;

    /// <summary>
    /// audio clip to play on sticking
    /// </summary>
    public AudioClipCollection _stickSound;

    public GameObject _onStickCreatedObject;
    public ToggleableFloat _setNewObjLifetime;
    public bool _createdObjectIsProjectile;

    public bool _killIfStuckObjectDies;

    public void OnMagnetPickupContact(MagnetCollider magnetCollider, GameObject otherRoot, Collision collisionInfo = null)
    {
        // Only contacts that carry collision data can stick, because the contact point is needed
        // to place the created object.
        if (collisionInfo == null)
            return;

        // Another projectile is never stuck to; the magnet lets go of it instead.
        if (CYTagsManager.CheckTag(otherRoot, "projectile"))
        {
            magnetHandler.ReleaseTarget();
        }
        else if (_stuck == false)
        {
            _stuck = true;

            PlayStickEffects();
            // The first contact point of the collision is used as the place for the created
            // object.
            CreateStickObject(otherRoot.transform, collisionInfo.contacts[0].point);
            // Removing the Rigidbody makes physics stop moving the projectile, so from then on
            // Update alone sets its position.
            Destroy(GetComponent<Rigidbody>());
            magnetHandler.DisableMagnet();
            // The anchor is a child of the hit object, so it moves with it and is destroyed along
            // with it; Update reads that as the stuck object dying.
            _stickyAnchor = new GameObject().transform;
            _stickyAnchor.name = "StickyBombAnchor";
            _stickyAnchor.transform.position = transform.position;
            _stickyAnchor.transform.parent = otherRoot.transform;
        }
    }

    public void OnMagnetActivateContact(MagnetCollider magnetCollider, GameObject otherRoot, Collision collisionInfo = null)
    {
        // The magnet releases the projectile's own parent object, so the projectile does not stick
        // to whoever fired it.
        if (otherRoot == _parentProjectile._parent)
        {
            magnetHandler.ReleaseTarget();
        }
    }

    public void OnMagnetDeactivateContact(GameObject otherRoot)
    {
        magnetHandler.ReleaseTarget();
    }

    private bool _stuck;

    private Transform _stickyAnchor;

    void Update()
    {
        // While stuck, the position is copied from the anchor every frame; only position is
        // followed, not rotation.
        if (_stuck && _stickyAnchor != null)
            transform.position = _stickyAnchor.position;
        else if (_stuck && _stickyAnchor == null && _killIfStuckObjectDies)
        {
            _parentProjectile.KillProjectile(null);
        }
    }

    public override void OnPoolEnable(ProjectileScript parent)
    {
        base.OnPoolEnable(parent);

        // The Rigidbody destroyed on sticking in a previous life is added back here before the
        // magnet is re-enabled.
        if (GetComponent<Rigidbody>() == null)
        {
            gameObject.AddComponent<Rigidbody>();
        }

        magnetHandler.EnableMagnet();
    }

    public override void OnPoolDisable()
    {
        _stuck = false;
        // The anchor lives under the other object, so it is destroyed here along with the stuck
        // flag reset.
        if (_stickyAnchor != null)
        {
            Destroy(_stickyAnchor.gameObject);
        }
    }

    private void PlayStickEffects()
    {
        AudioSourceManager.PlayClipAtPoint(this._stickSound, transform.position);
    }

    private void CreateStickObject(Transform otherRoot, Vector3 collisionPosition)
    {
        if (_onStickCreatedObject != null)
        {
            // The created object is placed at height zero under the contact point and parented to
            // the hit object.
            collisionPosition.y = 0f;
            GameObject _stickyObj = gameObject.InstantiatePooled(_onStickCreatedObject, collisionPosition, transform.rotation);
            _stickyObj.transform.parent = otherRoot;

            if (_createdObjectIsProjectile)
            {
                ProjectileScript _newProjScript = _stickyObj.GetComponent<ProjectileScript>();
                _newProjScript.SetParent(_parentProjectile._parent, null);
            }
            else
            {
                DestroyAfterTime _destroyLifetime = _stickyObj.GetComponent<DestroyAfterTime>();
                // For non-projectile objects, the lifetime override applies only when it is
                // toggled on and the object has a DestroyAfterTime.
                if (_setNewObjLifetime._active && _destroyLifetime != null)
                    _destroyLifetime.lifetime = _setNewObjLifetime._data;
            }
        }
    }
}
