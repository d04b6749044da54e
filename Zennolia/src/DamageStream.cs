/*
 * A pooled stream that, once every tenth of a second, casts a ray forward from an offset origin
 * and damages the root object it hits at most once per damageIntervalPerObject. It then fits its
 * box colliders and particles to a smoothed impact distance. Hits go first to an IDamageCollider,
 * then to an Entity on the hit root; otherwise a plain rigidbody only gets knockback. OnPoolEnable
 * spawns the particle stream and primes the timers, and Kill, scheduled unless lifetime is −1,
 * calls RemoveTier and returns the object to the pool.
 */
using System.Collections.Generic;
using CustomExtensions;
using UnityEngine;

//	Shoots a short-range ray that damages what it encounters
public class DamageStream : InteractableObject
{
    /// <summary>
    /// At −1 no Kill is scheduled; any other value is the delay in seconds before Kill.
    /// </summary>
    public float lifetime;

    //	How long an object hit must cool down to be damaged again
    public float damageIntervalPerObject;


    public DirectDamage damageData;

    public SimpleCameraShakeEvent stunCameraShake;

    public Vector3 damageOriginOffset;
    public LayerMask raycastLayerMask;

    public GameObject streamParticles;

    /// <summary>
    /// lengthPositionCoefficient is both the target length when a check misses and the length at
    /// which particles keep their saved positions. lengthSpeedCoefficient plays the same role for
    /// particle speed.
    /// </summary>
    public float lengthPositionCoefficient;
    public float lengthSpeedCoefficient;

    public float impactDistanceChangeRate;

    public float collisionMaxLength;

    public BoxCollider threatAlertCollider;

    //	Boxes with "damageCalculations" tag to have their size adjusted by the stream
    public List<BoxCollider> scaledColliders = new List<BoxCollider>();

    /// <summary>
    /// Smoothed stream length, lerped toward each check's impact distance.
    /// </summary>
    float previousImpactDistance;
    /// <summary>
    /// Maps a root transform's instance ID to the time it was last damaged. float.MinValue means it
    /// can be hit on the next check.
    /// </summary>
    Dictionary<int, float> _affectedInstanceIDs = new Dictionary<int, float>();
    Ray _cachedRay = new Ray();
    RaycastHit _cachedRaycastHit = new RaycastHit();

    float lastCollisionCheckTime;
    ParticleStream _particleStream;

    const float _kCollisionCheckInterval = 0.1f;

    public GameObject DamageOriginator { get; set; }

    void OnPoolEnable()
    {
        // Refreshes damage values from _lookupKey each time the object comes out of the pool.
        damageData.SynchronizeValues(_lookupKey);
        if (lifetime != -1)
        {
            Invoke(nameof(Kill), lifetime);
        }

        // A new particle stream is pulled from the pool on every enable and kept for length
        // adjustments.
        GameObject sc = gameObject.InstantiatePooled(streamParticles, transform.position, transform.rotation);
        _particleStream = sc.GetComponent<ParticleStream>();

        lastCollisionCheckTime = 0;
        // Starts fully extended, so the first lerp moves down from collisionMaxLength.
        previousImpactDistance = collisionMaxLength;
    }

