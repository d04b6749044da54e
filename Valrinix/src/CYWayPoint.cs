/*
 * Builds a waypoint graph with forward and backward link arrays, and hands squads of ships their
 * next waypoint. GetPatrolRecord finds or creates a squad's PatrolRecord at this waypoint. The
 * first GetAssignmentCounted call for that record runs MakeAssignments. In split mode that spreads
 * the squad's ships across every branch by their sideways position; otherwise the whole squad gets
 * one branch index that rotates between squads. SortLinks, SetArrivalDirections and
 * SetRendezvousPoints precompute branch order, approach directions and, per split, the first
 * shared downstream waypoint with each branch's normalized path length to it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYWayPoint : PointBase
{
    /// <summary>
    /// In split mode a squad divides among all links of a direction; in alternate mode the whole
    /// squad takes one link chosen by a rotating counter.
    /// </summary>
    public enum ModeEnum : byte { alternate = 0, split = 1 };
    
    public ModeEnum Mode;
	public float PauseTime;
	public CYWayPoint[] Forward;
	public CYWayPoint[] Backward;
	/// <summary>
	/// Hiding points linked to this waypoint; in this class they are only drawn as gizmos.
	/// </summary>
	public List<CYHidingPoint> Points;
	
	//---private, serialized-for-debugging-------------

	public bool IsRendezvousForward;
	/// <summary>
	/// Set by another waypoint's SetRendezvousPoints when this one is that waypoint's rendezvous in
	/// the given direction.
	/// </summary>
	public bool IsRendezvousBackward;
	public CYWayPoint RendezvousForward;
	public CYWayPoint RendezvousBackward;

	/// <summary>
	/// One entry per link of Forward or Backward, in the same order, holding that branch's path
	/// length to the rendezvous divided by the longest; null until SetRendezvousPoints finds a
	/// rendezvous.
	/// </summary>
	private float[] _distanceToRZVForward;
	private float[] _distanceToRZVBackward;

	/// <summary>
	/// Rotating link indices for alternate mode, advanced once per non-split MakeAssignments call
	/// in that direction.
	/// </summary>
	private int _nextForwardIndex;
	private int _nextBackwardIndex;
	
	/// <summary>
	/// One record per squad that has asked for an assignment here; created lazily and never removed
	/// in this class.
	/// </summary>
	private List<PatrolRecord> _assignments;

	/// <summary>
	/// Scratch lists reused across MakeAssignments calls and always kept in the same order as each
	/// other.
	/// </summary>
	private List<ShipAIBase>    _sortedShips;
	private List<float>         _sortedXCoords;

	//==============================================
	//---private------------------------------------

	private Vector3 _arrivalDirectionForward = Vector3.zero;
	/// <summary>
	/// Unit direction of approach when arriving while moving forward (from backward neighbours) or
	/// backward (from forward neighbours); zero until SetArrivalDirections runs or when there are
	/// no neighbours.
	/// </summary>
	private Vector3 _arrivalDirectionBackward = Vector3.zero;

	//==============================================
	//---accessors----------------------------------

	public bool NoForward           { get { return Forward == null || Forward.Length == 0; } }
	public bool YesForward          { get { return Forward != null && Forward.Length >  0; }}
	public bool NoBackward          { get { return Backward == null || Backward.Length == 0; } }
	public bool YesBackward         { get { return Backward != null && Backward.Length >  0; }}
	public bool NoPoints            { get { return Points == null || Points.Count == 0; }}
	public CYWayPoint PrimaryForward
    {
        get
        {
            return (NoForward) ? null : Forward[0];
        }
    }
	public CYWayPoint PrimaryBackward
    {
        get
        {
            return (NoBackward) ? null : Backward[0];
        }
    }

	public bool IsRendezvous(bool forward) { return(forward) ? IsRendezvousForward : IsRendezvousBackward; }

	//==============================================
	//---public-(internal)--------------------------

	internal float SpeedAdjust(int i, bool forward)
	{
		// Returns the stored fraction for branch i, or 1.0 when no table exists or i is out of
		// range, so branches without a rendezvous get an unscaled value.
		if (forward)
		{
			if(_distanceToRZVForward == null || i < 0 || i >= _distanceToRZVForward.Length)
				return 1.0f;
			else
				return _distanceToRZVForward[i];
		}
		else
		{
			if(_distanceToRZVBackward == null || i < 0 || i >= _distanceToRZVBackward.Length)
				return 1.0f;
			else
				return _distanceToRZVBackward[i];
		}
	}

	internal Vector3 ArrivalDirection(bool forward) { return(forward) ? _arrivalDirectionForward : _arrivalDirectionBackward; }

	//==============================================
	//---public-------------------------------------

	public bool Splits(bool forward)
	{
		return (forward) ? (YesForward && Mode == ModeEnum.split) : (YesBackward && Mode == ModeEnum.split);
	}

	//==============================================
	//---internal-----------------------------------

	internal float CalcPause()
	{
		// Random pause between half and full PauseTime, e.g. 4 gives a value from 2 to 4; zero or
		// negative pauses give 0.
		return (PauseTime <= 0.0f) ? 0.0f : CYDice.NextFloat(PauseTime * 0.5f, PauseTime);
	}

	internal CYWayPoint GetNextWayPointPrimary(bool forward)
	{
		CYWayPoint wp = null;

		if (forward)
			{ if(YesForward)  wp = Forward[0]; }
		else
			{ if(YesBackward) wp = Backward[0]; }

		return wp;
	}

	/// <summary>
	/// At a dead end this falls back to the opposite direction and flips forward so the caller
	/// turns around; returns null only when both directions are empty.
	/// </summary>
	internal CYWayPoint GetNextWayPointPrimary(ref bool forward)
	{
		CYWayPoint wp = null;

		if(forward)
		{
				 if(YesForward)  wp = Forward[0];
			else if(YesBackward){ forward = false; wp = Backward[0]; }
		}
		else
		{
				 if(YesBackward) wp = Backward[0];
			else if(YesForward) { forward = true; wp = Forward[0]; }
		}

		return wp;
	}
	
	internal bool GetPatrolRecord(ShipAIBase ship, out PatrolRecord record)
	{
		if(_assignments == null) _assignments = new List<PatrolRecord>();

		// Matching is by squad, so every ship of a squad shares one record at this waypoint.
		record = _assignments.Find(r1 => r1.Squad == ship.Squad);
		
		if(record == null)
		{
			record = new PatrolRecord(ship.Squad);
			_assignments.Add(record);
		}
		
		// True means no ship of this squad has drawn an assignment here yet, because only
		// GetAssignmentCounted raises Count.
		return record.Count == 0;
	}

	internal CYWayPoint GetAssignmentCounted(ShipAIBase ship, bool forward, PatrolRecord record)
	{
		// The first ship of a squad builds the assignments for the whole squad; later ships reuse
		// them.
		if(record.Count == 0)
			MakeAssignments(ship.Squad, forward, record);
		
		record.Count++;
		return GetAssignment(ship, forward, record);
	}
	
	internal CYWayPoint GetAssignment(ShipAIBase ship, bool forward, PatrolRecord record)
	{
		int assignment = record.GetAssignment(ship);
		// A negative assignment, set when the chosen direction has no links, means there is no
		// next waypoint.
		if(assignment < 0) return null;
		
		if(forward)
		     return (NoForward ) ? null : Forward[assignment];
		else return (NoBackward) ? null : Backward[assignment];
	}

	internal void MakeAssignments(CYSoldierSquad squad, bool forward, PatrolRecord record)
	{
		if(Splits(forward))
		{
			if(_sortedShips == null)
			{
				_sortedShips = new List<ShipAIBase>(squad.TotalCount);
				_sortedXCoords = new List<float>(squad.TotalCount);
			}
			else { _sortedShips.Clear(); _sortedXCoords.Clear(); }
			
			//--- Gather up ships in squad, ---// 
			//--- sorted by Center.InverseTransformPoint.x. ---//
			for(int i = 0; i < squad.TotalCount; i++)
			{
				ShipAIBase ship = squad.Ship(i);
				float      x    = squad.Center.InverseTransformPoint(ship.MyPosition).x;
				// Inserting just after the last x not greater than the new one keeps the list
				// ascending, with ties in gather order; e.g. [1, 3] with x = 3 gives index 2, and
				// with x = 0 gives index 0.
				int        j    = _sortedXCoords.FindLastIndex(x1 => x1 <= x) + 1;
				
				_sortedXCoords.Insert(j, x);
				_sortedShips  .Insert(j, ship);
			}
			
			record.ResizeAssignments(squad.TotalCount);

			CYWayPoint[] wayPoints = forward ? Forward : Backward;
			// Ships per branch; the first slotExtra branches each take one extra.
			int slotSize    = squad.TotalCount / wayPoints.Length;
			int slotExtra   = squad.TotalCount % wayPoints.Length;
			int slotsIdeal  = (slotExtra == 0) ? slotSize : slotSize + 1;
			
			int shipIndex = 0;
			for(int branch = 0; branch < wayPoints.Length; branch++)
			{
				for(int j = 0; j < slotsIdeal; j++)
				{
					record.SetAssignment(shipIndex, _sortedShips[shipIndex], branch);
					
					// Returns once every ship is placed, so later branches get none when there are
					// fewer ships than links.
					if(++shipIndex >= squad.TotalCount) return;
				}
				
				// Trace: 8 ships on 3 links gives slotSize 2 and slotExtra 2, so the branches take
				// 3, 3 and 2 ships; 5 ships on 2 links gives 3 then 2. Once the extras are used
				// up, slotsIdeal drops to slotSize.
				if(slotExtra == 1) slotsIdeal--;
				if(slotExtra >  0) slotExtra--;
			}
		}
		else
		{
			if((forward && NoForward) || (!forward && NoBackward))
			{
				record.SetAssignment(-1);
				return;
			}
			
			// Without a split every ship in the squad gets the same link index.
			record.SetAssignment(forward ? _nextForwardIndex : _nextBackwardIndex);

			if(Mode == ModeEnum.alternate)
			{
				// E.g. three forward links give successive squads the indices 0, 1, 2, 0.
				if(forward) _nextForwardIndex  = (_nextForwardIndex  + 1) % Forward .Length;
				else        _nextBackwardIndex = (_nextBackwardIndex + 1) % Backward.Length;
			}
		}
	}

	internal CYWayPoint FindCircuitEnd(bool forward)
	{
		// Walks against the travel direction along primary links and returns the first waypoint
		// with no further link, this waypoint again, or the first one seen twice; e.g. for A→B→C,
		// C.FindCircuitEnd(true) returns A. Returns this at once when nothing lies behind it.
		if((forward && NoBackward) || (!forward && NoForward)) return this;

		CYWayPoint wp = (forward) ? PrimaryBackward : PrimaryForward;
		List<CYWayPoint> visited = new List<CYWayPoint>();
		if(forward)
		{
			while(!wp.NoBackward && wp != this && !visited.Contains(wp)) { visited.Add(wp); wp = wp.PrimaryBackward; }
		}
		else
		{
			while(!wp.NoForward && wp != this && !visited.Contains(wp)) { visited.Add(wp); wp = wp.PrimaryForward; }
		}
		
		return wp;
	}

	internal List<CYWayPoint> GetCircuitWPs(bool forward)
	{
		List<CYWayPoint> circuitWPs = new List<CYWayPoint>();

		// Collects this waypoint and its successors along primary links, stopping at a missing
		// link or the first repeat, so a loop is listed once.
		for(CYWayPoint wp = this; wp != null && !circuitWPs.Contains(wp); wp = (forward) ? wp.PrimaryForward : wp.PrimaryBackward)
		    circuitWPs.Add(wp);

		return (circuitWPs.Count == 0) ? null : circuitWPs;
	}

	//===============================================

	public bool SetRendezvousPoints()
	{
		//--- Just do forward first. ---//
		RendezvousForward = GetRendezvous(true);

		if(RendezvousForward != null)
		{
			RendezvousForward.IsRendezvousForward = true;
			
			float max = float.MinValue;
			// The tables are indexed by link position, so reordering Forward after this, as
			// SortLinks does, would leave entries attached to the wrong branch.
			_distanceToRZVForward = new float[Forward.Length];

			for(int i = 0; i < Forward.Length; i++)
			{
				_distanceToRZVForward[i] = GetDistanceToWayPoint(this, Forward[i], RendezvousForward, true);
				if(_distanceToRZVForward[i] > max) max = _distanceToRZVForward[i];
			}

			//--- Normalize values. ---// 
			for(int i = 0; i < Forward.Length; i++)
				_distanceToRZVForward[i] /= max;
		}

		RendezvousBackward = GetRendezvous(false);
		
		if(RendezvousBackward != null)
		{
			RendezvousBackward.IsRendezvousBackward = true;
			
			float max = float.MinValue;
			_distanceToRZVBackward = new float[Backward.Length];
			
			for(int i = 0; i < Backward.Length; i++)
			{
				_distanceToRZVBackward[i] = GetDistanceToWayPoint(this, Backward[i], RendezvousBackward, false);
				if(_distanceToRZVBackward[i] > max) max = _distanceToRZVBackward[i];
			}

			//--- Normalize values. ---// 
			for(int i = 0; i < Backward.Length; i++)
				_distanceToRZVBackward[i] /= max;
		}
		
		return true;
	}

	private CYWayPoint GetRendezvous(bool forward)
	{
		// Only splitting waypoints with at least two links in that direction get a rendezvous.
		if(Mode != ModeEnum.split) return null;

		CYWayPoint[] wpa = (forward) ? Forward : Backward;
		if(wpa == null || wpa.Length < 2) return null;

		List<CYWayPoint> circuitWPs = wpa[0].GetCircuitWPs(forward);
		if(circuitWPs == null)	return null;

		// Candidates are taken in order along the first branch's primary path, starting with that
		// branch's waypoint itself, so the nearest waypoint on it that every other branch reaches
		// is chosen.
		foreach (CYWayPoint wp1 in circuitWPs)
		{
			bool reachable = true;

			for(int i = 1; i < wpa.Length; i++)
			{
				if(!wpa[i].Reachable(wp1, forward, this))
				{
					reachable = false;
					break;
				}
			}

			if(reachable) return wp1;
		}

		return null;
	}

	private bool Reachable(CYWayPoint dest, bool forward, CYWayPoint stop = null)
	{
		// Checks the waypoints after this one along primary links and stops at a missing link, at
		// this waypoint, or at stop (the splitting waypoint), so a path that loops back through
		// the split doesn't count.
		for(CYWayPoint wp1 = (forward) ? PrimaryForward : PrimaryBackward;
		               wp1 != null && wp1 != this  && wp1 != stop;
		               wp1 =  (forward) ? wp1.PrimaryForward : wp1.PrimaryBackward)
	    {
			if(wp1 == dest) return true;
		}

		return false;
	}

	private float GetDistanceToWayPoint(CYWayPoint start, CYWayPoint next, CYWayPoint wp, bool forward)
	{
		float distance = Vector3Extensions.Distance(start.MyPosition, next.MyPosition);
		
		// Relies on wp lying on next's primary chain, which GetRendezvous checked for each branch
		// before this runs.
		while(next != wp)
		{
			distance += Vector3Extensions.Distance(next.MyPosition, forward ? next.PrimaryForward.MyPosition: next.PrimaryBackward.MyPosition);
			next      = forward ? next.PrimaryForward : next.PrimaryBackward;
		}

		return distance;
	}
	
	public void SetArrivalDirections()
	{
		if(YesBackward)
		{
			if(Backward.Length == 1)
				_arrivalDirectionForward = (MyPosition - PrimaryBackward.MyPosition).normalized;
			else
			{
				foreach (CYWayPoint wp1 in Backward)
					_arrivalDirectionForward += MyPosition - wp1.MyPosition;
				
				// With several neighbours the unnormalized offsets are averaged and then
				// normalized, so a farther neighbour pulls the direction more.
				_arrivalDirectionForward /= (float)Backward.Length;
				_arrivalDirectionForward  = _arrivalDirectionForward.normalized;
			}
		}

		if(YesForward)
		{
			if(Forward.Length == 1)
				_arrivalDirectionBackward = (MyPosition - PrimaryForward.MyPosition).normalized;
			else
			{
				foreach (CYWayPoint wp1 in Forward)
					_arrivalDirectionBackward += MyPosition - wp1.MyPosition;

				_arrivalDirectionBackward /= (float)Forward.Length;
				_arrivalDirectionBackward  = _arrivalDirectionBackward.normalized;
			}
		}
	}

	public void SortLinks()
	{
		if(Splits(true))
		{
			// Mean of the unit directions to each link, used as the reference for the signed
			// angles.
			Vector3 myForward = Vector3.zero;

			for(int i = 0; i < Forward.Length; i++)
				myForward += (Forward[i].MyPosition - MyPosition).normalized;

			myForward /= (float)Forward.Length;
		
			List<float>      angleA = new List<float>     (Forward.Length);
			List<CYWayPoint> linkA  = new List<CYWayPoint>(Forward.Length);
			for (int i = 0; i < Forward.Length; i++)
			{
				float angle = Vector3Extensions.SignedAngle(myForward, Forward[i].MyPosition - MyPosition);
				
				// Inserting before the first smaller angle sorts links by descending signed angle;
				// e.g. angles 10, -20, 30 end as 30, 10, -20.
				int index = angleA.FindIndex(a => angle > a);
				if(index < 0 ) index = angleA.Count;
				
				angleA.Insert(index, angle);
				linkA.Insert (index, Forward[i]);
			}
			
			for (int i = 0; i < Forward.Length; i++)
				Forward[i] = linkA[i];
		}

		if(Splits(false))
		{
			Vector3 myForward = Vector3.zero;

			for(int i = 0; i < Backward.Length; i++)
				myForward += (Backward[i].MyPosition - MyPosition).normalized;

			myForward /= (float)Backward.Length;
		
			List<float>      angleA = new List<float>     (Backward.Length);
			List<CYWayPoint> linkA  = new List<CYWayPoint>(Backward.Length);
			
			for (int i = 0; i < Backward.Length; i++)
			{
				float angle = Vector3Extensions.SignedAngle(myForward, Backward[i].MyPosition - MyPosition);
				
				int index = angleA.FindIndex(a => angle > a);
				if(index < 0 ) index = angleA.Count;
				
				angleA.Insert(index, angle);
				linkA.Insert (index, Backward[i]);
			}

			for (int i = 0; i < Backward.Length; i++)
				Backward[i] = linkA[i];
		}
	}

	//==============================================
	//---private-(Monobehavior)---------------------

	protected void OnDrawGizmos()         { DoDrawGizmos(); }
	/// <summary>
	/// Selection adds a small sphere here and a larger one on each rendezvous.
	/// </summary>
	protected void OnDrawGizmosSelected() {
		DoDrawGizmos();
		
		if(RendezvousForward != null) 
		{
			Gizmos.color = Color.white;
			Gizmos.DrawWireSphere(transform.position, 4.0f);
			Gizmos.DrawWireSphere(RendezvousForward.transform.position, 10.0f);
		}
		if(RendezvousBackward != null) 
		{
			Gizmos.color = Color.white;
			Gizmos.DrawWireSphere(transform.position, 4.0f);
			Gizmos.DrawWireSphere(RendezvousBackward.transform.position, 10.0f);
		}
	}

	private void DoDrawGizmos()
	{
		// The static DrawForwardOption switches every waypoint between drawing forward links in
		// red and backward links in magenta; a white inner sphere marks a rendezvous for that
		// direction.
		if(DrawForwardOption)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position, 1.0f);

			if(Forward != null)
			{
				foreach (CYWayPoint wp1 in Forward)
					if(wp1 != null) Gizmos.DrawLine(transform.position, wp1.transform.position);
			}
			
			if(IsRendezvousForward) 
			{
				Gizmos.color = Color.white;
				Gizmos.DrawWireSphere(transform.position, 2.0f);
			}
		}
		else
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireSphere(transform.position, 1.0f);
			
			if(Backward != null)
			{
				foreach (CYWayPoint wp1 in Backward)
					if (wp1 != null) Gizmos.DrawLine(transform.position, wp1.transform.position);
			}
			
			if(IsRendezvousBackward) 
			{
				Gizmos.color = Color.white;
				Gizmos.DrawWireSphere(transform.position, 2.0f);
			}
		}
		
		// Hiding points are drawn in blue, with a line from this waypoint, when DrawPointsOption
		// is on.
		if(DrawPointsOption && Points != null)
		{
			Gizmos.color = Color.blue;
			foreach (CYHidingPoint hp in Points)
			{
				if(hp != null)
				{
					Gizmos.DrawWireSphere(hp.transform.position, 1.0f);
					Gizmos.DrawLine(transform.position, hp.transform.position);
				}
			}
		}
	}
}
