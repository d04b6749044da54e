using UnityEngine;

public class SwarmBugEngineModule : ShipEngineModule
{
    protected override void UpdateDragForce(bool movement)
    {
        // Redirects this frame's acceleration along the current heading, keeping its magnitude,
        // before base drag runs.
        if ((double)this._currentHeading.sqrMagnitude > 0.0 && (double)this._frameAcceleration.magnitude > 0.0)
            this._frameAcceleration = this._currentHeading.normalized * this._frameAcceleration.magnitude;
        base.UpdateDragForce(movement);
    }
}
