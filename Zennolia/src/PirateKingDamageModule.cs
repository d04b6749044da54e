using UnityEngine;

public class PirateKingDamageModule : DamageModule
{
    public float coreHealthPercent; // Percentage of the body that's just the core. The rest will be split between the weapons.

    public override void Initialize()
    {
        base.Initialize();

        // Forced to 1, so max health stays what base.Initialize set, whatever the inspector holds.
        coreHealthPercent = 1.0f;
        SetMaxHealth(maxHealth * coreHealthPercent);
    }
}
