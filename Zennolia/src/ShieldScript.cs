using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CustomExtensions;
using Shell;

/// <summary>
/// Shield state runs damage, then cooldown, then recharge. Damage lowers _curShield, any loss
/// starts a wait of _coolDownRate seconds, then RechargeShields refills at _rechargeRate per second
/// until full or hit again.
/// </summary>
public class ShieldScript : MonoBehaviour {
	public GameObject _shieldDamageParticle;
	public float _maxShield = 250.0f;
	public float _rechargeRate = 20.0f;
	public float _coolDownRate = 1.0f;

	public Color _shieldFullColor = new Color(0.0f, 0.866666f, 0.90588f, 1.0f);
	public Color _shieldEmptyColor = new Color(0.909803f, 0.0f, 0.0f, 1.0f);

	public float _shieldSFXVolume = 0.5f;

	public AudioClip _shieldDamageSound;
	public AudioClip _shieldDestroyedSound;
	public AudioClip _shieldRechargeSound;
	public AudioSource _shieldDownWarning;
	

	public float _shieldSoundVolume = 1.0f;
	public AudioSourceManager.AudioSourceTypes _shieldSoundPan; 

	public float _shieldSoundPitch = 1.0f;
	public float _shieldSoundPitchVariance = 0.1f;	

	public GameObject _shieldRegenEffect;
	public GameObject _shieldGleamEffect;

	public float _shieldRegenScale = 1.0f;
	public Vector3 _shieldRegenPosOffset = new Vector3(0.0f, 1.0f, 0.0f);
	public float _shieldGleamScale = 1.0f;

	//Automatically Managed Properties within Shield Script
	[HideInInspector][SharedComponentMember]
	public float _shieldsPercentage = 1.0f;
	/// <summary>
	/// Set to _maxShield in Start. The zero clamp in CheckShieldsStatus and the caps in recharge
	/// and AddShields keep it within 0.._maxShield.
	/// </summary>
	public float _curShield;

	private bool _shieldsPopped = false;

	//Public Properties for State Maintenance of Cooldown and Recharge Rate
	public bool _shieldsDown = false;
	[HideInInspector][SharedComponentMember]
	public bool _recharging = false;
	[HideInInspector][SharedComponentMember]
	public bool _cooling    = false;
	[HideInInspector][SharedComponentMember]
	public float _coolCount = 0.0f;

	/// <summary>
	/// Coroutines copy _currentInstance when they start and stop once it equals
	/// _killInstanceCoroutines. TransitionAway sets the kill value, and ShipTransitionUpdate
	/// increments the instance so coroutines started afterwards no longer match it.
	/// </summary>
	private int _currentInstance = 0;
	private int _killInstanceCoroutines = -1;
	private GameObject _curShieldRegenEffect = null;
	private GameObject _curShieldGleamEffect = null;

	void Start () {
		_curShield = _maxShield;
	}
	
	/// <summary>
	/// The exact float compare holds after a refill because recharge and AddShields both set
	/// _maxShield exactly.
	/// </summary>
	public bool ShieldsFull() {
		return _curShield == _maxShield;
	}

	public bool ShieldsDown() {
		return _shieldsDown;
	}
	//This function applies damage to shields if they exist, and halts the recharge pulse
	public void ApplyShieldDamage(float damageAmount) {
		_curShield -= damageAmount;

        if (_shieldDamageSound != null)
        {
            AudioSourceManager.PlayClipAtPoint(AudioSourceManager.MixerGroup.SFX, _shieldDamageSound, transform.position, _shieldSoundVolume, _shieldSoundPan, 0.0f,
                _shieldSoundPitch + Random.Range(-_shieldSoundPitchVariance / 2.0f, _shieldSoundPitchVariance / 2.0f));
        }
        
		CheckShieldsStatus();

		// Cleared after CheckShieldsStatus so a running RechargeShields loop exits on its next
		// frame. The next recharge run then plays the recharge sound again through
		// InitiateRecharge.
		_recharging = false;
	}

	//Coroutine which cools down the shield recharge process
	IEnumerator CooldownShieldGenerator() {
		
		int instance = _currentInstance;
		_cooling = true;

		// Waits _coolDownRate seconds of frame time, and any reset of _coolCount restarts the
		// wait. With 1.0 and a second hit at 0.7 s, recharge begins a full second after that
		// second hit.
		while(_coolCount < _coolDownRate) {
			if (instance == _killInstanceCoroutines)
				break;
            _coolCount += Time.deltaTime;
			yield return null;
		}
		
		// A killed run leaves _coolCount as it is and starts no recharge. TransitionAway has
		// already cleared _cooling.
		if (instance != _killInstanceCoroutines) {
			_cooling = false;
			_coolCount = 0.0f;
			StartCoroutine(RechargeShields());
		}
	}

