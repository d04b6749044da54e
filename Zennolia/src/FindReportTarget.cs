/*
 * Finds the nearest same-faction ship tagged ReportToMe that passes the squad ReportingFor check,
 * weighing in-dungeon path lengths against open-space distances. Both entry points build a tree of
 * pooled TargetPriority nodes, each holding a comparison delegate, a self reference point and the
 * best candidate so far. Every tracked candidate is wrapped in a pooled ReportTarget and handed to
 * one node's delegate, which either keeps it through SetPriorityTarget or recycles it. Kept
 * candidates are owned by their node, so recycling the root nodes at the end releases them all;
 * the returned transform is read before that.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FindReportTarget
{
	/// <summary>
	/// One node of the ranking tree. selfTarget is the point candidates are measured from,
	/// priorityTarget is the current best and is owned by the node, and subPriorities are child
	/// nodes whose winners the delegate may adopt.
	/// </summary>
	public class TargetPriority : ReusableObjectBase<TargetPriority>
	{
		/// <summary>
		/// Pooled candidate or reference point. Fields after the first four are filled by the Get
		/// helpers and the test delegates. Recycling resets the distances to their max values, so
		/// any real measurement beats an unset one.
		/// </summary>
		public class ReportTarget : ReusableObjectBase<ReportTarget>
		{
			public GameObject targetObj;
			public TrackableObject targetTrackable;
			public Entity targetEntity;

			public Vector3 testPosition; //either the target ship, or the nearest edge of the dungeon

			public DungeonGenerator.DungeonDefinition targetDungeon;
			public DungeonGenerator.DungeonEntrance targetNearOpening;
			public DungeonGenerator.DungeonEntrance targetFarOpening;
			public LevelCell targetCell;

			public float openingDistSqr;
			public int roomDist; //computed from target to testPosition
			public float rawDistSqr; //computed from target to testPosition

			public int _instanceID;

			/// <summary>
			/// Static counters shared by every ReportTarget. _instances counts live objects and is
			/// only decremented when a live one is recycled.
			/// </summary>
			public static int _nextID = 0;
			public static int _instances = 0;

			/// <summary>
			/// Starts true and is cleared in ObjectPoolInit. Callers check it to avoid recycling
			/// twice and to treat a recycled priorityTarget as no target.
			/// </summary>
			public bool _recycled = true;

			/// <summary>
			/// Copies only identity and position. Dungeon, openings, cell and distances are left
			/// for the caller to set.
			/// </summary>
			public void CopyReportTarget(ReportTarget sourceTarget)
			{
				targetObj = sourceTarget.targetObj;
				targetTrackable = sourceTarget.targetTrackable;
				targetEntity = sourceTarget.targetEntity;
				testPosition = sourceTarget.testPosition;
			}

			public override void ObjectPoolInit()
			{
				_instanceID = _nextID++;
				_instances++;

				_recycled = false;
			}

			public override void ObjectPoolRecycle()
			{
				if(!_recycled) 
				{
					_instances--;
				}

				targetObj = null;
				targetTrackable = null;
				targetEntity = null;
				targetDungeon = null;
				targetNearOpening = null;
				targetFarOpening = null;
				targetCell = null;

				openingDistSqr = float.MaxValue;
				roomDist = int.MaxValue;
				rawDistSqr = float.MaxValue;

				_recycled = true;
			}
		}

		public ReportTarget selfTarget;

		public ReportTarget priorityTarget;

		public Action< TargetPriority, ReportTarget, ReportTarget > compareTargetPriority;

		public List<TargetPriority> subPriorities = new List<TargetPriority>();

		/// <summary>
		/// Replaces the kept candidate, recycling the previous one unless it is the same object or
		/// already recycled. A parent adopts a child's winner through this, so two nodes can
		/// reference one object, and the _recycled check keeps it from being recycled twice.
		/// </summary>
		public void SetPriorityTarget(ReportTarget reportTarget)
		{
			if(reportTarget == priorityTarget)
			{
				return;
			}

			if(priorityTarget != null)
			{
				if(!priorityTarget._recycled)
				{
					priorityTarget.Recycle();
				}
			}

			priorityTarget = reportTarget;
		}

		public override void ObjectPoolRecycle()
		{
			// Children are recycled first, so a winner shared with a child is already flagged
			// recycled when this node checks its own priorityTarget.
			for(int i = 0; i < subPriorities.Count; i++)
			{
				subPriorities[i].Recycle();
			}

			subPriorities.Clear();

			compareTargetPriority = null;

			if(selfTarget != null && !selfTarget._recycled)
			{
				selfTarget.Recycle();
			}

			if(priorityTarget != null && !priorityTarget._recycled)
			{
				priorityTarget.Recycle();
			}

			selfTarget = null;
			priorityTarget = null;
		}
	}

	/// <summary>
	/// Stored once so nodes share these delegate instances rather than converting the method group
	/// at each assignment.
	/// </summary>
	public static Action< TargetPriority, TargetPriority.ReportTarget, TargetPriority.ReportTarget > _testSharedDungeonPriority = TestSharedDungeonPriority;
	public static Action< TargetPriority, TargetPriority.ReportTarget, TargetPriority.ReportTarget > _testDungeonToSpacePriority = TestDungeonToSpacePriority;
	public static Action< TargetPriority, TargetPriority.ReportTarget, TargetPriority.ReportTarget > _testSpacePriority = TestSpacePriority;
	public static Action< TargetPriority, TargetPriority.ReportTarget, TargetPriority.ReportTarget > _testSpaceToDungeonPriority = TestSpaceToDungeonPriority;

	/// <summary>
	/// For a searcher inside a dungeon, which must already have its dungeon, cell and trackable
	/// set. Same-dungeon candidates are ranked by path. Outside candidates are only ranked while
	/// there is no same-dungeon winner. Other in-dungeon candidates are only ranked while neither
	/// earlier group has a winner. closestShip takes the winner of whichever node handled the
	/// latest candidate.
	/// </summary>
	public static Transform GetClosestShipFromDungeon(TargetPriority.ReportTarget selfTarget, Level level)
	{
		Transform closestShip = null;
		//priority 1 is in-dungeon shortest path
		TargetPriority sharedDungeonPriority = TargetPriority.NewObject();
		sharedDungeonPriority.compareTargetPriority = _testSharedDungeonPriority;
		sharedDungeonPriority.selfTarget = selfTarget;

		//priority 2 is from inside the level, going out
		TargetPriority innerPriority = TargetPriority.NewObject();
		// innerPriority ranks from the edge of the searcher's nearest opening and outerPriority
		// from the far opening. TestDungeonToSpacePriority fills in their self points when first
		// needed.
		innerPriority.compareTargetPriority = _testSpacePriority;

		TargetPriority outerPriority = TargetPriority.NewObject();
		outerPriority.compareTargetPriority = _testSpacePriority;

		TargetPriority dungeonToSpacePriority = TargetPriority.NewObject();
		dungeonToSpacePriority.compareTargetPriority = _testDungeonToSpacePriority;
		dungeonToSpacePriority.subPriorities.Add(innerPriority);
		dungeonToSpacePriority.subPriorities.Add(outerPriority);
		dungeonToSpacePriority.selfTarget = selfTarget;

		//priority 3 is from outside the level, going in
		TargetPriority spaceToDungeonPriority = TargetPriority.NewObject();
		spaceToDungeonPriority.compareTargetPriority = _testSpaceToDungeonPriority;

		ReusableContainer<List<TrackableObject>, TrackableObject> searchTrackables = ReusablePrioritizedObjectBase<ReusableContainer<List<TrackableObject>, TrackableObject>>.NewObject();

		// Collects candidates with the searcher's dungeon ID, then those with ID -1, into one
		// list. GetTargetDungeon maps negative IDs to no dungeon.
		TrackableObjectManager.GetTrackedValrinixObjects(searchTrackables.container, true, selfTarget.targetTrackable.dungeonID);
		TrackableObjectManager.GetTrackedValrinixObjects(searchTrackables.container, true, -1);

		for(int p = 0; p < searchTrackables.Count; p++)
		{
			TargetPriority.ReportTarget testTarget = TargetPriority.ReportTarget.NewObject();
			
			testTarget.targetTrackable = searchTrackables.container[p];
			testTarget.targetObj = testTarget.targetTrackable.gameObject;
			testTarget.targetEntity = testTarget.targetObj.GetComponent<Entity>();


			// Skips candidates without the ReportToMe tag, of another faction, or for which the
			// searcher's squad ReportingFor the candidate's squad returns true.
			if(!CYTagsManager.CheckTag(testTarget.targetObj, "ReportToMe") || testTarget.targetEntity.tags.Faction != selfTarget.targetEntity.tags.Faction || (selfTarget.targetEntity.brain as AIBrain).shipAiBase.Squad.ReportingFor((testTarget.targetEntity.brain as AIBrain).shipAiBase.Squad))
			{
				testTarget.Recycle();
				continue;
			}
			
			testTarget.testPosition = testTarget.targetEntity.body.position;

			GetTargetDungeon(testTarget, level);
			GetTargetCell(testTarget);
			
			// This is a reference comparison. GetTargetDungeon gives every in-dungeon candidate
			// the level's single dungeon.
			if(testTarget.targetDungeon == selfTarget.targetDungeon) //danger at same level
			{
				sharedDungeonPriority.compareTargetPriority(sharedDungeonPriority, sharedDungeonPriority.selfTarget, testTarget);

				closestShip = sharedDungeonPriority.priorityTarget.targetObj.transform;

			}
			else if(testTarget.targetDungeon == null && (sharedDungeonPriority.priorityTarget == null || sharedDungeonPriority.priorityTarget._recycled)) //danger outside the dungeon
			{
				dungeonToSpacePriority.compareTargetPriority(dungeonToSpacePriority, dungeonToSpacePriority.selfTarget, testTarget);

				closestShip = dungeonToSpacePriority.priorityTarget.targetObj.transform;
			}
			else if((sharedDungeonPriority.priorityTarget == null || sharedDungeonPriority.priorityTarget._recycled) && (dungeonToSpacePriority.priorityTarget == null || dungeonToSpacePriority.priorityTarget._recycled)) //we've checked outside the dungeon. now check inside
			{
				// The self point for the space-to-dungeon node is built once, from the first such
				// candidate's dungeon, at the opening nearest the searcher.
				if(spaceToDungeonPriority.selfTarget == null)
				{
					TargetPriority.ReportTarget spaceToDungeonSelfTarget = TargetPriority.ReportTarget.NewObject();
					
					spaceToDungeonSelfTarget.CopyReportTarget(selfTarget);
					spaceToDungeonSelfTarget.targetDungeon = testTarget.targetDungeon;
					
					GetNearestDungeonOpeningFromSpace(spaceToDungeonSelfTarget);

					spaceToDungeonPriority.selfTarget = spaceToDungeonSelfTarget;
				}

				spaceToDungeonPriority.compareTargetPriority(spaceToDungeonPriority, spaceToDungeonPriority.selfTarget, testTarget);

				closestShip = spaceToDungeonPriority.priorityTarget.targetObj.transform;
			}
			else
			{
				// Candidates that no tier accepts are returned to the pool here; the delegates own
				// or recycle all the others.
				testTarget.Recycle();
			}
		}

		searchTrackables.Recycle();

		// Recycling the roots also recycles innerPriority, outerPriority and every kept
		// ReportTarget. The caller's selfTarget is recycled by the first node holding it, so the
		// caller must not reuse it.
		sharedDungeonPriority.Recycle();
		dungeonToSpacePriority.Recycle();
		spaceToDungeonPriority.Recycle();

		return closestShip;
	}

	/// <summary>
	/// For a searcher in open space. Space candidates are ranked by straight distance. Candidates
	/// with a dungeon go through the space-to-dungeon node only while no space winner exists. The
	/// caller's selfTarget is recycled with the nodes at the end.
	/// </summary>
	public static Transform GetClosestShipFromSpace(TargetPriority.ReportTarget selfTarget, Level level)
	{
		Transform closestShip = null;

		TargetPriority spacePriority = TargetPriority.NewObject();
		spacePriority.compareTargetPriority = _testSpacePriority;
		spacePriority.selfTarget = selfTarget;

		TargetPriority spaceToDungeonPriority = TargetPriority.NewObject();
		spaceToDungeonPriority.selfTarget = selfTarget;
		spaceToDungeonPriority.compareTargetPriority = _testSpaceToDungeonPriority;

		ReusableContainer<List<TrackableObject>, TrackableObject> searchTrackables = ReusablePrioritizedObjectBase<ReusableContainer<List<TrackableObject>, TrackableObject>>.NewObject();

		TrackableObjectManager.GetTrackedValrinixObjects(searchTrackables.container, true, -1);

		for(int p = 0; p < searchTrackables.Count; p++)
		{
			TargetPriority.ReportTarget testTarget = TargetPriority.ReportTarget.NewObject();
			
			testTarget.targetTrackable = searchTrackables.container[p];
			testTarget.targetObj = testTarget.targetTrackable.gameObject;
			testTarget.targetEntity = testTarget.targetObj.GetComponent<Entity>();
			
			if(!CYTagsManager.CheckTag(testTarget.targetObj, "ReportToMe") || testTarget.targetEntity.tags.Faction != selfTarget.targetEntity.tags.Faction || (selfTarget.targetEntity.brain as AIBrain).shipAiBase.Squad.ReportingFor((testTarget.targetEntity.brain as AIBrain).shipAiBase.Squad))
			{
				testTarget.Recycle();
				continue;
			}
			
			testTarget.testPosition = testTarget.targetEntity.body.position;

			GetTargetDungeon(testTarget, level);
			GetTargetCell(testTarget);
			
			if(testTarget.targetDungeon == null)
			{
				spacePriority.compareTargetPriority(spacePriority, spacePriority.selfTarget, testTarget);

				closestShip = spacePriority.priorityTarget.targetObj.transform;

			}
			else if(spacePriority.priorityTarget == null || spacePriority.priorityTarget._recycled)
			{
				spaceToDungeonPriority.compareTargetPriority(spaceToDungeonPriority, spaceToDungeonPriority.selfTarget, testTarget);

				closestShip = spaceToDungeonPriority.priorityTarget.targetObj.transform;
			}
			else
			{
				testTarget.Recycle();
			}
		}

		searchTrackables.Recycle();

		spacePriority.Recycle();
		spaceToDungeonPriority.Recycle();

		return closestShip;
	}

	/// <summary>
	/// Ranks by the number of path cells from the self cell, then by straight distance. A candidate
	/// wins if it is strictly fewer rooms away, or at most one room farther but closer in a
	/// straight line. For example, against a best of 3 rooms at squared distance 100, a candidate 4
	/// rooms away at 64 wins (4-1 &lt;= 3 and 64 &lt; 100), while one 5 rooms away does not.
	/// </summary>
	static void TestSharedDungeonPriority(TargetPriority priority, TargetPriority.ReportTarget selfTarget, TargetPriority.ReportTarget reportTarget)
	{
		var pathList = ReusablePrioritizedObjectBase<ReusableContainer<List<LevelCell>, LevelCell>>.NewObject();
		
		selfTarget.targetDungeon.GetPathBetweenCells(selfTarget.targetCell, reportTarget.targetCell, pathList.container);
		
		reportTarget.roomDist = pathList.Count;
		reportTarget.rawDistSqr = (selfTarget.testPosition - reportTarget.testPosition).sqrMagnitude;

		if(priority.priorityTarget == null || priority.priorityTarget._recycled || reportTarget.roomDist < priority.priorityTarget.roomDist || (reportTarget.roomDist - 1 <= priority.priorityTarget.roomDist && reportTarget.rawDistSqr < priority.priorityTarget.rawDistSqr))
		{		
			priority.SetPriorityTarget(reportTarget);			
		}
		else
		{	
			reportTarget.Recycle();
		}

		pathList.Recycle();
	}

	/// <summary>
	/// Ranks a space candidate for an in-dungeon searcher by distance from the dungeon opening it
	/// leads in through.
	/// </summary>
	static void TestDungeonToSpacePriority(TargetPriority priority, TargetPriority.ReportTarget selfTarget, TargetPriority.ReportTarget reportTarget)
	{
		// The searcher's openings are computed by path length on first use and cached on
		// selfTarget.
		if(selfTarget.targetNearOpening == null)
		{
			GetDungeonOpeningsFromCell(selfTarget);
		}
		
		// The candidate is in space, so it is measured against the searcher's dungeon to find
		// which opening its body is nearest.
		reportTarget.targetDungeon = selfTarget.targetDungeon;
		
		GetNearestDungeonOpeningFromSpace(reportTarget);
		
		// When the candidate's nearest opening is also the searcher's nearest by path, it is
		// ranked from that opening's edge in subPriorities[0]; otherwise it goes through the far
		// opening in subPriorities[1]. The parent adopts the child's winner.
		if(reportTarget.targetNearOpening == selfTarget.targetNearOpening)
		{
			if(priority.subPriorities[0].selfTarget == null)
			{
				TargetPriority.ReportTarget nearSelfTarget = TargetPriority.ReportTarget.NewObject();
				
				nearSelfTarget.CopyReportTarget(priority.selfTarget);
				nearSelfTarget.targetNearOpening = priority.selfTarget.targetNearOpening;
				nearSelfTarget.targetFarOpening = priority.selfTarget.targetFarOpening;
				nearSelfTarget.testPosition = nearSelfTarget.targetNearOpening.edge;
				
				priority.subPriorities[0].selfTarget = nearSelfTarget;
			}
			
			priority.subPriorities[0].compareTargetPriority(priority.subPriorities[0], priority.subPriorities[0].selfTarget, reportTarget);
			priority.SetPriorityTarget(priority.subPriorities[0].priorityTarget);
		}
		else if(priority.subPriorities[0].priorityTarget == null || priority.priorityTarget._recycled)
		{
			if(priority.subPriorities[1].selfTarget == null)
			{
				TargetPriority.ReportTarget farSelfTarget = TargetPriority.ReportTarget.NewObject();
				
				farSelfTarget.CopyReportTarget(priority.selfTarget);
				farSelfTarget.targetNearOpening = priority.selfTarget.targetFarOpening;
				farSelfTarget.targetFarOpening = priority.selfTarget.targetNearOpening;
				farSelfTarget.testPosition = farSelfTarget.targetNearOpening.edge;

				priority.subPriorities[1].selfTarget = farSelfTarget;
			}
			
			priority.subPriorities[1].compareTargetPriority(priority.subPriorities[1], priority.subPriorities[1].selfTarget, reportTarget);
			priority.SetPriorityTarget(priority.subPriorities[1].priorityTarget);
		}
		else
		{
			reportTarget.Recycle();
		}
	}

	/// <summary>
	/// Keeps the candidate with the smallest squared straight-line distance to the self point. A
	/// tie keeps the current best.
	/// </summary>
	static void TestSpacePriority(TargetPriority priority, TargetPriority.ReportTarget selfTarget, TargetPriority.ReportTarget reportTarget)
	{	
		reportTarget.rawDistSqr = (reportTarget.testPosition - selfTarget.testPosition).sqrMagnitude;

		if(priority.priorityTarget == null || priority.priorityTarget._recycled || reportTarget.rawDistSqr < priority.priorityTarget.rawDistSqr)
		{
			priority.SetPriorityTarget(reportTarget);
		}
		else
		{
			reportTarget.Recycle();
		}
	}

	/// <summary>
	/// Keeps a single child node for one dungeon: the one whose nearest opening is closest to the
	/// searcher. A candidate in a different dungeon builds a fresh self point at that dungeon's
	/// nearest opening. If that opening is closer, the old child and its winner are discarded;
	/// otherwise the candidate is recycled. Accepted candidates then go through the shared-dungeon
	/// path ranking.
	/// </summary>
	static void TestSpaceToDungeonPriority(TargetPriority priority, TargetPriority.ReportTarget selfTarget, TargetPriority.ReportTarget reportTarget)
	{		
		TargetPriority sharedPriority = priority.subPriorities.Count > 0 ? priority.subPriorities[0] : null;

		if(sharedPriority == null || sharedPriority.priorityTarget.targetDungeon != reportTarget.targetDungeon)
		{
			TargetPriority.ReportTarget spaceSharedSelfTarget = TargetPriority.ReportTarget.NewObject();
			
			spaceSharedSelfTarget.CopyReportTarget(selfTarget);
			spaceSharedSelfTarget.targetDungeon = reportTarget.targetDungeon;
			
			GetNearestDungeonOpeningFromSpace(spaceSharedSelfTarget);
			
			// The self point moves to the opening edge, and the call above set its cell to the
			// opening cell, so path lengths are counted from the opening inward.
			spaceSharedSelfTarget.testPosition = spaceSharedSelfTarget.targetNearOpening.edge;
			
			if(sharedPriority == null || spaceSharedSelfTarget.openingDistSqr < sharedPriority.selfTarget.openingDistSqr)
			{
				if(sharedPriority != null)
				{
					sharedPriority.Recycle();
					priority.subPriorities.Clear();
				}

				sharedPriority = TargetPriority.NewObject();
				sharedPriority.selfTarget = spaceSharedSelfTarget;
				sharedPriority.compareTargetPriority = _testSharedDungeonPriority;

				priority.subPriorities.Add(sharedPriority);
			}
			else
			{
				spaceSharedSelfTarget.Recycle();
				reportTarget.Recycle();

				return;
			}
		}

		sharedPriority.compareTargetPriority(sharedPriority, sharedPriority.selfTarget, reportTarget);
		priority.SetPriorityTarget(sharedPriority.priorityTarget);
	}
	
	/// <summary>
	/// Every candidate with a non-negative dungeon ID is given the level's one dungeon. With no
	/// level or a negative ID it is treated as in space.
	/// </summary>
	public static void GetTargetDungeon(TargetPriority.ReportTarget target, Level level)
	{
		target.targetDungeon = level != null && target.targetTrackable.dungeonID >= 0 ? level.dungeon : null;
	}
	
	public static void GetTargetCell(TargetPriority.ReportTarget target)
	{
		if(target.targetDungeon != null)
		{
			// The cell is looked up from the entity's body position, not from testPosition.
			target.targetCell = target.targetDungeon.GetCellFromPosition(target.targetEntity.body.position);
		}
		else
		{
			target.targetCell = null;
		}
	}

	/// <summary>
	/// Picks whichever of entrance and exit has an edge nearer in a straight line to the entity's
	/// body, and stores that opening, its cell and the squared distance. Ties and dungeons without
	/// an exit pick the entrance.
	/// </summary>
	public static void GetNearestDungeonOpeningFromSpace(TargetPriority.ReportTarget target)
	{
		DungeonGenerator.DungeonEntrance entrance = target.targetDungeon.builder.entrance;
		
		bool hasExit = target.targetDungeon.builder.exit != null;
		DungeonGenerator.DungeonEntrance exit = hasExit ? target.targetDungeon.builder.exit : null;
		
		float entranceDistanceSqr = (target.targetEntity.body.position - entrance.edge).sqrMagnitude;
		float exitDistanceSqr = hasExit ? (target.targetEntity.body.position - exit.edge).sqrMagnitude : entranceDistanceSqr;
		
		if(!hasExit || entranceDistanceSqr < exitDistanceSqr)
		{
			target.targetNearOpening = entrance;
			target.targetCell = entrance.cell;
			target.openingDistSqr = entranceDistanceSqr;
		}
		else
		{
			target.targetNearOpening = exit;
			target.targetCell = exit.cell;
			target.openingDistSqr = exitDistanceSqr;
		}
	}
	
	/// <summary>
	/// Compares path lengths from the target's cell to the entrance and exit cells. The shorter
	/// becomes the near opening, with roomDist set to its length, and the other becomes the far
	/// opening (null without an exit). Ties pick the exit.
	/// </summary>
	public static void GetDungeonOpeningsFromCell(TargetPriority.ReportTarget target)
	{
		//this function assumes we're inside the target dungeon
		
		DungeonGenerator.DungeonEntrance entrance = target.targetDungeon.builder.entrance;
		
		bool hasExit = target.targetDungeon.builder.exit != null;
		DungeonGenerator.DungeonEntrance exit = hasExit ? target.targetDungeon.builder.exit : null;
		
		var pathList = ReusablePrioritizedObjectBase<ReusableContainer<List<LevelCell>, LevelCell>>.NewObject();
		
		target.targetDungeon.GetPathBetweenCells(target.targetCell, entrance.cell, pathList.container);
		
		int entranceDistance = pathList.Count;
		
		if(hasExit)
		{
			// Cleared before reuse for the exit path. Without an exit, exitDistance equals
			// entranceDistance and the entrance is chosen.
			pathList.Clear();
			target.targetDungeon.GetPathBetweenCells(target.targetCell, exit.cell, pathList.container);
		}
		
		int exitDistance = pathList.Count;
		
		if(!hasExit || entranceDistance < exitDistance)
		{
			target.targetNearOpening = entrance;
			target.targetFarOpening = exit;
			target.roomDist = entranceDistance;
		}
		else
		{
			target.targetNearOpening = exit;
			target.targetFarOpening = entrance;
			target.roomDist = exitDistance;
		}
		
		pathList.Recycle();
	}
}
