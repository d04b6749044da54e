/*
 * A hiding point with a search chance and an optional Next point; when PointBase.DrawPointsOption
 * is set, gizmos ring Next and draw a line to it.
 */
using UnityEngine;

public class CYHidingPoint : PointBase
{
	public float SearchChance = 1f;

	public CYHidingPoint Next;

	public CYHidingPoint()
	{
	}

	protected void OnDrawGizmos()
	{
		this.DoDrawGizmos();
	}

	protected void OnDrawGizmosSelected()
	{
		this.DoDrawGizmos();
	}

	private void DoDrawGizmos()
	{
		if (PointBase.DrawPointsOption && this.Next != null)
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawWireSphere(this.Next.transform.position, 1f);
			Gizmos.DrawLine(base.transform.position, this.Next.transform.position);
		}
	}
}
