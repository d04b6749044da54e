/*
 * Samples the space around a point along 16 horizontal directions (radials) with physics raycasts,
 * to find open distances and cover positions for a ship. CalcRadialPositions fills per-radial
 * distances and end points. CalcRadialCover and CalcRadialHiding cast from the edge of the range
 * back toward the centre and group the hits by collider into CoverPointSet entries. From those
 * groups they produce cover positions. CalcRadialHiding may then call CalcRadialPositions to add
 * open radial points. Results live in instance arrays and lists that are reused, so each call
 * overwrites the last one.
 */
using System.Collections.Generic;
using UnityEngine;

public class RadialAnalysis
{
    #region Static Member Data

    // Configuration and constants
    public const int NumRadials = 16;
    /// <summary>
    /// Unit vectors in the XZ plane, one per radial at 360/16 = 22.5 degree steps about Y, shared
    /// by all instances.
    /// </summary>
    static private Vector3[] _radialOffsets360    = new Vector3[NumRadials];
    /// <summary>
    /// Rotations about Y in 120/16 = 7.5 degree steps, used to fan the cover rays around a given
    /// direction.
    /// </summary>
    static private Quaternion[] _radialAngles120  = new Quaternion[NumRadials];

    #endregion Static Member Data


    #region Static Member Functions

    static RadialAnalysis()
    {
        float angle;
        
        angle = 360f / NumRadials;
        for (int i = 0; i < NumRadials; ++i)
        {
            // For example, i = 4 gives a rotation of 90 degrees, which turns forward into
            // Vector3.right.
            _radialOffsets360[i] = Quaternion.Euler(0f, angle * i, 0f) * Vector3.forward;
        }

        angle = 120f / NumRadials;
        for (int i = 0; i < NumRadials; ++i)
        {
            // Subtracting 8 centres the fan: i = 0 gives -60 degrees, i = 8 gives 0 and i = 15
            // gives +52.5, so the fan is not symmetric.
            _radialAngles120[i] = Quaternion.Euler(0f, angle * (i - (NumRadials / 2)), 0f);
        }
    }

    #endregion Static Member Functions

    #region Member Data

    // Radial Analysis
    private Vector3   _radialCenter = Vector3.zero;
    /// <summary>
    /// A value of zero or less means the free distance along that radial was used up by the offset.
    /// </summary>
    private float[]   _radialDistances = new float[NumRadials];
    /// <summary>
    /// Vector3.zero marks a radial with no usable position, and CalcRadialHiding tests for that
    /// value.
    /// </summary>
    private Vector3[] _radialPositions = new Vector3[NumRadials];

    // Cover Encounters
    private List<Vector3>   _coverPositions;
    /// <summary>
    /// _currentHits holds the colliders hit on the radial being cast and _previousHits those hit on
    /// the radial before it. They are swapped after each radial, so a collider hit on neighbouring
    /// radials keeps adding to the same group.
    /// </summary>
    private List<Collider>  _currentHits;
    private List<Collider>  _previousHits;
    private List<Collider>  _swapHitsTemp;
    /// <summary>
    /// One CoverPointSet per collider hit, each holding lists of cover points in Sets.
    /// </summary>
    private List<CoverPointSet> _cpSets;
    /// <summary>
    /// Minimum number of points a group needs before CalcRadialCover takes a position from it.
    /// </summary>
    private int _shipSize;
    // And: testing
    public bool _background;
    #endregion Member Data

    #region Public Functions

    /// <summary>
    /// The cover lists stay null until CalcRadialCover or CalcRadialHiding first runs.
    /// </summary>
    public RadialAnalysis(int shipsize, bool background)
    {
        _shipSize = shipsize;
        _background = background;
    }

    // Access To Member Data
    static public Vector3[] RadialOffsets360 { get { return _radialOffsets360; } }

    public Vector3 RadialCenter { get { return _radialCenter; } set { _radialCenter = value; } }
    public float[] RadialDistances { get { return _radialDistances; } }
    public Vector3[] RadialPositions { get { return _radialPositions; } }
    /// <summary>
    /// Null until one of the cover methods has run.
    /// </summary>
    public List<Vector3> CoverPositions { get { return _coverPositions; } }

