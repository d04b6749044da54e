/*
 * In Awake, applies one random turn about rotationAxis and one uniform random scale change.
 */
using UnityEngine;
using CustomExtensions;

public class RandomizeTransformSimple : MonoBehaviour
{
    public float randomScaleAdditive = 0f;
    public bool onlyPositiveRange = false;
    public Vector3 rotationAxis = Vector3.up;
    public float randomRotationAdditive = 180f;

    void Awake()
    {
        float randomRotationDegrees = randomRotationAdditive / 2f;
        // The default of 180 gives an angle between -90 and 90, or between 0 and 90 with
        // onlyPositiveRange.
        randomRotationDegrees = !onlyPositiveRange ? Random.Range(-randomRotationDegrees, randomRotationDegrees) : Random.Range(0f, randomRotationDegrees);
        transform.Rotate(rotationAxis * randomRotationDegrees);

        float aRandomScalePercent = randomScaleAdditive / 2f;
        aRandomScalePercent = !onlyPositiveRange ? Random.Range(-aRandomScalePercent, aRandomScalePercent) : Random.Range(0f, aRandomScalePercent);
        // With randomScaleAdditive set to 0.2, the scale is multiplied by a factor between 0.9 and
        // 1.1.
        transform.localScale += transform.localScale * aRandomScalePercent;
    }
}
