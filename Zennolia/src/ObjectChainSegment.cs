/*
 * Holds one chain segment's size and visual data. InitializeSegment moves the visual shifter back
 * one radius, records that point, and starts idle animation.
 */
using UnityEngine;

public class ObjectChainSegment : MonoBehaviour
{
    public float segmentRadius;
    public Transform visualShifter;
    public Vector3 preShiftedPosition;
    public float shifterVerticalOffset;
    public float segmentBankDegree;
    public int segmentID;
    public float segmentAnimationOffsetInterval;
    public Animator animator;

    public virtual void InitializeSegment(float sizeScalar)
    {
        this.visualShifter.position -= this.transform.forward * this.segmentRadius;
        this.preShiftedPosition = this.visualShifter.position;
        if (!this.animator)
            return;
        // The normalized start time grows with segmentID, so segments animate out of phase.
        this.animator.Play("Flying_Idle", 0, Time.time + (float)this.segmentID * this.segmentAnimationOffsetInterval);
    }
}
