/*
 * Records which patrol link each ship of a squad follows. The first Assignments entry doubles as a
 * squad-wide setting: when its Ship is null, its LinkIndex applies to every ship. Otherwise each
 * entry pairs one ship with one link index.
 */
using UnityEngine;

public class PatrolAssignment
{
    public ShipAIBase Ship;
    public int LinkIndex;
}

public class PatrolRecord {

    public CYSoldierSquad Squad;
    public int Count;
    public PatrolAssignment[] Assignments;

    public PatrolRecord (CYSoldierSquad s) {

		Squad = s;
        Assignments = new PatrolAssignment[1];
        Assignments[0] = new PatrolAssignment();
    }

    public bool SplitAssignment => Assignments.Length > 1 && Assignments[0].Ship != null;

    /// <summary>
    /// Returns the shared index when the squad-wide form is in use, otherwise the matching ship's
    /// index, or 0 when the ship is not listed.
    /// </summary>
    public int GetAssignment(ShipAIBase s)
    {
        if (Assignments[0].Ship == null)
            return Assignments[0].LinkIndex;

        for (int i = 0; i < Assignments.Length; i++)
        {
            if (Assignments[i].Ship == s)
                return Assignments[i].LinkIndex;
        }
        return 0;
    }

    public void SetAssignment(int index)
    {
        Assignments[0].Ship = null;
        Assignments[0].LinkIndex = index;
    }

    /// <summary>
    /// i must be within Assignments, so call ResizeAssignments first.
    /// </summary>
    public void SetAssignment(int i, ShipAIBase ship, int index)
    {
        Assignments[i].Ship = ship;
        Assignments[i].LinkIndex = index;
    }

    /// <summary>
    /// Only grows the array. Growing replaces every entry with a blank one, so all earlier
    /// assignments, including a shared index, are lost.
    /// </summary>
    public void ResizeAssignments(int length)
    {
        if (Assignments.Length < length)
        {
            Assignments = new PatrolAssignment[length];
            for (int i = 0; i < length; i++)
            {
                Assignments[i] = new PatrolAssignment();
            }
        }
    }

    public void Reset()
    {
        Count = 0;
    }
}
