/*
 * Holds one protect order for a ship: the transform to guard, an offset, a range with its
 * reference point, stop conditions and a priority. Assign attaches the order to a ship, first
 * re-engaging a disengaged ship, and copies the ship's own defend settings over these fields
 * unless UseShipData is never.
 */
using UnityEngine;
using System;

public class ProtectAssignment
{
    public enum ShipDataEnum : byte { never, always, transfer };
    /// <summary>
    /// Because none is declared equal to split, both names share the value 0 and compare equal.
    /// </summary>
    public enum RangeFromEnum : byte { split, subject, target, none = split };

    public Transform Subject;
    public Vector3 Offset = Vector3.zero;
    public Vector3 LastSubjectPosition = Vector3.zero;
    public ShipDataEnum UseShipData;
    public RangeFromEnum RangeFrom;
    public float Range;
    public bool StopTargetDestroyed;
    public bool StopNoTargetLOS;
    public bool StopNoSubjectLOS;
    public int Priority;
    public bool Transfer;

    public ProtectAssignment(Transform subject, bool transfer, int priority)
    {
        Subject = subject;
        Priority = priority;
        Transfer = transfer;
    }
    /// <summary>
    /// UseShipData is set to always before Assign runs, so Assign copies the ship's defend range
    /// and stop flags into the new order.
    /// </summary>
    public ProtectAssignment(Transform subject, ShipAIBase ship = null)
    {
        Subject = subject;
        if (ship != null)
        {
            UseShipData = ShipDataEnum.always;
            Assign(ship);
        }
    }

    public void Assign(ShipAIBase ship)
    {
        if (ship.Disengaged)
        {
            ship.DoReengage();
        }

        // The ship keeps a reference to this object, so the defend values copied below are what
        // ship.Protect reports.
        ship.Protect = this;
        if (UseShipData != ShipDataEnum.never)
        {
            Range = ship.DefendRange;
            RangeFrom = ship.DefendRangeFrom;
            StopTargetDestroyed = ship.DefendStopTargetDestroyed;
            StopNoTargetLOS = ship.DefendStopTargetLOS;
            StopNoSubjectLOS = ship.DefendStopSubjectLOS;
        }
    }
}
