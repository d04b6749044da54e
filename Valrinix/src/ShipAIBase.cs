/*
 * Runs one ship's AI each frame. DoUpdate may skip frames and always refreshes nearby threats.
 * Unless a reaction or lag timer is running, it senses the surroundings, picks an action through
 * Select, stops the previous action with ResetAction and starts the new one with RunAction.
 * Sensing runs in a fixed order: target cleanup, sensor scan, queued events and line-of-sight
 * status, then protect checks and destination. AddSensorEntry merges sightings and sounds into
 * _sensorList, keeping one entry per object. TripFailSafe and PathFailure are recovery entry
 * points that choose a reset based on CurrentAction, and collision-avoidance exceptions for squad
 * mates are switched on or off when the action changes.
 */
using CY.AI;
using CY.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ShipAIBase : MonoBehaviour
{
    /// <summary>
    /// A failsafe for AIs that are stuck in their current action and need to be reset. 
    /// </summary>
    public void TripFailSafe()
    {
        // A missing squad is only logged. Execution still goes on to the reset and switch below.
        if (Squad == null)
            Debug.LogError(string.Format("{0}: Ship {1}.{2} tripped failsafe, but has no squad.", Time.time, gameObject.name, GetInstanceID()));

        // The current action's stop method runs and the mover is told to arrive early, both before
        // the switch, so every case starts from an action that has already been stopped.
        ResetAction(CurrentAction);
        MOVER.ArriveEarly();

        // Only sets the debug colour drawn at the end: cyan for inspect, disengage and patrol, and
        // white for every other action, search included.
        bool showFailsafe = false;
        switch (CurrentAction)
        {
            case ActionEnum.inspect:
                showFailsafe = true;
                Squad.ReceiveInspectReport(this);
                Reset(false, false);
                break;
            case ActionEnum.disengage:
                showFailsafe = true;
                DoReengage();
                Reset(false, false);
                break;
            case ActionEnum.search:
                // Only the squad leader tells the others to stop searching and moves the search
                // on. A follower just resets itself.
                if (LeaderIsMe)
                {
                    SendCommEvent("StopSearch", null, null, null);
                    SearchNext();
                }
                else
                {
                    Reset(false, false);
                }
                break;
            case ActionEnum.patrol:
                // Patrol only gets the cyan marker. Apart from the ResetAction call above, nothing
                // else happens to it here.
                showFailsafe = true;
                break;
            case ActionEnum.attack:
            case ActionEnum.trigger:
            case ActionEnum.defend:
            case ActionEnum.watch:
            case ActionEnum.pursue:
            case ActionEnum.rally:
            case ActionEnum.avoid:
                // These actions broadcast a FailSafeReset event and reset with (false, true). The
                // default case does the same but also logs the action name and uses (true, true).
                SendCommEvent("FailSafeReset", null, null, null);
                Reset(false, true);
                break;
            default:
                Debug.Log("FailSafe Reset from " + CurrentAction);
                SendCommEvent("FailSafeReset", null, null, null);
                Reset(true, true);
                break;
        }

        // A positive ShowFailSafe draws a four-armed cross, 10 units per arm, along the ship's
        // forward and right axes. Debug.DrawLine keeps it for ShowFailSafe seconds in the editor
        // view.
        if (CYShipData.ShowFailSafe > 0)
        {
            var color = showFailsafe ? Color.cyan : Color.white;
            Debug.DrawLine(MyPosition, MyPosition + MyForward * 10, color, CYShipData.ShowFailSafe);
            Debug.DrawLine(MyPosition, MyPosition + MyForward * -10, color, CYShipData.ShowFailSafe);
            Debug.DrawLine(MyPosition, MyPosition + MyRight * 10, color, CYShipData.ShowFailSafe);
            Debug.DrawLine(MyPosition, MyPosition + MyRight * -10, color, CYShipData.ShowFailSafe);
        }
    }

    /// <summary>
    /// Handle the result when the PathMover could not find a route to the MoveTarget.
    /// </summary>
    public void PathFailure()
    {
        // Each case passes recovery to a squad-level or ship-level method chosen for the action
        // whose route failed. Attack, defend, watch, grabbed, trigger, post and curious have no
        // case, so a path failure during those does nothing here.
        switch (CurrentAction)
        {
            case ActionEnum.patrol:
                Squad.InitPatrol();
                break;
            case ActionEnum.returntopost:
                Squad.SetPost();
                break;
            case ActionEnum.report:
                // A failed report is undone in three steps: reporting is cancelled, the squad's
                // target status drops to unsure, and every ship's action is cleared to none.
                Squad.CancelReporting();
                Squad.SetTargetStatus(TargetStatusEnum.unsure);
                Squad.SetShipActions(ActionEnum.none);
                break;
            case ActionEnum.rally:
                Squad.Reset();
                break;
            case ActionEnum.cover:
                Squad.CoverTag = null;
                break;
            case ActionEnum.disengage:
                DoReengage();
                break;
            case ActionEnum.pursue:
                // Pursuit gets a new squad destination, randomised around the target's current
                // position.
                Squad.PursuitDestination = Squad.RandomizePosition(Target.position);
                break;
            case ActionEnum.search:
                SearchNext();
                break;
            case ActionEnum.inspect:
                Squad.ReceiveInspectReport(this);
                break;
            case ActionEnum.aware:
                AwareReset();
                break;
            case ActionEnum.flee:
                Reset(false, true);
                break;
            case ActionEnum.avoid:
                Reset(false, true);
                break;
        }
    }

    /// <summary>
    /// Per-frame driver: throttle, threats, timers, sensing and selection, then collision-avoidance
    /// bookkeeping and finally running the chosen action.
    /// </summary>
    internal void DoUpdate()
    {
        // The destruction hooks run here, and the update continues below afterwards.
        if (DestroyYourself)
        {
            ShipDestroyed();
            CY.DestroySelf();
        }

        // Allow skipping a frame.
        if (_simpleAI)
        {
            // A simple AI only runs on the frame whose shared counter matches its own slot. For
            // example, if _AIFrameSimple is 2, it acts only when FrameCounterSimple is 2. A normal
            // AI is throttled this way only while SkipFrames is set.
            if (_AIFrameSimple != CYSimpleAI.FrameCounterSimple)
                return;
        }
        else
        {
            if (SkipFrames && _AIFrameNormal != CYSimpleAI.FrameCounterNormal)
                return;
        }

        // Rotation speed is set back to 1 on every update. An action that wants another speed has
        // to set it each time it runs.
        MOVER.RotateSpeed = 1f;

        if (!PerformingManeuver)
            CY.Reset();

        // Threats are refreshed before the timer checks, so they keep updating during reaction and
        // lag delays.
        UpdateThreats();
        // A running reaction timer ends the update, so nothing is selected or run. A running lag
        // timer only traces. It skips sensing and selection, but the existing CurrentAction still
        // runs further down.
        if (CYTimer.Running(_reactionTimer))
        {
            if (CYTraceManager.TraceAction(2, gameObject))
            {
                CYTraceManager.TraceLine(gameObject, "Reaction delay");
            }

            return;
        }
        else if (CYTimer.Running(_lagTimer))
        {
            if (CYTraceManager.TraceAction(2, gameObject))
            {
                CYTraceManager.TraceLine(gameObject, "Lag delay");
            }
        }
        else
        {
            // Status and action are captured before sensing and Select, so that changes made this
            // update can be detected afterwards.
            var prevStatus = TargetStatus;
            _previousAction = CurrentAction;

            UpdateSensing();
            CurrentAction = Select();
            // A selection of start ends the update before any status message, reset or action run.
            if (CurrentAction == ActionEnum.start)
                return;

            // Background squads never send status updates. Other ships send one only when the
            // action or target status has changed.
            if (!Squad.Background)
            {
                if (CurrentAction != _previousAction || TargetStatus != prevStatus)
                    CY.SendNewStatus(CurrentAction, TargetStatus);
            }

            if (CurrentAction == ActionEnum.none && CYTraceManager.Warnings)
            {
                var message = string.Format("ShipAIBase.DoUpdate: Selection is {0}", CurrentAction);
                if (CYTraceManager.Tracing)
                {
                    CYTraceManager.WarningLine(gameObject, message);
                }
                if (CYTraceManager.WarningsInConsole)
                {
                    Debug.LogWarning(CYTraceManager.FormatConsoleMessage(gameObject, message));
                }
            }
            
            // The old action's stop method runs only on a real change. The start action is
            // excluded, and ResetAction has no case for it anyway.
            if (CurrentAction != _previousAction && _previousAction != ActionEnum.start)
                ResetAction(_previousAction);
        }

        // Sensing can start the reaction timer during this same update. For example, DeleteTarget
        // sets it to 1, and this check then stops the newly selected action from running.
        if (CYTimer.Running(_reactionTimer))
        {
            if (CYTraceManager.TraceAction(1, gameObject))
            {
                CYTraceManager.TraceLine(gameObject, "Reaction delay");
            }
            return;
        }

        // Collision-avoidance settings are left alone for background squads.
        if (!Squad.Background)
        {
            MOVER.CA.UrgentMode = CAUrgentMode(CurrentAction);
            var prevAction = CAException(_previousAction);
            var action = CAException(CurrentAction);

            // Squad mates are added as exceptions only when moving from an action without
            // exceptions to one with them, and removed on the reverse change. Example: patrol to
            // attack gives prev=true and action=false, so RemoveExceptions runs.
            if (action && !prevAction)
                MOVER.CA.AddExceptions(Squad.Ships);
            else if (!action && prevAction)
                MOVER.CA.RemoveExceptions(Squad.Ships);
        }
        // Runs the start method of the selected action. On lag frames this is the action kept from
        // the last selection.
        RunAction(CurrentAction);
    }

    #region RUN AND RESET ACTIONS

    /// <summary>
    /// Runs the start method for an action.
    /// </summary>
    private void RunAction(ActionEnum action)
    {
        // Actions without a case, such as none and start, do nothing.
        switch (action)
        {
            case ActionEnum.rally: Rally(); break;
            case ActionEnum.attack: Attack(); break;
            case ActionEnum.defend: Defend(); break;
            case ActionEnum.watch: Watch(); break;
            case ActionEnum.disengage: Disengage(); break;
            case ActionEnum.grabbed: Grabbed(); break;

            case ActionEnum.trigger: Trigger(); break;
            case ActionEnum.avoid: Avoid(); break;

            case ActionEnum.pursue: Pursue(); break;
            case ActionEnum.cover: Cover(); break;
            case ActionEnum.search: Search(); break;
            
            case ActionEnum.patrol: Patrol(); break;
            case ActionEnum.post: Post(); break;
            case ActionEnum.returntopost: ReturnToPost(); break;
            case ActionEnum.inspect: Inspect(); break;

            case ActionEnum.curious: Curious(); break;
            case ActionEnum.aware: Aware(); break;
            case ActionEnum.report: Report(); break;
            case ActionEnum.flee: Flee(); break;
        }
    }

    /// <summary>
    /// Runs the stop method for an action.
    /// </summary>
    private void ResetAction(ActionEnum action)
    {
        // Mirrors RunAction case for case, calling each action's stop method.
        switch (action)
        {
            case ActionEnum.rally: RallyReset(); break;
            case ActionEnum.attack: AttackReset(); break;
            case ActionEnum.defend: DefendReset(); break;
            case ActionEnum.watch: WatchReset(); break;
            case ActionEnum.disengage: DisengageReset(); break;
            case ActionEnum.grabbed: GrabbedReset(); break;

            case ActionEnum.trigger: TriggerReset(); break;
            case ActionEnum.avoid: AvoidReset(); break;

            case ActionEnum.pursue: PursueReset(); break;
            case ActionEnum.cover: CoverReset(); break;
            case ActionEnum.search: SearchReset(); break;

            case ActionEnum.patrol: PatrolReset(); break;
            case ActionEnum.post: PostReset(); break;
            case ActionEnum.returntopost: ReturnToPostReset(); break;
            case ActionEnum.inspect: InspectReset(); break;

            case ActionEnum.curious: CuriousReset(); break;
            case ActionEnum.aware: AwareReset(); break;
            case ActionEnum.report: ReportReset(); break;
            case ActionEnum.flee: FleeReset(); break;
        }
    }

    #endregion

    #region CA EXCEPTION MANAGEMENT

    /// <summary>
    /// Add a new object as a Collision Avoidance exception.
    /// </summary>
    internal void AddException(ShipAIBase newMember)
    {
        // A ship that joins the squad while the current action uses exceptions gets the same
        // exemption its mates received through AddExceptions.
        if (CAException(CurrentAction))
            MOVER.CA.AddException(newMember);
    }

    /// <summary>
    /// Remove an object as a Collision Avoidance exception.
    /// </summary>
    internal void RemoveException(ShipAIBase oldMember)
    {
        // Removal is likewise limited to actions that use exceptions, matching how the exceptions
        // were added.
        if (CAException(CurrentAction))
            MOVER.CA.RemoveException(oldMember);
    }

    /// <summary>
    /// Check if an action needs squad CA exceptions set.
    /// </summary>
    private bool CAException(ActionEnum action)
    {
        // Seven movement-style actions use squad exceptions. Report, rally and pursue are also
        // urgent in CAUrgentMode.
        switch (action)
        {
            case ActionEnum.rally:
            case ActionEnum.cover:
            case ActionEnum.pursue:
            case ActionEnum.search:
            case ActionEnum.patrol:
            case ActionEnum.returntopost:
            case ActionEnum.report:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Check if an action is urgent for CA.
    /// </summary>
    private bool CAUrgentMode(ActionEnum action)
    {
        // Sets MOVER.CA.UrgentMode on every non-background update. Seven actions count as urgent
        // and all others clear the flag.
        switch (action)
        {
            case ActionEnum.attack:
            case ActionEnum.watch:
            case ActionEnum.disengage:
            case ActionEnum.defend:
            case ActionEnum.report:
            case ActionEnum.rally:
            case ActionEnum.pursue:
                return true;
        }
        return false;
    }

    #endregion

    #region UPDATE HELPERS

    /// <summary>
    /// Find sensable threat objects.
    /// </summary>
    private void UpdateThreats()
    {
        // Throttled: the scan runs at most once per _threatInterval and returns at once while the
        // timer runs.
        if (CYTimer.Running(_threatTimer))
            return;

        CYTimer.Set(ref _threatTimer, _threatInterval);
        // Searches a fixed 30-unit radius around the ship, limited to the moving-threat layers.
        var colliders = Physics.OverlapSphere(MyPosition, 30, CYTagsManager.MovingThreatsMask.value);
        foreach (var testCol in colliders)
        {
            // A collider may belong to a child object, so the lookup goes to the root, where
            // CYThreatInfo has to sit. Roots without it are skipped.
            var root = CY.GetRootTransform(testCol.transform);
            var threat = root.GetComponent<CYThreatInfo>();
            if (threat == null)
                continue;

            // Only one record is kept per threat. A root with three colliders adds a record on the
            // first hit and sets Current to true on the other two.
            var rec = Threats.FindLast(r => r.Threat == threat);
            if (rec == null)
            {
                if (CYTraceManager.ExtraDebug)
                {
                    Debug.Log(string.Format("{0} picked up new threat {1}", CYTraceManager.FormatObject(gameObject), root.gameObject.name));
                }
                rec = ThreatRecord.NewThreatRecord(threat);
                Threats.Add(rec);
            }
            else
            {
                rec.Current = true;
            }
        }
    }

    /// <summary>
    /// Read environment info about the AI.
    /// </summary>
    private void UpdateSensing()
    {
        // Target cleanup comes first. A destroyed target is deleted, and a missing target while
        // status is above seen triggers Reset(true, false).
        if (TargetDestroyed)
            DeleteTarget();
        else if (Target == null && TargetStatus > TargetStatusEnum.seen)
            Reset(true, false);

        if (!_simpleAI || CurrentAction == ActionEnum.flee)
        {
            if (!_simpleAI)
            {
                // The sensor list is cleared on each update except for background squads and while
                // curious or aware, so those two actions keep their entries from one update to the
                // next.
                if (!Squad.Background && CurrentAction != ActionEnum.curious && CurrentAction != ActionEnum.aware)
                    SensorEntry.Recycle(_sensorList);

                // Sensors are read only while the target status is seen or lower. Once the target
                // is known better, _curiousCount goes back to 0.
                if (TargetStatus <= TargetStatusEnum.seen)
                    CheckSensors();
                else
                    _curiousCount = 0;

                CheckEvents();
                CheckTargetStatus();
            }
        }
        // Protect handling and destination setup run for all AIs, simple ones included.
        CheckProtectStatus();
        SetDestAndDistance();
    }

    /// <summary>
    /// Delete current TargetInfo record.
    /// </summary>
    private void DeleteTarget()
    {
        // Without a record there is nothing to delete, and no reaction delay is set.
        if (TargetRecord == null)
            return;

        TargetRecord = null;
        // If no target is left after clearing the local record, the whole squad resets. Otherwise
        // this ship adopts the squad's target status.
        if (Target == null)
        {
            Squad.Reset();
        }
        else
        {
            _targetStatus = Squad.TargetStatus;
        }
        // The reaction delay makes DoUpdate's second timer check skip running the action on this
        // update.
        CYTimer.Set(ref _reactionTimer, 1);
    }

    /// <summary>
    /// Check if sensors have found anyting interesting about enemy objects.
    /// </summary>
    private void CheckSensors()
    {
        // First pass: finds the highest visibility state among in-range objects whose faction is
        // non-negative and differs from this ship's.
        SENSORS.ToggleSensorsManager(true);
        var sensorState = VisibilityStates.UNAWARE;
        foreach (var kv in SENSORS.InRangeList)
        {
            var testSightReference = kv.Value;
            if (testSightReference.gameObject == null)
                continue;

            int faction = CY.GetFaction(testSightReference.gameObject);
            if (testSightReference.gameObject != null
                && faction >= 0 && faction != Faction
                && testSightReference.visibilityState > sensorState)
                sensorState = testSightReference.visibilityState;
        }

        // With nothing curious or higher, the list is cleared only when its first entry is not
        // aware, so aware entries survive quiet scans.
        if (sensorState < VisibilityStates.CURIOUS)
        {
            if (_sensorList.Count > 0 && !_sensorList[0].Aware)
                SensorEntry.Recycle(_sensorList);
            return;
        }
        
        // Second pass: acts only on objects at exactly the highest state found, so lower-rated
        // objects are ignored this update.
        switch (sensorState)
        {
            case VisibilityStates.CURIOUS:
            case VisibilityStates.AWARE:
                // Curious and aware sightings are not recorded for background squads.
                if (Squad.Background)
                    break;

                foreach (var kv in SENSORS.InRangeList)
                {
                    var testSightReference = kv.Value;
                    if (testSightReference.gameObject == null)
                        continue;

                    if (testSightReference.visibilityState != sensorState)
                        continue;

                    int faction = CY.GetFaction(testSightReference.gameObject);
                    if (faction < 0 || faction == Faction)
                        continue;

                    // While the player is invisible, player-tagged objects are skipped in both
                    // branches.
                    if (CYShipData.PlayerInvisible && CYTagsManager.CheckTag(testSightReference.gameObject, _PlayerTag))
                        continue;

                    AddSensorEntry(testSightReference);
                }
                break;

            case VisibilityStates.IDENTIFIED:
                foreach (var kv in SENSORS.InRangeList)
                {
                    var testSightReference = kv.Value;
                    if (testSightReference.gameObject == null)
                        continue;

                    if (testSightReference.visibilityState != VisibilityStates.IDENTIFIED)
                        continue;

                    int faction = CY.GetFaction(testSightReference.gameObject);
                    if (testSightReference.gameObject == null || faction < 0 || faction == Faction)
                        continue;

                    if (CYShipData.PlayerInvisible && CYTagsManager.CheckTag(testSightReference.gameObject, _PlayerTag))
                        continue;


                    // Each identified enemy makes the squad leave cover and sets the status to
                    // clear. It becomes the squad target, reported by tag, when it differs from
                    // the current Target.
                    Squad.LeaveCoverPoint();
                    TargetStatus = TargetStatusEnum.clear;

                    if (Target == null || testSightReference.gameObject != Target.gameObject)
                        NewSquadTarget(testSightReference.gameObject, GetTargetType(testSightReference.gameObject), TargetStatus, ReportEnum.tag);

                    if (CYTraceManager.TraceInfluences(4, gameObject))
                    {
                        var message = string.Format("{0} is {1}: sensors say {2}, status is {3}", (Target != null ? "Target" : "Object"), testSightReference.gameObject.name, testSightReference.visibilityState, TargetStatus);
                        CYTraceManager.TraceLine(gameObject, message);
                        if (CYTraceManager.TraceInConsole)
                        {
                            Debug.Log(CYTraceManager.FormatConsoleMessage(gameObject, message));
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Handle all pending events.
    /// </summary>
    private void CheckEvents()
    {
        // Drains the whole queue on each update. Every event is recycled after handling, including
        // events with no sender, which are otherwise ignored.
        while (_eventManager.Count > 0)
        {
            var comm = _eventManager.Remove();
            if (CYTraceManager.TraceEvents(1, gameObject))
            {
                var message = string.Format("RECEIVED EVENT {0} from {1} to {2}", comm.Type.Name, CYTraceManager.FormatObject(comm.Sender), CYTraceManager.FormatObject(comm.Receiver));
                CYTraceManager.TraceLine(gameObject, message);
                Debug.Log(CYTraceManager.FormatConsoleMessage(gameObject, message));
            }

            if (comm.Sender != null)
            {
                switch (comm.Type.Name)
                {
                    case "MinorSound":
                        // Sounds only count when they come from the player while the player is
                        // visible, and only while the target status is seen or lower. A minor
                        // sound adds an unaware entry and a major sound adds an aware one.
                        if (!Squad.Background && TargetStatus <= TargetStatusEnum.seen && CYTagsManager.CheckTag(comm.Sender, _PlayerTag) && !CYShipData.PlayerInvisible)
                            AddSensorEntry(ReferenceTypeEnum.minorevent, comm.Sender, false, comm.Location, Vector3.zero);
                        break;

                    case "MajorSound":
                        if (!Squad.Background && TargetStatus <= TargetStatusEnum.seen && CYTagsManager.CheckTag(comm.Sender, _PlayerTag) && !CYShipData.PlayerInvisible)
                            AddSensorEntry(ReferenceTypeEnum.majorevent, comm.Sender, true, comm.Location, Vector3.zero);
                        break;

                    case "Movement":
                        // Movement events from any sender add an aware visible entry.
                        if (!Squad.Background && TargetStatus <= TargetStatusEnum.seen)
                            AddSensorEntry(ReferenceTypeEnum.visible, comm.Sender, true, comm.Location, Vector3.zero);
                        break;

                    case "TakingDamage":
                        // Damage is ignored while the ship targets a missile, while it has a
                        // Protect order, or when it comes from the target it already knows.
                        if (TargetType != TargetInfo.TargetEnum.missile && Protect == null
                            && !(Target != null && TargetStatus >= TargetStatusEnum.known && comm.Sender == Target.gameObject))
                        {
                            int faction = CY.GetFaction(comm.Sender);
                            if (CYTagsManager.CheckTag(comm.Sender, _ValidTargetTag) && faction >= 0 && faction != Faction)
                            {
                                // With low awareness the attacker is first added as a report
                                // entry. Otherwise the ship moves straight to targeting.
                                if (!Squad.Background && TargetStatus <= TargetStatusEnum.seen && CurrentAction != ActionEnum.aware)
                                {
                                    // report first
                                    AddSensorEntry(ReferenceTypeEnum.report, comm.Sender, true, comm.Location, Vector3.zero);
                                }
                                else
                                {
                                    if (!Squad.Background)
                                        _sensorList.Clear();

                                    Squad.LeaveCoverPoint();
                                    TargetStatus = TargetStatusEnum.clear;
                                    TargetInfo.TargetEnum newTargetType = GetTargetType(comm.Sender);
                                    // The whole squad retargets when there is no target, the squad
                                    // has one ship, or the attacker is the player under squad-wide
                                    // targeting. Otherwise a separate combat squad is formed.
                                    // Either way, _stayOnTargetTimer has to be done unless the
                                    // matching Immediate player mode applies.
                                    if (Target == null || Squad.TotalCount == 1 
                                        || (newTargetType == TargetInfo.TargetEnum.player && (PlayerTargeting == CYShipData.PlayerTargetingEnum.Squad || PlayerTargeting == CYShipData.PlayerTargetingEnum.SquadImmediate)))
                                    {
                                        if (CYTimer.Done(_stayOnTargetTimer) || (newTargetType == TargetInfo.TargetEnum.player && PlayerTargeting == CYShipData.PlayerTargetingEnum.SquadImmediate))
                                        {
                                            NewSquadTarget(comm.Sender, newTargetType, TargetStatusEnum.clear, ReportEnum.yes);
                                        }
                                    }
                                    else
                                    {
                                        if (CYTimer.Done(_stayOnTargetTimer) || (newTargetType == TargetInfo.TargetEnum.player && PlayerTargeting == CYShipData.PlayerTargetingEnum.ShipImmediate))
                                        {
                                            Squad.CreateCombatSquad(this, TargetInfo.NewTargetInfo(comm.Sender, newTargetType, TargetStatusEnum.clear));
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    case "TargetStatus":
                        // The unboxing to byte works only if Content holds a boxed byte. The
                        // position used is the sender's current one, not comm.Location.
                        var targetStatus = (TargetStatusEnum)(byte)comm.Content;
                        var location = comm.Sender.transform.position;
                        // The squad is updated only when the status or position actually differs.
                        if (Squad.TargetStatus != targetStatus || Squad.LastTargetPosition != location)
                            Squad.SetTargetStatus(targetStatus, location);
                        break;

                    case "MissileLaunched":
                        // A launched missile becomes this ship's own target only when the status
                        // is above seen and the ship is not already targeting a missile.
                        if (_targetStatus > TargetStatusEnum.seen && TargetType != TargetInfo.TargetEnum.missile)
                            NewShipTarget(comm.Sender, TargetInfo.TargetEnum.missile, TargetStatusEnum.inrange);
                        break;
                }
            }
            CYEvent.Recycle(comm);
        }
    }

    /// <summary>
    /// Order matters: decoy is checked first, with Unity's CompareTag, then player, bug and
    /// missile. An object tagged both player and missile counts as player. Anything else counts as
    /// enemy.
    /// </summary>
    private TargetInfo.TargetEnum GetTargetType(GameObject obj)
    {
        if (obj.CompareTag(_DecoyTag))
            return TargetInfo.TargetEnum.decoy;

        if (CYTagsManager.CheckTag(obj, _PlayerTag))
            return TargetInfo.TargetEnum.player;

        if (CYTagsManager.CheckTag(obj, _BugTag))
            return TargetInfo.TargetEnum.bug;

        if (CYTagsManager.CheckTag(obj, _MissileTag))
            return TargetInfo.TargetEnum.missile;

        else return TargetInfo.TargetEnum.enemy;
    }

    /// <summary>
    /// A sight reference entry to the Sensor List.
    /// </summary>
    /// <param name="sr">The object to add.</param>
    private void AddSensorEntry(SightReference sr)
    {
        // Only an AWARE visibility state gives an aware entry. CURIOUS sightings are added as
        // unaware.
        AddSensorEntry(sr.refType, sr.gameObject, sr.visibilityState == VisibilityStates.AWARE, sr.lastSeenLocation, sr.lastKnownVelocity);
    }

    /// <summary>
    /// A sensor event entry to the Sensor List.
    /// </summary>
    /// <param name="type">The Sensor Event type.</param>
    /// <param name="obj">The object to add.</param>
    /// <param name="aware">Whether we were already aware of it.</param>
    /// <param name="location">The location of the object.</param>
    /// <param name="velocity">The velocity of the object.</param>
    private void AddSensorEntry(ReferenceTypeEnum type, GameObject obj, bool aware, Vector3 location, Vector3 velocity)
    {
        // Past the curiosity limit every entry is forced to aware. For example, with CuriousLimit
        // 3 and _curiousCount 4, aware becomes true.
        if (_curiousCount > CuriousLimit)
            aware = true;

        RaycastHit hit;
        // One ray is cast down from 200 units above the location and reaches exactly to it. If it
        // hits, a second ray from the ship toward the location may hit first, and its hit point
        // then replaces the location.
        Vector3 startPoint = location + new Vector3(0f, 200f, 0f);
        if (Physics.Raycast(startPoint, (location - startPoint), 200f, CYTagsManager.LOSSimpleMask.value)
            && Physics.Raycast(MyPosition, (location - MyPosition), out hit, MyTransform.Distance(location), CYTagsManager.LOSSimpleMask.value))
            location = hit.point;

        // The velocity is shortened to the distance to the first obstacle along it. For example,
        // (0,0,10) with a wall 4 units ahead becomes (0,0,4).
        if (Physics.Raycast(location, velocity, out hit, velocity.magnitude, CYTagsManager.LOSSimpleMask.value))
            velocity = velocity.normalized * (hit.point - location).magnitude;

        // Each object has at most one entry, and new data is merged into it.
        var sensor = _sensorList.Find(s => s.Obj == obj);
        if (sensor == null)
        {
            _sensorList.Add(SensorEntry.NewSensorEntry(type, obj, aware, location, velocity));
        }
        else
        {
            // A lower reference type replaces the entry's data. With the same type, only a
            // location closer to the object's current position replaces the old one.
            if (type < sensor.Type)
            {
                sensor.Type = type;
                sensor.Obj = obj;
                sensor.Location = location;
                sensor.Velocity = velocity;
            }
            else if (type == sensor.Type
                && obj == sensor.Obj
                && location.Distance(obj.transform) < sensor.Location.Distance(obj.transform))
            {
                sensor.Location = location;
                sensor.Velocity = velocity;
            }

            // Awareness only goes from false to true and is never cleared here.
            if (!sensor.Aware & aware)
                sensor.Aware = aware;
        }

        // Any aware entry removes all unaware entries from the list.
        if (aware)
        {
            SensorEntry.Recycle(_sensorList, s => !s.Aware);
        }
    }

    /// <summary>
    /// Evaluate my current LOS status.
    /// </summary>
    private void CheckTargetStatus()
    {
        // A missile target only gets LOS checks. Losing simple LOS drops the record, and the
        // method returns before any of the shared-status logic below.
        if (HaveTargetRecord && TargetType == TargetInfo.TargetEnum.missile)
        {
            if (LOS.HasLOSSimple(Target, ViewRange))
            {
                TargetStatus = LOS.HasLOSForcePathing(Target, ViewRange) ? TargetStatusEnum.clear : TargetStatusEnum.los;
            }
            else
            {
                TargetRecord = null;
            }
            return;
        }

        // With several squad targets, the nearest one with health above zero is picked again each
        // _targetSelectInterval. Example: distances 50 (dead), 30 and 40 give index 1. If all are
        // dead, index stays 0.
        if (Squad.NumberOfTargets > 1 && CYTimer.Done(_targetSelectTimer))
        {
            CYTimer.Set(ref _targetSelectTimer, _targetSelectInterval);
            int index = 0;
            float bestDist = float.MaxValue, dist;
            for (int i = 0; i < Squad.NumberOfTargets; i++)
            {
                if (CY.TargetHealthPercentage(Squad.TargetRecord.Targets[i], Squad.TargetRecord.Entities[i]) <= 0)
                    continue;

                dist = MyPosition.Distance(Squad.TargetRecord.Targets[i].position);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    index = i;
                }
            }

            if (!HaveTargetRecord)
            {
                LocalTargetRecord = TargetInfo.NewTargetInfo(Squad.TargetRecord.Targets[index], Squad.TargetRecord.Type, TargetStatusEnum.none);
            }
            else
            {
                LocalTargetRecord.Targets[0] = Squad.TargetRecord.Targets[index];
            }
            // Entities are copied only when the squad's entity list has at least as many items as
            // its target list, so index stays valid for both.
            if (Squad.TargetRecord.Entities != null && Squad.TargetRecord.Entities.Count >= Squad.TargetRecord.Targets.Count)
            {
                if (LocalTargetRecord.Entities == null)
                    LocalTargetRecord.Entities = new List<object>(1);

                if (LocalTargetRecord.Entities.Count == 0)
                    LocalTargetRecord.Entities.Add(Squad.TargetRecord.Entities[index]);
                else
                    LocalTargetRecord.Entities[0] = Squad.TargetRecord.Entities[index];

            }
            LocalTargetRecord.Status = TargetStatusEnum.clear;
        }

        // A shared or missing local record takes its status from the squad in three ordered rules.
        // Perfect drops to inrange while the squad is below destroyed. Lower statuses rise to
        // inrange when the squad is at inrange or above. Below known, the squad's higher value is
        // adopted if it is no more than known.
        if (_localTargetIsShared || !HaveTargetRecord)
        {
            if (TargetStatus == TargetStatusEnum.perfect && Squad.TargetStatus < TargetStatusEnum.destroyed)
            {
                TargetStatus = TargetStatusEnum.inrange;
            }
            else if (TargetStatus < TargetStatusEnum.inrange && Squad.TargetStatus >= TargetStatusEnum.inrange)
            {
                TargetStatus = TargetStatusEnum.inrange;
            }
            else if (TargetStatus < TargetStatusEnum.known && Squad.TargetStatus <= TargetStatusEnum.known && Squad.TargetStatus > TargetStatus)
            {
                TargetStatus = Squad.TargetStatus;
            }
        }

        // A grabbed ship always treats its target as clear.
        if (_grabbed)
        {
            TargetStatus = TargetStatusEnum.clear;
        }
        else if (TargetStatus == TargetStatusEnum.inrange
            || TargetStatus == TargetStatusEnum.seen 
            || TargetStatus == TargetStatusEnum.known 
            || TargetStatus == TargetStatusEnum.unsure
            || TargetStatus == TargetStatusEnum.intel
            || TargetStatus == TargetStatusEnum.perfect)
        {
            // Background squads skip raycasts: being within ViewRange is enough for clear.
            if (Squad.Background)
            {
                if (MyPosition.Distance(Target) < ViewRange)
                {
                    TargetStatus = TargetStatusEnum.clear;
                    Squad.CopyTargetInfo(Target.position, CY.GetVelocity(Target, null), Time.time);
                }
            }
            else if (Squad.SquadIsReporting)
            {
            }
            else if (LOS.HasLOSSimple(Target, ViewRange))
            {
                // For a player target, regaining sight has to wait for _recoverLOSTimer. That
                // timer is restarted on every update without LOS, so the interval counts from the
                // last such update.
                if (TargetType != TargetInfo.TargetEnum.player || CYTimer.Done(_recoverLOSTimer))
                {
                    TargetStatus = LOS.HasLOSForcePathing(Target, ViewRange)
                        ? TargetStatusEnum.clear
                        : TargetStatusEnum.los;

                    Squad.CopyTargetInfo(Target.position, CY.GetVelocity(Target, null), Time.time);
                }
            }
            else if (TargetStatus != TargetStatusEnum.perfect)
            {
                CYTimer.Set(ref _recoverLOSTimer, RecoverLOSInterval);
            }
        }
        else if (TargetStatus == TargetStatusEnum.clear 
            || TargetStatus == TargetStatusEnum.los)
        {
            // While the target is clear or visible, the ship's position is stored on each update
            // as the last place it saw the target.
            _myPositionLastSeen = MyPosition;
            if (Target == null)
            {
                TargetStatus = TargetStatusEnum.seen;
            }
            else if (Squad.Background)
            {
                if (MyTransform.Distance(Target) > ViewRange)
                    TargetStatus = TargetStatusEnum.inrange;
            }
            else if (!LOS.HasLOSSimple(Target, ViewRange))
            {
                TargetStatus = TargetStatusEnum.inrange;
            }
            else if (TargetStatus == TargetStatusEnum.clear)
            {
                if (!LOS.HasLOSForcePathing(Target, ViewRange))
                    TargetStatus = TargetStatusEnum.los;
            }
            else if (TargetStatus == TargetStatusEnum.los)
            {
                if (LOS.HasLOSForcePathing(Target, ViewRange))
                    TargetStatus = TargetStatusEnum.clear;
            }
        }

        // Any status above seen makes the squad leave its cover point and resets the sensors.
        if (TargetStatus > TargetStatusEnum.seen)
        {
            Squad.LeaveCoverPoint();
            ResetSensors(false);
        }
    }

    #endregion

    /// <summary>
    /// Handle Protect logic.
    /// </summary>
    private void CheckProtectStatus()
    {
        // Does nothing without a Protect order.
        if (Protect == null)
            return;

        // The order ends when the subject is gone, when the target is gone with
        // StopTargetDestroyed set, or when target LOS is lost with StopNoTargetLOS set.
        if (Protect.Subject == null
            || (Protect.StopTargetDestroyed && Target == null)
            || (Protect.StopNoTargetLOS && _targetStatus < TargetStatusEnum.los))
        {
            Protect = null;
            return;
        }

        // Background squads track the subject without LOS. Others need simple LOS within
        // ViewRange. Without it, the order is dropped if StopNoSubjectLOS is set, and otherwise
        // the last position is kept unchanged.
        if (Squad.Background)
        {
            Protect.LastSubjectPosition = Protect.Subject.position;
        }
        else if (LOS.HasLOSSimple(Protect.Subject.position, ViewRange))
        {
            Protect.LastSubjectPosition = Protect.Subject.position;
        }
        else if (Protect.StopNoSubjectLOS)
        {
            Protect = null;
        }
    }
}
