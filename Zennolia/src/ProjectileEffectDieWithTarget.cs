/*
 * Ties a projectile's life to a target. SetTarget parents a reusable anchor to the target, and
 * Update keeps the projectile on that anchor and kills it once the anchor is gone. Collision
 * listeners on an entity or a simple collision object kill it on contact. OnPoolDisable detaches
 * the anchor and removes any listeners, so a pooled projectile carries nothing over.
 */
using UnityEngine;
using CustomExtensions;

public class ProjectileEffectDieWithTarget : ProjectileEffect
{
    private Transform _stickyAnchor;
    private bool _targetSet;
    private Entity _ownerEntity;
    private Entity _listenedEntity;
    private SimpleCollisionObject _listenedObject;

    private GameObject _targetObj;
    public GameObject TargetObj
    {
        get
        {
            return _targetObj;
        }
    }

    private int _soundEffectID;

    void Update()
    {
        if (_targetSet)
        {
            // An anchor destroyed along with its target kills the projectile.
            if (_stickyAnchor == null || _stickyAnchor.gameObject.IsValid() == false)
            {
                _parentProjectile.KillProjectile(null);
            }
            else if (_stickyAnchor != null && _stickyAnchor.parent != null)
            {
                transform.position = _stickyAnchor.position;
            }
        }
    }

    public void SetupCollisionListener(Entity ownerEntity, Entity entity)
    {
        // The handler is removed on the first collision with an entity other than the owner, or when pooled.
        entity.damage.OnCollisionEnterEvent += OnCollisionEnterEntity;
        _listenedEntity = entity;
        _ownerEntity = ownerEntity;
    }

    /// <summary>
    /// Objects without a SimpleCollisionObject get no listener.
    /// </summary>
    public void SetupCollisionListener(Entity ownerEntity, GameObject obj)
    {
        SimpleCollisionObject collObj = obj.GetComponent<SimpleCollisionObject>();

        if (collObj != null)
        {
            collObj.OnCollisionEnterEvent += OnCollisionEnterSimpleObject;
            _listenedObject = collObj;
            _ownerEntity = ownerEntity;
        }
    }

    public void SetTarget(GameObject target)
    {
        // The anchor is created once and reused across pool cycles. It starts at the projectile's
        // current position, so the projectile keeps its spot relative to the target.
        if (_stickyAnchor == null)
        {
            _stickyAnchor = new GameObject().transform;
            _stickyAnchor.name = "StickyBombAnchor";
        }
        _stickyAnchor.transform.position = transform.position;
        _stickyAnchor.transform.parent = target.transform;

        _targetObj = target;

        _targetSet = true;
    }

    public void SetSoundEffectID(int id)
    {
        _soundEffectID = id;
    }

    public override void OnPoolDisable()
    {
        // Avoid errant destroyed objects

        if (_stickyAnchor != null)
        {
            // Unparenting means that destroying the old target doesn't also destroy the reused
            // anchor.
            _stickyAnchor.parent = null;
        }

        if (_listenedEntity != null && _listenedEntity.damage != null)
        {
            _listenedEntity.damage.OnCollisionEnterEvent -= OnCollisionEnterEntity;
        }
        _listenedEntity = null;
        if (_listenedObject != null)
        {
            _listenedObject.OnCollisionEnterEvent -= OnCollisionEnterSimpleObject;
        }
        _listenedObject = null;
        _targetSet = false;

        base.OnPoolDisable();
        
    }

    void OnCollisionEnterEntity(Collision collisionInfo, Entity entity)
    {
        // Hits from the owner are ignored; anything else unsubscribes, kills the projectile and
        // stops its sound.
        if (entity != _ownerEntity)
        {
            entity.damage.OnCollisionEnterEvent -= OnCollisionEnterEntity;
            _parentProjectile.KillProjectile(null);

            AudioSourceManager.HaltClip(_soundEffectID);
        }
    }

    void OnCollisionEnterSimpleObject(Collision collisionInfo, SimpleCollisionObject obj)
    {
        obj.OnCollisionEnterEvent -= OnCollisionEnterSimpleObject;
        _parentProjectile.KillProjectile(null);

        AudioSourceManager.HaltClip(_soundEffectID);
    }
}
