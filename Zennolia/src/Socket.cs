/*
 * Marks a transform as an attachment point of one or more kinds for a body module, with optional
 * reference transforms. Unregister removes it from its module when one is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Socket : MonoBehaviour
{
	public Socket.InputType inputType;

	public BodyModule bodyModule;

	public List<Transform> referenceTransforms = new List<Transform>();

	/// <summary>
	/// Each value is a distinct single bit, bits 0–28, listed out of numeric order, so kinds
	/// combine with OR. For example, DirectedWeapon | MuzzleEffect is 0x20001.
	/// </summary>
	[Flags]
	public enum InputType
	{
		DirectedWeapon = 0x1,
		FrontFiringWeapon = 0x2,
		SideFiringWeapon = 0x4,
		RearFiringWeapon = 0x8,
		UndirectedWeapon = 0x10,
		MuzzleEffect = 0x20000,
		ChargeEffect = 0x40000,
		FrontCenterWeapon = 0x200000,
		FrontSideWeapon = 0x400000,
		LeftFiringWeapon = 0x1000000,
		RightFiringWeapon = 0x2000000,
		DamagePoint = 0x20,
		DamageCollider = 0x40,
		ShipShield = 0x100,
		CollisionEffect = 0x10000,
		ArmorMount = 0x100000,
		StatusEffect = 0x08000000,
		EngineEffectPort = 0x80,
		VisibleEngineSoundPort = 0x04000000,
		PrimarySensorField = 0x200,
		SensorField = 0x400,
		StatusLight = 0x800,
		StatusIndicator = 0x1000,
		HUDIcon = 0x80000,
		HUDIcon2 = 0x10000000,
		BodyAnimationSequencer = 0x2000,
		Collider = 0x4000,
		TransformPositionMarker = 0x8000,
		PivotPoint = 0x800000
	}
	public void Unregister()
	{
        // Unity's bool conversion is false for both a null and a destroyed module, so either case
        // skips the call.
        if (bodyModule)
        {
            bodyModule.UngregisterSocket(this);
        }
	}
}
