using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is the head of the chain and element 0 of segmentList. Each LateUpdate the segments behind
/// it are dragged along at fixed spacing.
/// </summary>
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
    public List<ObjectChainSegment> segmentList = new List<ObjectChainSegment>();
    private List<Vector3> _segmentPositions = new List<Vector3>();
    private List<Vector3> _segmentHeadings = new List<Vector3>();
    private List<Vector3> _framePositions = new List<Vector3>();
    private List<Vector3> _frameHeadings = new List<Vector3>();
    private List<Vector3> _shifterPositions = new List<Vector3>();

    private void Start()
    {
        // A chain already built in the editor is kept. Only an empty list is generated at runtime.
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
    /// Inspector button handler. DestroyImmediate also works in edit mode. The head is in the list
    /// and is skipped.
    /// </summary>
    private void ResetChain()
    {
        if (this.segmentList.Count != 0)
        {
            foreach (Object component in this.segmentList)
            {
                if (component != (Object)this)
                    Object.DestroyImmediate((Object)((Component)component).gameObject);
            }
            this.segmentList.Clear();
        }
        this.BuildChain();
    }

    private void BuildChain()
    {
        this.segmentList.Add((ObjectChainSegment)this);
        // Engine slot spacing. Example: 20 segments with an interval of 5 gives num1 = 9, num2 = 2
        // and num3 = 5, so engines sit at indices 5, 10 and 15. Requires minEngineInterval above 1
        // and segmentCount at least 3 + 3 * (minEngineInterval - 1), or these divisions divide by
        // zero.
        int num1 = this.segmentCount - (3 + (this.minEngineInterval - 1) * 2);
        int num2 = Mathf.FloorToInt((float)(num1 / (this.minEngineInterval - 1)));
        int num3 = Mathf.CeilToInt((float)num1 / (float)num2);
        int num4 = num3;
        // The last two indices are always tail pieces. Engine slots take priority over body
        // pieces, and body segments past the midpoint are small. Spacing is two head radii along
        // -forward.
        for (int index = 1; index < this.segmentCount; ++index)
        {
            GameObject gameObject = (GameObject)null;
            if (index == this.segmentCount - 1)
                gameObject = Object.Instantiate<GameObject>(this.tailSegmentPrefab, this.transform.position - this.transform.forward * (this.segmentRadius * 2f) * (float)index, this.transform.rotation);
            else if (index == this.segmentCount - 2)
                gameObject = Object.Instantiate<GameObject>(this.penultimateTailSegmentPrefab, this.transform.position - this.transform.forward * (this.segmentRadius * 2f) * (float)index, this.transform.rotation);
            else if (index >= num4 && (index - num4) % num3 == 0)
                gameObject = Object.Instantiate<GameObject>(this.engineSegmentPrefab, this.transform.position - this.transform.forward * (this.segmentRadius * 2f) * (float)index, this.transform.rotation);
            else if (index > Mathf.RoundToInt((float)this.segmentCount * 0.5f))
                gameObject = Object.Instantiate<GameObject>(this.smallBodySegmentPrefab, this.transform.position - this.transform.forward * (this.segmentRadius * 2f) * (float)index, this.transform.rotation);
            else
                gameObject = Object.Instantiate<GameObject>(this.bigBodySegmentPrefab, this.transform.position - this.transform.forward * (this.segmentRadius * 2f) * (float)index, this.transform.rotation);
            gameObject.name = "ChainSegment" + (object)index;
            ObjectChainSegment component = gameObject.GetComponent<ObjectChainSegment>();
            this.segmentList.Add(component);
            component.segmentID = index;
            // Radius and scale taper linearly from 1 at the head to maxRadiusReduction at the
            // tail. Example: 11 segments with 0.5 gives index 5 a factor of 0.75.
            float num5 = Mathf.Lerp(1f, this.maxRadiusReduction, (float)index / (float)(this.segmentCount - 1));
            component.segmentRadius = this.segmentRadius * num5;
            gameObject.transform.localScale *= num5 * this.sizeScalar;
            gameObject.transform.parent = this.segmentParent;
        }
    }

    public void LateUpdate()
    {
        if (this.segmentList.Count <= 0)
            return;
        this.UpdateSegmentTransforms();
    }

    /// <summary>
    /// Follow-the-leader solve. Each frame point is placed on the line toward the point in front,
    /// at the sum of both radii, so spacing holds however the head moves. A segment sits one radius
    /// ahead of its frame point. Its shifter sits halfway to the midpoint of its neighbours, raised
    /// by shifterVerticalOffset.
    /// </summary>
    private void UpdateSegmentTransforms()
    {
        this._segmentPositions.Clear();
        this._segmentHeadings.Clear();
        this._framePositions.Clear();
        this._frameHeadings.Clear();
        this._shifterPositions.Clear();
        this._framePositions.Add(this.transform.position);
        this.visualShifter.position = this.transform.position;
        for (int index = 0; index < this.segmentList.Count; ++index)
        {
            ObjectChainSegment segment = this.segmentList[index];
            this._frameHeadings.Add(segment.visualShifter.forward);
            if (index > 0)
                this._framePositions.Add(((Component)segment).transform.position - ((Component)segment).transform.forward * segment.segmentRadius);
            this._segmentPositions.Add(segment.preShiftedPosition);
            this._segmentHeadings.Add(((Component)segment).transform.forward);
            this._shifterPositions.Add(segment.visualShifter.position);
        }
        // index1 is the segment being finished and num1 the one in front of it; -1 means there is
        // none yet.
        int index1 = 0;
        int num1 = -1;
        ObjectChainSegment objectChainSegment1 = (ObjectChainSegment)this;
        for (int index2 = 1; index2 < this.segmentList.Count; ++index2)
        {
            int index3 = index2;
            ObjectChainSegment segment = this.segmentList[index3];
            Vector3 normalized1 = (this._framePositions[index1] - this._framePositions[index3]).normalized;
            Vector3 vector3_1 = this._framePositions[index1] - normalized1 * (segment.segmentRadius + objectChainSegment1.segmentRadius);
            this._framePositions[index3] = vector3_1;
            this._frameHeadings[index3] = normalized1;
            this._shifterPositions[index1] = this._framePositions[index1];
            if (num1 > -1)
            {
                Vector3 normalized2 = (this._framePositions[num1] - this._framePositions[index1]).normalized;
                this._segmentPositions[index1] = this._framePositions[index1] + normalized2 * objectChainSegment1.segmentRadius;
                this._segmentHeadings[index1] = normalized2;
                Vector3 framePosition1 = this._framePositions[index3];
                Vector3 framePosition2 = this._framePositions[num1];
                Vector3 vector3_2 = framePosition1 + (framePosition2 - framePosition1) * 0.5f;
                this._shifterPositions[index1] = this._framePositions[index1] + (vector3_2 - this._framePositions[index1]) * 0.5f + new Vector3(0.0f, objectChainSegment1.shifterVerticalOffset, 0.0f);
            }
            num1 = index1;
            index1 = index3;
            objectChainSegment1 = segment;
        }
        // The last segment has no follower, so it is finished after the loop.
        this._shifterPositions[index1] = this._framePositions[index1];
        if (num1 > -1)
        {
            Vector3 normalized = (this._framePositions[num1] - this._framePositions[index1]).normalized;
            this._segmentPositions[index1] = this._framePositions[index1] + normalized * objectChainSegment1.segmentRadius;
            this._segmentHeadings[index1] = normalized;
        }
        // The head keeps its own transform. Only its shifter and preShiftedPosition are written.
        for (int index2 = 0; index2 < this.segmentList.Count; ++index2)
        {
            if (index2 > 0)
            {
                ((Component)this.segmentList[index2]).transform.position = this._segmentPositions[index2];
                ((Component)this.segmentList[index2]).transform.rotation = Quaternion.LookRotation(this._segmentHeadings[index2], this.transform.up);
                // Bank accumulates yaw along the chain: each segment adds its turn relative to the
                // segment in front to that segment's bank.
                float num2 = Mathf.Atan2(this._segmentHeadings[index2 - 1].z, this._segmentHeadings[index2 - 1].x) * 57.29578f;
                float num3 = Mathf.Atan2(this._segmentHeadings[index2].z, this._segmentHeadings[index2].x) * 57.29578f;
                this.segmentList[index2].segmentBankDegree = Mathf.DeltaAngle(num2, num3) + this.segmentList[index2 - 1].segmentBankDegree;
            }
            this.segmentList[index2].visualShifter.position = this._shifterPositions[index2];
            this.segmentList[index2].preShiftedPosition = this._framePositions[index2];
        }
    }
}
