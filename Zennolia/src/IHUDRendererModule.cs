/*
 * A module that gives the HUD a portrait animator and pickup notices.
 */
using UnityEngine;

public interface IHUDRendererModule : IModule
{
	AnimatorOverrideController GetHudPortraitAnimator();

	void PickupReceived(PickupType type, float value);

	void PickupRejected(PickupType type, float value);
}
