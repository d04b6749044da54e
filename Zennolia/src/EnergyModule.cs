/*
 * Tracks two separate energy resources for an entity. A continuous bar is spent through UseEnergy,
 * which also restarts a cooldown coroutine; once the wait ends, a recharge coroutine refills the
 * bar until it is full or the next spend stops it. Discrete blocks are taken by UseEnergyBlock and
 * regained one at a time by Update, which alternates cooldown and recharge periods on one shared
 * counter. While any module holds a block, the block cooldown timer stands still. ApplyStatTable
 * sets the limits and refills both resources.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// This module manages an (engine) energy bar as well as (weapon) energy blocks
/// </summary>
public class EnergyModule : Module, IEnergyModule
{
    /// <summary>
    /// Shared fallback for entities that have no energy module.
    /// </summary>
    public static IEnergyModule dummyModule = new DummyEnergyModule();
	
	/// <summary>
	/// When active, it is evaluated at current/max energy to pick the rate used for a whole
	/// recharge.
	/// </summary>
	public ToggleableAnimationCurve rechargeRateCurve;	
	/// <summary>
	/// When active, it is evaluated at current/max energy to give the cooldown wait in seconds in
	/// place of coolDownRate.
	/// </summary>
	public ToggleableAnimationCurve cooldownRateCurve;
	
	#region Engine Energy Variables
	public float maxEnergy = 250.0f;					
	public float rechargeRate = 20.0f;					
	/// <summary>
	/// Used as a wait in seconds after the last spend before recharging starts.
	/// </summary>
	public float coolDownRate = 1.0f;					
	
	/// <summary>
	/// The value shown by PercentageEnergyAvailable; it can lag behind _currentEnergy while a spend
	/// is drawn down.
	/// </summary>
	[HideInInspector]
	public float _visibleEnergy = 0.0f;
	private float _currentEnergyIntern;
	public float _currentEnergy {
		get { return _currentEnergyIntern; }
		// Every write is clamped to 0..EffectiveMaxEnergy; for example, setting 300 with a max of
		// 250 stores 250.
		set { _currentEnergyIntern = Mathf.Clamp(value, 0, EffectiveMaxEnergy); }
	}
	[HideInInspector]
	public bool _energyDepleted;						//  Has the energy been depleted to zero?
	[HideInInspector]
	public bool _recharging;							//  Is the player currently recharging?
	
	private bool _cooling;								//  Is the cool down system active?
	[HideInInspector]
	public float _coolCount = 0.0f;						//  Tracks the progess towards cooling completion
	/// <summary>
	/// Cooldown length in seconds, chosen by ResetCooldown.
	/// </summary>
	private float _curCooldownRate;
	#endregion
	
	
	#region Energy Block Variables
	public int maxEnergyBlocks;							//  Specifies the max amount of energy blocks
	public bool cancelRechargeOnUse;  					//  Does using an energy block cancel the recharge? Or not.
	public float energyBlockRechargePeriod;				//  Seconds before an energy block is recharged
	public float energyBlockCooldownPeriod = 0f;		//  Seconds between using an energy block and the recharge beginning
	public bool cooldownEachEnergyBlock;				// Each energy block receives a cooldown when used if set to true.
	public float energyBlocksEmptyCooldownPeriod = 0f;	//  Additional seconds the weapon cannot be recharged when empty
	
	private int _energyBlocksAvailable;					//  How many energy blocks are available to use?
	private bool _energyBlockCooling;					//  Is the module currently cooling down from a block discharge?
	private bool _energyBlockRecharging;				//  Is the module currently regaining energy blocks?
	private float _currentEnergyBlockPeriod;			// 	Current cooldown or recharge period seconds for the current cooldown/recharge period
	private float _currentEnergyBlockCounter;			//  Counts down seconds of a cooldown or recharge period
	private float _energyBlockRechargePercent;			// 	Percentage through the recharging of the top missing energy block. (0f = not recharged, 1f = fully recharged)
	#endregion
	
	/// <summary>
	/// Modules holding a block; while any are listed, the block cooldown counter does not advance.
	/// </summary>
	private List<Module> _lockingModules = new List<Module>();
	
	public override void Initialize()
	{
		base.Initialize();
		ApplyStatTable();
	}
	
	public float EffectiveMaxEnergy { get {return maxEnergy;} }
	
	public override void ApplyStatTable()
	{
		// Player entities take the bar size from the EngineBoostTime stat; other entities keep the
		// inspector value.
		maxEnergy = entity is PlayerEntity ? entity.statTable.GetFloat(EntityStatKeys.EngineBoostTime) : maxEnergy;
		float engineStatRechargeTime = entity.statTable.GetFloat(EntityStatKeys.EngineBoostRechargeTime);
		// Converts a full-bar recharge time into a per-second rate, e.g. a bar of 1 over 4 seconds
		// gives 0.25 per second. A time of zero or less gives float.MaxValue, so the clamp refills
		// the bar in one frame.
		rechargeRate = engineStatRechargeTime > 0 ? EffectiveMaxEnergy / engineStatRechargeTime : float.MaxValue;
		_currentEnergyIntern = 0f;
		// The bar is refilled after the max may have changed, so the clamp uses the new limit.
		_currentEnergy = EffectiveMaxEnergy;
		_visibleEnergy = EffectiveMaxEnergy;
		_energyBlocksAvailable = maxEnergyBlocks;
	}

	public override void Detach()
	{
		base.Detach();
	}
	
	public override void AddModuleState ( ModuleStates state )
	{
		// Only Background is handled: it is added once, and only while no module on the entity is
		// Locked; every other state is ignored here.
		if (state == ModuleStates.Background)
		{
			if ((moduleState & state) == 0)
			{
				if (entity.GetModulesWithState(ModuleStates.Locked).Count == 0)
				{
					moduleState = moduleState | state;
				}
			}
		}
	}
	
	public override void RemoveModuleState ( ModuleStates state )
	{
		if (state == ModuleStates.Background)
		{
			if ((moduleState & state) != 0)
			{
				// The XOR is reached only when the bit is set, so it clears that bit.
				moduleState = moduleState ^ state;				
			}
		}
	}
	
	void Update()
	{
		if (_energyBlockCooling || _energyBlockRecharging)
		{
			// Recharging always advances the counter; cooldown advances it only when no module
			// holds a block.
			if (!_energyBlockCooling || (_energyBlockCooling && _lockingModules.Count == 0))
			{
				_currentEnergyBlockCounter += Time.deltaTime;	
			}
			
			if (_energyBlockRecharging)
			{
				// For example, a counter of 1 in a 4-second period gives 0.25.
				_energyBlockRechargePercent = Mathf.Clamp01(_currentEnergyBlockCounter / _currentEnergyBlockPeriod);
			}
			
			if (_currentEnergyBlockCounter >= _currentEnergyBlockPeriod)
			{
				// Subtracting instead of zeroing carries any overshoot into the next period.
				_currentEnergyBlockCounter -= _currentEnergyBlockPeriod;
			
				if (_energyBlockCooling)
				{
					_energyBlockCooling = false;
					// Returns without recharging when all blocks are present, which leaves both
					// flags false so Update idles.
					StartEnergyBlockRecharge();
				}
				else if (_energyBlockRecharging)
				{
					_energyBlockRecharging = false;
					EnableEnergyBlock();
					// With cooldownEachEnergyBlock, each regained block is followed by a cooldown;
					// otherwise recharges chain directly.
					if (cooldownEachEnergyBlock)
					{
						StartEnergyBlockCooldown();
					}
					else
					{
						StartEnergyBlockRecharge();
					}
				}
			}
		}
	}
	
	public bool EnergyAvailable(float cost, EnergyUseageType useageType = EnergyUseageType.SingleUse, float minActivationCost = -1, bool spendIfNotEnoughEnergy = false)
	{
		// Converts a per-time cost into this frame's cost, while a SingleUse cost applies whole;
		// for example, 30 PerRealWorldSecond at a deltaTime of 0.02 needs 0.6.
		float deltaUsageTime = 1.0f;
		if (useageType == EnergyUseageType.PerRealWorldSecond)
		{
			deltaUsageTime = Time.deltaTime;
		}
		else if (useageType == EnergyUseageType.PerPhysicsFrame) {
			deltaUsageTime = Time.fixedDeltaTime;
		}
		// A minActivationCost of -1 turns this lower threshold off.
		if (minActivationCost > -1 && _currentEnergy >= minActivationCost * deltaUsageTime)
		{
			return true;
		}
		// Passes on any energy above 1, whatever the cost.
		if (spendIfNotEnoughEnergy && _currentEnergy > 1)
		{
			return true;
		}
		return _currentEnergy >= cost * deltaUsageTime;
	}
	
	public virtual bool UseEnergy(float energyCost, EnergyUseageType costType, float duration = 0, float minActivationCost = -1, bool spendIfNotEnoughEnergy = false)
	{
		EnergyDependentAction deductingAction = new EnergyDependentAction(energyCost, costType, duration);
		// A SingleUse cost with a duration is taken from _currentEnergy at once, while the
		// displayed value falls over that duration in DeductLerpedCost.
		if (deductingAction._costType == EnergyUseageType.SingleUse && deductingAction._duration > 0)
		{
			if (_currentEnergy >= deductingAction._cost || (minActivationCost > -1 && _currentEnergy >= minActivationCost) || (spendIfNotEnoughEnergy && _currentEnergy > 0))
			{
				StartCoroutine(DeductLerpedCost(deductingAction));
			}
			else
			{
				return false;	
			}
		}
		else
		{
			float deltaUseTime = 1.0f;
			if (deductingAction._costType == EnergyUseageType.PerRealWorldSecond)
			{
				deltaUseTime = Time.deltaTime;
			}
			else if (deductingAction._costType == EnergyUseageType.PerPhysicsFrame)
			{
				deltaUseTime = Time.fixedDeltaTime;
			}
			// For example, 30 PerPhysicsFrame with a fixedDeltaTime of 0.02 removes 0.6 from both
			// values.
			float costThisFrame = (deductingAction._cost * deltaUseTime);
			if (_currentEnergy >= deductingAction._cost || (minActivationCost > -1 && _currentEnergy >= minActivationCost) || (spendIfNotEnoughEnergy && _currentEnergy > 0))
			{
				_currentEnergy -= costThisFrame;
				// Allow visible energy to fall lower than current energy so a visual decrease happens when spending
				_visibleEnergy -= costThisFrame;
			}
			else
			{
				return false;	
			}
		}
		
		// Restarts the cooldown; clearing _recharging afterwards ends any running RechargeEnergy
		// loop on its next frame.
		CheckEnergyState();	
		_recharging = false;
		return true;
	}
	
	IEnumerator DeductLerpedCost(EnergyDependentAction deductingAction)
	{
		_currentEnergy -= deductingAction._cost;
		while (deductingAction._useCount < deductingAction._duration)
		{
			// Spreads the cost evenly: a cost of 10 over 0.5 s at a deltaTime of 0.1 removes 2 per
			// frame for five frames, and the cap below keeps the total at exactly the cost.
			float costThisFrame = (deductingAction._cost / deductingAction._duration) * Time.deltaTime;
			if (deductingAction._accummulatedCost + costThisFrame > deductingAction._cost)
			{
				costThisFrame = deductingAction._cost - deductingAction._accummulatedCost;
			}
			_visibleEnergy -= costThisFrame;
			deductingAction._accummulatedCost += costThisFrame;
			deductingAction._useCount += Time.deltaTime;
			// Restarts the cooldown wait every frame, so recharging cannot begin until the visible
			// drain ends and a full wait has passed.
			ResetCooldown();
			yield return null;
		}
	}
	
	void ResetCooldown()
	{
		_coolCount = 0f;
		// Samples the curve at the current fraction; for example, 125 of 250 samples it at 0.5.
		_curCooldownRate = cooldownRateCurve._active ? cooldownRateCurve._data.Evaluate(_currentEnergy / EffectiveMaxEnergy) : coolDownRate;
	}

	private IEnumerator CooldownEnergyBank()
	{
		_cooling = true;
		ResetCooldown();
		// The wait is counted in seconds of Time.deltaTime.
		while (_coolCount < _curCooldownRate)
		{
			_coolCount += Time.deltaTime;
			yield return null;
		}
		_cooling = false;
		_coolCount = 0;
		// _cooling is cleared first so that a spend during the recharge starts a fresh cooldown
		// instead of resetting a finished one.
		StartCoroutine(RechargeEnergy());
	}
	
        private IEnumerator RechargeEnergy ()
        {
		_recharging = true;
		_energyDepleted = false;
		// The rate is sampled once at the start and kept until the bar is full; for example, a max
		// of 250 at rate 20 refills from empty in 12.5 seconds.
		float curRechargeRate = rechargeRateCurve._active ? rechargeRateCurve._data.Evaluate(_currentEnergy / EffectiveMaxEnergy) : rechargeRate;
		while ( _recharging )
		{
			_currentEnergy += curRechargeRate * Time.deltaTime;
			if ( _currentEnergy >= EffectiveMaxEnergy ) 
			{
				_recharging = false;
				_currentEnergy = EffectiveMaxEnergy;
			}
			// The visible value catches up to the real one while recharging.
			_visibleEnergy = _currentEnergy;
			yield return null;
		}
        }
	
	private void CheckEnergyState ()
	{
		// RechargeEnergy clears the depletion flag when it starts.
		if ( _currentEnergy <= 0 )
		{
			_currentEnergy = 0;
			_visibleEnergy = 0;
			_energyDepleted = true;
		}
		// Only one cooldown coroutine runs at a time; later spends just restart its timer.
		if ( !_cooling )
		{
			StartCoroutine(CooldownEnergyBank());
		}
		else
		{
			ResetCooldown();
		}
	}
	
	public bool IsCooling()
	{
		return _cooling;
	}
	
	public float PercentageEnergyAvailable()
	{
		// Based on the visible value, so the bar shows the gradual drain.
		return _visibleEnergy / EffectiveMaxEnergy;
	}
	
	public int AvailableEnergyBlocksCount()
	{
		return _energyBlocksAvailable;
	}

	public int MaxEnergyBlocks()
	{
		return maxEnergyBlocks;
	}
	
	public bool EnergyBlocksAvailable()
	{
		return AvailableEnergyBlocksCount() > 0;
	}
	
	public bool UseEnergyBlock()
	{
		if (EnergyBlocksAvailable())
		{
			DisableEnergyBlock();
			return true;
		}
		return false;
	}
	
	public bool UseEnergyBlock(Module lockingModule)
	{
		bool success = UseEnergyBlock();
		// A module is listed at most once, and only when a block was actually taken.
		if (success && !_lockingModules.Contains(lockingModule))
		{
			_lockingModules.Add(lockingModule);
		}
		return success;
	}
	
	public void DrainEnergyBlocks()
	{
		_energyBlocksAvailable = 0;
		_currentEnergyBlockCounter = 0.0f;
		_energyBlockCooling = true;
		// One combined wait, the normal cooldown plus the empty penalty, after which blocks
		// recharge one at a time.
		_currentEnergyBlockPeriod = energyBlockCooldownPeriod + energyBlocksEmptyCooldownPeriod;
		_energyBlockRechargePercent = 0.0f;
		_energyBlockRecharging = false;
	}
	
	public void ReleaseLockingModule(Module lockingModule)
	{
		_lockingModules.Remove(lockingModule);
	}
	
	/// <summary>
	/// Blocks are indexed from 0: with 3 available, blocks 0 to 2 return 1, block 3 returns the
	/// partial recharge and higher ones return 0.
	/// </summary>
	public float EnergyBlockRechargePercent (int blockNumber)
	{
		if (blockNumber < _energyBlocksAvailable)
		{
			return 1f;
		}
		else if (blockNumber == _energyBlocksAvailable)
		{
			return _energyBlockRechargePercent;
		}
		else
		{
			return 0f;
		}
	}
	
	private void EnableEnergyBlock()
	{
		// The count never exceeds maxEnergyBlocks.
		if (_energyBlocksAvailable < maxEnergyBlocks)
		{
			_energyBlocksAvailable++;
		}
		_energyBlockRechargePercent = 0.0f;
	}
	
	private void DisableEnergyBlock()
	{
		if (_energyBlocksAvailable > 0)
		{
			_energyBlocksAvailable--;
			_currentEnergyBlockCounter = 0.0f;
			// StartEnergyBlockCooldown sets the period, so the empty penalty has to be added after
			// this call.
			StartEnergyBlockCooldown();
			if (_energyBlocksAvailable == 0)
			{
				_currentEnergyBlockPeriod += energyBlocksEmptyCooldownPeriod;
			}
		}
	}
	
	private void StartEnergyBlockCooldown()
	{
		// Without this flag, partial progress survives and is resumed by StartEnergyBlockRecharge.
		if (cancelRechargeOnUse)
		{
			_energyBlockRechargePercent = 0.0f;
		}
		_currentEnergyBlockPeriod = energyBlockCooldownPeriod;
		_energyBlockCooling = true;
		_energyBlockRecharging = false;
	}
	
	private void StartEnergyBlockRecharge()
	{
		if (_energyBlocksAvailable == maxEnergyBlocks)
		{
			return;
		}
		if (cancelRechargeOnUse)
		{
			_energyBlockRechargePercent = 0.0f;
		}
		else
		{
			// Resumes partial progress; for example, a period of 4 and a percent of 0.25 set the
			// counter to 1, which leaves 3 seconds.
			_currentEnergyBlockCounter = energyBlockRechargePeriod * _energyBlockRechargePercent;
		}
		_currentEnergyBlockPeriod = energyBlockRechargePeriod;
		_energyBlockRecharging = true;
	}
	
	/// <summary>
	/// Record of one spend; as a struct it is copied into DeductLerpedCost, which updates its own
	/// copy.
	/// </summary>
	private struct EnergyDependentAction
	{
		public float _cost;
		public EnergyUseageType _costType;
		public float _duration;
		public float _useCount;
		public float _accummulatedCost;
		
		public EnergyDependentAction(float cost, EnergyUseageType costType, float duration)
		{
			_cost = cost;
			_costType = costType;
			_duration = duration;
			_useCount = 0;
			_accummulatedCost = 0;
		}
	}
}
