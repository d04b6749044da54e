/*
 * Before base drag runs, turns this frame's acceleration onto the current heading, keeping its
 * magnitude, when both are nonzero.
 */
using UnityEngine;

public class SwarmBugEngineModule : ShipEngineModule
{
    protected override void UpdateDragForce(bool movement)
    {
        if (this._currentHeading.sqrMagnitude > 0f && this._frameAcceleration.magnitude > 0f)
            this._frameAcceleration = this._currentHeading.normalized * this._frameAcceleration.magnitude;
        base.UpdateDragForce(movement);
    }
}
