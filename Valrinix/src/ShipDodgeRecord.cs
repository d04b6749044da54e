/*
 * Wraps a Maneuver with dodge settings: exclusivity, boost, range, angle and direction. Name and
 * Ready read straight through to the maneuver.
 */
using UnityEngine;

public class ShipDodgeRecord
{
    public enum AngleEnum     : byte { none, parallel, perpendicular };
    public enum DirectionEnum : byte { none, forward, backward, left, right };

    public Maneuver Dodge;
    public bool Exclusive = true;
    public bool Boost;
    public float Range;
    public AngleEnum Angle;
    public DirectionEnum Direction;
    public string Name { get { return Dodge.Name; } }
    public bool Ready { get { return Dodge.Ready; } }

    public ShipDodgeRecord(Maneuver d)
    {
        Dodge = d;
        // Boost is set only when the maneuver carries a Boost.
        if (d.Boost != null)
            Boost = true;
    }
    /// <summary>
    /// Copies the maneuver with Maneuver.Copy, gives the copy this record's Exclusive and binds it
    /// to ship s, so one record can be duplicated per ship.
    /// </summary>
    public ShipDodgeRecord(ShipDodgeRecord r, ShipAIBase s)
    {
        Dodge = Maneuver.Copy(r.Dodge);
        Dodge.Exclusive = r.Exclusive;
        Boost = r.Boost;
        Range = r.Range;
        Angle = r.Angle;
        Direction = r.Direction;
        Exclusive = r.Exclusive;
        Dodge.Ship = s; // Ugly but doable
    }
}
