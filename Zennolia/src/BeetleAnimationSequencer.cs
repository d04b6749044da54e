/*
 * Adds sound and attack tracking to the body sequencer. The Attack trigger and becoming Awake play
 * audio, MeleeStrike is turned into a "meleeStrikeTriggered" event, and _attacking follows the
 * AttackReady and AttackComplete events. A stun outside Frozen triggers Countered, which stops
 * thrust and ends a running attack.
 */
using UnityEngine;

public class BeetleAnimationSequencer : BodyAnimationSequencer
{
	public override void SetTrigger(string parameterName, bool triggerActive = true)
	{
		if (parameterName == "Attack" && triggerActive)
		{
			this._attackAudioQueuer.Play();
		}
		if (parameterName == "MeleeStrike")
		{
			this.AnimationEventPassthrough("meleeStrikeTriggered");
		}
		else if (parameterName == "Countered" && this._attacking)
		{
			((ShipEngineModule)this._bodyModule.entity.mobility).SetThrustThrottle(0f);
			// This goes through this class's override, so _attacking is cleared before the base
			// handles the event.
			this.AnimationEventPassthrough("AttackComplete");
		}
		base.SetTrigger(parameterName, triggerActive);
	}

	public override void SetBool(string parameterName, bool value)
	{
		if (parameterName == "Awake" && value)
		{
			this._takeOffAudioQueuer.Play();
		}
		else if (parameterName == "Stunned" && value && !this._bodyModule.HasState(ModuleStates.Frozen, ModuleStates.None))
		{
			this.SetTrigger("Countered", true);
		}
		base.SetBool(parameterName, value);
	}

	public override void AnimationEventPassthrough(string eventKey)
	{
		if (eventKey == "AttackReady")
		{
			this._attacking = true;
		}
		else if (eventKey == "AttackComplete")
		{
			this._attacking = false;
		}
		base.AnimationEventPassthrough(eventKey);
	}

	public AudioSourceClipReference _takeOffAudioQueuer;

	public AudioSourceClipReference _attackAudioQueuer;

	/// <summary>
	/// It is only true between the AttackReady and AttackComplete events.
	/// </summary>
	private bool _attacking;
}
