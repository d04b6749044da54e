/// <summary>
/// This is used when interacting with Entities that don't have this module. Encapsulates simpler logic into the module rather than spread out across several non-subscribed entities.
/// </summary>
public class DummyEnergyModule : IEnergyModule
{
	#region Methods
	/// <summary>
	/// Every query reports full energy and usable blocks, so entities without the module are never
	/// blocked from acting.
	/// </summary>
	public bool IsCooling() { return false; }
	
	public bool EnergyAvailable(float cost, EnergyUseageType usageType, float minActivationCost = -1, bool spendIfNotEnoughEnergy = false) { return true; }
	
	public bool UseEnergy(float cost, EnergyUseageType costType, float duration = 0f, float minActivationCost = -1f, bool spendIfNotEnoughEnergy = false) { return true; }
	#endregion
	
	#region Accessor Functions
	public float PercentageEnergyAvailable() { return 1; }
	
	public int AvailableEnergyBlocksCount() { return 1; }
	
	public int MaxEnergyBlocks() { return 1; }
	
	public bool EnergyBlocksAvailable() { return true; }
	#endregion
	#region Mutator Functions
	/// <summary>
	/// Mutators do nothing because there is no state to change.
	/// </summary>
	public void DrainEnergyBlocks() { }
	
	public bool UseEnergyBlock() { return true; }
	
	public bool UseEnergyBlock(Module lockingModule) { return true; }
	
	public void ReleaseLockingModule(Module lockingModule) { }
	#endregion
	public float EnergyBlockRechargePercent(int blockNumber) { return 1f; }
	
	public void ApplyStatTable() { }
}