    /// <summary>
    /// Resetting the centre to Vector3.zero makes the one-argument GetClosestRadialIndex return -1
    /// afterwards.
    /// </summary>
    public void ClearRadials()
    {
        _radialCenter = Vector3.zero;
        for (int i = 0; i < NumRadials; ++i)
        {
            _radialDistances[i] = 0f;
            _radialPositions[i] = Vector3.zero;
        }
    }
    public void ClearCover()
    {
        if (_coverPositions != null)
            _coverPositions.Clear();
    }

    /// <summary>
    /// Each radial stops at its first hit within range, and the offset is then taken off the
    /// distance. Example: range 30, a hit at 12 and an offset of 2 give a distance of 10 and a
    /// point 10 units out. A hit at 1.5 gives -0.5 and the zero-vector marker.
    /// </summary>
    public void CalcRadialPositions(Vector3 center, float range, float offset)
    {
        _radialCenter = center;

        // Check for zero distance
        if (range <= 0f)
            range = 0.1f;

        for (int i = 0; i < NumRadials; ++i)
        {
            if (_background)
            {
                _radialDistances[i] = range;
                // In background mode the offset is not subtracted.
                _radialPositions[i] = center + _radialOffsets360[i] * range;
            }
            else
            {
                RaycastHit hit;
                bool hitSomething = Physics.Raycast(center, _radialOffsets360[i], out hit, range, CYTagsManager.LOSSimpleMask.value);
                _radialDistances[i] = (hitSomething ? hit.distance : range) - offset;
                if (_radialDistances[i] > 0f)
                {
                    _radialPositions[i] = center + _radialOffsets360[i] * _radialDistances[i];
                }
                else
                {
                    _radialPositions[i] = Vector3.zero;
                }
            }
        }
    }
    /// <summary>
    /// Returns radial unchanged if its length is at most scale. Otherwise it returns radial i's own
    /// unit direction times scale and drops radial's direction: a length of 15 with scale 10 gives
    /// the radial offset times 10.
    /// </summary>
    public Vector3 ScaleRadialPosition(int i, float scale, Vector3 radial)
    {
        return radial.magnitude <= scale ? radial : _radialOffsets360[i] * scale;
    }

    public int GetClosestRadialIndex(Vector3 position)
    {
        // A centre of exactly Vector3.zero is treated as no analysis, and the result is -1.
        return (_radialCenter != Vector3.zero ? GetClosestRadialIndex(position, _radialCenter) : -1);
    }
    /// <summary>
    /// Compares the full offset, including any vertical part, with each radial direction. Because
    /// the test is strict, ties keep the lower index.
    /// </summary>
    public int GetClosestRadialIndex(Vector3 position, Vector3 center)
    {
        Vector3 offset = position - center;

        // Find closest radial
        float minAngle = float.MaxValue;
        int minIndex = -1;
        for (int i = 0; i < NumRadials; ++i)
        {
            float angle = Vector3Extensions.Angle(offset, _radialOffsets360[i]);
            if (angle < minAngle)
            {
                minAngle = angle;
                minIndex = i;
            }
        }

        return minIndex;
    }

    static public int RadialMod(int i)
    {
        return MathExtensions.Mod(i, NumRadials);
    }
    /// <summary>
    /// Counts the shortest number of steps around the ring of 16. For i = 3 and j = 5, diff is -2,
    /// the short way is direct, and clockwise = true. For i = 1 and j = 15, adiff is 14 and the
    /// result is 2 the other way round, so clockwise = (diff &gt; 0) = false.
    /// </summary>
    static public int RadialDiff(int i, int j, out bool clockwise)
    {
        int diff = i - j;
        int adiff = Mathf.Abs(diff);
        // An adiff of exactly 8 also yields 8 and so takes the direct branch.
        int radialdiff = (adiff < (NumRadials / 2) ? adiff : NumRadials - adiff);
        if (adiff == radialdiff)
        {
            clockwise = (diff < 0);
        }
        else
        {
            clockwise = (diff > 0);
        }
        return radialdiff;
    }
    static public int RadialDiff(int i, int j)
    {
        int diff = Mathf.Abs(i - j);
        int radialdiff = (diff < (NumRadials / 2) ? diff : NumRadials - diff);
        return radialdiff;
    }

