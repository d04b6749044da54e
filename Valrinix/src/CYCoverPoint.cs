/*
 * A cover point with child slot transforms, links to other cover points, and a set of ships
 * assigned to it. Add and Remove keep the assignments free of duplicates, Full compares their
 * count with the slot count, and NextOpen scans Links in order for the first that isn't full.
 * Gizmos draw the point, lines to its descendants and lines to its links.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CYCoverPoint : PointBase
{
	public float Priority;

	public List<Transform> Points;

	public List<CYCoverPoint> Links;

	private List<ShipAIBase> _assigned;

	public bool NoPoints
	{
		get
		{
			return (this.Points == null || this.Points.Count == 0 ? true : false);
		}
	}

	public bool HasLinks
	{
		get
		{
			// True only when Links exists and holds at least one entry.
			return (this.Links == null || this.Links == null ? false : this.Links.Count > 0);
		}
	}

	public bool Full
	{
		get
		{
			// With no assignments the point is never full, even with no slots; with Points null
			// any assignment fills it, and 3 slots with 3 ships is full.
			if (this._assigned == null || this._assigned.Count == 0)
			{
				return false;
			}
			if (this.Points == null)
			{
				return (this._assigned.Count > 0 ? true : false);
			}
			return this._assigned.Count >= this.Points.Count;
		}
	}

	public CYCoverPoint NextOpen
	{
		get
		{
			// Returns the first non-full link in list order, or null when none is open.
			if (this.Links == null || this.Links.Count == 0)
			{
				return null;
			}
			for (int i = 0; i < this.Links.Count; i++)
			{
				if (!this.Links[i].Full)
				{
					return this.Links[i];
				}
			}
			return null;
		}
	}

	public CYCoverPoint()
	{
	}

	internal void Add(ShipAIBase ship)
	{
		// The list is created on the first Add, so Remove before any Add just returns.
		if (this._assigned == null)
		{
			this._assigned = new List<ShipAIBase>();
		}
		if (!this._assigned.Contains(ship))
		{
			this._assigned.Add(ship);
		}
	}

	internal void Remove(ShipAIBase ship)
	{
		if (this._assigned == null)
		{
			return;
		}
		this._assigned.Remove(ship);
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
		Transform[] children;
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(base.transform.position, 1f);
		// GetComponentsInChildren includes this object's own transform, which the loop skips, and
		// reaches all descendants rather than only Points.
		if (base.transform.childCount > 0 && (children = base.GetComponentsInChildren<Transform>()) != null)
		{
			Gizmos.color = Color.blue;
			for (int i = 0; i < children.Length; i++)
			{
				Transform child = children[i];
				if (child != base.transform)
				{
					Gizmos.DrawLine(base.transform.position, child.position);
				}
			}
		}
		if (this.Links != null && this.Links.Count > 0)
		{
			Gizmos.color = Color.red;
			foreach (CYCoverPoint link in this.Links)
			{
				// Unity's overloaded comparison also treats destroyed links as null, so they are
				// skipped.
				if (!(link != null))
				{
					continue;
				}
				Gizmos.DrawLine(base.transform.position, link.transform.position);
			}
		}
	}
}
