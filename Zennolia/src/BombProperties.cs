/*
 * A pooled bomb that detonates when its fuse runs out or on contact, deals area damage through a
 * DamageExplosionBase, and then returns itself to the pool. Awake records the prefab's damage,
 * scale and kinematic state. OnPoolEnable undoes the previous detonation, fetches the charge
 * curves and starts the fuse. SetChargePercent needs those curves, so it must run after
 * OnPoolEnable. Trigger hits can redirect the bomb instead of detonating it. The _exploding flag
 * makes sure that the fuse and contact together produce only one detonation per use.
 */
using UnityEngine;
using System.Collections;
using static CustomExtensions.EntityGameObjectExtensions;
using static CustomExtensions.ObjectPoolExtensions;
using static CustomExtensions.RootParentExtensions;

public class BombProperties
	: MonoBehaviour
{
	/// <summary>
	/// Explosion settings shared by every detonation; Awake stamps the ID, and each detonation
	/// fills in the source and dealer from _parent before generating.
	/// </summary>
	public DamageExplosionBase _explosionProperties;
	public GameObject _explosionEffect;
	public bool _explodeOnContact;
	public bool _createSoundWaves;
	public AudioClipReference _preExplodeSound_new;
	public AudioClipCollection _preExplodeSound;
	/// <summary>
	/// Total seconds from OnPoolEnable to detonation, and that includes the pre-explode sound.
	/// </summary>
	public float _bombTimer = 2.0f;
	public float _soundWaveInterval = 0.15f;
	public float _soundWaveRadius = 15.0f;
	
	public bool _chargeable;
	public ProjectileScript.ChargeDamageCurveTypes _chargeDamageCurveType;
	public ProjectileScript.ChargeScaleCurveTypes _chargeScaleCurveType;
	/// <summary>
	/// Fetched from CurvesManager in OnPoolEnable only when _chargeable; both stay null until then.
	/// </summary>
	AnimationCurve _chargeScaleCurve;
	AnimationCurve _chargeDamageCurve;
	/// <summary>
	/// Captured once in Awake, so SetChargePercent always multiplies from the prefab values and a
	/// second charge does not compound the first.
	/// </summary>
	float _baseMinDamage;
	float _baseMaxDamage;
	Vector3 _baseScale;
	bool _baseKinematic;

	/// <summary>
	/// Owner credited as damage source and dealer; it may stay null, which is why detonation checks
	/// it before reading its Entity.
	/// </summary>
	protected GameObject _parent = null;
	/// <summary>
	/// Set as detonation starts and cleared only in OnPoolEnable, so repeat contacts or a late fuse
	/// on the same use return immediately.
	/// </summary>
	protected bool _exploding = false;

	void Awake()
	{
		// The instance ID is fixed for the object's lifetime, so the explosion keeps the same ID
		// on every pool reuse.
		_explosionProperties._explosionID = this.gameObject.GetInstanceID();
		_baseMinDamage = _explosionProperties._minDamage;
		_baseMaxDamage = _explosionProperties._maxDamage;
		_baseScale = transform.localScale;
		// The Rigidbody is optional; without one, _baseKinematic keeps its default of false.
		if(GetComponent<Rigidbody>()) {
			_baseKinematic = GetComponent<Rigidbody>().isKinematic;
		}
	}

	/// <summary>
	/// Runs each time the bomb is taken from the pool. It undoes the exploding flag, the hidden
	/// renderer, the stopped rigidbody and the disabled collider left by the last explosion, then restarts the fuse.
	/// </summary>
	public void OnPoolEnable()
	{
		_exploding = false;
		if(this.GetComponent<Collider>()) {
			this.GetComponent<Collider>().enabled = true;
		}
		GetComponentInChildren<Renderer>().enabled = true;
		if(GetComponent<Rigidbody>()) {
			GetComponent<Rigidbody>().isKinematic = _baseKinematic;
		}
		if(_chargeable){
			_chargeScaleCurve = Singleton<CurvesManager>.Instance.GetProjectileChargeScaleValue(_chargeScaleCurveType);
			_chargeDamageCurve = Singleton<CurvesManager>.Instance.GetProjectileChargeDamageValue(_chargeDamageCurveType);
		}

		// Each enable starts a fresh fuse; if contact detonates first, the fuse's later call stops
		// at the _exploding guard.
		StartCoroutine(ExplodeAfterTime());
	}

	protected virtual void OnTriggerEnter(Collider other)
	{
		// Resolves which root object was hit: the damage collider's rootParent when there is one,
		// otherwise the topmost ancestor of the collider.
		GameObject hitParent = null;
		var damageComponent = other.GetInterfaceComponent(typeof(IDamageCollider)) as IDamageCollider;
		if(damageComponent != null)
			hitParent = damageComponent.rootParent;
		else
			hitParent = other.transform.GetRootParent().gameObject;

		if(CYTagsManager.CheckTag(hitParent, "reflects")) {
			Vector3 dir1 = hitParent.transform.forward;
			Vector3 dir2 = (this.transform.position - hitParent.transform.position).normalized;
			// The new heading is the halfway blend of the reflector's forward and the direction
			// from reflector to bomb, and it is not normalized. For example, forward (0,0,1) and
			// away (1,0,0) give (0.5,0,0.5), length about 0.707, so the speed becomes about 1.06
			// times the old speed.
			Vector3 resultDir = Vector3.Lerp(dir1, dir2, 0.5f);
			this.GetComponent<Rigidbody>().velocity = resultDir * this.GetComponent<Rigidbody>().velocity.magnitude * 1.5f;
			transform.forward = resultDir;
			foreach(var collider in gameObject.GetComponentsInChildren<Collider>()) {
				collider.enabled = false;
				collider.enabled = true;
			}
		} else if(damageComponent != null && !damageComponent.CanReceiveDamage((other.transform.position-transform.position).normalized)) {
			return;
		} else if(damageComponent is DamageCollider && (damageComponent as DamageCollider).CanReflect) {
			var collider = damageComponent as DamageCollider;
			Vector3 dir1 = collider.socket.bodyModule.forward;
			Vector3 dir2 = (this.transform.position - collider.socket.bodyModule.position).normalized;
			Vector3 resultDir = Vector3.Lerp(dir1, dir2, 0.5f);
			this.GetComponent<Rigidbody>().velocity = resultDir * this.GetComponent<Rigidbody>().velocity.magnitude * 1.5f;
			transform.forward = resultDir;
			foreach(var col in gameObject.GetComponentsInChildren<Collider>()) {
				col.enabled = false;
				col.enabled = true;
			}
			collider.PlayDroidEffect(DroidAbilityType.DeflectProjectile);
		} else if(_explodeOnContact) {
			// Unity cannot start a coroutine on an inactive GameObject, hence the check.
			if(this.gameObject.activeInHierarchy) {
				StartCoroutine(ExplodeOverMultipleFrames());
			}
		}
	}

	/// <summary>
	/// Solid collisions skip the reflect and block checks and detonate straight away when contact
	/// detonation is on.
	/// </summary>
	protected virtual void OnCollisionEnter(Collision collision)
	{
		if(_explodeOnContact) {
			if(this.gameObject.activeInHierarchy) {
				StartCoroutine(ExplodeOverMultipleFrames());
			}
		}
	}

	void CreateSoundWaves()
	{
		// Nothing in OnPoolEnable resets this flag, so once set it stays on for every later use of
		// this pooled bomb.
		_createSoundWaves = true;
	}

	protected IEnumerator ExplodeAfterTime()
	{
		// Only the first clip's length is used, and the total wait stays _bombTimer. For example,
		// a 2.0 s timer with a 0.5 s clip waits 1.5 s, plays the sound, then waits 0.5 s.
		if(_preExplodeSound._sounds.Length > 0) {
			yield return new WaitForSeconds(_bombTimer-_preExplodeSound._sounds[0].length);
			AudioSourceManager.PlayClipAtPoint(_preExplodeSound, this.transform.position);
			yield return new WaitForSeconds(_preExplodeSound._sounds[0].length);
		} else {
			yield return new WaitForSeconds(_bombTimer);
		}
		StartCoroutine(ExplodeOverMultipleFrames());
	}

	protected IEnumerator ExplodeOverMultipleFrames()
	{
		if(_exploding)
			yield break;

		_exploding = true;

		// Hides, stops and freezes the bomb and turns off its collider; OnPoolEnable restores each
		// of these on the next use.
		GetComponentInChildren<Renderer>().enabled = false;

		if(GetComponent<Rigidbody>()) {
			GetComponent<Rigidbody>().velocity = Vector3.zero;
			GetComponent<Rigidbody>().isKinematic = true;
		}
		if(GetComponent<Collider>()) {
			GetComponent<Collider>().enabled = false;
		}

		CreateExplosionEffect();

		_explosionProperties._damageSource = _parent;
		_explosionProperties._damageDealer = _parent;
		if (_parent) { // The parent may be unset.
			_explosionProperties._damageDealerEntity = _parent.GetComponent<Entity>();
		}
		_explosionProperties.GenerateExplosion(transform.position, true);
		if(_createSoundWaves) {
			SoundEventManagerScript.CreateSoundEvent(this.transform.position, _parent, _soundWaveRadius);
		}

		// Returns the bomb to the pool rather than destroying it, which is why OnPoolEnable must
		// undo all of the above.
		this.gameObject.DestroyPooled(this.gameObject);
	}

	protected void CreateExplosionEffect()
	{
		Instantiate(_explosionEffect, this.transform.position, Quaternion.identity);
	}

	public void SetParent(GameObject parent)
	{
		_parent = parent;
	}

	public GameObject GetParent()
	{
		return _parent;
	}

	public void SetChargePercent(float chargePercent)
	{
		if(_chargeable) {
			// Scales from the Awake base values. For example, base damage 10 to 20 with a curve
			// value of 1.5 becomes 15 to 30, and the scale is multiplied the same way.
			_explosionProperties._minDamage = _baseMinDamage * _chargeDamageCurve.Evaluate(chargePercent);
			_explosionProperties._maxDamage = _baseMaxDamage * _chargeDamageCurve.Evaluate(chargePercent);
			transform.localScale = _baseScale * _chargeScaleCurve.Evaluate(chargePercent);
		}
	}
	public void SetOverheatPercent(float overheatPercent)
	{}
}