    /// <summary>
    /// Casts 16 rays in a 120-degree fan around direction, each from range out back toward center,
    /// and collects every hit along it. Hits are grouped per collider across neighbouring rays, and
    /// each group of at least _shipSize points yields its middle point.
    /// </summary>
    public void CalcRadialCover(Vector3 center, Vector3 direction, float range, float offset)
    {
        // Check for zero distance
        if (range <= 0f)
            range = 0.1f;

        // Initialize if necessary
        if (_coverPositions == null || _cpSets == null)
        {
            _coverPositions = new List<Vector3>();
            _currentHits = new List<Collider>();
            _previousHits = new List<Collider>();
            // Later calls clear the lists and hand the previous sets back to the CoverPointSet
            // pool before reuse.
            _cpSets = new List<CoverPointSet>();
        }
        else
        {
            _coverPositions.Clear();
            _currentHits.Clear();
            _previousHits.Clear();
            if (_cpSets != null)
                CoverPointSet.Recycle(_cpSets);
        }

        for (int i = 0; i < NumRadials; ++i)
        {
            // Normalized so that range and offset are in world units; the fan rotates about world
            // Y.
            Vector3 dir = (_radialAngles120[i] * direction).normalized;

            // Find all cover points along track
            Vector3 bgpos = center + dir * range;
            // Unity does not guarantee the order of RaycastAll results, so points join a set in
            // the order they are returned.
            RaycastHit[] hits = Physics.RaycastAll(bgpos, -dir, range, CYTagsManager.LOSSimpleMask.value);
            for (int j = 0; j < hits.Length; ++j)
            {
                // The ray runs toward the centre, so adding dir * offset moves the point back off
                // the hit surface toward the ray's start.
                Vector3 pos = hits[j].point + dir * offset;
                Vector3 bg = new Vector3(pos.x, 200f, pos.z);

                // Casts down from height 200 to the point; if anything is hit on the way, the
                // point is dropped.
                bool isUnderground = Physics.Raycast(bg, pos - bg, (pos - bg).magnitude, CYTagsManager.LOSSimpleMask.value);
                if (!isUnderground)
                {
                    _currentHits.Add(hits[j].collider);

                    CoverPointSet cps = _cpSets.Find(p1 => p1.Col == hits[j].collider);

                    // Couldn't find the set, so create a new one
                    if (cps == null)
                    {
                        _cpSets.Add(CoverPointSet.NewCPSet(hits[j].collider, pos));
                    }
                    // We found the set, but we don't need two points that are very very close to each other:
                    else if ( ! _previousHits.Contains(hits[j].collider) ||
                                Vector3Extensions.Distance(pos, cps.LastPos) > 10)
                    {
                        cps.AddSet(pos);
                    }
                    else
                    {
                        cps.AddPos(pos);
                    }

                    if (!_currentHits.Contains(hits[j].collider))
                        _currentHits.Add(hits[j].collider);
                }
            }

            // Swapping the two lists, then clearing, reuses them without allocating a new list per
            // radial.
            _swapHitsTemp = _previousHits;
            _previousHits = _currentHits;
            _currentHits = _swapHitsTemp;
            _currentHits.Clear();
        }

        // Now choose a position in some of our sets
        for (int i = 0; i < _cpSets.Count; ++i)
        {
            for (int j = 0; j < _cpSets[i].Sets.Count; ++j)
            {
                if (_cpSets[i].Sets[j].Count >= _shipSize)
                {
                    // A group of 5 points gives index 2, and so does a group of 4.
                    int midpoint = _cpSets[i].Sets[j].Count / 2;
                    _coverPositions.Add(_cpSets[i].Sets[j][midpoint]);
                }
            }
        }
    }