    //Coroutine which slowly regenerates the shields
    IEnumerator RechargeShields()
    {

        // Only a fresh recharge run plays the sound and clears shields-down effects. A resumed run
        // with _recharging still true skips this.
        if (!_recharging)
        {
            InitiateRecharge();
        }

        //if the shields are down, start recharging effects on all colliders
        if (_shieldsDown)
        {
            foreach (Transform child in transform)
            {
                if (child.gameObject.name == "ShieldCollider")
                {
                    ShieldEffectsScript curEffectObj = child.GetComponent<ShieldEffectsScript>();
                    curEffectObj.CreateShieldsRechargeStartEffect();
                }
            }
        }

        _recharging = true;
        // Shields count as up as soon as recharge begins, so hits during the refill do damage
        // again.
        _shieldsDown = false;

        int instance = _currentInstance;

        // The refill is time based. At 20 per second an empty 250 shield is full after 12.5 s.
        while (_recharging && _curShield < _maxShield)
        {
            if (_killInstanceCoroutines == instance)
                break;

            _curShield += _rechargeRate * Time.deltaTime;
            if (_curShield >= _maxShield)
            {
                _curShield = _maxShield;
                foreach (Transform child in transform)
                {
                    if (child.gameObject.name == "ShieldCollider")
                    {
                        ShieldEffectsScript curEffectObj = child.GetComponent<ShieldEffectsScript>();
                        curEffectObj.CreateShieldsRechargeCompleteEffect();
                    }
                }
                _recharging = false;
            }
            // Keep _shieldsPercentage in step, because ShipTransitionUpdate rebuilds _curShield
            // from it.
            _shieldsPercentage = _curShield / (float)_maxShield;
            yield return null;
        }
    }

	//Checks the status of the shields and sets appropriate state (=cooldown/recharge)
	public void CheckShieldsStatus() {

        //play shield down sound and pop
        if (_curShield <= 0.0f && !_shieldsDown)
        {

            // The _shieldsDown check makes the clamp, warning and pop run once per depletion.
            _curShield = 0.0f;
			_shieldsDown = true;
			if(_shieldDownWarning) _shieldDownWarning.Play ();
			// ShipTransitionUpdate sets _shieldsPopped around its call to suppress the pop effects
			// and sound.
			if(!_shieldsPopped) StartCoroutine(PopShields());
		}

		//If the shields aren't cooling and the shield is not full, start cooling
		if(!_cooling && _curShield < _maxShield) {
			// _cooling allows one cooldown coroutine at a time. While one runs, zeroing _coolCount
			// restarts its wait instead.
			StartCoroutine(CooldownShieldGenerator());
		} else {
			_coolCount = 0.0f;
		}

		_shieldsPercentage = _curShield / (float)_maxShield;
	}

	/// <summary>
	/// Pops the shields with effects.
	/// </summary>
	IEnumerator PopShields() {
		// StartCoroutine runs this body up to the first yield at once, so _shieldsPopped is
		// already true when ApplyShieldDamage returns. DamageShields relies on this to skip hit
		// particles on the emptying hit. The flag is cleared the next frame.
		_shieldsPopped = true;

		// Clears leftover hit and pop effects before the new pop plays.
		KillOneoffShieldEffects();

		foreach (Transform child in transform) {
			//play shiled destroying graphics on each shield collider
			if (child.gameObject.name == "ShieldCollider") {
				ShieldEffectsScript curEffectObj = child.GetComponent<ShieldEffectsScript>();
				curEffectObj.CreateShieldsPop(_shieldEmptyColor);
				curEffectObj.CreateShieldsDownEffect();
			} 
		}

		if(_shieldDestroyedSound) {
			AudioSourceManager.PlayClipAtPoint(AudioSourceManager.MixerGroup.SFX, _shieldDestroyedSound, transform.position, 0.6f, AudioSourceManager.AudioSourceTypes.Basic, 0, 1.0f);
		}
		
		yield return null;

		_shieldsPopped = false;

	
	}

