/*
 * Enemy-specific ObjectTarget whose priority influence is scaled by nearby enemies, alert state,
 * visibility, line of sight and distance to the focuser's focal target. actualTarget returns the
 * cached _lastPosition; in this class that value moves only when a sharp velocity change widens
 * targetBounds to cover the enemy's position one second ahead. Enemies that share one _neighbors
 * set feed each other's priority through their base priority influence, and ObjectPoolRecycle
 * removes this target from that set.
 */
using UnityEngine;
using System.Collections.Generic;
using CustomExtensions;


[System.Serializable]
public class EnemyTarget : ObjectTarget {
	public float maxDistance;
	[HideInInspector]
	public float rankScalar;
	[HideInInspector]
	public Entity targetEntity;
	public AnimationCurve distanceCurve;
    public float maxNeighborPriorityDistance = 40f;

    /// <summary>
    /// A set that may be shared between enemies; each member adds to the others' priority by
    /// proximity.
    /// </summary>
    public HashSet<EnemyTarget> _neighbors;
	
	protected Vector3 _initialTargetBounds;
	protected bool _initialTargetBoundsSet = false;
	
	protected float _basePriorityInfluence;
	
	public override Vector3 actualTarget {
		get { return _lastPosition; }
	}	
	
	public override void UpdateTargetPriorityInfluence() {
		base.UpdateTargetPriorityInfluence();
		_basePriorityInfluence = _priorityInfluence;
		
		// Released targets and targets without an object are skipped, which leaves the base
		// priority influence of 1.
		if(target != null && _currentState != ObjectTargetState.Released) {
			// The initial bounds are recorded once per pooled use; ObjectPoolRecycle clears the
			// flag.
			if(_initialTargetBoundsSet == false) {
				_initialTargetBoundsSet = true;
				_initialTargetBounds = targetBounds;
			}
			
			IMobilityModule ms = targetEntity.mobility;
			
			Vector3 velocity = ms.velocity;
			
			Vector3 velocityDiff = velocity - lastVelocity;
			lastVelocity = velocity;

			Vector3 targetPos = new Vector3(targetEntity.body.position.x, 0, targetEntity.body.position.z);
			Vector3 targetDiffPos = targetPos - _lastPosition;

            //Adjust target bounds based on known entity velocity
            if (velocityDiff.sqrMagnitude > 10*10 && targetDiffPos.sqrMagnitude > 5)
			{
				Bounds bounds = new Bounds(targetEntity.body.position, targetEntity.body.damageColliderBoundsSize);
				
				// Adding the velocity projects one second ahead; the bounds cover the current
				// collider and that future point, padded on x and z.
				Vector3 futurePos = targetEntity.body.position + velocity;
				bounds.Encapsulate(futurePos);
				targetBounds = new Vector3(bounds.extents.x + targetBoundsPadding, 0f, bounds.extents.z + targetBoundsPadding);
				_lastPosition = new Vector3(bounds.center.x, 0, bounds.center.z);
			}
			
			
			//Neighbor heatmap		
            foreach (EnemyTarget neighbor in _neighbors) {
                if (neighbor.target == null || neighbor.target == target)
                    continue;


                float neighborDifference = (neighbor.target.transform.position - target.transform.position).magnitude;
                // For example, with maxNeighborPriorityDistance 40, a neighbor 10 units away gives
                // a factor of 0.75, and one 40 or more units away adds nothing. Each neighbor
                // contributes its own last base value, so the results depend on the order in which
                // targets are updated.
                float neighborInfluence = 1 - Mathf.Clamp01(neighborDifference / maxNeighborPriorityDistance);
                _priorityInfluence += neighbor._basePriorityInfluence * neighborInfluence * neighbor.rankScalar;
            }

            // Released targets were already excluded above, so in practice only Releasing reaches
            // this zeroing.
            if (_currentState == ObjectTargetState.Releasing || _currentState == ObjectTargetState.Released)
			{
				_priorityInfluence = 0;
				return;
			}
			
			
			// For example, starting from 1: ×0.1, ×1000 if alerted to the player, ×10 if on screen
			// and ×10 if alerted gives 10000; with no line of sight it drops to 2500.
			_priorityInfluence *= 0.1f;
			
			if(targetEntity.sensors.IsAlertedToPlayer()) {
				_priorityInfluence *= 1000f;
			}
			
			if(targetEntity.trackableObject.isOnscreen)
			{
				_priorityInfluence *= 10;
			}
			
			
			if(targetEntity.sensors.IsAlerted())
			{
				_priorityInfluence *= 10;
			}
			
			if(targetEntity.trackableObject.hasLoSToCamTarget == false)
			{
				_priorityInfluence *= 0.25f;
			}
			
			// Without a focal target the distance scaling is skipped and the influence stays as
			// computed above.
			if(focuser._focalTarget == null)
				return;
			
			float distance = (target.transform.position - focuser._focalTarget.transform.position).magnitude;
			// Lerp clamps its t, so distances beyond maxDistance count as 1.
			float percentMaxDistance = Mathf.Lerp(0f,1f,distance / maxDistance);
	 		// A curve output of 0 multiplies by 100 and an output of 1 multiplies by 1, so with a
	 		// rising curve nearer enemies get the larger boost.
	 		float curveDistance = Mathf.Lerp(100f,1f,distanceCurve.Evaluate(percentMaxDistance));
	
			_priorityInfluence *= curveDistance;				
		}
		
		
	}
	
	private Vector3 lastVelocity;

    /// <summary>
    /// Leaving the shared neighbor set stops other enemies from counting a pooled object that is no
    /// longer in use.
    /// </summary>
    public override void ObjectPoolRecycle()
    {
        if (_neighbors != null)
        {
            _neighbors.Remove(this);
        }
        
        _initialTargetBoundsSet = false;
        base.ObjectPoolRecycle();
    }
}
