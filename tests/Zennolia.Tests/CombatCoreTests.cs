using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Zennolia.Tests
{
	/// <summary>
	/// Hits, death, invincibility, status effects and shields on units built by the frame loop.
	/// </summary>
	public class CombatCoreTests
	{
		private static DamageModule Damage(Entity unit)
		{
			return (DamageModule)unit.damage;
		}

		[Fact]
		public void HitsLandOnceAFrameAfterResistancesFriendlyFireAndTheFloor()
		{
			Units.Setup("\"maxHealth\":100,\"resistProjectileAttack\":0.5");
			Entity unit = Units.Fighter(Vector3.zero);
			int taken = 0;
			unit.damage.OnTakeDamage += () => taken++;

			unit.damage.DealDamage(Units.Hit(1, 20f, DamageTypes.Impact));
			unit.damage.DealDamage(Units.Hit(1, 20f, DamageTypes.Impact));
			EngineLoop.Step();
			Assert.Equal(80f, unit.damage.currentEffectiveHealth);
			Assert.Equal(1, taken);

			unit.damage.DealDamage(Units.Hit(2, 0.4f, DamageTypes.Impact));
			EngineLoop.Step();
			Assert.Equal(79f, unit.damage.currentEffectiveHealth);

			unit.damage.DealDamage(Units.Hit(3, 20f, DamageTypes.Laser));
			EngineLoop.Step();
			Assert.Equal(69f, unit.damage.currentEffectiveHealth);

			Damage(unit).allowFriendlyFire = false;
			GameObject ally = new GameObject("Ally");
			ally.AddComponent<TagsComponent>();
			unit.gameObject.AddComponent<TagsComponent>();
			DamageInfo friendly = Units.Hit(4, 30f, DamageTypes.Impact);
			friendly._damageDealingObject = ally;
			unit.damage.DealDamage(friendly);
			EngineLoop.Step();
			Assert.Equal(69f, unit.damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ALethalHitKillsTheUnitOnceAndCountsTheKill()
		{
			Units.Setup("\"maxHealth\":10");
			Entity unit = Units.Fighter(Vector3.zero, death: true);
			DamageModule damage = Damage(unit);
			List<Entity> destroyed = new List<Entity>();
			System.Action<EntityDestroyedEvent> onDestroyed = e => destroyed.Add(e.entity);
			GameplayEventManager.AddListener(onDestroyed);
			int kills = Singleton<MissionManager>.Instance.missionStats.kills;

			unit.damage.DealDamage(Units.Hit(1, 30f, DamageTypes.Laser));
			EngineLoop.Step();
			GameplayEventManager.RemoveListener(onDestroyed);

			Assert.Equal(new List<Entity> { unit }, destroyed);
			Assert.Equal(kills + 1, Singleton<MissionManager>.Instance.missionStats.kills);
			Assert.True(damage.HasState(ModuleStates.Locked));
			Assert.True(unit == null);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void ToggledInvincibilityOutlastsSetInvincibleButNotAnInstantKill()
		{
			Units.Setup();
			Entity unit = Units.Fighter(Vector3.zero, death: true);

			unit.damage.ToggleInvincible(true);
			unit.damage.SetInvincible(false);
			unit.damage.DealDamage(Units.Hit(1, 30f, DamageTypes.Laser));
			EngineLoop.Step();
			Assert.Equal(100f, unit.damage.currentEffectiveHealth);

			DamageInfo kill = Units.Hit(2, 1f, DamageTypes.Laser);
			kill._killInstantly = true;
			unit.damage.DealDamage(kill);
			EngineLoop.Step();
			Assert.True(unit == null);
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void PickupsAndMaxHealthChangesKeepHealthInRange()
		{
			Units.Setup();
			Entity unit = Units.Fighter(Vector3.zero);
			DamageModule damage = Damage(unit);

			damage.SetCurHealth(90f);
			Assert.True(damage.ReceivePickup(PickupType.health, 30f, null));
			Assert.Equal(100f, damage.currentEffectiveHealth);
			Assert.False(damage.ReceivePickup(PickupType.health, 30f, null));
			damage.SetMaxHealth(150f);
			Assert.Equal(150f, damage.currentEffectiveHealth);
			damage.SetCurHealth(80f);
			damage.SetMaxHealth(50f);
			Assert.Equal(50f, damage.currentEffectiveHealth);
			Assert.Empty(EngineLoop.exceptions);
		}
	}
}
