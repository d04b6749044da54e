/// <summary>
/// Energy of an entity, spent as a pool or as rechargeable blocks; a block can be held by a locking
/// module.
/// </summary>
public interface IEnergyModule : IModule
{
	bool IsCooling();

	bool EnergyAvailable(float cost, EnergyUseageType usageType, float minActivationCost = -1, bool spendIfNotEnoughEnergy = false);

	/// <summary>
	/// duration defaults to 0, and minActivationCost defaults to -1, as in EnergyAvailable.
	/// </summary>
	bool UseEnergy(float cost, EnergyUseageType costType, float duration = 0f, float minActivationCost = -1f, bool spendIfNotEnoughEnergy = false);

	float PercentageEnergyAvailable();

	int AvailableEnergyBlocksCount();

	int MaxEnergyBlocks();

	bool EnergyBlocksAvailable();

	void DrainEnergyBlocks();

	bool UseEnergyBlock();

	/// <summary>
	/// A block used this way stays tied to lockingModule until ReleaseLockingModule is called.
	/// </summary>
	bool UseEnergyBlock(Module lockingModule);

	void ReleaseLockingModule(Module lockingModule);

	float EnergyBlockRechargePercent(int blockNumber);
}