	//Plays the recharge sound and stops the shields down effects
	void InitiateRecharge() {
		if (_shieldRechargeSound) {
			AudioSourceManager.PlayClipAtPoint(AudioSourceManager.MixerGroup.SFX, _shieldRechargeSound, transform.position, 0.6f, AudioSourceManager.AudioSourceTypes.Basic, 0, 1.0f);
		}

		foreach (Transform child in transform) {
			if (child.gameObject.name == "ShieldCollider") {
				ShieldEffectsScript curEffectObj = child.GetComponent<ShieldEffectsScript>();
				curEffectObj.KillShieldsDownEffects();
			}
		}

		if (_shieldDownWarning) _shieldDownWarning.Stop();
	}

	/// <summary>
	///  Catches damage events where ship was shot by primary source
	/// </summary>
	/// <param name="shieldChange">Damage amount.</param>
	/// <param name="damageLocation">Damage origin location in world space.</param>
	public void DamageShields(int shieldChange, Vector3? damageLocation) {

		//if shields are down, prioritize shield punch action from this event
		if (_shieldsDown) {
			// While down, a primary hit does no damage but restarts the cooldown, which keeps the
			// shield down longer.
			ResetShieldsCooldown();
			return;
		}

		//Apply shield damage amount
		ApplyShieldDamage(shieldChange);

		//if shields popped, no need to calculate a hit to effect the shields
		if(!_shieldsPopped) {

			//Determine hit location
			if (damageLocation == null) {
				// Without a location, each collider gets hits at its four edge points (±right and
				// ±forward at its radius). Points that lie inside another collider are skipped.
				// Example: two radius-2 colliders at x 0 and x 3. The first one's right point at x
				// 2 is 1 from the second centre, which is under 2, so it is skipped.
				foreach (Transform child in transform) {

					if (child.gameObject.name != "ShieldCollider")
						continue;

					// Every child named "ShieldCollider" needs a ShieldRadiusScript, or this
					// throws.
					float curRad = child.GetComponent<ShieldRadiusScript>()._radius;		
					
					bool left = true;
					bool right = true;
					bool forward = true;
					bool back = true;

					var lefthit = child.position - child.right * curRad;
					var righthit = child.position + child.right * curRad;
					var backhit = child.position - child.forward * curRad;
					var forwardhit = child.position + child.forward * curRad;

					foreach (Transform neighbor in transform) {
					
						//Do not compare to the current shield, should not effect the outcome
						if (neighbor.gameObject.name != "ShieldCollider" || neighbor == child)
							continue;

						float neighborRad = neighbor.GetComponent<ShieldRadiusScript>()._radius;

						float leftDist = (neighbor.position - lefthit).magnitude;
						if (leftDist < neighborRad)
							left = false;

						float rightDist = (neighbor.position - righthit).magnitude;
						if (rightDist < neighborRad)
							right = false;

						float forwardDist = (neighbor.position - forwardhit).magnitude;
						if (forwardDist < neighborRad)
							forward = false;

						float backDist = (neighbor.position - backhit).magnitude;
						if (backDist < neighborRad)
							back = false;
					}

					if (left)
						GenerateShieldParticles(lefthit);

					if (right)
						GenerateShieldParticles(righthit);

					if (forward)
						GenerateShieldParticles(forwardhit);

					if (back)
						GenerateShieldParticles(backhit);
				}
			} else {
				GenerateShieldParticles(damageLocation.Value);
			}
		}
	}


