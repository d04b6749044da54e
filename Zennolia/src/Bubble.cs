/*
 * A pooled bubble that grows in over its first second, then wobbles in size along a sine. It pops
 * when its randomized lifetime runs out, when something hits it faster than minPopVelocity, or
 * when it takes positive damage. Damage without positive value only applies its knockback effects
 * as a force. Popping plays a sound, spawns the pop effect and returns the object to the pool, and
 * OnPoolEnable clears the popped, refraction and lifetime state for reuse. SetRefracting swaps in
 * the refracting material for a short time, which Update ends.
 */
using UnityEngine;
using CustomExtensions;

public class Bubble : MonoBehaviour, IDamageCollider
{

	public GameObject popEffect;
    public float lifetime;

    public float minPopVelocity;

    public Material regularMaterial;
    public Material refractingMaterial;

    public AudioClipReference popSound;
	
	const float _refractDuration = 0.15f;
	const float _scaleUpDuration = 1f;

	float _refractEndTime = -1f;
	float _popVelocitySqr;
	
    Vector3 _startScale;

	bool _popped;
    float _lifetimeCounter;
    MeshRenderer _renderer;
	bool _refracting;
	

	public void Awake()
    {
        // Squared once so collisions can compare against sqrMagnitude without a square root.
        _popVelocitySqr = minPopVelocity * minPopVelocity;
        _startScale = transform.localScale;

        // Awake runs once per instance, so this jitter of up to two seconds either way is not
        // re-rolled when the bubble is reused.
        lifetime += Random.Range(-2f, 2f);
		
		// Starts almost invisible; Update's scale-up grows it from here toward _startScale.
		transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        _renderer = gameObject.GetComponentInChildren<MeshRenderer>();
    }

    public void OnPoolEnable()
    {
        _popped = false;
		_refracting = false;
		_refractEndTime = -1f;
        _lifetimeCounter = 0.0f;
        // Restores the normal look in case the bubble was returned while refracting.
        _renderer.sharedMaterial = regularMaterial;
    }

    public void Update()
	{
		float scaleAmount = 1f;

		if(_lifetimeCounter < _scaleUpDuration)
		{
			float progress = _lifetimeCounter / _scaleUpDuration;
			// Smoothstep easing, 3p² − 2p³. At 0.5 s, progress 0.5 gives 0.5; at 0.25 s it gives
			// 0.15625. From one second on, scaleAmount stays 1.
			scaleAmount = progress * progress * (3f - 2f * progress);
		}
		
		if(!_popped)
		{
			if (_lifetimeCounter > lifetime)
			{
				Pop();
			}
			else
			{
				if(_refracting && Time.time > _refractEndTime)
				{
					_refracting = false;
					_renderer.material = regularMaterial;
				}
				
                _lifetimeCounter += Time.deltaTime;
                // The wobble ranges from 0.75 to 1.25 of the start scale; for example, at a
                // counter of π/2 it is 1.25.
                float desiredScale = 1.0f + Mathf.Sin(_lifetimeCounter) / 4;
                transform.localScale = _startScale * desiredScale * scaleAmount;
			}
		}
	}

    public bool DealDamage(DamageInfo damage, bool recycleIfInvalid)
	{
		// A popped bubble rejects damage, recycling it only if the caller asks.
		if(_popped)
		{
			if (recycleIfInvalid)
			{
				damage.Recycle();
			}			
            return false;
		}

		// Any positive damage pops the bubble. Otherwise each knockback effect pushes it from the
		// point of damage for the effect's lifetime.
		if (damage._damageValue > 0f)
		{
			Pop();
		}
        else
        {
            foreach (IStatusEffectInstanceData statusEffect in damage._statusEffects)
            {
                if (statusEffect is KnockbackStatusEffectData)
                {
                	ApplyForceOverTime applyForceOverTime = gameObject.EnsureComponent<ApplyForceOverTime>();
					KnockbackStatusEffectData knockback = statusEffect as KnockbackStatusEffectData;
					applyForceOverTime.ApplyForce(knockback._knockbackForce, damage._pointOfDamage, ForceMode.Force, knockback._lifetime);
                }
					
            }
        }
		damage.Recycle();

        return true;
    }

    public void OnCollisionEnter(Collision collisionInfo)
    {
        if (!_popped)
        {
            // With minPopVelocity 3, a relative speed above 3 (squared, above 9) pops the bubble.
            if (collisionInfo.relativeVelocity.sqrMagnitude > _popVelocitySqr)
            {
                Pop();
            }
        }
    }	

    public void SetRefracting()
    {
        if (!_refracting)
        {
            _refracting = true;
            _renderer.sharedMaterial = refractingMaterial;
			_refractEndTime = Time.time + _refractDuration;
        }
    }

    /// <summary>
    /// Each caller checks _popped first, so a bubble pops only once.
    /// </summary>
    public void Pop()
    {
        _popped = true;
        AudioSourceManager.PlayClipAtPoint(popSound, transform.position);
        gameObject.InstantiatePooled(popEffect, transform.position, Quaternion.identity);
        gameObject.DestroyPooled(gameObject);
    }

	//	Damage Collider
	//
	//
	public bool CanReceiveDamage(Vector3 damageDirection)
	{
		return !_popped;
	}
	
	public GameObject rootParent
	{
		get { return this != null ? gameObject : null; }
	}
	
	public bool canBeDamaged
	{
		get { return !_popped; }
	}
	
}
