/*
 * Spreads a projectile's child visuals outward over the first part of its life and widens its box
 * collider to match. On pool enable, each listed child is reset to the origin and given a
 * destination built from the offset curves. FixedUpdate then lerps the children toward their
 * destinations and rescales the parent's particle effects every step. It resizes the collider
 * every 0.2 s. All three use the same spread percent, taken from elapsed time over a fraction of
 * the lifetime. OnDeath freezes the body and plays each child's death clip. It returns the longest
 * clip length and recycles the pooled particle containers.
 */
using System;
using System.Linq;
using Valrinix;
using UnityEngine;
using System.Collections.Generic;

public class ProjectileEffectSpreadVisualsOverTime : ProjectileEffect
{
    public AnimationCurve _localXOffsetCurve;
    public AnimationCurve _localZOffsetCurve;
    public AnimationCurve _particleScaleCurve;
    public AnimationCurve _spreadCurve = AnimationCurve.Linear(0, 0, 1, 1);

    /// <summary>
    /// Fraction of the projectile lifetime at which spread reaches the end of its curve; with a
    /// lifetime of 2 s and 0.25, full spread comes at 0.5 s.
    /// </summary>
    public float _fullSpreadAtLifetimePercent = .25f;
    private float _startTime;
    private bool _fullSpreadAchieved;
    private BoxCollider _collider;

    public Vector3 _endColliderSize;

    public List<MoveableChild> _childObjectsToSpread = new List<MoveableChild>();
    /// <summary>
    /// The collider is resized on this interval rather than every physics step.
    /// </summary>
    private const float _recalcCollisionInterval = .2f;
    private float _lastColliderResetTime = -1f;

    private bool _projectileDead;
    private Vector3 _bulletEffectStartScale;
    private Vector3 _bulletEffectEndScale;
    public float _startParticleScale = .5f;
    public float _endParticleScale = .5f;
    public Vector3 _childBoundsSize = new Vector3(1f, 20f, 1f);//the height of this can be as high as 100, depending on the attacked pushed off of
    private ReusableContainer<List<ParticleSystem>, ParticleSystem> _bulletEffects;
    private ReusableContainer<List<ParticleSystem.MinMaxCurve>, ParticleSystem.MinMaxCurve> _bulletEffectStartEmissionRates;
    public Vector3 _startColliderSize = new Vector3(1, 20, 1);
    [ReadOnlyAttribute]
	
	public Vector3 _savedVelocity;

    void Awake()
    {
        _collider = GetComponent<BoxCollider>();
    }

    public override void OnPoolEnable(ProjectileScript parent)
    {
        _fullSpreadAchieved = false;
        _projectileDead = false;
        _startTime = Time.time;
        base.OnPoolEnable(parent);
        _collider.size = _startColliderSize;
        SetupMoveableChildren();

        // The particle start and end scales follow the collider's start and end X sizes, so
        // particle width follows collider width; they are set only when the parent already has
        // effect particles.
        if (_parentProjectile._instantiatedEffectParticles.Count > 0)
        {
            _bulletEffectStartScale = new Vector3(_startColliderSize.x, 1, 1);
            _bulletEffectEndScale = new Vector3(_endColliderSize.x, 1, 1);
        }
    }

    /// <summary>
    /// cache starting local positions and pick a local z range that they can be randomly placed in. calc new bounds
    /// </summary>
    private void SetupMoveableChildren()
    {
        // Each child starts at the local origin, and its last position is seeded so that the first
        // movement delta is measured from there.
        for (int i = 0; i < _childObjectsToSpread.Count; i++)
        {
            _childObjectsToSpread[i]._transform.localPosition = Vector3.zero;
            _childObjectsToSpread[i]._lastPos = _childObjectsToSpread[i]._visualTransform.position;
            // X comes from the child's index spread over 0..1, divided by local scale X inside the
            // curve lookup: with 5 children and scale 1, child 2 samples 0.5. Z samples its curve
            // at a random point and is divided by local scale Z afterwards.
            _childObjectsToSpread[i]._destination = new Vector3(_localXOffsetCurve.Evaluate((float)i/Mathf.Max(1, _childObjectsToSpread.Count-1)/transform.localScale.x), 0, _localZOffsetCurve.Evaluate(UnityEngine.Random.value)/transform.localScale.z);
            _childObjectsToSpread[i]._bounds = new Bounds(_childObjectsToSpread[i]._transform.localPosition, _childBoundsSize);
        }
    }

    [Serializable]
    public class MoveableChild
    {
        public Transform _transform;
        public Animation _animation;
        public AnimationClip _deathClip;
        public Transform _visualTransform;
    	public Animation _wobbleAnimation;
    	[HideInInspector]
        public Vector3 _destination;
        [HideInInspector]
        public Vector3 _lastPos;
        [HideInInspector]
        public Vector3 _movementDelta;
        [HideInInspector]
        public Bounds _bounds = new Bounds();
    }

    void FixedUpdate()
    {
        // Spread and collider updates stop once OnDeath marks the projectile dead.
        if (_parentProjectile == null || _projectileDead)
            return;
        UpdateSpread();

        if (Time.time - _lastColliderResetTime > _recalcCollisionInterval)
        {
            UpdateCollider();
            _lastColliderResetTime = Time.time;
        }
    }