	/// <summary>
	/// Damages the shields of the current ship reference.
	/// </summary>
	/// <param name="shieldChange">Shield change.</param>
	public void DamageShields(float shieldChange) {

		//if shields are down, ignore hit from a non-primary source
		if (_shieldsDown) {
			// Unlike the primary overload, hits while down are ignored here and do not restart the
			// cooldown.
			return;
		}

		//Apply shield damage amount
		ApplyShieldDamage(shieldChange);

		//if shields popped, no need to calculate a hit to effect the shields
		if(!_shieldsPopped) {
			// Uses the same edge-point placement as the primary overload when it has no location.
			foreach (Transform child in transform) {
				if (child.gameObject.name != "ShieldCollider")
					continue;

				float curRad = child.GetComponent<ShieldRadiusScript>()._radius;		
				
				bool left = true;
				bool right = true;
				bool forward = true;
				bool back = true;

				var lefthit = child.position - child.right * curRad;
				var righthit = child.position + child.right * curRad;
				var backhit = child.position - child.forward * curRad;
				var forwardhit = child.position + child.forward * curRad;

				foreach (Transform neighbor in transform) {
				
					//Do not compare to the current shield, should not effect the outcome
					if (neighbor.gameObject.name != "ShieldCollider" || neighbor == child)
						continue;

					float neighborRad = neighbor.GetComponent<ShieldRadiusScript>()._radius;

					float leftDist = (neighbor.position - lefthit).magnitude;
					if (leftDist < neighborRad)
						left = false;

					float rightDist = (neighbor.position - righthit).magnitude;
					if (rightDist < neighborRad)
						right = false;

					float forwardDist = (neighbor.position - forwardhit).magnitude;
					if (forwardDist < neighborRad)
						forward = false;

					float backDist = (neighbor.position - backhit).magnitude;
					if (backDist < neighborRad)
						back = false;
				}

				if (left)
					GenerateShieldParticles(lefthit);

				if (right)
					GenerateShieldParticles(righthit);

				if (forward)
					GenerateShieldParticles(forwardhit);

				if (back)
					GenerateShieldParticles(backhit);
			}
		}
	}

	/// <summary>
	/// The hit colour fades from empty to full by fill, so 125 of 250 gives the midpoint colour.
	/// </summary>
	void GenerateShieldParticles(Vector3 pointOfImpact) {

		//Calculate color
		Color curShieldColor = Color.Lerp(_shieldEmptyColor, _shieldFullColor, _curShield/_maxShield);

		//Determine the closest shield transform to the point of impact
		Transform closestShield = null;
		float? closestDist = null;
		// isInside stays true until a collider containing the point is chosen. The first
		// containing collider wins even over a nearer centre, and after that only a strictly
		// nearer centre replaces it.
		bool isInside = true;
		
		foreach (Transform child in transform) {
			if (child.gameObject.name != "ShieldCollider")
				continue;

			float curDist = (pointOfImpact - child.transform.position).magnitude;
			float curRad = child.GetComponent<ShieldRadiusScript>()._radius;

			//Select the closest shield to the point of impact
			if (!closestDist.HasValue || curDist < closestDist.Value || (curDist <= curRad && isInside)) {
				if (curDist <= curRad) {
					isInside = false;
				}
				closestShield = child;
				closestDist = curDist;
			}
		}
		
		if (closestShield != null) {
			// The receiver gets one object[] holding the unit direction from the collider centre
			// to the impact, then the colour.
			closestShield.SendMessage("CreateDirectionalShieldHit", new object[] {
				(pointOfImpact - closestShield.transform.position).normalized,
				curShieldColor
			});
		}
		else {

			//ERROR: In case no ShieldCollider objects were found, generate hit on first shield found
			Transform firstShieldTransform = transform.Find("ShieldCollider");
			GameObject firstShield = firstShieldTransform != null ? firstShieldTransform.gameObject : null;
			if (firstShield) {
				firstShield.SendMessage("CreateDirectionalShieldHit", new object[] {
					(pointOfImpact - firstShield.transform.position).normalized,
					curShieldColor
				});
			}
		}
	}

	//Kills one-off particle effects in shield graphics
	public void KillOneoffShieldEffects() {

		// Find returns only the first child with this name, so only that collider's one-off
		// effects are stopped.
		Transform colliderTransform = transform.Find ("ShieldCollider");
		GameObject curCollider = colliderTransform != null ? colliderTransform.gameObject : null;
		if (curCollider) {
			ShieldEffectsScript curEffectObj = curCollider.GetComponent<ShieldEffectsScript>();
			curEffectObj.KillDirectionalShieldHitEffects();
            curEffectObj.KillShieldPopEffects();
        }
	}

	/// <summary>
	/// Recharges the shields, adds shields to shield level up to the max shields available
	/// </summary>
	/// <param name="rechargeAmount">Recharge amount.</param>
	public void AddShields(float rechargeAmount) {
		// Capped at _maxShield. Shields-down state and cooldown are left as they are.
		_curShield += rechargeAmount;
		if (_curShield > _maxShield) {
			_curShield = _maxShield;
		}
		_shieldsPercentage = _curShield / (float)_maxShield;
	}

	/// <summary>
	/// Catches energy pickup event
	/// </summary>
	/// <param name="rechargeAmount">Recharge amount.</param>
	public void AddShieldEnergy(int rechargeAmount) {
		AddShields(rechargeAmount);
	}

