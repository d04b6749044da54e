/*
 * Spawns pooled bubbles from emissionPoint roughly every emissionDelay seconds while offscreen
 * tracking has it active. Each bubble travels in the horizontal plane along the point's facing,
 * turned by a random spread angle to either side, with jittered speed and size.
 */
using CustomExtensions;
using UnityEngine;

public class BubbleEmitter : MonoBehaviour, IOffscreenToggle
{
    public GameObject bubblePrefab;
    public AnimationCurve spreadDriftCurve;

    public float emissionDelay = 2.0f;
    public float emissionSpreadAngle = 10.0f;
    public float emissionVelocity = 5;

    public Transform emissionPoint;

    float _emissionIntervalCounter;
    bool _emit;

    public void Update()
    {
        if (_emissionIntervalCounter > emissionDelay && _emit)
        {
            Emit();
            // The counter restarts between −1/3 and +1/3 of emissionDelay, so with a 2 s delay the
            // next bubble comes after about 1.33 to 2.67 s.
            _emissionIntervalCounter = Random.Range(-0.333f, 0.333f) * emissionDelay;
        }
        else
        {
            // The counter also runs while emission is off, so the first bubble after activation
            // can come at once.
            _emissionIntervalCounter += Time.deltaTime;
        }
    }

    void Emit()
    {
        Vector3 emissionLocation = emissionPoint.position;
        // Heading in the XZ plane from the point's forward vector. Y is dropped, so the velocity
        // is always horizontal.
        float pointAngle = Mathf.Atan2(emissionPoint.forward.z, emissionPoint.forward.x) * Mathf.Rad2Deg;

        // A random value is passed through the curve, scales the spread angle, and then a coin
        // flip picks the side.
        float percentInCurve = spreadDriftCurve.Evaluate(Random.value);
        float angleOffset = Mathf.Lerp(0.0f, emissionSpreadAngle, percentInCurve) * (Random.value > 0.5f ? -1.0f : 1.0f);

        float finalAngle = (pointAngle + angleOffset) * Mathf.Deg2Rad;

        Vector3 velocityDirection = new Vector3(Mathf.Cos(finalAngle), 0, Mathf.Sin(finalAngle));        

        GameObject bubbleObj = gameObject.InstantiatePooled(bubblePrefab, emissionLocation, Quaternion.identity);
        
        bubbleObj.GetComponent<Rigidbody>().velocity = velocityDirection * emissionVelocity * Random.Range(0.9f, 1.1f);	
		float sizeOffset = Random.Range(0.8f, 1.4f);
		bubbleObj.transform.localScale = bubbleObj.transform.localScale * sizeOffset;
    }

    public void ToggleTrackableObjectActive(bool active)
    {
        _emit = active;
    }
}
