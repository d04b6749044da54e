/*
 * Hologram map that closes while the object is held and opens when it is released. Start records
 * the beam angle and the map width at the open position. Each state change runs AnimateMapState,
 * which moves the map between two anchors and scales the beam and map along a curve. The grab and
 * release calls also fire the OnGrabbed and OnReleased events.
 */
using UnityEngine;

public class HolopodMap : MonoBehaviour, IGrabbableObject {

    public Transform beam, map, angleMarker, openMapPos, closedMapPos;

    public float openDuration;
    public AnimationCurve openCurve;

    public float closeDuration;
    public AnimationCurve closeCurve;

    private float _openBeamAngle;
    private float _defaultMapWidth;

    private Coroutine _animationRoutine;

    private IGrabbingObject _grabber;

    #region IGrabbableObject implementation

    public bool isHeld { get; set; }

    public bool isGrabbable { get { return !isHeld; } }
    public bool isGrabPending { get; set; }

    public bool fixedOrientation { get { return false; } }

    public Vector3 grabPoint { get { return Vector3.one; } }

    public Vector3 orientationForward { get { return Vector3.one; } }

    public event System.Action<IGrabbingObject> OnGrabbed;
    public event System.Action<IGrabbingObject> OnReleased;

    public GameObject rootObject
    {
        get
        {
            // The implicit Unity bool check returns null once the component has been destroyed.
            return this ? gameObject : null;
        }
    }
    public Vector3 position
    {
        get
        {
            return transform.position;
        }
        set
        {
            transform.position = value;
        }
    }

    #endregion

    public float rotationScalar
    {
        get
        {
            return 1f;
        }
    }

    public float approachScalar
    {
        get
        {
            return 1f;
        }
    }

    public void Start()
    {
        // Faces the object toward world -Z.
        transform.rotation = Quaternion.LookRotation(-Vector3.forward, Vector3.up);

        _openBeamAngle = angleMarker.localRotation.eulerAngles.x;

        // Width at full opening equals tan(beam angle) times the beam-to-open distance; for
        // example, 30° at a distance of 2 gives about 1.15.
        _defaultMapWidth = Mathf.Tan((Mathf.PI / 180.0f) * _openBeamAngle) * (openMapPos.position - beam.position).magnitude;
    }

    private void SetHoloMapActive(bool active)
    {
        if(_animationRoutine != null)
        {
            StopCoroutine(_animationRoutine);
        }
        // Stops any running transition first, so a new grab or release starts from the current
        // pose.
        _animationRoutine = StartCoroutine(AnimateMapState(active, active ? openDuration : closeDuration, active ? openCurve : closeCurve));
    }

    private System.Collections.IEnumerator AnimateMapState(bool active, float duration, AnimationCurve curve)
    {
        if (active)
        {
            beam.gameObject.SetActive(true);
            map.gameObject.SetActive(true);
        }

        float counter = 0f;

        while(counter < duration)
        {
            // Progress runs from 0 to 1 over duration; the clamp keeps it in range.
            float animationProgress = Mathf.Clamp01(counter / duration);

            if (!active)
            {
                // Closing runs the curve backwards, from 1 to 0.
                animationProgress = 1f - animationProgress;
            }

            float curveProgress = curve.Evaluate(animationProgress);

            beam.localScale = new Vector3(curveProgress, curveProgress, 1f);

            map.position = Vector3.Lerp(closedMapPos.position, openMapPos.position, curveProgress);

            float mapDist = (map.position - beam.position).magnitude;

            // Width the beam would span at the map's current distance with its angle scaled by
            // progress.
            float currMapWidth = (Mathf.Tan((Mathf.PI / 180.0f) * _openBeamAngle * curveProgress) * mapDist);

            // Ratio to the fully open width, so at progress 1 at the open position the map's scale
            // is 1.
            float mapScale = currMapWidth / _defaultMapWidth;
            map.localScale = new Vector3(mapScale, mapScale, 1f);

            yield return null;

            // Time is added after the yield, so the first frame uses progress 0 and the loop exits
            // before progress reaches 1.
            counter += Time.deltaTime;
        }

        // Objects are hidden only after a closing animation ends; opening shows them before it
        // starts.
        if (!active)
        {
            beam.gameObject.SetActive(false);
            map.gameObject.SetActive(false);
        }

        _animationRoutine = null;
    }

    private System.Collections.IEnumerator CloseMap()
    {
        float counter = 0f;

        while(counter < closeDuration)
        {
            counter += Time.deltaTime;

            yield return null;
        }

        _animationRoutine = null;
    }

	/// <summary>
	/// The rigidbody is made non-kinematic and the map closes while it is held.
	/// </summary>
	public void GrabObject (IGrabbingObject grabber ) {
		if(!isHeld) {
			Rigidbody rb = GetComponent<Rigidbody>();
			if(rb) {rb.isKinematic = false;}
			isHeld = true;
			if(OnGrabbed != null) {OnGrabbed(grabber);}
            _grabber = grabber;

            SetHoloMapActive(false);
		}
	}
	
	/// <summary>
	/// Releasing fires OnReleased with the stored grabber before clearing it, then reopens the map.
	/// </summary>
	public void ReleaseObject () {
		if(isHeld) {
			isHeld = false;
			if(OnReleased != null) {OnReleased(_grabber);}
			_grabber = null;

            SetHoloMapActive(true);
        }
	}

    public bool IsGrabbedBy(GameObject grabbingObject)
    {
        // Compares against the grabber's root object, as HeldObjectContextTriggerCondition passes
        // the entity's object.
        if (_grabber != null && _grabber.rootObject == grabbingObject)
        {
            return true;
        }

        return false;
    }

    public void SetGrabbable(bool grabbable)
    {
    }
}
