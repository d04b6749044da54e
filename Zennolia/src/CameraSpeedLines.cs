/*
 * Turns a speed-line particle effect to the player's heading in the XZ plane, and scales its
 * particles and an optional camera shake with the player's speed. The player is tracked through
 * PlayerEntity events subscribed in Start and removed in OnDestroy. FixedUpdate stores velocity
 * samples, and LateUpdate averages them and applies the rotation, the particle interpolation and
 * the shake. The shake event is created when speed first exceeds minVelocity, then ended by
 * clearing its recurring flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCamera;

public class CameraSpeedLines : MonoBehaviour
{
    /// <summary>
    /// Speeds from minVelocity to maxVelocity map to a particle factor from 0 to 1; maxVelocity
    /// must exceed minVelocity.
    /// </summary>
    public float minVelocity;
    public float maxVelocity;
    public float minShakeVelocity;
    /// <summary>
    /// Time spent at or above minShakeVelocity is mapped from sustainDurationBeforeShake to this
    /// value onto a 0 to 1 shake ramp.
    /// </summary>
    public float durationToMaxShake = 0.25f;
    public float sustainDurationBeforeShake;

	public float maxCameraShakeIntensity = 0.15f;
	public bool enableCameraShake;

    private Entity _playerEntity;
    private ParticleSystem _rootParticleSystem;
    private EffectPort.ParticleSystemCache _rootParticleCache;
    private Queue<Vector3> _velocityAverages = new Queue<Vector3>();
    /// <summary>
    /// The queue keeps at most this many samples; at 1 the average is just the latest velocity.
    /// </summary>
    private int maxAverage = 1;

    private CameraShakeEvent _cameraShakeEvent;
    private float _currentBoostDuration;

    void Start()
    {
        PlayerEntity.OnPlayerCreated += RegisterPlayer;
        PlayerEntity.OnPlayerDestroyed += UnregisterPlayer;

        _rootParticleSystem = GetComponentInChildren<ParticleSystem>();
        _rootParticleCache = new EffectPort.ParticleSystemCache( _rootParticleSystem );
    }

    public void RegisterPlayer( Entity player )
    {
        if ( player == null ) return;
        _playerEntity = player;
    }

    public void UnregisterPlayer( Entity player )
    {
        _playerEntity = null;
        if ( _cameraShakeEvent != null )
        {
            // Clearing recurring lets the event end; dropping the reference means the next
            // speed-up creates a new one.
            _cameraShakeEvent.recurring = false;
            _cameraShakeEvent = null;
        }
    }

    void OnDestroy()
    {
        PlayerEntity.OnPlayerCreated -= RegisterPlayer;
        PlayerEntity.OnPlayerDestroyed -= UnregisterPlayer;
    }

    void FixedUpdate()
    {
        if ( _playerEntity != null )
        {
            Vector3 velocity = _playerEntity.mobility.velocity;
            _velocityAverages.Enqueue( velocity );
            while (_velocityAverages.Count > maxAverage ) {
                _velocityAverages.Dequeue( );
            }



        }
    }

    void LateUpdate()
    {
        if ( _playerEntity != null )
        {
            Vector3 velocityAverage = GetAverageVelocity();
            // The Z rotation is the heading in the XZ plane measured from +X: a velocity of (0, 0,
            // 5) gives 90 degrees.
            transform.localRotation = Quaternion.Euler( new Vector3( 0, 0, Mathf.Atan2( velocityAverage.z, velocityAverage.x ) * Mathf.Rad2Deg ) );

            float magnitude = velocityAverage.magnitude;
            // Counts consecutive time at or above minShakeVelocity and resets to zero once below
            // it.
            if ( magnitude >= minShakeVelocity )
            {
                _currentBoostDuration += Time.deltaTime;
            }
            else
                _currentBoostDuration = 0f;

            // With min 10, max 30 and speed 20, tValue is (20 - 10) / 20 = 0.5.
            float tValue = (Mathf.Clamp( magnitude, minVelocity, maxVelocity ) - minVelocity) / (maxVelocity - minVelocity);
            _rootParticleCache.interpolater.SetInterpolationAxisTValue( ParticleInterpolationAxes.Velocity, tValue );
            _rootParticleCache.interpolater.InterpolateParticleSystems();

			// tValue is above 0 only when speed exceeds minVelocity.
			if (enableCameraShake && tValue > 0f)
			{
	            if (_cameraShakeEvent == null)
				{
					_cameraShakeEvent = CameraShakeEvent.NewCameraShakeEvent( );
					_cameraShakeEvent.recurring = true;
					_cameraShakeEvent.shakeDuration = 0;
					DynamicCameraFocuser.AddCameraShakeEvent( _cameraShakeEvent );
				}
				
                // With sustain 0.1, full shake at 0.25 and a timer of 0.175, the ramp is 0.075 /
                // 0.15 = 0.5.
                float boostTvalue = (Mathf.Clamp( _currentBoostDuration, sustainDurationBeforeShake, durationToMaxShake ) - sustainDurationBeforeShake) / 
                	(durationToMaxShake - sustainDurationBeforeShake);
				// For example, 0.15 * 0.5 * 0.5 gives an intensity of 0.0375.
				_cameraShakeEvent.startingShakeIntensity = maxCameraShakeIntensity * tValue * boostTvalue;
                // At tValue 1 the current minShakePeriod is kept; at 0 it becomes maxShakePeriod.
                _cameraShakeEvent.minShakePeriod = _cameraShakeEvent.maxShakePeriod - tValue * (_cameraShakeEvent.maxShakePeriod - _cameraShakeEvent.minShakePeriod);
			}
			else if (_cameraShakeEvent != null)
			{
				_cameraShakeEvent.recurring = false;
				_cameraShakeEvent = null;
			}
        }
    }

    Vector3 GetAverageVelocity()
    {
        Vector3 velocityAverage = Vector3.zero;
        foreach ( Vector3 velocity in _velocityAverages )
            velocityAverage = velocityAverage + velocity;
        // An empty queue yields a zero vector rather than dividing by zero.
        velocityAverage = _velocityAverages.Count > 0 ? velocityAverage / _velocityAverages.Count : velocityAverage;
        return velocityAverage;
    }
}
