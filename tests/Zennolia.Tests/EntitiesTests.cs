using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Zennolia.Tests
{
	public class EntitiesTests
	{
		private static EnergyModule EnergyUnit(out Entity unit)
		{
			Units.Setup("\"maxHealth\":100,\"engineBoostRechargeTime\":0.1");
			GameObject energyPrefab = Units.Prefab<EnergyModule>("Energy");
			EnergyModule prefab = energyPrefab.GetComponent<EnergyModule>();
			prefab.rechargeRateCurve = new ToggleableAnimationCurve();
			prefab.cooldownRateCurve = new ToggleableAnimationCurve();
			prefab.maxEnergyBlocks = 3;
			prefab.energyBlockCooldownPeriod = 0.5f;
			prefab.energyBlockRechargePeriod = 1f;
			prefab.energyBlocksEmptyCooldownPeriod = 2f;
			unit = Units.Start(Units.Unit<Entity>(Vector3.zero, new Dictionary<Entity.ModuleType, GameObject> { { Entity.ModuleType.Energy, energyPrefab } }));
			return (EnergyModule)unit.energy;
		}

		[Fact]
		public void EnergySpentOverADurationDrainsTheBarThenCoolsAndRecharges()
		{
			Entity unit;
			EnergyModule energy = EnergyUnit(out unit);
			Assert.Equal(250f, energy._currentEnergy);
			Assert.Equal(10f, energy.rechargeRate);

			Assert.True(energy.UseEnergy(30f, EnergyUseageType.SingleUse, 1.5f));
			Assert.Equal(220f, energy._currentEnergy);
			EngineLoop.Run(45);
			Assert.InRange(energy._visibleEnergy, 233f, 237f);
			Assert.True(energy.IsCooling());

			// The drain ends at 1.5 s; the bar cools 1 s, then refills at 10 per second.
			EngineLoop.Run(120);
			Assert.True(energy._recharging);
			Assert.True(energy._currentEnergy > 220f && energy._currentEnergy < 250f);
			EngineLoop.RunUntil(() => !energy._recharging, 600);
			Assert.Equal(250f, energy._currentEnergy);
			Assert.Equal(1f, energy.PercentageEnergyAvailable());
			Assert.False(energy.UseEnergy(300f, EnergyUseageType.SingleUse));
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void EnergyBlocksCoolDownThenRechargeOneAtATimeAndALockFreezesTheCooldown()
		{
			Entity unit;
			EnergyModule energy = EnergyUnit(out unit);
			Module locker = unit.body;
			Assert.True(energy.UseEnergyBlock());
			Assert.True(energy.UseEnergyBlock(locker));
			Assert.Equal(1, energy.AvailableEnergyBlocksCount());

			EngineLoop.Run(60);
			Assert.Equal(0f, energy.EnergyBlockRechargePercent(1));
			energy.ReleaseLockingModule(locker);
			// 0.5 s cooldown, then half of the 1 s recharge.
			EngineLoop.Run(60);
			Assert.Equal(1f, energy.EnergyBlockRechargePercent(0));
			Assert.InRange(energy.EnergyBlockRechargePercent(1), 0.4f, 0.6f);
			Assert.Equal(0f, energy.EnergyBlockRechargePercent(2));
			EngineLoop.Run(40);
			Assert.Equal(2, energy.AvailableEnergyBlocksCount());

			energy.DrainEnergyBlocks();
			Assert.False(energy.UseEnergyBlock());
			// The empty penalty: 0.5 + 2 s before any block comes back.
			EngineLoop.Run(140);
			Assert.Equal(0, energy.AvailableEnergyBlocksCount());
			EngineLoop.Run(80);
			Assert.Equal(1, energy.AvailableEnergyBlocksCount());
		}
	}
}
