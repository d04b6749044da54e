/*
 * A damage collider with its own health pool that breaks off as a physics debris piece once that
 * pool is emptied. DealDamage subtracts incoming damage from _currHealth, then either shows a
 * popup or calls BreakoffPiece, and zeroes the damage value before handing the DamageInfo to the
 * base collider. BreakoffPiece and PrepareForEnemyShipDeath both set _dead, instantly kill child
 * entities, unregister the collider from the body and destroy this component. BreakoffPiece also
 * spawns debris, sound and smoke. While _dead is set, every damage query returns false.
 */
using CustomExtensions;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class DestructibleDamageCollider : DamageCollider
{
    public bool invincible;
    public float maxHealth;
    public Animation damageAnim;
    public float _breakForceScalar = 1000f;
    public float _breakForceScalarIfUp = 8f;
    public GameObject _breakoffParentPrefab;
    public GameObject _breakoffSoundObj;
    public GameObject _breakwayPieceSmokeEffect;
    public GameObject _debrisExplodePrefab;
    public GameObject _subExplosionEffect;
    public AnimationCurve _breakoffRandomCurve;
    public AnimationCurve _breakForceYCurve; // Value between 0 and 1. Scales force applied on whether breaking piece goes below 1, equal to 1, or above 1. At 1, force applied with be pure lateral. At .5, force applied is same magnitude between lateral and downward.
    public AnimationCurve _debrisLifeCurve;
    public AudioClipReference _mediumExplosionSound;

    /// <summary>
    /// Set to maxHealth in Start and by SetHealth. It can go negative, because DealDamage subtracts
    /// without clamping.
    /// </summary>
    protected float _currHealth;
    /// <summary>
    /// Never cleared once set. After that, DealDamage refuses damage and recycles the DamageInfo
    /// when recycleIfInvalid is true.
    /// </summary>
    protected bool _dead;
    /// <summary>
    /// Lifetime passed to the debris script's InitializeDebris.
    /// </summary>
    private float _maxDebrisLife = 3f;


    protected override void Start()
    {
        base.Start();
        _currHealth = maxHealth;
    }

    /// <summary>
    /// Resets current health to the new maximum as well, so it also heals any damage already taken.
    /// </summary>
    public void SetHealth(float health)
    {
        maxHealth = health;
        _currHealth = maxHealth;
    }

    /// <summary>
    /// Invincible colliders still forward the DamageInfo, with its value zeroed. Example: with
    /// maxHealth 100 and _currHealth 30, a hit of 50 leaves -20, so the value is zeroed, the base
    /// call runs and BreakoffPiece(1) fires. A hit of 10 instead leaves 20, and the popup shows 10
    /// with a fill of 0.2. Negative damage raises _currHealth and skips the popup branch.
    /// </summary>
    public override bool DealDamage(DamageInfo damage, bool recycleIfInvalid = true)
    {
        if (damage == null)
            return false;

        if (_dead)
        {
            if (recycleIfInvalid)
                damage.Recycle();
            return false;
        }

        if (!invincible)
            _currHealth -= damage._damageValue;

        if (!invincible && damage._damageValue > 0f)
        {
            if (_currHealth <= 0f)
            {
                // The value is zeroed before the base call, and the base result is returned after
                // the piece breaks off.
                damage._damageValue = 0f;
                bool result = base.DealDamage(damage, recycleIfInvalid);

                BreakoffPiece(1f);

                return result;
            }
            else
            {
                // The popup fill is current health over max health, clamped to the range 0 to 1.
                Singleton<PopupNumbersManager>.Instance.CreateDamageNumber(gameObject, Mathf.Max(damage._damageValue, 0f), DamageNumberTypes.Health, damage._incomingDamageDirection, false, Mathf.Clamp01(_currHealth / maxHealth));

                if (damageAnim)
                    damageAnim.Play();
            }
        }

        damage._damageValue = 0f;

        return base.DealDamage(damage, recycleIfInvalid);
    }

    public override bool CanReceiveDamage(Vector3 damageDirection)
    {
        if (_dead)
            return false;
        return base.CanReceiveDamage(damageDirection);
    }

    public override bool CanTakeDamage(HashSet<DamageTypes> damageTypes = null)
    {
        if (_dead)
            return false;
        return base.CanTakeDamage(damageTypes);
    }

    /// <summary>
    /// Marks the collider dead first, so any damage arriving during the break is refused.
    /// </summary>
    public void BreakoffPiece(float breakMagnitude)
    {
        _dead = true;
        TakeDamageExplosionDebris explosionDebris = gameObject.EnsureComponent<TakeDamageExplosionDebris>();

        explosionDebris.socket = socket;

        // Takes a snapshot of the children first. Destructible children then break off with the
        // same magnitude, and each child entity gets an instant-kill DamageInfo tagged with this
        // object's instance ID.
        ReusableContainer<List<Transform>, Transform> childrenTransforms = ReusableContainer<List<Transform>, Transform>.NewObject();
        for (int i = 0; i < transform.childCount; ++i)
            childrenTransforms.Add(transform.GetChild(i));

        for (int childIndex = 0; childIndex < childrenTransforms.Count; ++childIndex)
        {
            Transform currChild = childrenTransforms.container[childIndex];

            DestructibleDamageCollider destructibleChild = currChild.GetComponent<DestructibleDamageCollider>();
            if (destructibleChild)
                destructibleChild.BreakoffPiece(breakMagnitude);

            Entity childEntity = currChild.GetComponent<Entity>();
            if (childEntity)
            {
                DamageInfo damage = ReusableObjectBase<DamageInfo>.NewObject();
                damage._killInstantly = true;
                damage._damageID = gameObject.GetInstanceID();
                childEntity.damage.DealDamage(damage);
            }
        }

        childrenTransforms.Recycle();

        GameObject parent = gameObject;
        socket.bodyModule.entity.UnregisterCollider(parent.GetComponent<Collider>(), socket.bodyModule.entity.damage as DamageModule);
        GameObject breakwav = parent.InstantiatePooled(_breakoffParentPrefab, parent.transform.position, parent.transform.rotation);
        // The debris inherits the root rigidbody's velocity, or starts at rest if the root has no
        // rigidbody.
        breakwav.GetComponent<Rigidbody>().velocity = transform.GetRootParent().GetComponent<Rigidbody>() ? transform.GetRootParent().GetComponent<Rigidbody>().velocity : Vector3.zero;
        var breakoffScript = breakwav.GetComponent<ExplosionDebrisScript>();
        breakoffScript.InitializeDebris(_maxDebrisLife, Random.Range(10, 15f), parent.transform, _debrisExplodePrefab);

        // The sound object spawns at this piece's x and z, with y set to the negated camera
        // height, and then follows the debris without rotating.
        var viewingPlane = new Vector3(parent.transform.position.x, -Singleton<MainCameraManager>.Instance.mainCamera.transform.position.y, parent.transform.position.z);
        var soundObj = parent.InstantiatePooled(_breakoffSoundObj, viewingPlane, Quaternion.identity);
        soundObj.GetComponent<MountWithoutRotationScript>().SetParent(breakwav.transform);
        breakoffScript.AttachEffectPiece(soundObj.transform);

        
        // The horizontal direction points away from the body, and its Y is replaced by a curve
        // sample of a random value. The vector is normalized later, so Y is weighed against the
        // horizontal distance.
        var forceDir = parent.transform.position - socket.bodyModule.position;
        var forceYFactor = _breakForceYCurve.Evaluate(Random.value);
        forceDir.y = forceYFactor;

        // With zero magnitude or a zero vertical factor, the debris is locked in Y. Otherwise it
        // may rise: its magnitude is scaled by _breakForceScalarIfUp, it gets ten more seconds of
        // life and its colliders are disabled.
        if (Mathf.Approximately(breakMagnitude, 0f) || Mathf.Approximately(forceYFactor, 0f))
        {
            breakwav.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionY;
        }
        else
        {
            breakwav.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
            breakMagnitude *= _breakForceScalarIfUp;
            breakwav.GetComponent<ExplosionDebrisScript>().AddRemainingLife(10f);
            foreach (var col in breakwav.GetComponentsInChildren<Collider>())
                col.enabled = false;
        }
        // Acceleration is the normalized direction times breakMagnitude times _breakForceScalar.
        // With the default scalars, a piece that lifts gets 1 × 8 × 1000 = 8000.
        breakwav.GetComponent<Rigidbody>().AddForceAtPosition(forceDir.normalized * breakMagnitude * _breakForceScalar, transform.position, ForceMode.Acceleration);

        // smoke
        if (_breakwayPieceSmokeEffect != null)
        {
            GameObject smokeEffect = parent.InstantiatePooled(_breakwayPieceSmokeEffect, parent.transform.position, Quaternion.Euler(parent.transform.right));
            breakoffScript.AttachEffectPiece(smokeEffect.transform, true);
        }

        AudioSourceManager.PlayClipAtPoint(_mediumExplosionSound, parent.transform.position);
        socket.Unregister();
        // Only this component is destroyed; the GameObject stays.
        Destroy(this);
    }

    /// <summary>
    /// Performs the same kill and unregister steps as BreakoffPiece, but spawns no debris or
    /// effects and unparents child entities. A second call does nothing.
    /// </summary>
    public void PrepareForEnemyShipDeath()
    {
        if (!_dead)
        {
            _dead = true;

            ReusableContainer<List<Transform>, Transform> childrenTransforms = ReusableContainer<List<Transform>, Transform>.NewObject();
            for (int i = 0; i < transform.childCount; ++i)
                childrenTransforms.Add(transform.GetChild(i));

            for (int childIndex = 0; childIndex < childrenTransforms.Count; ++childIndex)
            {
                Transform currChild = childrenTransforms.container[childIndex];

                Entity childEntity = currChild.GetComponent<Entity>();
                if (childEntity)
                {
                    DamageInfo damage = ReusableObjectBase<DamageInfo>.NewObject();
                    damage._killInstantly = true;
                    damage._damageID = gameObject.GetInstanceID();
                    childEntity.damage.DealDamage(damage);

                    currChild.parent = null;
                }
            }

            childrenTransforms.Recycle();

            socket.bodyModule.entity.UnregisterCollider(gameObject.GetComponent<Collider>(), socket.bodyModule.entity.damage as DamageModule);
            socket.Unregister();
            Destroy(this);
        }
    }
}
