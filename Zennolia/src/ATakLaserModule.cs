/*
 * Reports weapon spread through the ammo interface: ammoCount scales the fraction _currentSpread /
 * MaxSpreadAngle onto 0 to 100 and truncates it (half spread gives 50), and maxAmmo returns 100.
 */
using UnityEngine;

using Interface = CYDefinitions.Interface;

public class ATakLaserModule : ProjectileWeaponModule {

    int _maxSpread = 100;
    float _spreadPercentage { get { return _currentSpread / MaxSpreadAngle; } }

    public override int ammoCount
    {
        get
        {
            return (int)(_spreadPercentage * _maxSpread);
        }
        set
        {
            base.ammoCount = value;
        }
    }
    public override int maxAmmo
    {
        get
        {
            return _maxSpread;
        }
    }
}
