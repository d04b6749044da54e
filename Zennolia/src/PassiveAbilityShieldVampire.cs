/*
 * On each kill, rolls against a chance read from the entity's stat table and on success restores
 * the entity's shields and plays a sound at its position.
 */
using UnityEngine;

public class PassiveAbilityShieldVampire : PassiveAbilityBase
{
    public AudioClipReference _shieldsRechargeOnEnemyKillSound;

    float _rechargeShieldOnEnemyKillChance = 0.3f;

    public override void ApplyStatTable()
    {
        base.ApplyStatTable();
        _rechargeShieldOnEnemyKillChance = _controller._entity.statTable.GetFloat(EntityStatKeys.ShieldRechargeOnEnemyKillChance);
    }

    public override void OnKillEntity()
    {
        // A chance of 0.3 succeeds on roughly 30% of kills, and a chance of 0 or below never
        // succeeds.
        if (Random.value < _rechargeShieldOnEnemyKillChance)
        {
            (_controller._entity.damage as DamageModule).GetShields().TriggerRestoreShields();
            AudioSourceManager.PlayClipAtPoint(_shieldsRechargeOnEnemyKillSound, _controller._entity.transform.position);
        }
    }
}
