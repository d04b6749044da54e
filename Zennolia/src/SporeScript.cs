/*
 * A launched spore that sticks to the entity it hits, applies a drag status effect and can also
 * deal damage on impact. Launch reads the drag strength from the launching entity's stats or from
 * the base stat table. On impact with an entity, the spore freezes, parents itself to the target
 * and schedules its own fade after the effect duration. While it is stuck, DestroyAfterTime does
 * nothing and DestroyAttached ends it instead.
 */
using CustomExtensions;
using UnityEngine;
using VectorExtensions;

public class SporeScript : LaunchedObjectScript
{
	public AnimationCurve _dragFadeCurve;
	public float _dragDegree;
	public float _statusEffectDuration;
	public bool _damaging;
	public DirectDamage _damageData;
	
	private bool _attached;
	private float _curDragDegree;

	public void Start()
	{
		// Base drag comes from the stat table keyed by the lowercased lookup key; Launch may
		// replace it.
		_damageData.SynchronizeValues(_lookupKey);
		this._dragDegree = Singleton<EntityStatManager>.Instance.BaseStatTables[_lookupKey.ToLower()].GetFloat(EntityStatKeys.SecondaryMakesStickySporesDrag);
	}

	protected override void OnPoolDisable()
	{
		base.OnPoolDisable();
		_attached = false;
		// Resets state when the spore returns to the pool, so a reused spore starts unattached.
		_curDragDegree = _dragDegree;
	}

	public override void Launch(Vector3 launchDir, float growthScale, Entity triggeringObject, GameObject parent)
	{
		base.Launch(launchDir, growthScale, triggeringObject, parent);
		
		_curDragDegree *= growthScale;

		// A launching entity's own stat table takes precedence over the base table for this spore
		// type.
		if (triggeringObject != null){
			_dragDegree = triggeringObject.statTable.GetFloat(EntityStatKeys.SecondaryMakesStickySporesDrag);
		} else {
			var lower = _lookupKey.ToLower();
			_dragDegree = Singleton<EntityStatManager>.Instance.BaseStatTables[lower].GetFloat(EntityStatKeys.SecondaryMakesStickySporesDrag);
		}
	}

	protected override void ApplyOnImpactEffects(Collider otherObj, GameObject otherObjRoot)
	{
		Entity attachedObj = otherObjRoot.GetComponent<Entity>();
		if (attachedObj != null)
		{
			// Kinematic with its collider off, the spore rides the target without further
			// collisions.
			_attached = true;
			_rigidbody.isKinematic = true;
			_collider.enabled = false;
			AudioSourceManager.PlayClipAtPoint(_impactSound, this.transform.position);
			
			if (_dragDegree > 0)
			{
				GunkStatusEffectData effectData = ReusableObjectBase<GunkStatusEffectData>.NewObject();
				effectData._lifetime = _statusEffectDuration;
				effectData._effectDegree = _dragDegree;
				effectData._gunkFadeCurve = _dragFadeCurve;
				effectData._gunkType = GunkTypes.Glob;
				effectData._damageOriginator = _triggeringObject;

				// The effect data goes back to the pool when the target does not take it; on
				// success the target keeps it.
				if(!attachedObj.damage.InflictStatusEffect(effectData))
				{
					effectData.Recycle();
				}
			}

			this.gameObject.transform.parent = attachedObj.transform;
			// Players are parented on their BodyModule when one exists, otherwise on the entity.
			if(attachedObj.tag == "Player")//Parent on body, not entity
			{
				BodyModule attachedBody = attachedObj.GetComponentInChildren<BodyModule>();
				if(attachedBody)
				{
					this.gameObject.transform.parent = attachedBody.transform;
				}
			}
			// The spore fades out after the same duration as the effect.
			this.Invoke("DestroyAttached", _statusEffectDuration);
		}

		// Runs for any collider, whether or not an Entity was found.
		if (_damaging)
		{
			IDamageCollider damageCollider = otherObj.GetInterfaceComponent(typeof (IDamageCollider)) as IDamageCollider;
			// A DamageCollider that is switched off blocks the damage entirely.
			if (damageCollider != null && damageCollider as DamageCollider && !(damageCollider as DamageCollider).colliderEnabled)
			{
				return;
			}

			// Try to use the provided rootParent if available, otherwise look for a parent that has the Damage Recipient
			GameObject rootsRootParent = ((damageCollider != null) ? damageCollider.rootParent : otherObj.transform.GetRootParent().gameObject);
			TakeDamage damageReceiver = rootsRootParent.GetComponent<TakeDamage>();

			if(damageReceiver != null)
			{
				damageReceiver.DealDamage((int) _damageData._damageValue, _damageData._overflow, transform.position, this.gameObject, _damageData._stuns);
			}
			else if (damageCollider != null)
			{
				// Without a TakeDamage on the root, a stub DamageInfo tagged with this spore's
				// instance ID and its launcher is sent through the collider instead.
				DamageInfo damageInfo = _damageData.GenerateStubDamageInfo(transform.forward, transform.position, 1, 1);
				damageInfo._damageID = this.gameObject.GetInstanceID();
				damageInfo._damageDealingObject = this.gameObject;
				damageInfo._damageDealingEntity = _triggeringObject;
				damageInfo._damageOriginator = _triggeringObject;
				damageCollider.DealDamage(damageInfo);
			}
		}
	}

	protected override void DestroyAfterTime()
	{
		if(!_attached)
		{
			// Coroutines cannot run on an inactive object, so that case returns the spore to the
			// pool directly.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(FadeDeath());
			}
			else
			{
				this.gameObject.DestroyPooled(this.gameObject);
			}
		}
	}

	private void DestroyAttached()
	{
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(FadeDeath());
		}
		else
		{
			this.gameObject.DestroyPooled(this.gameObject);
		}
	}
}
