/*
 * Drives an on-screen marker for a TrackableObject. Each LateUpdate it picks the proximity
 * indicator with the tightest distance threshold the tracked object still meets, scales the whole
 * element through a zoom that eases down to 1, and turns it toward the object while that object is
 * off screen. SetTrackableObjectReference must be called before LateUpdate runs: it supplies the
 * object and triggers Initialize, and LateUpdate reads _trackedObject without checking it.
 * OnDisable and OnEnable record times so that a short hide restarts the zoom smaller or skips it.
 */
using System;
using UnityEngine;

public class EnemyOffscreenHUDElement : MonoBehaviour, ITrackableHUDElementInterface
{
    [Serializable]
    public class ProximityIndicator
    {
        /// <summary>
        /// Holds a prefab at first. Initialize replaces it with a clone parented under this
        /// element.
        /// </summary>
        public GameObject indicatorObject;
        /// <summary>
        /// A distance threshold. The smallest threshold that is still at least the current distance
        /// from the screen edge wins.
        /// </summary>
        public float maxDistanceFromScreen;
    }

    public Color indicatorTint;
    public ProximityIndicator[] proximityIndicators;
    public GameObject talkingIndicator;
    public GameObject unitDestroyedIndicator;

    public float maxZoomScale;
    /// <summary>
    /// Starting scale used when the element was disabled while the tracked object was on screen, or
    /// when it reappears soon after being hidden.
    /// </summary>
    public float maxFellOffScreenZoom;
    public float zoomDuration;
    public float minTimeSmallZoom;
    /// <summary>
    /// OnEnable checks this value first, and an element re-enabled within this many seconds shows
    /// at scale 1 with no zoom.
    /// </summary>
    public float minTimeNoZoom;
    public AnimationCurve zoomCurve;

    private TrackableObject _trackedObject;

    private ProximityIndicator _activeIndicator;
    private GameObject _talkingIndicator;
    private SpeechBubble _speechBubble;

    private float _zoomScale;
    /// <summary>
    /// _currMaxZoom is where the zoom starts, and _zoomScale is the current scale.
    /// </summary>
    private float _currMaxZoom;
    private float _zoomTime;
    private float _disabledTime;

    private bool _initialized;

    private Vector3 _onscreenForward;
    private Quaternion _onscreenOrientation;

    public Vector3 onscreenForward
    {
        get { return _onscreenForward; }
        set
        {
            _onscreenForward = value;
            // The rotation is computed once here rather than every frame in LateUpdate.
            _onscreenOrientation = Quaternion.LookRotation(_onscreenForward);
        }
    }

    public bool showOnscreenIndicator { get; set; }

    private void Initialize()
    {
        transform.rotation = Quaternion.identity;

        for (int i = 0; i < proximityIndicators.Length; i++)
        {
            // Overwrites the prefab references with clones. Running Initialize twice would clone
            // the clones, which is why SetTrackableObjectReference lets it run only once.
            proximityIndicators[i].indicatorObject = (GameObject)Instantiate(proximityIndicators[i].indicatorObject,
                transform.position, Quaternion.identity);
            proximityIndicators[i].indicatorObject.transform.SetParent(transform);

            var spriteRenderer = proximityIndicators[i].indicatorObject.GetComponentInChildren<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.color = indicatorTint;
            }

            proximityIndicators[i].indicatorObject.SetActive(false);
        }

        if (talkingIndicator)
        {
            _talkingIndicator = (GameObject)Instantiate(talkingIndicator, transform.position, Quaternion.identity);
            _talkingIndicator.transform.parent = transform;
            _speechBubble = _talkingIndicator.GetComponentInChildren<SpeechBubble>();

            if (_speechBubble)
            {
                // Depends on _trackedObject already being set, which SetTrackableObjectReference
                // does before calling Initialize.
                _speechBubble.entity = _trackedObject.GetComponent<Entity>();
                _speechBubble.bubbleColor = indicatorTint;
                _speechBubble.Initialize();
            }

            _talkingIndicator.SetActive(false);
        }

