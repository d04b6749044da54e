/*
 * Tracks a unit's integer health, keeps it between 0 and _maxHealth, stores it as a 0–1
 * percentage, and triggers death handling once when it reaches zero. Changes come through
 * UpdateHealth or SetHealthFromPercentage, and both pass through CheckHealth. OnPoolDisable and
 * OnPoolEnable reset health and the alive flag for reuse. PlayHitByLaserEffect plays a hit sound
 * with randomized pitch.
 */
using UnityEngine;

public class HealthScript : MonoBehaviour {

	/// <summary>
	/// When set, Update drains 1 health per frame down to 1, then applies -999, which heals back to
	/// _maxHealth, and the cycle repeats without reaching 0.
	/// </summary>
	public bool			debugHealthCycle	= false;
	public int			_curHealth;
	public int			_maxHealth;
    /// <summary>
    /// Updated by CheckHealth only while health stays above 0, and read by SetHealthFromPercentage.
    /// </summary>
    [HideInInspector]
    [SharedComponentMember]
    public float        _healthPercentage = 1;
	public bool			_alive				= true;

    public AudioClipReference	_laserDamageSound_new;
    public AudioClip			_laserDamageSound;
	public float				_laserDamageVolume;
	public AudioSourceManager.AudioSourceTypes _laserDamagePanType;
	public float				_laserDamagePitch 			= 1;
	public float				_laserDamagePitchVariance 	= 0.1f;


    void OnPoolDisable()
    {
        StopAllCoroutines();
        
        // Health is refilled on disable, but _alive is restored only on enable, so a disabled unit
        // keeps _alive false until it is reused.
        _curHealth = _maxHealth;
    }

    void OnPoolEnable()
    {
        _alive = true;
    }

    void Update()
    {
        if (debugHealthCycle)
        {
            if (_curHealth > 1)
            {
                UpdateHealth(1);
            }
            else
            {
                UpdateHealth(-999);
            }
        }
    }

	public void UpdateHealth(int healthChange) 
	{
        // The sign is inverted: positive values are damage and negative values heal, so 30 applied
        // to 100 leaves 70.
        _curHealth = _curHealth + ((-1) * healthChange);
        CheckHealth();
	}


	public void PlayHitByLaserEffect()
	{
		if(_laserDamageSound != null)
		{
			// Pitch is spread evenly across the variance, giving 1 ± 0.05 with the defaults.
			AudioSourceManager.PlayClipAtPoint(
				AudioSourceManager.MixerGroup.SFX, 
				_laserDamageSound, 
				transform.position, 
				_laserDamageVolume, 
				_laserDamagePanType,
				0f,
				_laserDamagePitch + Random.Range(-_laserDamagePitchVariance/2, _laserDamagePitchVariance/2),
				false);
				
				
		}
	}

    private void CheckHealth()
    {
        if (_curHealth <= 0)
        {
            _curHealth = 0;
            // _alive makes HandleUnitDeath run once per life, even if more damage arrives at 0
            // health.
            if (_alive)
            {
                _alive = false;
                var unitDeath = GetComponent<UnitDeathBase>();
                if (unitDeath != null)
                {
                    unitDeath.HandleUnitDeath();
                }
            }
        }
        else
        {
            if (_curHealth > _maxHealth)
            {
                _curHealth = _maxHealth;
            }
            // For example, 45 of 60 gives 0.75; the float casts prevent integer division from
            // yielding 0.
            _healthPercentage = (float)_curHealth / (float)_maxHealth;
        }
    }

    public void SetHealthFromPercentage()
    {
        // For example, a _maxHealth of 200 with 0.37 gives 74; CheckHealth then clamps the value
        // and recomputes the percentage.
        _curHealth = Mathf.RoundToInt((float)_maxHealth * _healthPercentage);
        CheckHealth();
    }
}