    private void UpdateSpread()
    {
            // Elapsed time over the full-spread time is clamped to 0..1 before going through
            // _spreadCurve: 0.25 s into a 0.5 s spread gives 0.5, and 0.5 with the default linear
            // curve.
            var percent = _spreadCurve.Evaluate(Mathf.Clamp01((Time.time - _startTime) / (_parentProjectile.GetLifetime()*_fullSpreadAtLifetimePercent)));


            if (!_fullSpreadAchieved)
            {
                for (int i = 0; i < _childObjectsToSpread.Count; i++)
                {
                    _childObjectsToSpread[i]._transform.localPosition = Vector3.Lerp(Vector3.zero, _childObjectsToSpread[i]._destination, percent);
                    // The movement delta is the visual's world velocity per second over the last
                    // fixed step.
                    _childObjectsToSpread[i]._movementDelta = (_childObjectsToSpread[i]._visualTransform.position - _childObjectsToSpread[i]._lastPos) / Time.fixedDeltaTime;
                    _childObjectsToSpread[i]._lastPos = _childObjectsToSpread[i]._visualTransform.position;
                }
                UpdateBulletEffectScale(percent);
                // Children stop being moved only when the curve output is exactly 1; the default
                // linear curve gives that once the clamped input reaches 1.
                if (percent == 1)
                {
                    _fullSpreadAchieved = true;
                }
            }
    }

    private void UpdateCollider()
    {
        var percent = _spreadCurve.Evaluate(Mathf.Clamp01((Time.time - _startTime) / (_parentProjectile.GetLifetime() * _fullSpreadAtLifetimePercent)));
        // The collider keeps using the same percent formula on each interval, even after the
        // children have finished spreading.
        _collider.size = Vector3.Lerp(_startColliderSize, _endColliderSize, percent);
    }

    /// <summary>
    /// rejigger bullet effect emission rate
    /// </summary>
    private void UpdateBulletEffectScale(float percent)
    {
        if (_parentProjectile._instantiatedEffectParticles.Count > 0)
        {
            // Particle systems are gathered only once per life, on first use, from every
            // instantiated effect and its children.
            if (_bulletEffects == null)
            {
                _bulletEffects = ReusablePrioritizedObjectBase<ReusableContainer<List<ParticleSystem>, ParticleSystem>>.NewObject();
                var list = ReusablePrioritizedObjectBase<ReusableContainer<List<ParticleSystem>, ParticleSystem>>.NewObject();
                for (int i = 0; i < _parentProjectile._instantiatedEffectParticles.Count; i++)
                {
                    _parentProjectile._instantiatedEffectParticles[i].GetComponentsInChildren(list.container);
                    _bulletEffects.container.AddRange(list.container);
                }

                list.Recycle();
                
                // The original emission rates are captured once so that each rescale starts from
                // them instead of compounding on the last result.
                _bulletEffectStartEmissionRates = ReusablePrioritizedObjectBase<ReusableContainer<List<ParticleSystem.MinMaxCurve>, ParticleSystem.MinMaxCurve>>.NewObject();
                for (int i = 0; i < _bulletEffects.Count; i++)
                {
                    _bulletEffectStartEmissionRates.Add(_bulletEffects.container[i].emission.rateOverTime);
                }
            }

            // Every instantiated effect gets the same scale, lerped from the start to the end
            // collider X width.
            var newScale = Vector3.Lerp(_bulletEffectStartScale, _bulletEffectEndScale, percent);
            for (int i = 0; i < _parentProjectile._instantiatedEffectParticles.Count; i++)
            {
                _parentProjectile._instantiatedEffectParticles[i].transform.localScale = newScale;
            }

            var newWidthFactor = newScale.x;  //make more/less particles
            for (int i = 0; i < _bulletEffects.Count; i++)
            {
                var emissionModule = _bulletEffects.container[i].emission;
                // Each system's rate is its captured constantMin times the current width and the
                // lerped particle scale: a rate of 10, width 3 and scale 0.5 give 15 per second.
                emissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(_bulletEffectStartEmissionRates.container[i].constantMin * newWidthFactor * Mathf.Lerp(_startParticleScale, _endParticleScale, _particleScaleCurve.Evaluate(percent)));
            }
        }
    }
    
	public override float OnDeath()
    {
    	// Marking the projectile dead stops FixedUpdate; the velocity is saved before the body is
    	// made kinematic and stops moving.
    	_projectileDead = true;
    	var rb = GetComponent<Rigidbody>();
    	_savedVelocity = rb.velocity;
    	rb.isKinematic = true;
        var maxDeathClipLength = 0f;
        foreach (var child in _childObjectsToSpread)
        {
        	if (child._wobbleAnimation != null)
        	{
        		child._wobbleAnimation.Stop();
        	}
            // Every child needs an _animation and a _deathClip; the returned value is the longest
            // clip, so with clips of 0.4 and 0.7 s it is 0.7.
            child._animation.Play(AnimationUtilities.GetCachedName(child._deathClip));
            maxDeathClipLength = Mathf.Max(maxDeathClipLength, child._deathClip.length);
        }

        // The pooled containers are recycled and cleared here, so the next life gathers its
        // particle systems and rates afresh.
        if (_bulletEffects != null)
        {
            _bulletEffects.Recycle();
            _bulletEffects = null;
        }

        if (_bulletEffectStartEmissionRates != null)
        {
            _bulletEffectStartEmissionRates.Recycle();
            _bulletEffectStartEmissionRates = null;
        }
        return maxDeathClipLength;
    }
}