        _zoomScale = maxZoomScale;
        _currMaxZoom = maxZoomScale;
        onscreenForward = Vector3.forward;
    }

    private void OnEnable()
    {
        // The first OnEnable only marks the element initialized, because no earlier disable time
        // exists.
        if (!_initialized)
        {
            _initialized = true;
            return;
        }

        
        // Example with minTimeNoZoom 0.5 and minTimeSmallZoom 2: back after 0.3 s shows at scale
        // 1, back after 1 s starts at maxFellOffScreenZoom, and back after 3 s keeps whatever
        // OnDisable set. _currMaxZoom is not changed here.
        if(Time.time - _disabledTime < minTimeNoZoom)
        {
            _zoomScale = 1.0f;
        }
        else if (Time.time - _disabledTime < minTimeSmallZoom)
        {
            _zoomScale = maxFellOffScreenZoom;
        }
    }

    public void OnDisable()
    {
        // If the object was on screen when this was disabled, the next zoom starts from the
        // smaller fell-off-screen scale; otherwise it starts from the full maxZoomScale.
        if (_trackedObject != null && _trackedObject.isOnscreen)
        {
            _zoomScale = maxFellOffScreenZoom;
            _currMaxZoom = maxFellOffScreenZoom;
        }
        else
        {
            _zoomScale = maxZoomScale;
            _currMaxZoom = maxZoomScale;
        }
        _zoomTime = 0.0f;

        _disabledTime = Time.time;
    }

    private void LateUpdate()
    {
        ProximityIndicator newIndicator = null;

        float distanceFromScreen = _trackedObject.distanceFromScreenEdge;
        // Example: thresholds 50, 200 and 500 with a distance of 120 select 200, and a distance of
        // 600 selects none. Array order does not matter.
        for (int i = 0; i < proximityIndicators.Length; i++)
        {
            if (distanceFromScreen <= proximityIndicators[i].maxDistanceFromScreen &&
                (newIndicator == null || proximityIndicators[i].maxDistanceFromScreen <
                 newIndicator.maxDistanceFromScreen))
            {
                newIndicator = proximityIndicators[i];
            }
        }

        // Hides the previous indicator only when the selection has changed.
        if (_activeIndicator != null && _activeIndicator != newIndicator)
        {
            _activeIndicator.indicatorObject.SetActive(false);
        }

        _activeIndicator = newIndicator;

        bool isTalking = false;

        if (newIndicator != null)
        {
            if (_talkingIndicator != null && isTalking)
            {
                newIndicator.indicatorObject.SetActive(false);
                _talkingIndicator.SetActive(true);
            }
            else
            {
                newIndicator.indicatorObject.SetActive(true);

                if (_talkingIndicator != null)
                {
                    _talkingIndicator.SetActive(false);
                }
            }

            // Zoom in/out
            if (_zoomScale > 1.0f)
            {
                // Zooming continues only while the scale is above 1. The scale moves from
                // _currMaxZoom toward 1 along zoomCurve, evaluated at the clamped fraction
                // _zoomTime / zoomDuration.
                _zoomTime += Time.deltaTime;
                _zoomScale = Mathf.Lerp(_currMaxZoom, 1.0f, zoomCurve.Evaluate(Mathf.Clamp01(_zoomTime / zoomDuration)));
            }
        }
        else
        {
            if (_talkingIndicator != null)
            {
                _talkingIndicator.SetActive(false);
            }

            // With no indicator in range, the zoom resets so the next appearance animates again
            // from maxZoomScale.
            _zoomScale = maxZoomScale;
            _currMaxZoom = maxZoomScale;
            _zoomTime = 0.0f;
        }

        transform.localScale = new Vector3(_zoomScale, _zoomScale, _zoomScale);

        if (!_trackedObject.isOnscreen)
        {
            // Converts angleToCenter from degrees into a unit vector in the XZ plane: 0 degrees
            // points to +X and 90 degrees to +Z.
            var vecToTracked =
                new Vector3(Mathf.Cos(_trackedObject.angleToCenter * Mathf.Deg2Rad), 0.0f,
                    Mathf.Sin(_trackedObject.angleToCenter * Mathf.Deg2Rad));
            transform.forward = vecToTracked;

            if (_speechBubble != null && isTalking)
            {
                _speechBubble.transform.forward = Vector3.forward;
                _speechBubble.arrowPivot.forward = vecToTracked;
                _speechBubble.UpdateBubble();
            }
        }
        else
        {
            // On screen, the element uses the rotation cached by the onscreenForward setter.
            transform.rotation = _onscreenOrientation;
        }

        // Rotate so that the HUD element is always facing the camera and then rotate the whole
        // thing based on the angle to center.
        transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x,
            transform.rotation.eulerAngles.z, -transform.rotation.eulerAngles.y);
    }

    private void OnDestroy()
    {
    }

    public void SetTrackableObjectReference(TrackableObject trackedObject)
    {
        // Only the first call takes effect, and later calls are ignored.
        if (_trackedObject == null)
        {
            _trackedObject = trackedObject;
            Initialize();
        }
    }
}
