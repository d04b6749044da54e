/*
 * Scales each hit on the player by the current difficulty's damage scalar and drives the
 * low-health feedback. Each late update compares the health percentage from before and after the
 * base update. A drop below lowHealthWarningThreshold starts a coroutine that repeats a warning
 * clip while health stays low. CheckHealth pushes effective health to the HUD and toggles its
 * warning. The shield helpers write directly into _shipShields and then call CheckShieldsStatus.
 * Start registers debug menu entries, and OnDestroy removes them unless _quit is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Summary:    Module that handles the processing of damage received by the player.
/// </summary>
public class PlayerDamageModule : DamageModule
{
    /// <summary>
    /// Taken from DifficultyManager in Start and replaceable through SetPlayerDifficulty;
    /// ProcessDamage multiplies every hit by its _damageScalar.
    /// </summary>
    private DifficultyManager.DamageScalarSetting _curDifficulty;

    [Header("Health Warning")]
    public AudioClipReference _healthLowSound;

    [Header("Health Critical")]
    public AudioClipReference _healthCriticalSound;

    /// <summary>
    /// Keeps PlayHealthLowSoundAsync to a single running loop; it is cleared when that loop exits.
    /// </summary>
    protected bool _isHealthLowSoundPlaying;

    [InspectorButton("LastChanceFlash", ButtonWidth=160)]
    public bool lastChanceFlashDemo;
    
    public Color flashColor;
    public float minScreenFlashAlpha;
    public float screenFlashCount;
    public float screenFlashDuration;

    public AnimationCurve flashInCurve;
    public AnimationCurve flashOutCurve;

    public SimpleCameraShakeEvent lastChanceShake;

    /// <summary>
    /// Set true whenever effective health is at or above the threshold or any shield remains, and
    /// cleared once effective health is low with shields at zero.
    /// </summary>
    private bool _lastChanceFlash;

    [InspectorButton("LowHealthStrobeDemo", ButtonWidth=160)]
    public bool lowHealthStrobeDemo;
    
    public Color strobeColor;
    public float minStrobeVignette;
    public float maxStrobeVignette;

    public float minStrobeAberration;
    public float maxStrobeAberration;

    public float minStrobeAlpha;
    public float maxStrobeAlpha;

    public float strobeDuration;

    public AnimationCurve strobeInCurve;
    public AnimationCurve strobeOutCurve;

    /// <summary>
    /// A fraction of maxHealth: 0.3 means anything under 30% counts as low. It is shared by
    /// isLowHealth, the sound trigger, the flash and strobe reset and the HUD warning.
    /// </summary>
    public float lowHealthWarningThreshold = 0.3f;
	
    /// <summary>
    /// While true, the low-health loop skips the clip but keeps waiting; LateUpdateManaged clears
    /// it when health or shields recover.
    /// </summary>
    private bool _lowHealthStrobeActive;

    /// <summary>
    /// Seconds to wait between repeats of the low-health clip.
    /// </summary>
    public float _healthLowInterval = 1.0f;

    public override bool isLowHealth{
        get{
            // The comparison is strict, so exactly 0.3 of max health with a 0.3 threshold is not
            // low.
            return this.healthPercentage < this.lowHealthWarningThreshold;
        }
    }


    /// <summary>
    /// Starts this instance.
    /// </summary>
    private void Start()
    {
	    _curDifficulty = DifficultyManager.Instance.GetCurrentDamageScalar();

	    // Entries are built only when the debug menu reports it is ready; they are registered with
	    // this as owner so OnDestroy can remove them.
	    DebugMenuManager.onDebugMenuReady += BuildDebugMenu;
    }

    public override void Initialize()
    {
		base.Initialize();

		// Top off our shields during initialization
		TopUpShields();
    }	

    public override void OnDestroy()
    {
        base.OnDestroy();

		if (_quit)
		{
			return;
		}

	    DebugMenuManager.RemoveMenuItems(this);
    }

    public void SetPlayerDifficulty(DifficultyManager.DamageScalarSetting newDifficulty)
    {
	    _curDifficulty = newDifficulty;
    }

    public void ReloadMaxHealth()
    {
	    this.maxHealth = entity.statTable.GetFloat(EntityStatKeys.MaxHealth);
    }
    /// <summary>
    /// Reloads max shield values.
    /// </summary>
    public void ReloadMaxShields()
    {
        _shipShields._maxShield = entity.statTable.GetFloat(EntityStatKeys.MaxShield);
        _shipShields.CheckShieldsStatus();
    }
    public void TopUpShields()
    {
	    // maxShields is synced from the shield component first. The current shield is then filled
	    // to EffectiveMaxShields rather than _maxShield, and CheckShieldsStatus reacts to the new
	    // value.
	    this.maxShields                 = this._shipShields._maxShield;
	    this._shipShields._curShield = this._shipShields.EffectiveMaxShields;
	    this._shipShields.CheckShieldsStatus();
    }

 
    /// <summary>
    /// Drop Shields to Zero
    /// </summary>
    public void DropShields()
    {
        this.maxShields = this._shipShields._maxShield;
        this._shipShields._curShield = 0;
        this._shipShields.CheckShieldsStatus();
    }

    public override void ApplyStatTable()
    {
        base.ApplyStatTable();
    }

	/// <summary>
	/// Processes the damage received.
	/// </summary>
	/// <param name="damage">Damage.</param>
	protected override void ProcessDamage(DamageInfo damage)
    {
		// Example: 10 damage with a 1.5 scalar reaches the base as 15. The rounding runs after the
		// base call, so the base works on the unrounded value, and callers later read 12.2 as 13.
		damage._damageValue *= _curDifficulty._damageScalar;
		
        base.ProcessDamage(damage);

		damage._damageValue = Mathf.Ceil(damage._damageValue);
    }

    public override void LateUpdateManaged()
    {
	    // Captured before the base update so a crossing within this frame can be seen. For
	    // example, 0.35 before and 0.25 after starts the sound, but exactly 0.3 before fails the
	    // strict test.
	    var cachedHealthPercentage = this.healthPercentage;
	    
	    
	    
        base.LateUpdateManaged();    


	    if (cachedHealthPercentage > lowHealthWarningThreshold &&
	        this.healthPercentage < lowHealthWarningThreshold)
	    {
		    this.StartCoroutine(this.PlayHealthLowSoundAsync());
	    }

	    
	    
	    //check for last chance flash / strobe
	    float effectiveHealthPercentage = this.currentEffectiveHealth / this.maxHealth;

	    // Uses effective health rather than healthPercentage. The flag is cleared once while
	    // health is low and shields are empty. It is rearmed, and the strobe cleared, only when
	    // effective health returns to the threshold or any shield returns.
	    if (effectiveHealthPercentage < this.lowHealthWarningThreshold && shieldPercentage == 0.0f && this._lastChanceFlash)
	    {
		    this._lastChanceFlash = false;
	    }
	    else if (effectiveHealthPercentage >= this.lowHealthWarningThreshold || shieldPercentage > 0)
	    {
		    this._lowHealthStrobeActive = false;
		    _lastChanceFlash = true;
	    }
    }


	public override void CheckHealth(DamageCollider damagedCollider = null, bool triggerSelfDestruct = false, float selfDestructDuration = 0, DamageInfo damage = null)
    {
        base.CheckHealth(damagedCollider, triggerSelfDestruct, selfDestructDuration, damage);

        // Update health
        PlayerHUDController.Instance.UpdateHealthHUD(this.currentEffectiveHealth, this.maxHealth);

        // Check if we should toggle the warning
        float healthPercentage = (this.maxHealth > 0) ? this.currentEffectiveHealth / this.maxHealth : 0;

        // If maxHealth is zero or less, the percentage counts as 0, so the warning turns on.
        PlayerHUDController.Instance.ToggleHealthWarning((healthPercentage < this.lowHealthWarningThreshold));
    }

    protected IEnumerator PlayHealthLowSoundAsync()
    {
	    // A second start while the loop is running does nothing, so repeated crossings don't stack
	    // loops. The loop plays the clip, waits the interval, then rechecks health, so it ends
	    // within one interval after recovery.
	    if (!this._isHealthLowSoundPlaying)
	    {
		    this._isHealthLowSoundPlaying = true;
		    while (this.healthPercentage < this.lowHealthWarningThreshold)
		    {
			    if (!this._lowHealthStrobeActive)
			    {
				    AudioSourceManager.PlayClipAtPoint(_healthLowSound, Vector3.zero);
			    }
				    yield return new WaitForSeconds(_healthLowInterval);
		    }
		    this._isHealthLowSoundPlaying = false;
	    }
    }
    
    protected void PlayHealthCriticalSound()
    {
        AudioSourceManager.PlayClipAtPoint(_healthCriticalSound, Vector3.zero);
    }
    
    public override bool ReceivePickup(PickupType type, float value, GameObject pickupObject, string resourceToAdd = null)
    {
        // Only a positive need from DegreePickupIsNeeded takes the pickup; the full value is added
        // and true is returned, otherwise health is untouched.
        if(DegreePickupIsNeeded(type) > 0)
        {
	        this.IncreaseHealth(value);
            return true;
        }

        return false;
    }
	
    public override void IncreaseHealth( float value)
    {
	    base.IncreaseHealth(value);
    }
    
    #region Debug Menu Items

    private void BuildDebugMenu()
    {
        // Damage Options
        DebugMenuManager.Instance.AddMenuItem("Player Options/Player Damage Options", new DebugMenuManager.ExternalDebugMenuItem(RechargeHealthDebug, "Recharge Health"), this);
        DebugMenuManager.Instance.AddMenuItem("Player Options/Player Damage Options", new DebugMenuManager.ExternalDebugMenuItem(TopUpShields, "Recharge Shields"), this);
        DebugMenuManager.Instance.AddMenuItem("Player Options/Player Damage Options", new DebugMenuManager.ExternalDebugMenuItem(DropShields, "Drop Shields"), this);
        DebugMenuManager.Instance.AddMenuItem("Player Options/Player Damage Options", new DebugMenuManager.ExternalDebugMenuItem(IncrementHealthDebug, "Increment Health"), this);
        DebugMenuManager.Instance.AddMenuItem("Player Options/Player Damage Options", new DebugMenuManager.ExternalDebugMenuItem(SetLowHealth, "Set Low Health"), this);
        DebugMenuManager.Instance.AddMenuItem("Player Options/Player Damage Options", new DebugMenuManager.ExternalDebugMenuToggle(ToggleUnkillableDebugOption, CheckUnkillableDebug, "Unkillable: "), this);
    }

    private void RechargeHealthDebug()
    {
        SetCurHealth(maxHealth);
    }

    private void IncrementHealthDebug()
    {
        // Adds one point only while current health is below max.
        if (curHealth < maxHealth)
        {
            IncreaseHealth(1);
        }
    }

    private void SetLowHealth()
    {
        // 1 is an absolute health value, not a percentage; with maxHealth 100 it leaves the player
        // at 1%.
        SetCurHealth(1);
    }

    private void ToggleInviciblityDebugOption()
    {
        SetInvincible(!invincible, true);
    }

    private bool CheckInvinciblityDebug()
    {
        return invincible;
    }

    private void ToggleUnkillableDebugOption()
    {
        SetUnkillable(!_unkillable);
    }

    private bool CheckUnkillableDebug()
    {
        return _unkillable;
    }

    #endregion
}
