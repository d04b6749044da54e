/*
 * Debris piece that explodes when its life runs out from damage or hard collisions, when an
 * optional timeout ends, or when it enters a trigger carrying PunchPlaneProperties. Exploding
 * spawns the explosion effect from the pool if any of its renderers is visible, returns attached
 * effect pieces and the child to the pool, then returns itself. Collisions only wear it down after
 * InitializeDebris has set _begun. OnPoolDisable clears the per-use state so a pooled instance can
 * be initialized again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CustomExtensions;

public class ExplosionDebrisScript : MonoBehaviour, IDamageCollider
{	
	/// <summary>
	/// Maps collision relative speed to the life removed per hit. For example, if the curve gives
	/// 0.5 at speed 4, a speed-4 hit against non-debris takes 0.5 from _remainingLife.
	/// </summary>
	public AnimationCurve _collisionMagnitudeTimeAdjust;
	
	public AudioClipReference _takeDamageSound;
	public AudioClipReference _shatterSound;
	
	public void InitializeDebris(float life, float maxLifetime, Transform debrisChild, GameObject explodeEffect, bool shatter = false)
	{
		_begun = true;
		
		_remainingLife = life;
		
		if(maxLifetime > 0f)
		{
			// Timeout path: explodes after maxLifetime seconds even if life remains. Zero or a
			// negative value starts no timeout.
			StartCoroutine(DelayedExplode(maxLifetime));
		}
		
		_explodeEffect = explodeEffect;
		
		if(debrisChild)
		{
			_child = debrisChild;
			
			// The child is reparented under this debris so it moves with it, and Explode later
			// returns it to the pool with it.
			_child.parent = transform;
			
			RootParentExtensions.RemoveChildFromLookup(debrisChild);
		}
		
		_shatter = shatter;
	}
	
	public void AddRemainingLife(float addedLife)
	{
		_remainingLife = _remainingLife + addedLife;
	}
	
	/// <summary>
	/// Resets per-use state when the object goes back to the pool. Clearing _destroyed lets Explode
	/// run on the next use, and clearing _begun stops collision wear until InitializeDebris runs
	/// again.
	/// </summary>
	public void OnPoolDisable()
	{
		_destroyed = false;
		
		_child = null;
		
		_begun = false;
		
		_explodeEffect = null;
		
		CancelInvoke();
		
		_effectTransforms.Clear();
	}
	
	float _remainingLife;
	GameObject _explodeEffect;
	bool _begun;
	
	const float _minCollisionMagnitudeForSound = 2f;
	
	IEnumerator DelayedExplode(float maxLifetime)
	{
		yield return new WaitForSeconds(maxLifetime);
		
		Explode();
	}
	
	Transform _child;
	
	void Explode()
	{
		// Damage, collision, trigger and timeout can all reach this in one life; the flag makes
		// only the first call return the object to the pool.
		if(_destroyed)
		{
			return;
		}
		
		_destroyed = true;
		
		CancelInvoke();
		
		// The effect is only spawned when a renderer is on screen, so off-camera debris disappears
		// without it.
		if(_explodeEffect != null && IsOnscreen())
		{			
			gameObject.InstantiatePooled(_explodeEffect, transform.position, Quaternion.identity);
		}
		
		if(_child)
		{
			// Effect pieces are only returned when a child is set, and inactive ones are skipped.
			for(int t = 0; t < _effectTransforms.Count; t++)
			{
				if(_effectTransforms[t].gameObject.activeInHierarchy)
				{
					gameObject.DestroyPooled(_effectTransforms[t].gameObject);
				}
			}
			
			gameObject.DestroyPooled(_child.gameObject);
		}
		
		gameObject.DestroyPooled(gameObject);
	}
	
	bool IsOnscreen()
	{
		bool isOnscreen = false;
		
		// Uses a pooled list instead of allocating one per call; it is recycled before returning.
		var rendererContainer = ReusablePrioritizedObjectBase<ReusableContainer<List<Renderer>, Renderer>>.NewObject();
		
		gameObject.GetComponentsInChildren(rendererContainer.container);
		
		for(int i = 0; i < rendererContainer.Count; i++)
		{
			if(rendererContainer.container[i].isVisible)
			{
				isOnscreen = true;
				break;
			}
		}
		
		rendererContainer.Recycle();
		
		return isOnscreen;
	}
	
	/// <summary>
	/// Always returns true and recycles the damage info, so callers must not use it afterwards.
	/// Life at exactly zero explodes here, while collisions need it below zero.
	/// </summary>
	public bool DealDamage(DamageInfo damage, bool recycleIfInvalid = true)
	{
		_remainingLife = _remainingLife - damage._damageValue;
		
		if(_remainingLife <= 0f)
		{
			Explode();
		}
		
		damage.Recycle();
		
		return true;
	}
	
	public bool CanReceiveDamage(Vector3 damageDirection)
	{
		return true;
	}
	
	public GameObject rootParent
	{
		get
		{
			return transform.GetRootParent().gameObject;
		}
	}
	
	void OnCollisionEnter(Collision collisionInfo)
	{
		// Contacts are read at index 0 below, so a collision without contacts is ignored.
		if(collisionInfo.contacts.Length == 0)
		{
			return;
		}
		
		if(_begun)
		{
			float relativeMagnitude = collisionInfo.relativeVelocity.magnitude;
			
			//collisions with other debris objects don't wear this one down
			GameObject otherRootChild = collisionInfo.contacts[0].otherCollider.transform.GetRootParent().gameObject;
		
			if(!CYTagsManager.CheckTag(otherRootChild, "debrisObject"))
			{
				_remainingLife -= _collisionMagnitudeTimeAdjust.Evaluate(relativeMagnitude);
				
				if(_remainingLife < 0f)
				{
					Explode();
				}
			}

			// Plays for any hit above speed 2, including debris-on-debris hits that cost no life.
			// Shattering debris uses the shatter clip.
			if(relativeMagnitude > _minCollisionMagnitudeForSound)
			{
				AudioSourceManager.PlayClipAtPoint(_shatter ? _shatterSound : _takeDamageSound, transform.position, -1f, false, true);			
			}
		}
	}

	void OnTriggerEnter(Collider otherCollider)
	{
		PunchPlaneProperties punchProps = otherCollider.gameObject.GetComponent<PunchPlaneProperties>();

		if(punchProps != null)
		{
			Explode();
		}
	}
	
	/// <summary>
	/// Each piece is recorded so Explode can return it to the pool. Attaching to the child falls
	/// back to this transform when no child is set.
	/// </summary>
	public void AttachEffectPiece(Transform effectTransform, bool attachToChild = false)
	{
		_effectTransforms.Add(effectTransform);
		
		if(attachToChild && _child)
		{
			effectTransform.parent = _child;
		}
		else
		{
			effectTransform.parent = transform;			
		}
	}
	
	List<Transform> _effectTransforms = new List<Transform>();

	public bool canBeDamaged 
	{
		get
		{
			return false;
		}
	}

	bool _destroyed = false;
	bool _shatter = false;
}
