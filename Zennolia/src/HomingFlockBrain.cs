/*
 * Steers a flocking bug entity by adding up weighted heading vectors and sending the result to its
 * ShipEngineModule. The vectors are target seeking, cohesion toward a local flock center,
 * separation, alignment, obstacle avoidance and sidestepping recent damage. Flock mates are the
 * other children of the entity's parent transform. The target of whichever member (self or mate)
 * lies nearest the flock center becomes the shared attack target. Damage taken by any instance
 * goes into one static queue that every instance reads, and UpdateManaged trims expired records
 * before the base update. Initialize subscribes to damage events and wires the path handler, and
 * Detach removes the subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HomingFlockBrain : SimpleHomingBrain, IPathRequester
{
    /// <summary>
    /// Shared target picked by UpdateFlockTarget each behavior update; null when no candidate's
    /// last seen location is in line of sight, which also turns attacking off.
    /// </summary>
    protected SightReference _flockTarget;
    protected Vector3 _flockTargetPoint;
    /// <summary>
    /// Set by UpdateNearestSibling and used as the path endPoint; keeps its previous value when no
    /// mate qualifies.
    /// </summary>
    protected HomingFlockBrain _nearestSibling;
    /// <summary>
    /// UpdateHeading returns Vector3.zero unless this is true; UpdateBehavior sets it true on every
    /// call.
    /// </summary>
    protected bool _targeting;
    public float maxTargetRange;
    public float maxTargetHeadingInfluence;
    /// <summary>
    /// The default keys (0,1) and (1,1) make this a constant 1, so the target term's length is
    /// always maxTargetHeadingInfluence until the curve is edited.
    /// </summary>
    public AnimationCurve targetInfluenceCurve = AnimationCurve.Linear(0.0f, 1f, 1f, 1f);
    public Color targetHeadingColor;
    public float maxDistanceFromCenter;
    public float localFlockCoherenceRange;
    public AnimationCurve cohesionRangeCurve = AnimationCurve.Linear(0.0f, 1f, 1f, 1f);
    public float maxCohesionInfluence;
    public AnimationCurve cohesionInfluenceCurve = AnimationCurve.Linear(0.0f, 1f, 1f, 1f);
    public Color cohesionHeadingColor;
    protected Vector3 _flockCenter;
    public float minProximityToOthers;
    public float maxSeperationInfluence;
    public AnimationCurve seperationInfluenceCurve = AnimationCurve.Linear(0.0f, 1f, 1f, 1f);
    public Color seperationHeadingColor;
    public float maxAlignmentRange;
    public float maxAlignmentInfluence;
    public AnimationCurve alignmentRangeCurve = AnimationCurve.Linear(0.0f, 1f, 1f, 1f);
    public Color alignmentHeadingColor;
    public float maxTotalHealthPercentageScalar = 1f;
    public float maxCurrentHealthPercentageScalar = 1f;
    /// <summary>
    /// Seconds over which a damage record fades. Initialize copies it into the static expiry
    /// period, so the last instance to initialize sets expiry for every instance.
    /// </summary>
    public float trackedDamagePeriod = 0.5f;
    public AnimationCurve trackedDamageCurve = AnimationCurve.Linear(0.0f, 1f, 0.0f, 1f);
    public AnimationCurve totalHealthScalarCurve = AnimationCurve.Linear(0.0f, 1f, 0.0f, 1f);
    public AnimationCurve currentHealthScalarCurve = AnimationCurve.Linear(0.0f, 1f, 0.0f, 1f);
    public float maxDistanceFromDamage;
    public float maxDamageInfluence;
    public AnimationCurve damageProximityCurve = AnimationCurve.Linear(0.0f, 1f, 0.0f, 1f);
    public AnimationCurve damageInfluenceCurve = AnimationCurve.Linear(0.0f, 1f, 1f, 1f);
    public Color damageAvoidanceColor;
    protected static int _lastHiveMindUpdateFrame;
    protected static float _hiveMindTrackedDamagePeriod;
    /// <summary>
    /// Damage records from every instance, enqueued in Time.time order; UpdateDamageTracking relies
    /// on that order to drop expired ones from the front.
    /// </summary>
    private static Queue<DamageRecord> _accruedDamage = new Queue<DamageRecord>();
    protected static Dictionary<HomingFlockBrain, HomingFlockBrain.FlockHivemind> _hiveminds = new Dictionary<HomingFlockBrain, HomingFlockBrain.FlockHivemind>();
    /// <summary>
    /// Filled in Start from the parent's other children; an entry is null when a sibling's brain is
    /// not a HomingFlockBrain, and the loops skip such entries.
    /// </summary>
    protected List<HomingFlockBrain> _flockMates = new List<HomingFlockBrain>();
    public float maxObstacleAvoidanceDist;
    public float maxObstacleInfluence;
    public AnimationCurve obstacleInfluenceCurve = AnimationCurve.Linear(0.0f, 1f, 1f, 1f);
    public Color obstacleAvoidanceColor;
    protected Vector3 _obstacleAvoidanceHeading = Vector3.zero;
    public Color facingColor;
    public Color finalHeadingColor;
    ObjectPathHandler _pathHandler;
    bool _pathing;
    /// <summary>
    /// Last startPoint found on the path graph; Vector3.zero until one is found.
    /// </summary>
    Vector3 _lastGoodPos;
    protected Vector3 _nextPathPoint;
    protected GameObject _targetObj;

    /// <summary>
    /// Must run before updates: it hooks TakingDamage, publishes the damage period to the static
    /// tracker, registers this as the path requester and sets the body texture.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        entity.damage.OnTakeDamage += new Action(TakingDamage);
        _hiveMindTrackedDamagePeriod = trackedDamagePeriod;
        _pathHandler = GetComponent<ObjectPathHandler>();
        _pathHandler.SetPathRequester(this);
        entity.body.GetSockets(Socket.InputType.BodyAnimationSequencer)[0].GetComponent<BodyAnimationSequencer>().SetTextureSetState("BodyMaterial", "FlockBug");
    }

    public override void Detach()
    {
        base.Detach();
        // A new delegate over the same method and target compares equal, so this removes the
        // handler added in Initialize.
        entity.damage.OnTakeDamage -= new Action(TakingDamage);
    }

    /// <summary>
    /// Builds the mate list only when it is still empty, so a list filled earlier is kept; assumes
    /// the entity has a parent whose other children carry an Entity.
    /// </summary>
    public void Start()
    {
        if (_flockMates.Count == 0)
        {
            foreach (Transform child in entity.transform.parent)
            {
                if (child != entity.transform)
                    _flockMates.Add(child.GetComponent<Entity>().brain as HomingFlockBrain);
            }
        }
    }

    public override void UpdateManaged()
    {
        // Trims shared damage records before the base update so the behavior update reads only
        // records within the tracked period.
        HomingFlockBrain.UpdateHiveMind();
        base.UpdateManaged();
    }

    protected static void UpdateHiveMind()
    {
        HomingFlockBrain.UpdateDamageTracking();
    }

    /// <summary>
    /// Order matters: drop a destroyed target, select from sensors, consume events when idle,
    /// refresh the last seen location, compute the flock center, then the flock target (which
    /// measures from that center), then steer and attack the shared target.
    /// </summary>
    protected override void UpdateBehavior()
    {
        this._targeting = true;
        // Unity's object null check is false for a destroyed GameObject, which clears a target
        // whose object is gone.
        if (this.target != null && !this.target.gameObject)
            this.target = null;
        if (this.entity.sensors.InRangeList.Count > 0)
            this.SelectTarget();
        // Events are consumed only when there is no target, and the whole queue is drained in one
        // call, so the closest event position after the last event wins.
        if (this.target == null && ((CYEventList)this._eventManager).Count > 0)
        {
            Vector3? eventPos;
            eventPos = new Vector3?();
            while (((CYEventList)this._eventManager).Count > 0)
            {
                CYEvent cyEvent = this._eventManager.Remove();
                switch (cyEvent.Type.Name)
                {
                    case "MajorSound":
                        if (!this._eventQueue.ContainsKey(cyEvent.Sender))
                            this._eventQueue.Add(cyEvent.Sender, new Queue<CYEvent>());
                        this._eventQueue[cyEvent.Sender].Enqueue(cyEvent);
                        this.SetIdle(false);
                        eventPos = this.GetClosestEventPos();
                        if (eventPos.HasValue)
                        {
                            this._targetPos = eventPos.Value;
                            // Flattening y keeps homing on the horizontal plane.
                            this._targetPos.y = 0f;
                            this._homingState = SimpleHomingBrain.HomingStates.Homing;
                            continue;
                        }
                        continue;
                    case "TakingDamage":
                        if (!this._eventQueue.ContainsKey(cyEvent.Sender))
                            this._eventQueue.Add(cyEvent.Sender, new Queue<CYEvent>());
                        this._eventQueue[cyEvent.Sender].Enqueue(cyEvent);
                        this.SetIdle(false);
                        eventPos = this.GetClosestEventPos();
                        if (eventPos.HasValue)
                        {
                            this._targetPos = eventPos.Value;
                            this._targetPos.y = 0f;
                            this._homingState = SimpleHomingBrain.HomingStates.Homing;
                            continue;
                        }
                        continue;
                    default:
                        continue;
                }
            }
        }
        // Keeps lastSeenLocation current while visible; UpdateFlockTarget checks line of sight to
        // that location.
        if (this.HasLOStoTarget(this.target, true))
            this.target.lastSeenLocation = this.target.gameObject.transform.position;
        this.UpdateFlockCenter();
        this.UpdateFlockTarget();
        // Both throttles are reset to full on every call before the heading is computed.
        this._rotationThrottle = 1f;
        this._homingThrottle = 1f;
        Vector3 headingVector = this.UpdateHeading();
        ShipEngineModule mobility = this.entity.mobility as ShipEngineModule;
        mobility.SetThrustThrottle(this._homingThrottle);
        mobility.SetBoost(false);
        mobility.SetHeading(headingVector.normalized * this._rotationThrottle);
        mobility.ToggleEngineActive(true);
        mobility.SetStabilizationThrottle(0f);
        this._animationSequencer.SetBool("Moving", true);
        // The own target is replaced by the shared one, so the next update starts from the flock's
        // choice, which may be null.
        this._attacking = this._flockTarget != null && this._flockTarget.gameObject;
        this.target = this._flockTarget;
        if (!this._attacking)
            return;
        this.AttackTargetIfWithinRange(this.target);
    }

    /// <summary>
    /// Keeps the mate whose squared distance is the largest found that is still below this entity's
    /// squared distance to the flock center. For example, with the center 10 away (100) and mates 4
    /// and 8 away (16, 64), the mate 8 away is chosen.
    /// </summary>
    private void UpdateNearestSibling()
    {
        float centerDistanceSqr = (this._flockCenter - this.entity.body.position).sqrMagnitude;
        float siblingDistanceSqr = 0.0f;
        for (int index = 0; index < this._flockMates.Count; ++index)
        {
            HomingFlockBrain flockMate = this._flockMates[index];
            if (flockMate)
            {
                float mateDistanceSqr = (flockMate.entity.body.position - this.entity.body.position).sqrMagnitude;
                if ((double)mateDistanceSqr > (double)siblingDistanceSqr && (double)mateDistanceSqr < (double)centerDistanceSqr)
                {
                    this._nearestSibling = flockMate;
                    siblingDistanceSqr = mateDistanceSqr;
                }
            }
        }
    }

    private void UpdateFlockTarget()
    {
        // Own target is the first candidate, measured from the flock center; float.MaxValue lets
        // any mate target win when there is none.
        float flockTargetDistanceSqr = this.target != null && this.target.gameObject ? (this.target.gameObject.transform.position - this._flockCenter).sqrMagnitude : float.MaxValue;
        this._flockTarget = this.target;
        for (int index = 0; index < this._flockMates.Count; ++index)
        {
            HomingFlockBrain flockMate = this._flockMates[index];
            if (!(flockMate == null) && flockMate.target != null && !(flockMate.target.gameObject == null))
            {
                float mateTargetDistanceSqr = (flockMate.target.gameObject.transform.position - this._flockCenter).sqrMagnitude;
                // Strict less-than keeps the earlier candidate on a tie.
                if ((double)mateTargetDistanceSqr < (double)flockTargetDistanceSqr)
                {
                    this._flockTarget = flockMate.target;
                    flockTargetDistanceSqr = mateTargetDistanceSqr;
                }
            }
        }
        // The chosen target is kept only when its last seen location is in line of sight, and the
        // homing point ends as that last seen location.
        if (this._flockTarget != null && this.HasLOStoPoint(this._flockTarget.lastSeenLocation, true))
        {
            this._targetPos = this._flockTarget.gameObject.transform.position;
            this._targetPos = this._flockTarget.lastSeenLocation;
        }
        else
            this._flockTarget = null;
    }

    public Vector3 startPoint
    {
        get
        {
            // Path start is 20 units behind the body; off-graph positions fall back to the last
            // good one.
            Vector3 start = this.entity.body.position - this.entity.body.forward * 20f;
            if (this._pathHandler.PositionIsOnGraph(start))
                this._lastGoodPos = start;
            else
                start = this._lastGoodPos;
            return start;
        }
    }

    public Vector3 endPoint
    {
        get
        {
            // Uses the entity's own position when no sibling has been found.
            return this._nearestSibling ? this._nearestSibling.entity.body.position : this.entity.body.position;
        }
    }

    public bool pathRequested
    {
        get
        {
            return this._pathing;
        }
    }

    public void PathReady()
    {
    }

    /// <summary>
    /// Averages the six terms by the number of contributions, not by six. With 5 mates, no obstacle
    /// hit and no damage records, the count is 1 target + 1 cohesion + 5 separation + 5 alignment =
    /// 12, so mate terms weigh more as the flock grows.
    /// </summary>
    protected Vector3 UpdateHeading()
    {
        Vector3 heading = Vector3.zero;
        if (this._targeting)
        {
            float totalHeadings = 0.0f;
            heading = this.GetTargetHeading(ref totalHeadings) + this.GetCohesionHeading(ref totalHeadings) + this.GetSeperationHeading(ref totalHeadings) + this.GetAlignmentHeading(ref totalHeadings) + this.GetObstacleAvoidanceHeading(ref totalHeadings) + this.GetDamageAvoidanceHeading(ref totalHeadings);
            heading = (double)totalHeadings <= 0.0 ? this.transform.forward : heading / totalHeadings;
            Debug.DrawLine(this.transform.position, this.transform.position + heading, this.finalHeadingColor, 0.0f, true);
            Debug.DrawLine(this.transform.position, this.transform.position + this.transform.forward, this.facingColor, 0.0f, true);
        }
        return heading;
    }

    /// <summary>
    /// The weight falls as the returned heading nears maxTargetHeadingInfluence in length; with the
    /// default flat curve it is always maxTargetHeadingInfluence.
    /// </summary>
    protected Vector3 GetTargetHeading(ref float totalHeadings)
    {
        Vector3 targetDirection = (this._targetPos - this.entity.body.position).normalized;
        Vector3 heading = this.GetHeadingToTarget(targetDirection);
        Vector3 targetHeading = (heading).normalized * targetInfluenceCurve.Evaluate(1f - Mathf.Clamp01(heading.magnitude / this.maxTargetHeadingInfluence)) * this.maxTargetHeadingInfluence;
        Debug.DrawLine(this.entity.body.position, (this.entity.body.position + (targetHeading)), this.targetHeadingColor, 0.0f, true);
        ++totalHeadings;
        return targetHeading;
    }

    /// <summary>
    /// Weight grows with distance from the center. With maxDistanceFromCenter 20 and a distance of
    /// 10, the curve is read at 0.5; at the center the normalized direction is zero and so is the
    /// term.
    /// </summary>
    protected Vector3 GetCohesionHeading(ref float totalHeadings)
    {
        UpdateFlockCenter();
        float centerDistance = (this.entity.body.position - this._flockCenter).magnitude;
        float t = this.cohesionInfluenceCurve.Evaluate(Mathf.Clamp01(centerDistance / (this.maxDistanceFromCenter)));
        Vector3 cohesionHeading = (this._flockCenter - this.entity.body.position).normalized * t * this.maxCohesionInfluence;
        ++totalHeadings;
        Debug.DrawLine(this.entity.body.position, this.entity.body.position + cohesionHeading, this.cohesionHeadingColor, 0.0f, true);
        return cohesionHeading;
    }

    /// <summary>
    /// Averages own position with a point per mate, each pulled from self toward the mate by the
    /// range curve value. With the default flat curve every mate counts at its full position. Mates
    /// at (10,0,0) and (0,0,10) with self at the origin give (3.33,0,3.33). A curve value of 0
    /// leaves that mate out; with one mate or none, the center stays at own position.
    /// </summary>
    protected void UpdateFlockCenter()
    {
        this._flockCenter = this.entity.body.position;
        if (this._flockMates.Count > 1)
        {
            int pointCount = 1;
            for (int index = 0; index < this._flockMates.Count; ++index)
            {
                HomingFlockBrain flockMate = this._flockMates[index];
                if (flockMate && flockMate != this)
                {
                    Vector3 matePosition = flockMate.entity.body.position;
                    Vector3 toMate = matePosition - this.entity.body.position;
                    float t = this.cohesionRangeCurve.Evaluate(Mathf.Clamp01(toMate.magnitude / (this.localFlockCoherenceRange)));
                    if ((double)t > 0.0)
                    {
                        this._flockCenter += Vector3.Lerp(this.entity.body.position, matePosition, t);
                        ++pointCount;
                    }
                }
            }
            if ((double)pointCount <= 0.0)
                return;
            this._flockCenter /= (float)pointCount;
        }
    }

    /// <summary>
    /// Sums mates' forward vectors, weighted by closeness: t is 1 at zero distance and 0 beyond
    /// maxAlignmentRange. Every mate adds to the count even at zero weight, which dilutes the
    /// average.
    /// </summary>
    protected Vector3 GetAlignmentHeading(ref float totalHeadings)
    {
        Vector3 alignmentHeading = Vector3.zero;
        if (this._flockMates.Count > 1)
        {
            for (int index = 0; index < this._flockMates.Count; ++index)
            {
                HomingFlockBrain flockMate = this._flockMates[index];
                if (flockMate && flockMate != this)
                {
                    float t = 1f - Mathf.Clamp01((this.entity.body.position - flockMate.entity.body.position).magnitude / (this.maxAlignmentRange));
                    alignmentHeading += flockMate.entity.body.forward * this.maxAlignmentInfluence * alignmentRangeCurve.Evaluate(t);
                    ++totalHeadings;
                }
            }
            Debug.DrawLine(this.entity.body.position, this.entity.body.position + alignmentHeading, this.alignmentHeadingColor, 0.0f, true);
        }
        return alignmentHeading;
    }

    /// <summary>
    /// Pushes away from each mate; t rises as the distance drops below minProximityToOthers. The
    /// default flat curve gives every mate a full maxSeperationInfluence push regardless of
    /// distance.
    /// </summary>
    protected Vector3 GetSeperationHeading(ref float totalHeadings)
    {
        Vector3 separationHeading = Vector3.zero;
        if (this._flockMates.Count > 1)
        {
            for (int index = 0; index < this._flockMates.Count; ++index)
            {
                HomingFlockBrain flockMate = this._flockMates[index];
                if (flockMate && flockMate != this.transform)
                {
                    Vector3 fromMate = this.transform.position - flockMate.entity.body.position;
                    float t = this.seperationInfluenceCurve.Evaluate(1f - Mathf.Clamp01(fromMate.magnitude / (this.minProximityToOthers)));
                    separationHeading += (fromMate).normalized * t * this.maxSeperationInfluence;
                    ++totalHeadings;
                }
            }
            Debug.DrawLine(this.entity.body.position, this.entity.body.position + separationHeading, this.seperationHeadingColor, 0.0f, true);
        }
        return separationHeading;
    }

    protected Vector3 GetDamageAvoidanceHeading(ref float totalHeadings)
    {
        // Refreshes the health baseline that TakingDamage subtracts from to size the next damage
        // record.
        this._lastHealthVal = this.entity.damage.currentEffectiveHealth;
        Vector3 avoidanceHeading = Vector3.zero;
        if (HomingFlockBrain._accruedDamage.Count > 0)
        {
            using (Queue<HomingFlockBrain.DamageRecord>.Enumerator enumerator = HomingFlockBrain._accruedDamage.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    HomingFlockBrain.DamageRecord record = enumerator.Current;
                    // A null or destroyed attacker transform skips the record without counting it.
                    if (record.sourceOfThreat != null)
                    {
                        // Age fade: a record 0.25 s old with a 0.5 s period reads the curve at
                        // 0.5.
                        float t = 1f - Mathf.Clamp01((Time.time - record.timestamp) / this.trackedDamagePeriod);
                        float weightedDamage = record.damageValue * this.trackedDamageCurve.Evaluate(t);
                        // Further scales the damage by curves over its share of maximum health and
                        // of current effective health.
                        weightedDamage *= maxTotalHealthPercentageScalar * this.totalHealthScalarCurve.Evaluate(Mathf.Clamp01(weightedDamage / this.entity.damage.maximumHealth)) * (maxCurrentHealthPercentageScalar * this.currentHealthScalarCurve.Evaluate(Mathf.Clamp01(weightedDamage / this.entity.damage.currentEffectiveHealth)));
                        float influence = this.maxDamageInfluence * this.damageInfluenceCurve.Evaluate(Mathf.Clamp01(weightedDamage / this.entity.damage.maximumHealth));
                        float angleOfForward = this.entity.body.angleOfForward;
                        Vector3 toThreat = record.sourceOfThreat.position - this.entity.body.position;
                        float threatAngle = Mathf.Atan2(toThreat.z, toThreat.x) * Mathf.Rad2Deg;
                        // The sign of the angle from the threat direction to the facing picks
                        // which perpendicular to take. A threat at 0° and a facing at 30° give
                        // +30, so the sidestep heads at 90°, on the side the body already faces.
                        float forwardOffset = Mathf.DeltaAngle(threatAngle, angleOfForward);
                        float sidestepRadians = (float)(((double)threatAngle + (double)Mathf.Sign(forwardOffset) * 90.0) * (Math.PI / 180.0));
                        Vector3 sidestep = new Vector3(Mathf.Cos(sidestepRadians), 0.0f, Mathf.Sin(sidestepRadians));
                        // Nearer the recorded impact point means a stronger sidestep, fading to
                        // the curve value at 0 beyond maxDistanceFromDamage.
                        float proximity = this.damageProximityCurve.Evaluate(1f - Mathf.Clamp01((this.entity.body.position - record.pointOfDamage).magnitude / maxDistanceFromDamage));
                        avoidanceHeading += sidestep * influence * proximity;
                        ++totalHeadings;
                    }
                }
            }
            Debug.DrawLine(this.entity.body.position, this.entity.body.position + avoidanceHeading, this.damageAvoidanceColor, 0.0f, true);
        }
        return avoidanceHeading;
    }

    /// <summary>
    /// A forward ray hit steers along the wall, perpendicular to the inverted hit normal, toward
    /// the side where the flock center lies. For a wall at 0° and the center at 45° the steer is at
    /// 90°. Only a hit adds to the count; losing sight of the homing point heads to the center
    /// without counting.
    /// </summary>
    protected Vector3 GetObstacleAvoidanceHeading(ref float totalHeadings)
    {
        int obstacleMask = 1 << LayerMask.NameToLayer("Obstacles") | 1 << LayerMask.NameToLayer("Asteroids") | 1 << LayerMask.NameToLayer("AvoidanceTriggerCollider");
        Ray ray = new Ray();
        ray.direction = this.entity.body.forward;
        ray.origin = this.entity.body.position;
        Vector3 toCenter = this._flockCenter - this.entity.body.position;
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, this.maxObstacleAvoidanceDist, obstacleMask))
        {
            ++totalHeadings;
            Vector3 normal = -hitInfo.normal;
            float wallAngle = Mathf.Atan2(normal.z, normal.x) * Mathf.Rad2Deg;
            float centerAngle = Mathf.Atan2(toCenter.z, toCenter.x) * Mathf.Rad2Deg;
            float centerSide = Mathf.DeltaAngle(wallAngle, centerAngle);
            float steerAngle = wallAngle + 90f * Mathf.Sign(centerSide);
            float steerRadians = steerAngle * ((float)Math.PI / 180f);
            Vector3 steer = new Vector3(Mathf.Cos(steerRadians), 0.0f, Mathf.Sin(steerRadians));
            return steer * maxObstacleInfluence;
        } else if (!HasLOStoPoint(_targetPos, false))
            return toCenter.normalized * this.maxObstacleInfluence;
        return Vector3.zero;
    }

    /// <summary>
    /// The damage amount is the drop from the stored health baseline. The baseline is reset even
    /// when no attacker is known, so unattributed damage is not charged to a later record. Without
    /// a recorded impact point, the body's position is used.
    /// </summary>
    public override void TakingDamage()
    {
        DamageModule damageModule = entity.damage as DamageModule;
        if (damageModule.lastEntityToDealDamage != null)
        {
            HomingFlockBrain.DamageRecord damageRecord;
            damageRecord.timestamp = Time.time;
            damageRecord.damageValue = this._lastHealthVal - this.entity.damage.currentEffectiveHealth;
            damageRecord.sourceOfThreat = damageModule.lastEntityToDealDamage.transform;
            Vector3? lastPointOfDamage = damageModule.lastPointOfDamage;
            damageRecord.pointOfDamage = lastPointOfDamage.HasValue ? lastPointOfDamage.Value : this.entity.body.position;
            HomingFlockBrain._accruedDamage.Enqueue(damageRecord);
        }
        this._lastHealthVal = this.entity.damage.currentEffectiveHealth;
    }

    /// <summary>
    /// Counts expired records from the front and stops at the first fresh one, relying on timestamp
    /// order. Dequeuing happens after enumeration because modifying a Queue invalidates its
    /// enumerator.
    /// </summary>
    private static void UpdateDamageTracking()
    {
        if (HomingFlockBrain._lastHiveMindUpdateFrame >= Time.frameCount)
            return;
        float cutoff = Time.time - HomingFlockBrain._hiveMindTrackedDamagePeriod;
        int expiredCount = 0;
        using (Queue<HomingFlockBrain.DamageRecord>.Enumerator enumerator = HomingFlockBrain._accruedDamage.GetEnumerator())
        {
            while (enumerator.MoveNext() && enumerator.Current.timestamp < (double)cutoff)
                ++expiredCount;
        }
        for (int index = 0; index < expiredCount; ++index)
            HomingFlockBrain._accruedDamage.Dequeue();
    }

    /// <summary>
    /// Pairs a designated center mate with the set of mates grouped around it.
    /// </summary>
    public class FlockHivemind
    {
        public HomingFlockBrain centerFlockMate;
        public HashSet<HomingFlockBrain> flockMates = new HashSet<HomingFlockBrain>();
    }

    /// <summary>
    /// One hit: Time.time when taken, health lost, the attacker's transform and the world point of
    /// impact.
    /// </summary>
    private struct DamageRecord
    {
        public float timestamp;
        public float damageValue;
        public Transform sourceOfThreat;
        public Vector3 pointOfDamage;
    }
}
