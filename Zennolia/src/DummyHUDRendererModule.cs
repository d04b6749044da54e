/*
 * Stands in for entities that have no HUD renderer: it returns no portrait animator and ignores
 * every pickup notification.
 */
using UnityEngine;


public class DummyHUDRendererModule : IHUDRendererModule
{
    public virtual AnimatorOverrideController GetHudPortraitAnimator()
    {
        return null;
    }

    public virtual void PickupReceived(PickupType type, float value)
    { }

    public virtual void PickupRejected(PickupType type, float vlaue)
    { }

    public void ApplyStatTable() { }
}
