/*
 * Base HUD renderer module: pickup notifications do nothing here and are left to subclasses. The
 * portrait animator comes from the mission manager for miniboss AI entities and from the
 * serialized field for all others.
 */
using UnityEngine;


public class HUDRendererModule : Module, IHUDRendererModule
{
    [SerializeField]
    protected AnimatorOverrideController _hudPortraitAnimator;

    public static IHUDRendererModule dummyModule = new DummyHUDRendererModule();

    public virtual void PickupReceived(PickupType type, float value)
    {
    }

    public virtual void PickupRejected(PickupType type, float vlaue)
    {
    }

    private bool IsMiniboss()
    {
        return ((entity as AIEntity) != null) ? (entity as AIEntity).isMiniboss : false;
    }

    public virtual AnimatorOverrideController GetHudPortraitAnimator()
    {
        return IsMiniboss() ? Singleton<MissionManager>.Instance.minibossPortraitAnims : _hudPortraitAnimator;
    }
}
