/*
 * A turret brain that stays idle until PoweredObjectManager enables it, then targets the player
 * once an initial delay has passed. A static toggle alternates across enabled turrets. Every
 * second turret whose slot-0 ability is a MissileSystemSensorsTargeter waits half its launch
 * interval before attacking. Each power level exchanges the ability module at the matching index
 * with the one at index 0. Cutting power pops and disables the shields, turns off the sensors and
 * deactivates the index-0 ability.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PoweredTurretBrain : TurretBrain, IPoweredObject, IPoweredBrain
{
	private bool _activated;

	private Entity _player;

	private float _delayCounter;

	private float _initialDelay;

	private bool _delayOver;

	/// <summary>
	/// Static, so it alternates across all instances: the first EnableObject sets it true and
	/// delays, the second sets it false, and so on.
	/// </summary>
	private static bool _delayAttack;

	public GameObject ObjRoot
	{
		get
		{
			// A destroyed component converts to false. Before Initialize this returns null.
			if (this && _initialized)
			{
				return entity.gameObject;
			}
			return null;
		}
	}

	public Vector3 ObjectPos
	{
		get
		{
			if (this && _initialized)
			{
				return entity.body.position;
			}
			return Vector3.zero;
		}
	}

	public Action<int> OnPowerLevelChanged { get; set; }

	public override void Initialize()
	{
		base.Initialize();
		PlayerEntity.OnPlayerCreated += RegisterPlayer;
		Singleton<PoweredObjectManager>.Instance.RegisterPoweredObj(this);
		// Shields stay invincible until CutMainPower turns this off.
		base.entity.damage.SetShieldsInvincible(isInvincible: true);
	}

	public override void UpdateManaged()
	{
		if (_activated)
		{
			base.UpdateManaged();
			if (!_delayOver)
			{
				// If _initialDelay is still 0, the first activated update ends the delay.
				_delayCounter += Time.deltaTime;
				if (_delayCounter >= _initialDelay)
				{
					_delayOver = true;
					SetNewBehavior();
				}
			}
		}
	}

	public override void Detach()
	{
		base.Detach();
		Singleton<PoweredObjectManager>.Instance.DisableObject(this);
		PlayerEntity.OnPlayerCreated -= RegisterPlayer;
	}

	protected override void UpdateAttackTarget()
	{
		// Slot 0 fires only once the delay is over and the turret is attacking. In any other case
		// it is deactivated.
		if (_behaviorState == TurretBehaviorState.Attacking && _delayOver)
		{
			if (base.entity.abilities[0] is IDirectedAbility directedAbility)
			{
				directedAbility.ActivateAbility(CalculateHeadingToTargetPos());
			}
			else
			{
				base.entity.abilities[0].ActivateAbility();
			}
		}
		else
		{
			base.entity.abilities[0].DeactivateAbility();
		}
	}

	protected override void LaunchMissiles()
	{
		if (!_delayOver)
		{
			return;
		}
		MissileSystemModule missileSystemModule = base.entity.abilities[0] as MissileSystemModule;
		if (missileSystemModule != null)
		{
			missileSystemModule.FireMissilesNow(new List<GameObject> { _target._sightReference.gameObject });
		}
	}

	public void EnableObject()
	{
		_activated = true;
		base.entity.sensors.SetTarget(_player);
		_delayAttack = !_delayAttack;
		if (_delayAttack)
		{
			MissileSystemSensorsTargeter missileSystemSensorsTargeter = base.entity.abilities[0] as MissileSystemSensorsTargeter;
			if (missileSystemSensorsTargeter != null)
			{
				_initialDelay = missileSystemSensorsTargeter.launchInterval * 0.5f;
			}
		}
	}

	public void SetPowerLevel(int powerLevel)
	{
		// Manager levels start at 1, so level 1 maps to index 0 and level 3 to index 2. Example:
		// level 2 exchanges the modules at indices 0 and 1 through their indices and ability
		// definitions, then deactivates the module that left index 0.
		powerLevel--;
		if (powerLevel < 3 && powerLevel >= 0 && base.entity.abilities[powerLevel] is AbilityModule newInstance)
		{
			AbilityModule previousModule = base.entity.abilities[0] as AbilityModule;
			(base.entity.abilities[powerLevel] as AbilityModule).SetAbilityModuleIndex(0);
			base.entity.abilityDefs[0].instance = base.entity.abilities[powerLevel] as AbilityModule;
			previousModule.SetAbilityModuleIndex(powerLevel);
			base.entity.abilityDefs[powerLevel].instance = previousModule;
			previousModule.DeactivateAbility();
		}
	}

	public override void ToggleTrackableObjectActive(bool active)
	{
		// Once activated, requests to deactivate are ignored, and a reactivation points the
		// sensors at the player again first.
		if (_activated)
		{
			if (active)
			{
				base.entity.sensors.SetTarget(_player);
				base.ToggleTrackableObjectActive(active);
			}
		}
		else
		{
			base.ToggleTrackableObjectActive(active);
		}
	}

	public void RegisterPlayer(Entity player)
	{
		_player = player;
	}

	public void CutBrainPower()
	{
		// Removing itself from the manager first raises the power level for the remaining objects;
		// then this turret shuts down.
		Singleton<PoweredObjectManager>.Instance.DisableObject(this);
		CutMainPower();
	}

	public void CutMainPower()
	{
		entity.damage.SetShieldsInvincible(isInvincible: false);
		entity.damage.SetShieldsEnabled(enable: false);
		DamageInfo damageInfo = ReusableObjectBase<DamageInfo>.NewObject();
		damageInfo._popShields = true;
		entity.damage.DealDamage(damageInfo);
		entity.sensors.ToggleSensorsManager(active: false);
		entity.sensors.ToggleSensorCone(active: false);
		entity.abilities[0].DeactivateAbility();
		_activated = false;
	}
}
