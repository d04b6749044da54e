/*
 * Adds extra pathfinding cost to graph nodes around the object's position, shaped as a circle with
 * tiered falloff, a uniform circle, or an axis-aligned box. Activation waits until WayPointMaster
 * reports it is initialized, then builds GraphUpdateObjects, submits each through
 * WayPointMaster.AddCut and records them in _appliedPenalties. RemoveWeights reverses them by
 * negating each stored penalty and resubmitting it through AddFix. Circle shapes are cut into
 * columns along x and generated in coroutines run through a CoroutineDriver, yielding whenever a
 * frame has spent more than _kMaxFrameTime seconds of DSP time. Awake or Start and the pool
 * callbacks drive activation, and the _activated flag keeps each activation from running twice.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class ObjectPathPenalty : MonoBehaviour
{
    /// <summary>
    /// RadialFalloff stacks rings whose penalty shrinks toward the edge; RadialUniform gives one
    /// penalty over the whole circle; RectUniform gives one penalty over a single box.
    /// </summary>
    public enum BoundsType
    {
        RadialFalloff,
        RadialUniform,
        RectUniform,
    }
    
    public BoundsType boundsType;
    /// <summary>
    /// Converted with FloorToInt, so any fraction is dropped; in falloff mode only the innermost
    /// ring gets the full value.
    /// </summary>
    public float additivePenalty = 10000;
    /// <summary>
    /// World-space width of each circle column and the step between column centers.
    /// </summary>
    public float stepInterval = 3f;

    public bool activateOnAwake;
    
    /// <summary>
    /// penaltyTiers is the number of falloff rings; minTierSize is the innermost ring's radius as a
    /// fraction of maxRadius.
    /// </summary>
    public int penaltyTiers = 5;
    public float minTierSize = .1f;
    
    public float maxRadius = 1f;
    
    public float rectWidth = 1f;
    public float rectHeight = 1f;
    
    public bool drawUpdateBounds;

    [InspectorButton("ReapplyPenaltyBounds", ButtonWidth=200)]
    public bool reapplyPenalty;
    
    /// <summary>
    /// StopAllCoroutines runs first so no slice can add to _appliedPenalties after RemoveWeights
    /// has cleared it; clearing _activated lets Activate start over.
    /// </summary>
    public void ReapplyPenaltyBounds()
    {
        StopAllCoroutines();
        WeightsApplied();
        RemoveWeights();
        _activated = false;
        Activate();
    }

    // Precise amount of time per frame to update weights;
    private static float _kMaxFrameTime = .05f;
    /// <summary>
    /// DSP time at which the current frame's share of generation began.
    /// </summary>
    private double _applyWeightsStartTime;

    /// <summary>
    /// Every submitted update is kept so RemoveWeights can undo exactly those.
    /// </summary>
    private List<GraphUpdateObject> _appliedPenalties = new List<GraphUpdateObject>();
    
    /// <summary>
    /// Non-null only while circle generation is still unfinished.
    /// </summary>
    private CoroutineDriver _driver;
    
    public void Awake()
    {
        if (activateOnAwake)
        {
            Activate();
        }
    }

    public void Start()
    {
        if (!activateOnAwake)
        {
            Activate();
        }
    }

    public void OnPoolEnable()
    {
        Activate();
    }

    public void OnPoolDisable()
    {
        WeightsApplied();

        RemoveWeights();

        _activated = false;
    }

    private bool _activated;
    /// <summary>
    /// The flag is set before the coroutine starts, so later calls from Start or OnPoolEnable queue
    /// nothing more.
    /// </summary>
    public void Activate()
    {
        if (!_activated)
        {
            _activated = true;
            StartCoroutine(WaitForWaypointMaster());
        }
    }

    IEnumerator WaitForWaypointMaster()
    {
        while (!WayPointMaster.isInitialized)
        {
            yield return null;
        }

        // Rechecked because OnPoolDisable may clear the flag while this coroutine is waiting.
        if (_activated)
        {
            ApplyWeights();
        }
    }

    public void OnDestroy()
    {
        if (ApplicationStatusManager.ApplicationHasQuit) return;
        
        RemoveWeights();
    }
    
    /// <summary>
    /// A driver that is still set means circle generation did not finish, so re-enabling resumes
    /// pumping it.
    /// </summary>
    void OnEnable()
    {
        if (_driver != null)
        {
            StartCoroutine(_driver.UpdateInCoroutine());
        }
    }

    void WeightsApplied()
    {
        _driver = null;
    }

    void ApplyWeights()
    {
        if (boundsType != BoundsType.RectUniform)
        {
            _driver = new CoroutineDriver();
            _driver.StartCoroutine(ApplyCircleWeightsOverTime());
            StartCoroutine(_driver.UpdateInCoroutine()); // Force the driver to update in this coroutine's frame.
        }
        else
        {
            ApplyRectWeights();
        }
    }

    IEnumerator ApplyCircleWeightsOverTime()
    {
        var baseBounds = new Bounds(transform.position, new Vector3(maxRadius * 2f, 1f, maxRadius * 2f));

        _applyWeightsStartTime = AudioSettings.dspTime;
        
        // Example: maxRadius 6 and stepInterval 3 give columns at x = -6, -3, 0, 3, 6.
        for (float x = -maxRadius; x <= maxRadius; x += stepInterval)
        {
            if (boundsType == BoundsType.RadialFalloff)
            {
                //Tiered circular slices from left to right
                yield return _driver.StartCoroutine(GenerateTieredCircleSlice(x, baseBounds));
            }
            else
            {
                //Full-height circular slices from left to right
                yield return _driver.StartCoroutine(GenerateCircleSlice(x, baseBounds));
            }
        }
        
        WeightsApplied();
    }

    /// <summary>
    /// Walks the rings from innermost to outermost. Example with 5 tiers, minTierSize .1, maxRadius
    /// 10, penalty 10000 at x = 0: i=5 gives radius 1 and penalty 10000, covering z from -1 to 1;
    /// i=4 gives radius 3.25 and penalty 8000, covering 1 to 3.25 plus its mirror. Bands never
    /// overlap, so each node gets a single ring's penalty.
    /// </summary>
    IEnumerator GenerateTieredCircleSlice(float x, Bounds baseBounds)
    {
        float prevHeight = 0;
        for (int i = penaltyTiers; i > 0; i--)
        {
            // With one tier this is 0, which avoids dividing by zero and gives that tier the full
            // radius.
            float iterationDegree = penaltyTiers > 1 ? ((float)(i - 1) / (float)(penaltyTiers - 1)) : 0f;
            float sizeScalar = Mathf.Lerp(1f, minTierSize, iterationDegree);
            
            var currentRadius = maxRadius * sizeScalar;

            // Don't bother with parts of the circle that wouldn't affect this "slice" 
            if (currentRadius < Mathf.Abs(x))
            {
                continue;
            }
            
            // Time-slice the generation so we don't hitch
            if (AudioSettings.dspTime - _applyWeightsStartTime > _kMaxFrameTime)
            {
                yield return null;
                _applyWeightsStartTime = AudioSettings.dspTime;
            }

            var currRadSqr = currentRadius * currentRadius;
            var penalty = Mathf.FloorToInt(additivePenalty * ((float) i / (float) penaltyTiers));
            // Half the chord length of this ring at column x, clamped so it cannot take the root
            // of a negative value.
            var currHeight = Mathf.Sqrt(Mathf.Max(currRadSqr - (x * x), 0f));
            
            // Thickness on one side of the band lying between the previous ring and this one.
            var yExtent = currHeight - prevHeight;
            var centerYOffset = prevHeight > 0 ? prevHeight + (yExtent * .5f) : 0; // Round bottom of circle
            
            var newCenter = new Vector3(baseBounds.center.x + x, 0, baseBounds.center.z + centerYOffset);
            // The first band drawn in a column spans both sides of the center, so its extent is
            // doubled and it needs no mirror.
            var newSize = new Vector3(stepInterval, 0, prevHeight > 0 ? yExtent : yExtent * 2);
            
            var currBounds = new Bounds(newCenter, newSize);

            // Apply penalty to bottom half of circle
            GenerateUpdateObject(penalty, currBounds);
            
            if (drawUpdateBounds)
            {
                var boundsTest = currBounds;
                var size = currBounds.size;
                // Only the drawn copy is shrunk by .3; the submitted bounds keep their full size.
                size.x -= .3f;
                size.z -= .3f;
                boundsTest.size = size;
                
                DebugDrawHelpers.DebugDrawBounds(boundsTest, Color.Lerp(Color.white, Color.red, iterationDegree), false, false);
            }

            // Apply penalty to top half of circle by mirroring newBounds over base.z
            if (prevHeight > 0)
            {
                currBounds.center = new Vector3(baseBounds.center.x + x, 0, baseBounds.center.z - centerYOffset);
                
                if (drawUpdateBounds)
                {
                    var boundsTest = currBounds;
                    boundsTest.center = currBounds.center;
                    
                    DebugDrawHelpers.DebugDrawBounds(boundsTest, Color.Lerp(Color.white, Color.red, iterationDegree), false, false);
                }

                GenerateUpdateObject(penalty, currBounds);
            }

            // The next, larger ring starts at this ring's edge.
            prevHeight = currHeight;
        }
    }

    /// <summary>
    /// Makes one full-chord box carrying the whole penalty, then yields if the frame's time budget
    /// has run out.
    /// </summary>
    IEnumerator GenerateCircleSlice(float x, Bounds baseBounds)
    {
        var currHeight = Mathf.Sqrt(Mathf.Max((maxRadius * maxRadius) - (x * x), 0f));
        
        var newCenter = new Vector3(baseBounds.center.x + x, 0, baseBounds.center.z);
        var newSize = new Vector3(stepInterval, 0, currHeight * 2);
        
        var currBounds = new Bounds(newCenter, newSize);

        GenerateUpdateObject(Mathf.FloorToInt(additivePenalty), currBounds);
        
        if (drawUpdateBounds)
        {
            var boundsTest = currBounds;
            var size = currBounds.size;
            size.x -= .3f;
            size.z -= .3f;
            boundsTest.size = size;
            
            DebugDrawHelpers.DebugDrawBounds(boundsTest, Color.red, false, false);
        }
        
        // Time-slice the generation so we don't hitch
        if (AudioSettings.dspTime - _applyWeightsStartTime > _kMaxFrameTime)
        {
            yield return null;
            _applyWeightsStartTime = AudioSettings.dspTime;
        }
    }

    /// <summary>
    /// Sizes an axis-aligned box that encloses the rotated rectangle. Example: a 45 degree yaw with
    /// width 2 and height 2 gives about 2.83 on both x and z.
    /// </summary>
    void ApplyRectWeights()
    {
        var forwardExtent = transform.forward * rectHeight;
        var rightExtent = transform.right * rectWidth;
        var absZ = Mathf.Abs(forwardExtent.z) + Mathf.Abs(rightExtent.z);
        var absX = Mathf.Abs(forwardExtent.x) + Mathf.Abs(rightExtent.x);
        
        var center = new Vector3(transform.position.x, 0, transform.position.z);

        //transform.rotation is accounted for in gizmos too, no need to modify after constructor invoke
        var size = new Vector3(absX, 0, absZ);
        
        var unscaledBounds = new Bounds(center, size);

        GenerateUpdateObject(Mathf.FloorToInt(additivePenalty), unscaledBounds);

        if (drawUpdateBounds)
        {
            var boundsTest = unscaledBounds;
            var boundsSize = unscaledBounds.size;
            boundsSize.x -= .3f;
            boundsSize.z -= .3f;
            boundsTest.size = boundsSize;
            DebugDrawHelpers.DebugDrawBounds(boundsTest, Color.red, false, false);
        }
        
        // Rect application finishes synchronously, so this only makes sure no driver is left
        // behind.
        WeightsApplied();
    }
    
    /// <summary>
    /// Builds a penalty-only update with no flood fill, erosion or physics check, then submits it
    /// and records it.
    /// </summary>
    void GenerateUpdateObject(int penalty, Bounds currBounds)
    {
        var guo = new GraphUpdateObject(currBounds);
        guo.addPenalty = penalty;
        guo.requiresFloodFill = false;
        guo.updateErosion = false;
        guo.updatePhysics = false;
        
        WayPointMaster.AddCut(guo);
        
        _appliedPenalties.Add(guo);
    }

    void RemoveWeights()
    {
        foreach (var penalty in _appliedPenalties)
        {
            // The stored object itself is negated, so the list is cleared afterwards to keep the
            // same penalty from being flipped back.
            penalty.addPenalty = -penalty.addPenalty;
            WayPointMaster.AddFix(penalty);
        }
        
        _appliedPenalties.Clear();
    }

    private void OnDrawGizmos()
    {
        var originalColor = Gizmos.color;
        
        if (boundsType != BoundsType.RectUniform)
        {
            // Multiplying by that color halves the alpha.
            Gizmos.color = (boundsType == BoundsType.RadialFalloff ? Color.yellow : Color.Lerp(Color.yellow, Color.red, .5f)) * new Color(1f, 1f, 1f, .5f);
            
            Gizmos.DrawWireSphere(transform.position, maxRadius);
            
            if (boundsType == BoundsType.RadialFalloff)
            {
                Gizmos.color = Color.Lerp(Color.yellow, Color.red, .5f) * new Color(1f, 1f, 1f, .5f);
            
                // In falloff mode the inner sphere marks the innermost ring, which carries the
                // full penalty.
                Gizmos.DrawWireSphere(transform.position, maxRadius * minTierSize);
            }
        }
        else
        {
            Gizmos.color = Color.Lerp(Color.yellow, Color.red, .5f) * new Color(1f, 1f, 1f, .5f);
            
            //Should be the same as ApplyRectWeights, except from the transform of the center point
            var boundsSize = transform.right * rectWidth + transform.forward * rectHeight;
            
            Gizmos.DrawWireCube(transform.position, boundsSize);
        }

        Gizmos.color = originalColor;
    }
}