    /// <summary>
    /// Like CalcRadialCover, but it uses the 16 full-circle radials around center and keeps every
    /// point found. If noRadials is false and fewer than 6 points result, it adds open radial end
    /// points as further hiding places.
    /// </summary>
    public void CalcRadialHiding(Vector3 center, float range, float offset, bool noRadials = false)
    {
        // Check for zero distance
        if (range <= 0f)
            range = 0.1f;

        // Initialize if necessary
        if (_coverPositions == null || _cpSets == null)
        {
            _coverPositions = new List<Vector3>();
            _currentHits = new List<Collider>();
            _previousHits = new List<Collider>();
            _cpSets = new List<CoverPointSet>();
        }
        else
        {
            _coverPositions.Clear();
            _currentHits.Clear();
            _previousHits.Clear();
            if (_cpSets != null)
                CoverPointSet.Recycle(_cpSets);
        }

        // Find all cover points along all the radials
        bool[] foundCover = new bool[NumRadials];
        for (int i = 0; i < NumRadials; ++i)
        {
            bool combo = false;
            Vector3 bgpos = center + _radialOffsets360[i] * range;
            RaycastHit[] hits = Physics.RaycastAll(bgpos, center - bgpos, range, CYTagsManager.LOSSimpleMask.value);
            for (int j = 0; j < hits.Length; ++j)
            {
                Vector3 pos = hits[j].point + _radialOffsets360[i] * offset;
                Vector3 bg = new Vector3(pos.x, 200f, pos.z);

                bool isUnderground = Physics.Raycast(bg, pos - bg, (pos - bg).magnitude, CYTagsManager.LOSSimpleMask.value);
                if (!isUnderground)
                {
                    _currentHits.Add(hits[j].collider);
                    combo = true;

                    CoverPointSet cps = _cpSets.Find(p1 => p1.Col == hits[j].collider);

                    // Couldn't find the set, so create a new one
                    if (cps == null)
                    {
                        _cpSets.Add(CoverPointSet.NewCPSet(hits[j].collider, pos));
                    }
                    // We found the set, but we don't need two points that are very very close to each other:
                    else if (!_previousHits.Contains(hits[j].collider) ||
                                Vector3Extensions.Distance(pos, cps.LastPos) > 10)
                    {
                        cps.AddSet(pos);
                    }
                    else
                    {
                        cps.AddPos(pos);
                    }

                    if (!_currentHits.Contains(hits[j].collider))
                        _currentHits.Add(hits[j].collider);
                }
            }

            // True if this radial produced at least one point that passed the overhead test.
            foundCover[i] = combo;

            _swapHitsTemp = _previousHits;
            _previousHits = _currentHits;
            _currentHits = _swapHitsTemp;
            _currentHits.Clear();
        }

        // Now assign our max cover positions
        for (int i = 0; i < _cpSets.Count; ++i)
        {
            for (int j = 0; j < _cpSets[i].Sets.Count; ++j)
            {
                for (int k = 0; k < _cpSets[i].Sets[j].Count; ++k)
                {
                    _coverPositions.Add(_cpSets[i].Sets[j][k]);
                }
            }
        }

        // If we were asked to not calculate radials, or if we've got enough cover
        if (noRadials || _coverPositions.Count >= 6)
            return;

        // Now, a) are there any areas in the middle where we have no cover?
        CalcRadialPositions(center, range, offset);
        float newrange = range - 4f;
        // Counts radials that have cover, or that are blocked or shorter than 0.75 * (range - 4).
        // Example: with range 20 the threshold is 12. More than 2 such radials switch newrange to
        // 15 and incr to 1; otherwise newrange stays 16 and incr stays 2.
        int clumps = 0;

        // Test if we have any cover WITHIN the radials
        for (int i = 0; i < NumRadials; ++i)
        {
            if (foundCover[i])
            {
                ++clumps;
            }
            else if (_radialPositions[i] == Vector3.zero || RadialDistances[i] < (newrange * 0.75))
            {
                ++clumps;
            }
        }
        int incr = 2;
        if (clumps > 2)
        {
            newrange = range * 0.75f;
            incr = 1;
        }

        // We didn't find any, so find some cover positions in the middle using our cheaper methods
        int add = 1;
        for (int i = 0; i < NumRadials; ++i)
        {
            if (foundCover[i])
            {
                add = 0;
                continue;
            }
            else
            {
                if (_radialPositions[i] == Vector3.zero ||
                    RadialDistances[i] < newrange)
                {
                    add = 0;
                    continue;
                }
                else
                {
                    if (add == 0)
                    {
                        _coverPositions.Add(_radialPositions[i]);
                        add = incr;
                    }
                    else
                    {
                        --add;
                    }
                }
            }
        }
    }

    #endregion Public Functions
}
