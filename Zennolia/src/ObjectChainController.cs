/*
 * Builds and animates a chain of segment objects that trail behind this head segment. BuildChain
 * puts this controller at index 0 and instantiates the rest in a line behind it. It picks tail,
 * penultimate, engine, small or big prefabs by index and shrinks radii toward the tail; ResetChain
 * destroys and rebuilds them. Each LateUpdate, UpdateSegmentTransforms copies every segment into
 * parallel lists and walks head to tail, placing each point a fixed spacing behind the one ahead.
 * It then writes positions, rotations, accumulated bank angles and visual shifter positions back.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectChainController : ObjectChainSegment
{
    public GameObject bigBodySegmentPrefab;
    public GameObject smallBodySegmentPrefab;
    public GameObject engineSegmentPrefab;
    public GameObject penultimateTailSegmentPrefab;
    public GameObject tailSegmentPrefab;
    public int segmentCount;
    public float sizeScalar;
    public float maxRadiusReduction;
    [InspectorButton("ResetChain", ButtonWidth = 100f)]
    public bool generateChain;
    public Transform segmentParent;
    public int minEngineInterval = 5;
    public float minSegmentFollowAngle = 135f;
    /// <summary>
    /// Chain order, head to tail; indexes match the parallel lists below and, after BuildChain,
    /// each segmentID.
    /// </summary>
    public List<ObjectChainSegment> segmentList = new List<ObjectChainSegment>();
    /// <summary>
    /// Per-segment scratch lists, cleared and refilled on every LateUpdate; frame positions are the
    /// solved joint points, and shifter positions are the smoothed visual offsets.
    /// </summary>
    private List<Vector3> _segmentPositions = new List<Vector3>();
    private List<Vector3> _segmentHeadings = new List<Vector3>();
    private List<Vector3> _framePositions = new List<Vector3>();
    private List<Vector3> _frameHeadings = new List<Vector3>();
    private List<Vector3> _shifterPositions = new List<Vector3>();

    /// <summary>
    /// A chain already built in the editor is kept; every segment, the head included, is then
    /// initialized.
    /// </summary>
    private void Start()
    {
        if (this.segmentList.Count == 0)
            this.BuildChain();
        this.InitializeChain();
    }

    private void InitializeChain()
    {
        foreach (ObjectChainSegment segment in this.segmentList)
            segment.InitializeSegment(this.sizeScalar);
    }

    /// <summary>
    /// Skips this controller at index 0 while destroying; DestroyImmediate removes the rest at once
    /// so BuildChain can rebuild in the same call.
    /// </summary>
    private void ResetChain()
    {
        if (this.segmentList.Count != 0)
        {
            foreach (Object segment in this.segmentList)
            {
                if (segment != this)
                    Object.DestroyImmediate(((Component)segment).gameObject);
            }
            this.segmentList.Clear();
        }
        this.BuildChain();
    }

    private void BuildChain()
    {
        this.segmentList.Add(this);
        // Engine slot spacing. Example: 20 segments with an interval of 5 gives engineSpan = 9,
        // engineSteps = 2 and engineSpacing = 5, so engines sit at indices 5, 10 and 15. Requires
        // minEngineInterval above 1 and segmentCount at least 3 + 3 * (minEngineInterval - 1), or
        // these divisions divide by zero.
        int engineSpan = this.segmentCount - (3 + (this.minEngineInterval - 1) * 2);
        int engineSteps = Mathf.FloorToInt((float)(engineSpan / (this.minEngineInterval - 1)));
        int engineSpacing = Mathf.CeilToInt((float)engineSpan / (float)engineSteps);
        int firstEngine = engineSpacing;
        for (int index = 1; index < this.segmentCount; ++index)
        {
            GameObject segmentObject = null;
            // Each segment starts index * 2 * the head's radius behind the head. The prefab is
            // chosen in priority order: tail, penultimate, engine slot, small past the halfway
            // index, big otherwise. With 20 segments, indices 11 and up are small except engine
            // 15, and 18 and 19 take the tail prefabs.
            if (index == this.segmentCount - 1)
                segmentObject = Object.Instantiate<GameObject>(this.tailSegmentPrefab, this.transform.position - this.transform.forward * (this.segmentRadius * 2f) * (float)index, this.transform.rotation);
            else if (index == this.segmentCount - 2)
                segmentObject = Object.Instantiate<GameObject>(this.penultimateTailSegmentPrefab, this.transform.position - this.transform.forward * (this.segmentRadius * 2f) * (float)index, this.transform.rotation);
            else if (index >= firstEngine && (index - firstEngine) % engineSpacing == 0)
                segmentObject = Object.Instantiate<GameObject>(this.engineSegmentPrefab, this.transform.position - this.transform.forward * (this.segmentRadius * 2f) * (float)index, this.transform.rotation);
            else if (index > Mathf.RoundToInt((float)this.segmentCount * 0.5f))
                segmentObject = Object.Instantiate<GameObject>(this.smallBodySegmentPrefab, this.transform.position - this.transform.forward * (this.segmentRadius * 2f) * (float)index, this.transform.rotation);
            else
                segmentObject = Object.Instantiate<GameObject>(this.bigBodySegmentPrefab, this.transform.position - this.transform.forward * (this.segmentRadius * 2f) * (float)index, this.transform.rotation);
            segmentObject.name = "ChainSegment" + index;
            ObjectChainSegment segment = segmentObject.GetComponent<ObjectChainSegment>();
            this.segmentList.Add(segment);
            segment.segmentID = index;
            // The factor runs from 1 at the head to maxRadiusReduction at the last index. With 20
            // segments and 0.5, index 9 gets 1 - 0.5 * 9/19 ≈ 0.763. The radius takes only this
            // factor, while scale also takes sizeScalar.
            float radiusFactor = Mathf.Lerp(1f, this.maxRadiusReduction, (float)index / (float)(this.segmentCount - 1));
            segment.segmentRadius = this.segmentRadius * radiusFactor;
            segmentObject.transform.localScale *= radiusFactor * this.sizeScalar;
            segmentObject.transform.parent = this.segmentParent;
        }
    }

    /// <summary>
    /// LateUpdate runs after Update, so the head's movement for the frame is already applied when
    /// the chain follows it.
    /// </summary>
    public void LateUpdate()
    {
        if (this.segmentList.Count <= 0)
            return;
        this.UpdateSegmentTransforms();
    }

    private void UpdateSegmentTransforms()
    {
        this._segmentPositions.Clear();
        this._segmentHeadings.Clear();
        this._framePositions.Clear();
        this._frameHeadings.Clear();
        this._shifterPositions.Clear();
        // The head's frame point is its own position, and its shifter is snapped there; other
        // frame points start one radius behind each segment along its forward.
        this._framePositions.Add(this.transform.position);
        this.visualShifter.position = this.transform.position;
        for (int index = 0; index < this.segmentList.Count; ++index)
        {
            ObjectChainSegment segment = this.segmentList[index];
            this._frameHeadings.Add(segment.visualShifter.forward);
            if (index > 0)
                this._framePositions.Add(segment.transform.position - segment.transform.forward * segment.segmentRadius);
            this._segmentPositions.Add(segment.preShiftedPosition);
            this._segmentHeadings.Add(segment.transform.forward);
            this._shifterPositions.Add(segment.visualShifter.position);
        }
        // finishIndex is the segment being finished and frontIndex the one in front of it; -1
        // means there is none yet.
        int finishIndex = 0;
        int frontIndex = -1;
        ObjectChainSegment finishSegment = this;
        for (int index = 1; index < this.segmentList.Count; ++index)
        {
            int followIndex = index;
            ObjectChainSegment segment = this.segmentList[followIndex];
            // Follow-the-leader: the follower keeps its direction toward the point ahead but is
            // set at the sum of both radii. A point ahead at the origin with radius 1 and a
            // follower at (0,0,-5) with radius 0.8 gives (0,0,-1.8).
            Vector3 followHeading = (this._framePositions[finishIndex] - this._framePositions[followIndex]).normalized;
            this._framePositions[followIndex] = this._framePositions[finishIndex] - followHeading * (segment.segmentRadius + finishSegment.segmentRadius);
            this._frameHeadings[followIndex] = followHeading;
            // Default shifter is the frame point; it is smoothed below only once a segment has
            // both a front and a follower.
            this._shifterPositions[finishIndex] = this._framePositions[finishIndex];
            if (frontIndex > -1)
            {
                Vector3 finishHeading = (this._framePositions[frontIndex] - this._framePositions[finishIndex]).normalized;
                this._segmentPositions[finishIndex] = this._framePositions[finishIndex] + finishHeading * finishSegment.segmentRadius;
                this._segmentHeadings[finishIndex] = finishHeading;
                Vector3 followPosition = this._framePositions[followIndex];
                Vector3 frontPosition = this._framePositions[frontIndex];
                Vector3 neighbourMidpoint = followPosition + (frontPosition - followPosition) * 0.5f;
                // Moves the shifter halfway toward the midpoint of its two neighbours and lifts it
                // by the vertical offset, softening bends.
                this._shifterPositions[finishIndex] = this._framePositions[finishIndex] + (neighbourMidpoint - this._framePositions[finishIndex]) * 0.5f + new Vector3(0.0f, finishSegment.shifterVerticalOffset, 0.0f);
            }
            frontIndex = finishIndex;
            finishIndex = followIndex;
            finishSegment = segment;
        }
        // The tail has no follower, so it gets its position and heading but no smoothing.
        this._shifterPositions[finishIndex] = this._framePositions[finishIndex];
        if (frontIndex > -1)
        {
            Vector3 finishHeading = (this._framePositions[frontIndex] - this._framePositions[finishIndex]).normalized;
            this._segmentPositions[finishIndex] = this._framePositions[finishIndex] + finishHeading * finishSegment.segmentRadius;
            this._segmentHeadings[finishIndex] = finishHeading;
        }
        // The head's transform is left alone; only its shifter and preShiftedPosition are written.
        for (int index = 0; index < this.segmentList.Count; ++index)
        {
            if (index > 0)
            {
                this.segmentList[index].transform.position = this._segmentPositions[index];
                this.segmentList[index].transform.rotation = Quaternion.LookRotation(this._segmentHeadings[index], this.transform.up);
                float frontYaw = Mathf.Atan2(this._segmentHeadings[index - 1].z, this._segmentHeadings[index - 1].x) * Mathf.Rad2Deg;
                float yaw = Mathf.Atan2(this._segmentHeadings[index].z, this._segmentHeadings[index].x) * Mathf.Rad2Deg;
                // Bank angles accumulate down the chain: three segments each turned 10° from the
                // one ahead read 10, 20 and 30 on top of the head's value.
                this.segmentList[index].segmentBankDegree = Mathf.DeltaAngle(frontYaw, yaw) + this.segmentList[index - 1].segmentBankDegree;
            }
            this.segmentList[index].visualShifter.position = this._shifterPositions[index];
            this.segmentList[index].preShiftedPosition = this._framePositions[index];
        }
    }
}
