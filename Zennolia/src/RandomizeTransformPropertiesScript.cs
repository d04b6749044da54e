/*
 * Randomizes local position, rotation and scale within per-axis ranges, on Start or when the
 * OnPoolEnable message arrives, each behind its own flag. With _additive set, a property is
 * combined with its current value; otherwise the random value replaces it.
 */
using UnityEngine;
using CustomExtensions;

public class RandomizeTransformPropertiesScript : MonoBehaviour
{
    /// <summary>
    /// Each axis draws its own value between that axis's _min and _max.
    /// </summary>
    [System.Serializable]
    public class XYZRange
    {
        public bool _enabled;
        public bool _additive;
        public Vector3 _min;
        public Vector3 _max;
    }

    public bool _randomizeOnStart;
    public bool _randomizeOnPoolEnable;
    public XYZRange _randomizeLocalPosition;
    public XYZRange _randomizeLocalRotation;
    public XYZRange _randomizeLocalScale;

    // Use this for initialization
    void Start()
    {
        if (_randomizeOnStart)
            SetupRandomTransforms();
    }

    void OnPoolEnable()
    {
        if (_randomizeOnPoolEnable)
            SetupRandomTransforms();
    }

    private void SetupRandomTransforms()
    {
        if (_randomizeLocalPosition._enabled)
        {
            Vector3 localPosition = new Vector3(Random.Range(_randomizeLocalPosition._min.x, _randomizeLocalPosition._max.x), Random.Range(_randomizeLocalPosition._min.y, _randomizeLocalPosition._max.y), Random.Range(_randomizeLocalPosition._min.z, _randomizeLocalPosition._max.z));
            transform.localPosition = _randomizeLocalPosition._additive ? transform.localPosition + localPosition : localPosition;
        }

        // For some reason transform.rotate for having multiple axis that were greater than 0... so we're going to set it innig qeaturnion form than euler angles
        if (_randomizeLocalRotation._enabled)
        {
            // Starts from a random world orientation in whole degrees per axis. Without _additive
            // the next step replaces it entirely; with _additive the ranged rotation is applied on
            // top of it.
            transform.rotation = Quaternion.Euler((float)Random.Range(0, 360), (float)Random.Range(0, 360), (float)Random.Range(0, 360));
            Quaternion quat = Quaternion.Euler(Random.Range(_randomizeLocalRotation._min.x, _randomizeLocalRotation._max.x), Random.Range(_randomizeLocalRotation._min.y, _randomizeLocalRotation._max.y), Random.Range(_randomizeLocalRotation._min.z, _randomizeLocalRotation._max.z));
            transform.localRotation = _randomizeLocalRotation._additive ? transform.localRotation * quat : quat;
        }

        if (_randomizeLocalScale._enabled)
        {
            Vector3 localScale = new Vector3(Random.Range(_randomizeLocalScale._min.x, _randomizeLocalScale._max.x), Random.Range(_randomizeLocalScale._min.y, _randomizeLocalScale._max.y), Random.Range(_randomizeLocalScale._min.z, _randomizeLocalScale._max.z));
            // With _additive, a scale of (1, 1, 1) and a range of 0 to 0.5 gives each axis a value
            // between 1 and 1.5.
            transform.localScale = _randomizeLocalScale._additive ? transform.localScale + localScale : localScale;
        }
    }
}
