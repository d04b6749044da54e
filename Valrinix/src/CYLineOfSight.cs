using UnityEngine;

/// <summary>
/// Line of sight and free space for one ship, by rays and swept spheres against the obstacle
/// layers of CYTagsManager. The ship's own colliders and the target's never block.
/// </summary>
public class CYLineOfSight : MonoBehaviour
{
	public enum CheckSpaceEnum : byte { ray, bar }

	public float SpaceLeft, SpaceRight;
	public Vector3 CheckDirectionLeft, CheckDirectionRight;
	/// <summary>
	/// Half the ship's width, the radius of swept checks.
	/// </summary>
	public float Width = 1f;

	private CYGameInterface _cy;

	void Awake()
	{
		_cy = GetComponent<CYGameInterface>();
	}

	/// <summary>
	/// The first obstacle on the way, or null; colliders of this ship and of the goal are skipped.
	/// </summary>
	private Collider FirstObstacle(Vector3 from, Vector3 to, int mask, float radius, Transform goal, out float distance)
	{
		Vector3 dir = to - from;
		distance = dir.magnitude;
		Collider first = null;
		foreach (RaycastHit hit in Physics.RaycastAll(from, dir, distance, mask))
		{
			Transform t = hit.collider.transform;
			if (t.IsChildOf(transform) || (goal != null && t.IsChildOf(goal)) || hit.distance >= distance)
				continue;
			distance = hit.distance;
			first = hit.collider;
		}
		if (radius > 0f)
		{
			RaycastHit sweep;
			if (Physics.SphereCast(from, radius, dir, out sweep, distance, mask) && !sweep.collider.transform.IsChildOf(transform) && (goal == null || !sweep.collider.transform.IsChildOf(goal)))
			{
				distance = sweep.distance;
				first = sweep.collider;
			}
		}
		return first;
	}

	private bool HasLOS(Transform target, float range, int mask, float radius)
	{
		if (target == null || Vector3.Distance(transform.position, target.position) > range)
			return false;
		float d;
		return FirstObstacle(transform.position, target.position, mask, radius, target, out d) == null;
	}

	public bool HasLOSSimple(Transform target, float range) { return HasLOS(target, range, CYTagsManager.LOSSimpleMask.value, 0f); }

	public bool HasLOSSimple(Vector3 position, float range)
	{
		float d;
		return Vector3.Distance(transform.position, position) <= range && FirstObstacle(transform.position, position, CYTagsManager.LOSSimpleMask.value, 0f, null, out d) == null;
	}

	/// <summary>
	/// A straight path wide enough for the ship.
	/// </summary>
	public bool HasLOSForcePathing(Transform target, float range) { return HasLOS(target, range, CYTagsManager.ForcePathingMask.value, Width); }
	public bool HasLOSAttack(Transform target, float range) { return HasLOS(target, range, CYTagsManager.LOSAttackMask.value, 0f); }
	public bool HasLOSDetail(Transform target, float range) { return HasLOS(target, range, CYTagsManager.LOSDetailMask.value, 0f); }

	/// <summary>
	/// Free space to the left and right of the direction, up to range.
	/// </summary>
	public void CheckAvailableSpace(CheckSpaceEnum mode, float range, Vector3 direction)
	{
		CheckDirectionLeft = direction.RotateCCW90().normalized;
		CheckDirectionRight = direction.RotateCW90().normalized;
		float radius = mode == CheckSpaceEnum.bar ? Width : 0f;
		SpaceLeft = CheckSpace(transform.position, CheckDirectionLeft, range, radius);
		SpaceRight = CheckSpace(transform.position, CheckDirectionRight, range, radius);
	}

	public void ClearAvailableSpace()
	{
		SpaceLeft = SpaceRight = 0f;
		CheckDirectionLeft = CheckDirectionRight = Vector3.zero;
	}

	public bool HaveSpaceDetail(Vector3 position, Vector3 direction, float range)
	{
		return CheckSpace(position, direction, range, Width) >= range;
	}

	public bool HaveSpace(Vector3 position, Vector3 direction, float range, float radius)
	{
		return CheckSpace(position, direction, range, radius) >= range;
	}

	/// <summary>
	/// The free distance along the direction, at most range.
	/// </summary>
	public float CheckSpace(Vector3 position, Vector3 direction, float range, float radius)
	{
		float d;
		FirstObstacle(position, position + direction.normalized * range, CYTagsManager.AvailableSpaceMask.value, radius, null, out d);
		return d;
	}

	public Collider CheckObstacleCollider(Vector3 position)
	{
		Collider[] found = Physics.OverlapSphere(position, 0.5f, CYTagsManager.LOSSimpleMask.value);
		return found.Length > 0 ? found[0] : null;
	}

	/// <summary>
	/// The faction of the first obstacle between the ship and the target, or -1.
	/// </summary>
	public int ObstacleFaction(Transform target)
	{
		float d;
		Collider c = FirstObstacle(transform.position, target.position, CYTagsManager.LOSAttackMask.value | CYTagsManager.EnemiesMask.value, 0f, target, out d);
		return c == null || _cy == null ? -1 : _cy.GetFaction(c.transform);
	}
}