	//Deactivates this script only and the shields, updates on transition
	public void ShipTransitionUpdate() {

		//Kill active routines 
		_currentInstance++;
		
		//Update current shield percentage to new ship size
		_curShield = Mathf.RoundToInt(_maxShield * _shieldsPercentage);
		// The instance bump above lets new coroutines outlive the kill set by TransitionAway.
		// _curShield keeps the old fill fraction against the new _maxShield, rounded: 0.5 of 300
		// gives 150.
		_shieldsDown = false;

		// A run stopped mid-recharge resumes with _recharging still true, so the recharge sound
		// does not replay.
		if (_recharging) {
			KillShieldsDownEffects();
			StartCoroutine(RechargeShields());
		} else {
			// Setting _shieldsPopped suppresses the pop while CheckShieldsStatus marks an empty
			// shield down. Clearing _cooling lets it start a fresh cooldown. The warning and down
			// effects are then set directly.
			_shieldsPopped = true;
			_cooling = false; 
			CheckShieldsStatus();
			_shieldsPopped = false;
			if (_shieldsDown) {
				if (_shieldDownWarning) _shieldDownWarning.Play();
				CreateShieldsDownEffects();
			} else {
				KillShieldsDownEffects();
			}
		}
	}
	
	/// <summary>
	/// Stops coroutines of the current instance on their next frame. RechargeShields exits without
	/// clearing _recharging, which ShipTransitionUpdate reads to resume it.
	/// </summary>
	public void TransitionAway() {
		if (_shieldDownWarning) _shieldDownWarning.Stop();
		_cooling = false;
		_killInstanceCoroutines = _currentInstance;
	}
	
	/// <summary>
	/// Restarts the running cooldown wait from zero.
	/// </summary>
	public void ResetShieldsCooldown() {
		_coolCount = 0.0f;
	}


	void EndRechargingShields() {
		if (_curShieldRegenEffect != null) {
			gameObject.DestroyPooled(_curShieldRegenEffect);
		}
		
		if (_curShieldGleamEffect != null) {
			gameObject.DestroyPooled(_curShieldGleamEffect);
		}
	}

	/// <summary>
	/// Creates the shield regeneration effect.
	/// </summary>
	void CreateShieldRegenEffect() {
		// Parented to the ship so it follows it. Particle start sizes get the same scale.
		_curShieldRegenEffect = Instantiate(_shieldRegenEffect, transform.position + _shieldRegenPosOffset, Quaternion.identity);
		_curShieldRegenEffect.transform.parent = transform;
		_curShieldRegenEffect.transform.localScale = new Vector3(_shieldRegenScale, _shieldRegenScale, _shieldRegenScale);
		ParticleSystem[] particles = _curShieldRegenEffect.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particles.Length; i++) {
			ParticleSystem.MainModule main = particles[i].main;
			main.startSizeMultiplier = _shieldRegenScale;
		}
	}
	


	/// <summary>
	/// Creates the shield gleam effect.
	/// </summary>
	void CreateShieldGleamEffect() {
		_curShieldGleamEffect = Instantiate(_shieldGleamEffect, transform.position + _shieldRegenPosOffset, Quaternion.identity);
		_curShieldGleamEffect.transform.parent = transform;
		_curShieldGleamEffect.transform.localScale = new Vector3(_shieldGleamScale, _shieldGleamScale, _shieldGleamScale);
		tk2dSprite[] sprites = _curShieldGleamEffect.GetComponentsInChildren<tk2dSprite>();
		for (int i=0; i < sprites.Length; i++) {
			sprites[i].scale *= _shieldRegenScale;
		}
	}

	/// <summary>
	/// Kills the shields down effects.
	/// </summary>
	void KillShieldsDownEffects() {
		foreach (Transform child in transform) {
			
			if (child.gameObject.name == "ShieldCollider") {
				ShieldEffectsScript curEffectObj = child.GetComponent<ShieldEffectsScript>();
				curEffectObj.KillShieldsDownEffects();
			}
		}

		if (_shieldDownWarning) _shieldDownWarning.Stop();
	}

	/// <summary>
	/// Creates the shields down effects.
	/// </summary>
	void CreateShieldsDownEffects() {
		foreach (Transform child in transform) {
			
			if (child.gameObject.name == "ShieldCollider") {
				ShieldEffectsScript curEffectObj = child.GetComponent<ShieldEffectsScript>();
				curEffectObj.CreateShieldsDownEffect();
			}
		}
	}
}
