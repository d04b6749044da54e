/*
 * Keeps what is known about a target: its transforms and entities, its type and status, and when
 * and where it was last seen. The factory methods fill a new record from a GameObject, a Transform
 * or another record, and UpdateInfo later moves the last sighting forward in time. _genuineNull
 * tells an intended empty target apart from a Unity object that was destroyed after it was stored,
 * since a destroyed object compares equal to null. The Recycle overloads only remove records from
 * lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Target record; Target is the first entry of Targets. Instances are not pooled.
/// </summary>
public class TargetInfo
{
    /// <summary>
    /// Used by the Recycle overload that takes a predicate; returning true removes that record from
    /// the list.
    /// </summary>
    public delegate bool RecyclePred(TargetInfo s);
    /// <summary>
    /// Player is an alias with the same value as player.
    /// </summary>
    public enum TargetEnum : byte { none, player, decoy, enemy, missile, bug, LocomotionTarget, Player = player };

    private List<Transform> _targets = new List<Transform>();
    private List<object> _entities = new List<object>();
    private TargetEnum _type = TargetEnum.player;
    private ShipAIBase.TargetStatusEnum _status;
    private bool _hasAttackSegment;
    private Vector3 _lastPosition = Vector3.zero;
    /// <summary>
    /// Starts at float.MinValue so that any real time counts as newer in UpdateInfo; the factory
    /// methods overwrite it.
    /// </summary>
    private float _lastTime = float.MinValue;
    /// <summary>
    /// Set to false only when a real transform is stored, and Destroyed depends on that.
    /// </summary>
    private bool _genuineNull = true;

	public List<Transform> Targets { get { return _targets; } }
    public Transform Target
    {
        get
        {
            return _targets.Count > 0 ? _targets[0] : null;
        }
        // Only null is taken: it clears the targets and marks the null as meant. Any other value
        // is ignored.
        set
        {
            if (value == null)
            {
                _targets.Clear();
                _genuineNull = true;
            }
        }
    }
    public List<object> Entities { get { return _entities; } set { _entities = value; } }
    /// <summary>
    /// Returns null when the entity list is null or empty.
    /// </summary>
    public object Entity { get { return _entities != null && _entities.Count > 0 ? _entities[0] : null; } }
    public TargetEnum Type { get { return _type; } set { _type = value; } }
    public ShipAIBase.TargetStatusEnum Status { get { return _status; } set { _status = value; } }
    public bool HasAttackSegment { get { return _hasAttackSegment; } set {_hasAttackSegment = value; } }
    public Vector3 LastPosition { get { return _lastPosition; } set { _lastPosition = value; } }
    public float LastTime { get { return _lastTime; } set { _lastTime = value; } }
    /// <summary>
    /// True when the one stored transform now compares as null although it was set as a real
    /// object, meaning the object was destroyed.
    /// </summary>
    public bool Destroyed { get { return _targets.Count == 1 && _targets[0] == null && !_genuineNull; } }

    /// <summary>
    /// Only newer sightings replace the stored position and time; returns whether anything changed.
    /// </summary>
    public bool UpdateInfo(TargetInfo t)
    {
        // Example: with a stored time of 5, a record with time 7 is copied; one with time 5 is
        // not, because equal times are not newer.
        if (t != null && t._lastTime > _lastTime)
        {
            _lastTime = t._lastTime;
            _lastPosition = t._lastPosition;
            return true;
        }
        return false;
    }
    /// <summary>
    /// vel is not stored.
    /// </summary>
    public bool UpdateInfo(Vector3 pos, Vector3 vel, float time)
    {
        // Equal times are rejected here as well, so a repeated call with the same time returns
        // false.
        if (time > _lastTime)
        {
            _lastTime = time;
            _lastPosition = pos;
            return true;
        }
        return false;
    }

    //-------------------------------------------------   
    public static TargetInfo NewTargetInfo(GameObject g, TargetEnum type, ShipAIBase.TargetStatusEnum status = ShipAIBase.TargetStatusEnum.none)
    {
        // A null GameObject gives null, not an empty record.
        if (g != null)
            return NewTargetInfo(g.transform, type, status);

        return null;
    }
    public static TargetInfo NewTargetInfo(Transform target, TargetEnum type, ShipAIBase.TargetStatusEnum status = ShipAIBase.TargetStatusEnum.none)
    {
        TargetInfo t = new TargetInfo();
        
        if (target != null)
        {
            t._targets.Add(target);
            t._genuineNull = false;
        }
        else
        {
            t._genuineNull = true;
        }

        t._type = type;
        t._status = status;
        t._hasAttackSegment = false;
        // The position is read once, here, and stamped with the current frame time.
        t._lastPosition = (t.Target != null) ? t.Target.position : Vector3.zero;
        t._lastTime = Time.time;
        return t;
    }
    //-------------------------------------------------   
    public static TargetInfo NewTargetInfo(TargetInfo t, ShipAIBase.TargetStatusEnum status = ShipAIBase.TargetStatusEnum.none)
    {
        TargetInfo ti = new TargetInfo();
        // The copy gets fresh lists, so adding to or removing from one record does not change the
        // other; the transforms and entities themselves are shared.
        for (int i = 0; i < t._targets.Count; ++i)
        {
            ti._targets.Add(t._targets[i]);
        }
        for (int i = 0; i < t._entities.Count; ++i)
        {
            ti._entities.Add(t._entities[i]);
        }

        // A copy with no targets counts as an intended null, so its Destroyed stays false.
        ti._genuineNull = (ti._targets.Count == 0);
        ti._type = t._type;
        // Passing none keeps the source's status.
        ti._status = (status == ShipAIBase.TargetStatusEnum.none ? t._status : status);
        ti._hasAttackSegment = t._hasAttackSegment;
        ti._lastPosition = t._lastPosition;
        ti._lastTime = t._lastTime;
        return ti;
    }
    //-------------------------------------------------   
    public static void Recycle(TargetInfo t)
    {
    }
    //-------------------------------------------------   
    public static void Recycle(IList<TargetInfo> l)
    {
        l.Clear();
    }
    //-------------------------------------------------   
    public static void Recycle(IList<TargetInfo> l, RecyclePred p)
    {
        for (int i = 0; i < l.Count; ++i)
        {
            if (p(l[i]))
            {
                // Stepping i back makes the loop check the element that shifted into the freed
                // slot; without it, two matches next to each other would leave the second one in
                // place.
                l.RemoveAt(i--);
            }
        }
    }
}
