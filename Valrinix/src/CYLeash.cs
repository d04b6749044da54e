/*
 * Static checks compare positions with a leash anchor's Range and Buffer; a null leash means no
 * limit, so each returns false.
 */
using System;
using UnityEngine;

public class CYLeash : MonoBehaviour
{
	private Transform _myTransform;

	public float Range;

	public float Buffer;

	internal Vector3 MyPosition
	{
		get
		{
			return this._myTransform.position;
		}
	}

	public CYLeash()
	{
	}

	internal static bool OutOfRange(CYLeash leash, Transform t)
	{
		return CYLeash.OutOfRange(leash, t.position);
	}

	/// <summary>
	/// Distance exactly equal to Range still counts as in range.
	/// </summary>
	internal static bool OutOfRange(CYLeash leash, Vector3 position)
	{
		if (leash == null)
		{
			return false;
		}
		if (TransformExtensions.Distance(leash._myTransform, position) <= leash.Range)
		{
			return false;
		}
		return true;
	}

	internal static bool ObeyLeash(CYLeash leash, Vector3 position, Transform target)
	{
		return CYLeash.ObeyLeash(leash, position, target.position);
	}

	/// <summary>
	/// True only when all three hold: the target lies more than 90 degrees off the way back to the
	/// anchor, the position is beyond Range, and the target is beyond Range plus Buffer; with Range
	/// 50 and Buffer 10, a target 70 out qualifies but one 58 out does not.
	/// </summary>
	internal static bool ObeyLeash(CYLeash leash, Vector3 position, Vector3 target)
	{
		if (leash == null)
		{
			return false;
		}
		Vector3 toAnchor = leash._myTransform.position - position;
		Vector3 toTarget = target - position;
		if (Vector3Extensions.Angle(toAnchor, toTarget) > 90f && TransformExtensions.Distance(leash._myTransform, position) > leash.Range && TransformExtensions.Distance(leash._myTransform, target) > leash.Range + leash.Buffer)
		{
			return true;
		}
		return false;
	}

	internal static bool ApproachingLimit(CYLeash leash, ShipAIBase ship)
	{
		if (leash == null)
		{
			return false;
		}
		// True within 15 units of the Range edge and also past it, where the difference is
		// negative; Range 100 at distance 90 gives 10, so true.
		return leash.Range - TransformExtensions.Distance(leash._myTransform, ship.MyPosition) < 15f;
	}

	private void Awake()
	{
		// Every check reads this cached transform.
		this._myTransform = base.transform;
	}

	protected void OnDrawGizmos()
	{
		this.DoDrawGizmos();
	}

	protected void OnDrawGizmosSelected()
	{
		this.DoDrawGizmos();
	}

	protected virtual void DoDrawGizmos()
	{
		Gizmos.color = Color.Lerp(Color.magenta, Color.yellow, 0.45f);
		Gizmos.DrawWireSphere(base.transform.position, this.Range);
		Gizmos.DrawWireSphere(base.transform.position, this.Range + this.Buffer);
	}
}
