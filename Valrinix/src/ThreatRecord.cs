/*
 * Pooled wrapper around a CYThreatInfo with two flags, Current and Static, either of which makes
 * the record Valid. Records come from a shared pool that starts at 50 and grows in blocks of 20.
 * NewThreatRecord either wraps a threat marked Current or copies another record's three fields.
 * The Recycle overloads hand records back, and ObjectPoolRecycle clears them.
 */
using System.Collections.Generic;
using UnityEngine;

public class ThreatRecord : CYPoolableType
{
    public delegate bool RecyclePred(ThreatRecord s);
    
    public CYThreatInfo Threat;
    public bool Current;
    public bool Static;

    public bool Valid { get{ return Static || Current; } }
    //-------------------------------------------------    
    private static CYObjectPool<ThreatRecord> _pool;
    private const int _ThreatStartSize = 50;
    private const int _ThreatBlockSize = 20;

    // CYPoolableType interface
    public void ObjectPoolInit() { }
    public void ObjectPoolRecycle() {
        Threat = null;
        Current = false;
        Static = false;
    }
    //-------------------------------------------------    
    static ThreatRecord()
    {
        _pool = new CYObjectPool<ThreatRecord>(_ThreatStartSize, _ThreatBlockSize, true);
    }
    //-------------------------------------------------    
    public static ThreatRecord NewThreatRecord(CYThreatInfo t)
    {
        ThreatRecord r = _pool.NewObject();
        r.Threat = t;
        r.Current = true;
        return r;
    }
    //-------------------------------------------------    
    public static ThreatRecord NewThreatRecord(ThreatRecord r)
    {
        ThreatRecord s = _pool.NewObject();
        s.Threat    = r.Threat;
        s.Current   = r.Current;
        s.Static    = r.Static;
        return s;
    }
    //-------------------------------------------------    
    public static void Recycle(ThreatRecord t)
    {
        _pool.Recycle(t);
    }
    //-------------------------------------------------    
    public static void Recycle(IList<ThreatRecord> l)
    {
        //Recycle all the events
        for (int i = 0; i < l.Count; ++i)
        {
            _pool.Recycle(l[i]);
        }

        // Remove only the recycled ones
        l.Clear();
    }
    //-------------------------------------------------    
    public static void Recycle(IList<ThreatRecord> l, RecyclePred p)
    {
        //Recycle all the events we've expended
        for (int i = 0; i < l.Count; ++i)
        {
            if (p(l[i]))
            {
                _pool.Recycle(l[i]);
                // Stepping i back keeps the element that shifts into slot i from being skipped.
                l.RemoveAt(i--);
            }
        }
    }

}
