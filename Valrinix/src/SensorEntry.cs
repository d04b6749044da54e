/*
 * Pooled record of one sensed object: its reference type, GameObject, last location and velocity,
 * and whether the observer is aware of it. Entries come from a shared CYObjectPool through
 * NewSensorEntry, which sets every field. They go back to the pool through the Recycle overloads.
 * The public constructors build instances outside the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class SensorEntry : CYPoolableType
{
    /// <summary>
    /// Returning true means the entry is recycled and removed from the list.
    /// </summary>
    public delegate bool RecyclePred(SensorEntry s);
    /// <summary>
    /// Created in the static constructor with a start size of 10 and blocks of 10.
    /// </summary>
    private static CYObjectPool<SensorEntry> _pool;
    private const int _ContactStartSize = 10;
    private const int _ContactBlockSize = 10;
    
    public ReferenceTypeEnum Type;
    public GameObject Obj;
    public Vector3 Location = Vector3.zero;
    public Vector3 Velocity = Vector3.zero;
    public bool Aware;

    public SensorEntry() {}
    /// <summary>
    /// Aware is true only when visibilityState is AWARE.
    /// </summary>
    public SensorEntry(SightReference sr) : this(sr.refType, sr.gameObject, (sr.visibilityState == VisibilityStates.AWARE), sr.lastSeenLocation, sr.lastKnownVelocity) { }
    public SensorEntry(ReferenceTypeEnum t, GameObject obj, bool a, Vector3 l, Vector3 v)
    {
        Type = t;
        Obj = obj;
        Aware = a;
        Location = l;
        Velocity = v;
    }

    // CYPoolableType interface
    public void ObjectPoolInit() { }
    /// <summary>
    /// Clears every field so a reused entry holds no reference to the previous GameObject.
    /// </summary>
    public void ObjectPoolRecycle()
    {
        Type = ReferenceTypeEnum.DirectSight;
        Obj = null;
        Aware = false;
        Location = Vector3.zero;
        Velocity = Vector3.zero;
    }

    static SensorEntry()
    {
        _pool = new CYObjectPool<SensorEntry>(_ContactStartSize, _ContactBlockSize, true);
    }
    public static SensorEntry NewSensorEntry(SightReference sr)
    {
        SensorEntry s = _pool.NewObject();
        s.Type = sr.refType;
        s.Obj = sr.gameObject;
        s.Aware = (sr.visibilityState == VisibilityStates.AWARE);
        s.Location = sr.lastSeenLocation;
        s.Velocity = sr.lastKnownVelocity;
        return s;
    }
    public static SensorEntry NewSensorEntry(ReferenceTypeEnum t, GameObject obj, bool a, Vector3 l, Vector3 v)
    {
        SensorEntry s = _pool.NewObject();
        s.Type = t;
        s.Obj = obj;
        s.Aware = a;
        s.Location = l;
        s.Velocity = v;
        return s;
    }
    //-------------------------------------------------    
    public static void Recycle(SensorEntry s)
    {
        _pool.Recycle(s);
    }
    //-------------------------------------------------    
    public static void Recycle(IList<SensorEntry> l)
    {
        // Recycle all the events
        for (int i = 0; i < l.Count; ++i)
        {
            _pool.Recycle(l[i]);
        }

        // Remove only the recycled ones
        l.Clear();
    }
    //-------------------------------------------------    
    public static void Recycle(IList<SensorEntry> l, RecyclePred p)
    {
        // Recycle all the events we've expended
        for (int i = 0; i < l.Count; ++i)
        {
            if (p(l[i]))
            {
                _pool.Recycle(l[i]);
                // Stepping i back after RemoveAt re-examines the element that slid into slot i.
                // For [a, b, c] with a recycled, b is checked next rather than skipped.
                l.RemoveAt(i--);
            }
        }
    }
}