    void Kill()
    {
        RemoveTier();
        gameObject.DestroyPooled(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        // Stays as the target length when the ray misses.
        float closestImpactDistance = lengthPositionCoefficient;

        // Re-enabled at each check and turned off only by a check that misses.
        if (threatAlertCollider && Time.time - lastCollisionCheckTime > _kCollisionCheckInterval)
        {
            threatAlertCollider.enabled = true;
        }

        if (Time.time - lastCollisionCheckTime > _kCollisionCheckInterval)
        {
            // Everything below, including the lerp and resizing, runs only on these checks, not
            // every frame.
            lastCollisionCheckTime = Time.time;

            _cachedRay.origin = transform.position + damageOriginOffset;
            _cachedRay.direction = transform.forward;

            if (Physics.Raycast(_cachedRay, out _cachedRaycastHit, collisionMaxLength, raycastLayerMask))
            {
                closestImpactDistance = _cachedRaycastHit.distance;
                if (_cachedRaycastHit.collider != null)
                {
                    // Cooldowns are keyed by the root, so all colliders of one object share a
                    // single timer.
                    Transform rootParentTransform = _cachedRaycastHit.collider.transform.GetRootParent(false, true);
                    int rootParentID = rootParentTransform.GetInstanceID();

                    if (!_affectedInstanceIDs.ContainsKey(rootParentID))
                    {
                        _affectedInstanceIDs.Add(rootParentID, float.MinValue);
                    }

                    // With damageIntervalPerObject 0.5, a target hit at 3.0 can next be damaged at
                    // a check after 3.5. A new ID starts at float.MinValue, so it is hit at once.
                    if (Time.time - _affectedInstanceIDs[rootParentID] > damageIntervalPerObject)
                    {
                        _affectedInstanceIDs[rootParentID] = Time.time;

                        IDamageCollider damageProcessor = _cachedRaycastHit.collider.GetInterfaceComponent(typeof(IDamageCollider)) as IDamageCollider;

                        bool collideWithShield = CYTagsManager.CheckTag(_cachedRaycastHit.collider.gameObject, "directionalShield");

                        // A shield's entry goes back to float.MinValue, leaving it no cooldown, so
                        // it is processed again on the next check 0.1 s later.
                        if (collideWithShield)
                        {
                            //onlv prevent damage applications, not knockback
                            _affectedInstanceIDs[rootParentID] = float.MinValue;
                        }

                        if (damageProcessor != null) //  IDamageCollider always takes precedent over entity so the boss can take specific damage multipliers
                        {
                            damageProcessor.DealDamage(GenerateDamage(_cachedRaycastHit.point), true);
                        }
                        else
                        {
                            // The Entity is looked up on the hit root, not on the collider that
                            // was hit.
                            Entity entity = rootParentTransform.GetComponent<Entity>();

                            if (entity != null)
                            {
                                entity.damage.DealDamage(GenerateDamage(_cachedRaycastHit.point));
                            }
                            else
                            {
                                Rigidbody rBody = _cachedRaycastHit.rigidbody;
                                //	Dirty yet appropriate null check
                                if (rBody != null && !rBody.GetComponent<Entity>())
                                {
                                    //It isn't an entity so we can just apply a quick knockback 
                                    DealKnockbackAgainstRigidbody(_cachedRaycastHit.rigidbody);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                //	The threat collider turn off so we don't scare players too much brahs
                if (threatAlertCollider)
                {
                    threatAlertCollider.enabled = false;
                }

                // On a miss, the length snaps back to collisionMaxLength before the lerp below
                // pulls it toward lengthPositionCoefficient.
                previousImpactDistance = collisionMaxLength;
            }

            // Uses this frame's deltaTime although it runs once per check. With deltaTime 0.016
            // and rate 10, each check closes 16% of the gap.
            previousImpactDistance = Mathf.Lerp(previousImpactDistance, closestImpactDistance, Time.deltaTime * impactDistanceChangeRate);

            for (int i = 0; i < scaledColliders.Count; i++)
            {
                ScaleCollider(scaledColliders[i], previousImpactDistance);
            }

            AdjustParticleBasedOnLength(previousImpactDistance);
        }
    }

    void ScaleCollider(BoxCollider collider, float length)
    {
        if (collider)
        {
            // Centered at half the length, so the box spans from the collider's origin forward to
            // length along local Z.
            collider.center = new Vector3(0.0f, 0.0f, length * 0.5f);

            Vector3 newSize = collider.size;
            newSize.z = length;

            collider.size = newSize;
        }
    }

    // Generate a single ray to actually damage using
    DamageInfo GenerateDamage(Vector3 damagedPosition)
    {
        // The stub gets the direction from the stream to the hit point and the stream's position.
        // The damage ID is this object's instance ID.
        DamageInfo damageinfo = damageData.GenerateStubDamageInfo(damagedPosition - transform.position, transform.position);
        damageinfo._damageID = gameObject.GetInstanceID();
        damageinfo._overrideFriendlyFire = damageData._overrideFriendlyFire;
        damageinfo._damageDealingObject = DamageOriginator;
        // Every damage built plays the stun shake, so each damaging hit shakes the camera.
        Singleton<CameraShakeManager>.Instance.PlayShakeEvent(stunCameraShake);
        return damageinfo;
    }

    void DealKnockbackAgainstRigidbody(Rigidbody rigidbodyTarget)
    {
        // Nothing happens if the damage data has no knockback effect.
        StatusEffectDamageData statusEffectData = damageData.LookupStatusEffect(StatusEffects.Knockback);

        if (statusEffectData != null)
        {
            //	Get direction to determine knockback direction
            Vector3 damageDirection = (rigidbodyTarget.position - transform.position).normalized;
            IStatusEffectInstanceData statusEffectRaw = statusEffectData.GenerateStatusEffectData(damageDirection);

            KnockbackStatusEffectData knockback = statusEffectRaw as KnockbackStatusEffectData;

            // Reuses an ApplyForceOverTime already on the target, adding one only if there is
            // none.
            ApplyForceOverTime applyForceOverTime = rigidbodyTarget.gameObject.GetComponent<ApplyForceOverTime>();

            if (applyForceOverTime == null)
            {
                applyForceOverTime = rigidbodyTarget.gameObject.AddComponent<ApplyForceOverTime>();
            }

            // VelocityChange ignores the rigidbody's mass, unlike the ForceMode.Force the bubble's
            // knockback uses.
            applyForceOverTime.ApplyForce(knockback._knockbackForce, transform.position, ForceMode.VelocityChange, knockback._lifetime);
        }
    }


    Rigidbody GetSimpleCollisionObjectRigidbody(SimpleCollisionObject simpleObject)
    {
        Rigidbody myRigidbody = simpleObject.GetComponent<Rigidbody>();

        if (myRigidbody == null)
        {
            // Falls back to the first Rigidbody found under the object's root.
            myRigidbody = simpleObject.transform.GetRootParent(false, true).GetComponentInChildren<Rigidbody>();
        }

        return myRigidbody;
    }

    //	Stretches the particle stream based on length
    void AdjustParticleBasedOnLength(float length)
    {
        if (_particleStream == null)
        {
            return;
        }

        for (int i = 0; i < _particleStream.savedParticlesToAdjust.Count; i++)
        {
            if (_particleStream == null)
            {
                break;
            }

            Vector3 particlePos = _particleStream.savedParticlesToAdjust[i].startingPosition;

            //	Seems like .CompareTo is old but there wasn't an equivalent to Mathf.FiniteEpsilon (EPSILON) for floats, doubles, etc
            float positionZMultiplier = length.CompareTo(0.0f) == 0 ? 1.0f : 1.0f / (lengthPositionCoefficient / length);
            particlePos = new Vector3(particlePos.x, particlePos.y, particlePos.z * positionZMultiplier);
		   // Saved and live particle lists are read at the same index, so they must match in order
		   // and length.
		   _particleStream.particlesToAdjust[i].transform.localPosition = particlePos;

            ParticleSystem.MainModule particleMain = _particleStream.particlesToAdjust[i].main;
            // Start speed scales by length / lengthSpeedCoefficient from the saved speed, so
            // repeated checks never compound.
            particleMain.startSpeed = _particleStream.savedParticlesToAdjust[i].startingStartSpeed * (1.0f / (lengthSpeedCoefficient / length));
        }
    }

    protected virtual void OnDrawGizmos()
    {
        DoDrawGizmos();
    }

    protected virtual void OnDrawGizmosSelected()
    {
        DoDrawGizmos();
    }

    protected virtual void DoDrawGizmos()
    {
        // Debug.DrawLine in the gizmo callbacks shows the full reach of the ray in the scene view.
        Debug.DrawLine(transform.position, transform.position + transform.forward * collisionMaxLength, Color.green);
    }
}

public class AdjustedParticle
{
    public Vector3 startingPosition;
    public float startingStartSpeed;
    public float startingSize;

    public ParticleSystem particleSystem;

    /// <summary>
    /// Stores the given position plus the constant start speed and size as baselines, so later
    /// scaling can start from them rather than from already scaled values.
    /// </summary>
    public AdjustedParticle(ParticleSystem newParticleSystem, Vector3 newStartingPosition)
    {
        startingPosition = newStartingPosition;
        startingStartSpeed = newParticleSystem.main.startSpeed.constant;
        startingSize = newParticleSystem.main.startSize.constant;
        particleSystem = newParticleSystem;
    }
}
