/*
 * Runs a dodge ("juke"). AttemptJuke passes only when CanJuke allows it; it then makes the entity
 * invincible and ungrabbable and starts the JukeUpdate coroutine. While the module is locked, that
 * coroutine drives body depth, scale and roll from the curves over jukeDuration. When the loop
 * finishes it only sets _jukeComplete, and the next LateUpdateManaged calls EndJuke to reset the
 * body and start the cooldown. LateUpdate shows the cooldown progress on a HUD timer bar for
 * player entities. While juking, normal roll speed is zero and the juke roll is added to the body
 * rotation angle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class JukeEngineModule : ShipEngineModule, IJukeEngineModule {
	public bool jukeUsesEnergy;
	public float jukeEnergyCostPerSec;
	public float minJukeEnergyCost;
	public float jukeDuration = 0.5f;
	public float jukeEarlyVulnerabilityDuration;

	public float jukeCooldownDuration;
	public float _maxJukeHeight;

	public AnimationCurve _jukeRollCurve;
	public AnimationCurve _jukeHeightCurve;

	public float _sizeScalar;

	bool _cooldownActive;

	/// <summary>
	/// Starting at -float.MaxValue makes the elapsed time huge, so the first juke is never blocked
	/// by the cooldown.
	/// </summary>
	float _lastJukeEndTime = -float.MaxValue;

	bool _juking;
	bool _jukeComplete;

	float _jukeRollProgress;

	int _initialColliderLayer;

	float _savedRollDirection;

	public override void LateUpdateManaged()
	{
		base.LateUpdateManaged();

		if (_jukeComplete)
		{
			_jukeComplete = false;
			EndJuke();
		}	
	}

	public void LateUpdate()
	{
		if (entity is PlayerEntity && !_juking && _cooldownActive)
		{
			// Example: with a cooldown of 2 and a juke that ended at time 10, a time of 11 gives
			// progress 0.5; the bar hides once progress reaches 1.
			float progress = jukeCooldownDuration > 0 ? (Time.time - _lastJukeEndTime) / jukeCooldownDuration : 0;
			if (progress >= 1.0f)
			{
				_cooldownActive = false;
				EntityOverlayHUDController.Instance.HideTimerBar(entity);
			}
			else
			{
				EntityOverlayHUDController.Instance.UpdateTimerBar(entity, progress);
			}
		}
	}

	public override void ApplyStatTable()
	{
		base.ApplyStatTable();

		jukeCooldownDuration = entity.statTable.GetFloat(EntityStatKeys.DodgeCooldownTime);
	}

	protected override float rollSpeed 
	{
		get
		{
			if (_juking)
				return 0;

			return base.rollSpeed;
		}
	}

	protected override void UpdateEngineEffects()
	{
		if (_juking)
		{
			// When JUKING - kick on JUKE and Boost //
			_engineEffects.SetEngineStateActive(EngineStates.Juke, true, true);
			_engineEffects.SetEngineStateActive(EngineStates.Boost, true, true);
			
			_engineEffects.SetEngineStateActive(EngineStates.Thrust, false, true);
			_engineEffects.SetEngineStateActive(EngineStates.Stabilize, false, true);
		}
		else
		{
			_engineEffects.SetEngineStateActive(EngineStates.Juke, false, true);
			// When NOT JUKING - use defaults //
			base.UpdateEngineEffects();
		}
	}


	public override Vector3 GetStateForward(EngineStates state)
	{
		switch (state)
		{
		// The juke pushes along the body's right axis, flipped by the sign of the current roll
		// angle.
		case EngineStates.Juke: return entity.body.right * Mathf.Sign(_currentRollAngle);
		}

		return base.GetStateForward(state);
	}

	public bool AttemptJuke()
	{
		if (CanJuke())
		{
			InitiateJuke();
			
			StartCoroutine(JukeUpdate());
			
			return true;
		}

		return false;
	}

	bool CanJuke()
	{
		if (_juking)
			return false;

		// HardLocked modules block the juke for every entity except AI entities.
		if (!(entity is AIEntity) && entity.GetModulesWithState(ModuleStates.HardLocked).Count > 0)
			return false;

		if (jukeUsesEnergy && !entity.energy.EnergyAvailable(jukeEnergyCostPerSec, EnergyUseageType.SingleUse, minJukeEnergyCost))
			return false;
		
		if ((Time.time - _lastJukeEndTime) < jukeCooldownDuration)
			return false;

		if (entity.damage.IsStunned())
			return false;

		return true;
	}

	void InitiateJuke()
	{
		_juking = true;
		
		entity.damage.DisableDamageColliders();
		entity.damage.SetInvincible(true);
		
		// The roll direction is taken once, opposite to the current roll, and stays fixed for the
		// whole juke.
		_savedRollDirection = Mathf.Sign(-_currentRollAngle);
		
		(entity.mobility as MobilityModule).allowEntityToBeGrabbed = false;

		DroidEffectsHandler.TriggerEffect(entity, DroidAbilityType.DodgeRecharge, entity.transform);
	}

	IEnumerator JukeUpdate()
	{
		moduleState |= ModuleStates.Locked;

		float jukeCounter = jukeDuration;
		float jukeProgress = 0.0f;

		// Example: a duration of 0.5 and an early vulnerability of 0.1 end invincibility after 0.4
		// s, while the body is still animating.
		float jukeInvincibleCounter = jukeDuration - jukeEarlyVulnerabilityDuration;
		
		bool endedInvincibility = false;

		var jukeRumble = ReusableObjectBase<ControllerRumbleEvent>.NewObject();
		jukeRumble.rumbleDuration = 0.0f;
		jukeRumble.recurring = true;
		
		InputManager.Instance._PlayerInputManagers[1].AddControllerRumbleEvent(jukeRumble);

		jukeRumble.switchFrequencyLow = 90;
		jukeRumble.switchFrequencyHigh = 110;

		while (jukeCounter > 0.0f)
		{
			jukeProgress = Mathf.Clamp01(jukeCounter / jukeDuration);

			// Triangle shape that peaks mid-juke. At progress 0.5 the motor intensity is
			// Lerp(0.25, 0.75, 0.5) = 0.5, and it falls back toward 0.25 at both ends.
			float rumbleProgress = jukeProgress < 0.5f ? jukeProgress : 1-jukeProgress;

			jukeRumble.startingSmallMotorIntensity = Mathf.Lerp(0.25f, 0.75f, rumbleProgress);
			jukeRumble.switchAmplitudeLow = jukeRumble.switchAmplitudeHigh = jukeRumble.startingSmallMotorIntensity / 2;

			// Inverted so the curves are evaluated from 0 at the start of the juke up to 1 at its
			// end.
			jukeProgress = 1 - jukeProgress;
			
			float currHeight = _jukeHeightCurve.Evaluate(jukeProgress) * _maxJukeHeight;
			entity.body.SetBodyDepth(currHeight);
			
			float sizeScalar = 1 + (_jukeHeightCurve.Evaluate(jukeProgress) * _sizeScalar);
			entity.body.SetBodyScale(sizeScalar);
			
			_jukeRollProgress = _jukeRollCurve.Evaluate(jukeProgress);
			
			jukeCounter -= Time.deltaTime;

			jukeInvincibleCounter -= Time.deltaTime;
			if (jukeInvincibleCounter < 0.0f && !endedInvincibility)
			{
				JukeEndInvincibility();
				
				endedInvincibility = true;
			}
			
			yield return null;
		}

		jukeRumble.recurring = false;

		moduleState &= ~ModuleStates.Locked;
		
		// EndJuke is deferred to LateUpdateManaged rather than called here.
		_jukeComplete = true;
		
		// Needed when the loop ends before the invincibility counter went below zero, for instance
		// with no early vulnerability window.
		if (!endedInvincibility)
			JukeEndInvincibility();
	}
	
	void JukeEndInvincibility()
	{
		entity.damage.EnableDamageColliders();

		// Invincibility granted by the stat table is left in place.
		if (!entity.statTable.GetBool(EntityStatKeys.Invincible))
			entity.damage.SetInvincible(false);
	}

	void EndJuke()
	{
		entity.body.SetBodyScale(1);
		entity.body.SetBodyDepth(0);
		
		_juking = false;

		(entity.mobility as MobilityModule).allowEntityToBeGrabbed = true;

		_lastJukeEndTime = Time.time;
		_cooldownActive = true;
	}

	protected override float CalculateBodyRotationAngle()
	{
		return base.CalculateBodyRotationAngle() + GetJukeRollAngle();
	}

	float GetJukeRollAngle()
	{
		if (_juking)
			return _jukeRollProgress * 360.0f * _savedRollDirection;
		
		return 0.0f;
	}
}
