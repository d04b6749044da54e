/*
 * The combat part of ShipAIBase decides how a ship reports a target, picks tactics, shoots, idles
 * and dodges. Report is the handler for the report action. On its first call it sets up the mover,
 * then waits out blocking threats and finds a squad to report to. It flies there and calls
 * DoReport, which hands over the target record and merges this squad into the receiver; TryReport
 * meanwhile scans nearby friendly ships on a timer to report or absorb early. PickTactics chooses
 * a tactic row through CheckTacticalCondition, TryToShoot and FireWeapon aim and fire, and
 * CheckForDodge with GetDodgeDirection choose and orient dodges from dodge tables and dice. These
 * methods share fields such as _localThreats, _tacticalIndex, _brakeSpeed, _realFiringAngle and
 * several CYTimer timers, so they rely on being called over and over.
 */
using System;
using UnityEngine;

public partial class ShipAIBase : MonoBehaviour {
    private void Report() {
        // reset moving towards field on first frame
        if (_previousAction != ActionEnum.report) {
            // First-call setup runs only when the previous action was not report: slow rotation, a
            // wait-move that keeps away from Target, and brakes drawn between 0.25 and 0.5 (1 for
            // simple AI).
            MOVER.RotateSpeed = 1.0f;
            MOVER.WaitingMoveMode = CYMover.WaitMovesEnum.away;
            MOVER.WaitingMoveObject = Target;
            SetBrakeSpeed(0.25f, 0.5f);
            SkipFrames = false;
            _useBoost = true;
            // if leader and a 'ReportTo' is set, then report to it
            if (LeaderIsMe && Squad.ReportTo != null) Squad.ReportingTo = Squad.ReportTo;
        }

        // if there is a threat to report on, wait until clear
        if (WaitForThreat()) { JustWait(); return; }
        else _waitingForThreat = false;

        // if not reporting to anyone
        if (Squad.ReportingTo == null) {
            // if not a commander then keep @Distance
            if (!LeaderIsMe) { KeepDistance(CombatRange, 0.25f); return; }
            // if a commander then try to find a recruiting squad
            Squad.ReportingTo = CY.GetReportTarget();     // set the ReportingTo reference
            // if no recruiter
            if (Squad.ReportingTo == null) {
                // A commander with no recruiter ends reporting, marks the target as found and
                // clears ship actions, so the squad drops out of the report action.
                Squad.CancelReporting();
                Squad.SetTargetStatus(TargetStatusEnum.found);
                Squad.SetShipActions(ActionEnum.none);
                return;
            }
        }

        // TryReport runs on every call but throttles itself with its own timer, and it may hand
        // over the report to a nearby squad before ReportingTo is reached.
        TryReport();

        // CheckBoost turns _useBoost off for good once boost is unavailable, so the boost attempt
        // below stops for the rest of this report.
        CheckBoost();
        MOVER.MoveToReport(Squad.ReportingTo, ChaseSpeed, _brakeSpeed);
        if (MOVER.TargetReached) {
            // Clearing ReportingTo when the object has no ShipAIBase or no squad makes the next
            // call either keep distance (non-leader) or look for a new recruiter (leader).
            ShipAIBase SHIP = Squad.ReportingTo.GetComponent<ShipAIBase>();
            if (SHIP == null) { Squad.ReportingTo = null; return; }
            // check that the commander being reported to still has a squad
            if (SHIP.Squad == null) { Squad.ReportingTo = null; return; }
            DoReport(SHIP.Squad);
        }
        else {
            if (_useBoost) MOVER.TryBoost(BoostSpaceLong, true);
            // Only while still travelling does the ship shoot asteroids straight ahead that block
            // its way.
            ClearAsteroids();
        }
    }

    /// <summary>
    /// Undoes the wait-move settings from the first report call and clears waypoint-search state
    /// and the report target; _useBoost and _brakeSpeed are left as they are.
    /// </summary>
    private void ReportReset() {
        MOVER.WaitingMoveMode = CYMover.WaitMovesEnum.none;
        MOVER.WaitingMoveObject = null;
        _waitingForThreat = false;
        Destination = Vector3.zero;
        LookingForWP = false;
        _findWPError = false;
        SkipFrames = false;
        Squad.ReportingTo = null;
    }

    private void TryReport() {
        // simple AI doesn't recruit
        if ((_simpleAI && _AIFrameSimple != CYSimpleAI.FrameCounterSimple) || CYTimer.Running(_recruitTimer)) return;
        CYTimer.Set(ref _recruitTimer, _recruitInterval);

        // Candidates are all colliders on the mask within CommRange, each resolved to its root
        // transform and then to its ShipAIBase.
        Collider[] FOUND = Physics.OverlapSphere(MyPosition, CommRange, (int)CYTagsManager.EnemiesMask);
        for (int n = 0; n < FOUND.Length; n++) {
            Transform SUSPECT = CY.GetRootTransform(FOUND[n].transform);
            ShipAIBase SHIP = CY.GetShipAI(SUSPECT);
            // Objects on the mask without ShipAIBase are skipped, with a warning only when tracing
            // or console warnings are enabled.
            if (SHIP == null) {
                if (CYTraceManager.Warnings) {
                    string ss = string.Format("CYScoutAI.TryReport: Enemy Layer object {0} has no ShipAIBase component", SUSPECT.name);
                    if (CYTraceManager.Tracing) CYTraceManager.WarningLine(gameObject, ss);
                    if (CYTraceManager.WarningsInConsole) UnityEngine.Debug.LogWarning(CYTraceManager.FormatConsoleMessage(gameObject, ss));
                }
                continue;
            }

            // don't report to self
            if (SHIP == this) continue;

            // A ship whose squad is null is warned about and skipped.
            if (SHIP.Squad == null && CYTraceManager.Warnings) {
                string ss = "CYScoutAI.TryReport: Ship has no squad";
                if (CYTraceManager.Tracing) CYTraceManager.WarningLine(gameObject, ss);
                if (CYTraceManager.WarningsInConsole) UnityEngine.Debug.LogWarning(CYTraceManager.FormatConsoleMessage(gameObject, ss));
            }
            // A ship without a squad is always skipped; the check above only decides whether a
            // warning is logged.
            if (SHIP.Squad == null) continue;

            // don't report to self
            if (SHIP.Squad == Squad || Squad.ReportingFor(SHIP.Squad)) continue;

            // check other's faction
            if (CY.GetFaction(SUSPECT) != Faction) continue;

            // /////// interactions by case //////////

            // skip if the other squad is on a different target
            if (SHIP.Squad.Target != null && SHIP.Squad.Target != Target) continue;

            // @Simple AI ships don't absorb squads
            if (_simpleAIRequested && SHIP.SimpleAIRequested && !CYShipData.SpreadAlertOffscreen) continue;

            // check if his squad won't report before absorbing
            if (SHIP.Squad.OnlyShipsThatReport) {
                if (SHIP.Squad.Target == null) {
                    // The recruit comm and its acknowledgement are sent only when this ship has
                    // not requested simple AI; the absorb happens either way.
                    if (!_simpleAIRequested) {
                        // if this is a combat commander and the other is a scout with no target then this
                        // commander should recruit the scout, so send a comm alerting
                        Squad.AlertCommEvent("Recruit", SHIP.Squad);
                        SHIP.Squad.AlertCommReply("AcknowledgeRecruit", Squad);
                    }
                    Squad.AbsorbSquad(SHIP.Squad);
                }
            }
            else DoReport(SHIP.Squad);
        }
    }

    /// <summary>
    /// A null or empty receiving squad means backup is gone. In that case the report target is
    /// cleared and BackupIsGone is sent with the target object, or null when there is no target.
    /// </summary>
    private void DoReport(CYSoldierSquad S) {
        if (S == null || S.TotalCount == 0) {
            Squad.ReportingTo = null;
            SendCommEvent("BackupIsGone", Target == null ? null : Target.gameObject);
            return;
        }
        // The target record goes over first, then this squad's reporting state, status,
        // destinations and actions are reset, and only after that is the squad absorbed by S.
        S.ReceiveTargetReport(TargetRecord, Squad);
        Squad.CancelReporting();
        Squad.SetTargetStatus(TargetStatusEnum.found);
        Squad.SetDestinations(LastTargetPosition, true);
        Squad.SetShipActions(ActionEnum.none);
        S.AbsorbSquad(Squad);
        if (CYTraceManager.TraceAction(CYTraceManager.ActionsEnum.report, gameObject)) {
            CYTraceManager.TraceLine(gameObject, "REPORTED");
        }
    }

    /// <summary>
    /// Returns false when either squad is missing, rather than passing a null on to the squad
    /// check.
    /// </summary>
    public bool ReportingFor(CYSoldierSquad s) {
        return s != null && Squad != null && Squad.ReportingFor(s);
    }

    /// <summary>
    /// The request timer throttles checks: once it has run out it is restarted even when no
    /// disengage follows. Example: DisengageHealth 30, health 25, shields down and 3 ships with Min
    /// 2 and Max 4 trigger a request. The ship only disengages if the squad accepts that request;
    /// otherwise it waits for the next interval.
    /// </summary>
    private bool CheckDisengage() {
        if (!CYTimer.Done(_disengageRequestTimer)) return false;
        CYTimer.Set(ref _disengageRequestTimer, _disengageRequestInterval);
        // disengage when told, or
        if (DisengageTriggered || 
            // when shields are down, numbers resonable, health low and not disengaged
            (DisengageWhenDown &&
              !Disengaged && CY.NoShields && CY.HealthPercentage < DisengageHealth && Squad.TotalCount >= MinToDisengage && Squad.TotalCount <= MaxToDisengage)) {
            if (Squad.RequestDisengage(this)) {
                Disengaged = true;
                Squad.Disengage(this);
                return true;
            }
        }
        return false;
    }

    private bool CheckReengage() {
        // Reengaging is automatic only when no disengage has been forced and the shields are full
        // again.
        if (!DisengageTriggered && Disengaged && CY.FullShields) {
            DoReengage();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears the flag, tells the squad and sends a Reengage comm; it is internal so code outside
    /// this method can force a reengage.
    /// </summary>
    internal void DoReengage() {
        Disengaged = false;
        Squad.Reengage(this);
        SendCommEvent("Reengage");
    }

    /// <summary>
    /// Rows in TacticalTypes, TacticalConditions1/2 and TacticalTriggerValues1/2 run in parallel,
    /// and a length mismatch logs an error and keeps the current tactic. A single row leaves
    /// nothing to choose. While the tactics timer runs, the current tactic is held.
    /// </summary>
    private void PickTactics() {
        int N = TacticalTypes.Length;
        int I;
        if (N == 1) return;
        if (CYTimer.Running(_tacticsTimer)) return;
        if (TacticalConditions1.Length != N) {
            string s = "ShipAIBase.PickTactics: TacticalConditions1 is a different length than TacticalTypes";
            Debug.LogError(CYTraceManager.FormatConsoleMessage(gameObject, s));
            return;
        }
        if (TacticalTriggerValues1.Length != N) {
            string s = "ShipAIBase.PickTactics: TacticalTriggerValues1 is a different length than TacticalTypes";
            Debug.LogError(CYTraceManager.FormatConsoleMessage(gameObject, s));
            return;
        }
        if (TacticalConditions2 != null) {
            if (TacticalConditions2.Length != N) {
                string s = "ShipAIBase.PickTactics: TacticalConditions2 is a different length than TacticalTypes";
                Debug.LogError(CYTraceManager.FormatConsoleMessage(gameObject, s));
                return;
            }
            if (TacticalTriggerValues2 == null || TacticalTriggerValues2.Length != N) {
                string s = "ShipAIBase.PickTactics: TacticalTriggerValues2 is a different length than TacticalTypes";
                Debug.LogError(CYTraceManager.FormatConsoleMessage(gameObject, s));
                return;
            }
        }
        I = -1;
        for (int n = 0; n < N; n++) {
            if (!CheckTacticalCondition(TacticalConditions1[n], TacticalTriggerValues1[n])) continue;
            if (TacticalConditions2 == null || CheckTacticalCondition(TacticalConditions2[n], TacticalTriggerValues2[n])) {
                I = n;
                break;
            }
        }
        // Switching only on a real change keeps positional state and the tactics timer from being
        // reset each time the same row wins again.
        if (I >= 0 && I != _tacticalIndex) {
            // reset behaviors
            _outOfPosition = false;
            _radialPosition = Vector3.zero;
            _bridgingPosition = Vector3.zero;
            _coverPosition = Vector3.zero;
            // if moving away from barracudas, reset their spacing
            if (CurrentTacticalType == ShipTypeEnum.barracuda && TacticalTypes[I] != ShipTypeEnum.barracuda && TacticalTypes[I] != ShipTypeEnum.barracuda) {
                Squad.ResetBarracudaPositions(Rank);
            }
            // Entering barracuda sets _startBarracuda; leaving it resets the squad's barracuda
            // spacing for this rank.
            if (TacticalTypes[I] == ShipTypeEnum.barracuda) { _startBarracuda = true; }
            // set next tactic
            _tacticalIndex = I;
            // The new tactic is held for at least TacticalMinTimes of its row, and the mover's
            // SHIPDATA is set to CurrentProfile after the index changes.
            CYTimer.Set(ref _tacticsTimer, TacticalMinTimes[_tacticalIndex]);
            MOVER.SHIPDATA = CurrentProfile;
        }
    }

    /// <summary>
    /// Each LT or GT case compares one ship or squad figure with value, and None always passes.
    /// </summary>
    private bool CheckTacticalCondition(TacticsEnum condition, float value) {
        int I;
        switch (condition) {
        case TacticsEnum.None:
            return true;
        case TacticsEnum.DistanceLT:
            return (Distance < value);
        case TacticsEnum.DistanceGT:
            return (Distance > value);
        case TacticsEnum.NumbersLT:
            return (Squad.TotalCount < value);
        case TacticsEnum.NumbersGT:
            return (Squad.TotalCount >= value);
        case TacticsEnum.NumbersInRankLT:
            return (Squad.GetShipCount(Rank) < value);
        case TacticsEnum.NumbersInRankGT:
            return (Squad.GetShipCount(Rank) > value);
        case TacticsEnum.PointsLT:
            return (Squad.Points < value);
        case TacticsEnum.PointsGT:
            return (Squad.Points > value);
        case TacticsEnum.HealthLT:
            return (CY.HealthPercentage < value);
        case TacticsEnum.HealthGT:
            return (CY.HealthPercentage > value);
        case TacticsEnum.HealthLTandNoShields:
            // With shields down, a value of 0 passes at any health. Example: value 40 passes at 35
            // percent health only while CY.NoShields holds.
            return (CY.NoShields && (value == 0 || CY.HealthPercentage < value));
        case TacticsEnum.HealthGTandNoShields:
            return (CY.NoShields && (value == 0 || CY.HealthPercentage > value));
        case TacticsEnum.SquadHealthLT:
            return (Squad.HealthPercentage < value);
        case TacticsEnum.SquadHealthGT:
            return (Squad.HealthPercentage > value);
        case TacticsEnum.Covering:
            return Squad.ShipsAreDisengaged;
        case TacticsEnum.CoveringLT:
            return Squad.ShipsAreDisengaged && Squad.TotalCount < value;
        case TacticsEnum.CoveringGT:
            return Squad.ShipsAreDisengaged && Squad.TotalCount > value;
        case TacticsEnum.Standoff:
            // _doStandoff is cleared on each evaluation and set again only when this case returns
            // true.
            _doStandoff = false;
            if (value == 0) return false;
            I = 0;
            // Counts ships in squad indices below GetShipStart(Rank) that have LowerRanksStandoff
            // set and are within CombatRange of Target. Example: with value 2, the second such
            // ship found makes this return true.
            for (int a = Squad.GetShipStart(Rank), n = 0; n < a; n++) {
                if (!Squad.Ship(n).LowerRanksStandoff) continue;
                if (Squad.Ship(n).MyTransform.Distance(Target) < CombatRange) I++;
                if (I >= value) { _doStandoff = true; return true; }
            }
            break;
        }
        return false;
    }

    /// <summary>
    /// Raises a smaller angle to 30 when Distance is under 10, or to 20 under 15; in every other
    /// case _realFiringAngle becomes FiringAngle.
    /// </summary>
    private void SetFiringAngle() {
        if (Distance < 10 && _realFiringAngle < 30) {
            _realFiringAngle = 30;
            return;
        }
        if (Distance < 15 && _realFiringAngle < 20) {
            _realFiringAngle = 20;
            return;
        }
        _realFiringAngle = FiringAngle;
    }

    private Vector3 GetDefendPosition() {
        Vector3 POS = Vector3.zero, DELTA, RP;
        // With no offset the ship guards the subject's last position. Otherwise the offset turns
        // with the signed angle from world forward to the subject-to-target direction, so it keeps
        // facing the target.
        if (Protect.Offset == Vector3.zero) { POS = Protect.LastSubjectPosition; }
        else {
            // if offset defined get direction of target and rotate offset for protect position
            float A = Vector3.forward.SignedAngle(Target.position - Protect.LastSubjectPosition);
            POS = Protect.LastSubjectPosition + Protect.Offset.Rotate(A);
        }
        // get direction and distance of target from POS
        DELTA = LastTargetPosition - POS;
        RP = Vector3.zero;
        // Inside Range, or with RangeFrom none, the ship moves to the midpoint. Example: POS at 0
        // and target at 10 on one axis with Range 20 give 5.
        if (DELTA.magnitude < Protect.Range || Protect.RangeFrom == ProtectAssignment.RangeFromEnum.none) {
            // if target is within range of POS then go halfway there
            DELTA *= 0.5f;
            RP = POS + DELTA;
        }
        else if (Protect.RangeFrom == ProtectAssignment.RangeFromEnum.subject) {
            DELTA = DELTA.normalized * Protect.Range;
            RP = POS + DELTA;
        }
        else if (Protect.RangeFrom == ProtectAssignment.RangeFromEnum.target) {
            DELTA = DELTA.normalized * -Protect.Range;
            RP = Target.position + DELTA;
        }
        // If that point lies in an obstacle, it is moved onto the line from this ship, 4 short of
        // the free space found. Example: 10 free gives a point 6 from the ship.
        if (LOS.CheckObstacleCollider(RP) != null) {
            // if target position is on an obstacle, then pull the defended position closer to me
            DELTA = RP - MyPosition;
            float D = LOS.CheckSpace(MyPosition, DELTA, DELTA.magnitude, 0);
            RP = MyPosition + (DELTA.normalized * (D - 4));
        }

        return RP;
    }

    /// <summary>
    /// Returns true only when a shot is fired. Background squads aim at the current position and
    /// skip the line-of-sight test.
    /// </summary>
    private bool TryToShoot(int weapon, bool rotate = true, bool draw = false) {
        // skip if not visible, suppressed, out of range or inside a threat
        if (!CY.IsVisible || SuppressingManeuver(weapon) || Distance > AttackRange || InsideThreat()) return false;
        _predictedPosition = Squad.Background ? Target.position : MOVER.PredictForShooting(Target, Entity);
        Vector3 V3 = _predictedPosition - MyPosition;
        if (Squad.Background || LOS.HasLOSAttack(Target, ViewRange)) {
            if (rotate && !WeaponSwivels) {
                if (AttacksBroadside) MOVER.LookAtPosition(_predictedPosition, _targetSide);
                else MOVER.LookAtPosition(_predictedPosition, CYMover.DirectionEnum.Forward);
            }
            // for broadsides, use the main guns that hit a 90' arc to the side
            float inAngle = 0;
            // The aim error is measured from the facing given by _targetSide and compared with
            // _realFiringAngle, which SetFiringAngle maintains.
            switch (_targetSide) {
            case CYMover.DirectionEnum.Forward:
                inAngle = MyTransform.Angle(V3);
                break;
            case CYMover.DirectionEnum.Right:
                inAngle = MyRight.Angle(V3);
                break;
            case CYMover.DirectionEnum.Left:
                inAngle = (-MyRight).Angle(V3);
                break;
            }
            if (inAngle < _realFiringAngle) {
                FireWeapon(weapon, V3, draw);
                return true;
            }
        }
        else {
            // Without line of sight it still fires when the blocking obstacle belongs to another
            // faction; a negative result means none was found.
            int F = LOS.ObstacleFaction(Target);
            if (F >= 0 && F != Faction) {
                FireWeapon(weapon, V3, draw);
                return true;
            }
            // if not already cleared and trying to shoot with primaries, see if can send a comm
            if (ClearForWeapon && weapon == 0 && EncounterRoster.SetClearPath(this, Target)) {
                SendCommEvent("ClearForShot", Target.gameObject);
            }
        }
        return false;
    }

    private void FireWeapon(int weapon, Vector3 direction, bool draw) {
        // Broadside ships ignore the weapon index and the draw flag: they fire weapon 2 to the
        // right or 3 to the left and always draw the shot.
        if (AttacksBroadside) {
            CY.FireWeapon(_targetSide == CYMover.DirectionEnum.Right ? 2 : 3, direction);
            DrawShot(_targetSide == CYMover.DirectionEnum.Right ? MyRight : -MyRight);
        }
        else {
            CY.FireWeapon(weapon, direction);
            if (draw) DrawShot(direction);
        }
    }
    private void DrawShot(Vector3 direction) {
        if (CYTimer.Done(_shotTimer)) {
            _drawShot = !_drawShot;
            if (_drawShot) CYTimer.Set(ref _shotTimer, 1);
            else CYTimer.Set(ref _shotTimer, 2);
        }
        if (_drawShot) {
            Vector3 fullShot = direction.normalized * Distance;
            Debug.DrawLine(MyPosition, MyPosition + fullShot, Color.white);
            Debug.DrawLine(MyPosition + (MyRight * 0.1f), MyPosition + fullShot + (MyRight * 0.1f), Color.white);
            Debug.DrawLine(MyPosition + (MyRight * -0.1f), MyPosition + fullShot + (MyRight * -0.1f), Color.white);
        }
    }

    private void TryMissiles(Vector3 direction) {
        // Missiles fire only when the target status is clear or los, the target is beyond
        // MissileRange, missiles are available and weapon 1 is not suppressed.
        if (_targetStatus == TargetStatusEnum.clear || _targetStatus == TargetStatusEnum.los) {
            if (Distance > MissileRange && CY.Missiles && !SuppressingManeuver(1)) {
                CY.FireMissiles(direction);
            }
        }
    }

    private void ClearAsteroids() {
        if (Squad.Background || ShootAsteroidsRange <= 0 || _simpleAI) return;  // skip asteroid shooting on simple AI
        RaycastHit HIT;
        // One forward ray up to ShootAsteroidsRange; the primary weapon fires only when the first
        // hit carries the asteroid tag.
        if (Physics.Raycast(MyPosition, MyForward, out HIT, ShootAsteroidsRange, CYTagsManager.ShootAsteroidsMask.value)) {
            if (CYTagsManager.CheckTag(HIT.collider.gameObject, _AsteroidTag)) { CY.FirePrimaryWeapon(MyForward); }
        }
    }

    private void MoveAsSquad(Vector3 destination, float speed, bool coast = false, CYSoldierSquad.FormationEnum formation = CYSoldierSquad.FormationEnum.none) {
        float ADJUST = 0;
        float STRAFE = 0;
        // Simple AI skips the formation check, so it moves at the given speed and never strafes.
        // Otherwise the adjustment is added and then clamped. Example: 0.9 plus 0.2 gives 1.
        if (!_simpleAI) {
            // adjust speed and strafing if in a matching formation
            Squad.CheckForMoveAdjust(this, out ADJUST, out STRAFE, formation);
            speed = Mathf.Clamp01(speed + ADJUST);
        }
        MOVER.MoveTo(destination, speed, _brakeSpeed, coast);

        // if not at target and holding formation spot, then strafe at the the adjustment value
        if (!_simpleAI && !MOVER.TargetReached && STRAFE != 0) {
            MOVER.Strafe(STRAFE);
        }
    }

    /// <summary>
    /// Unlike MoveAsSquad, this always uses snake adjustments, even for simple AI, passes true to
    /// the squad check and strafes even after arrival.
    /// </summary>
    private void MoveAsSnake(Vector3 destination, float speed) {
        float ADJUST = 0, STRAFE = 0;
        // adjust speed and strafing if in a matching formation
        Squad.CheckForMoveAdjust(this, out ADJUST, out STRAFE, CYSoldierSquad.FormationEnum.snake, true);
        speed = Mathf.Clamp01(speed + ADJUST);
        MOVER.MoveTo(destination, speed, _brakeSpeed);
        if (STRAFE != 0) {
            MOVER.Strafe(STRAFE);
        }
    }

    internal void IdleBehavior(bool stable, bool rotateOnly) {
        if (_simpleAI) return;
        // Each cycle draws an interval between half and all of IdleInterval, stops the ship and
        // picks a facing. The facing leans left or right: from OriginalFacing by 0.4 when stable,
        // or from the last facing by 0.7 otherwise. Rotate speed is 0.1 on one roll in six, else
        // 0.05.
        if (CYTimer.Done(_idleTimer)) {
            CYTimer.Set(ref _idleTimer, CYDice.NextFloat(IdleInterval * 0.5f, IdleInterval));
            MOVER.StopMoving(_brakeSpeed);
            _nextFacing = Vector3.Lerp(stable ? OriginalFacing : _nextFacing, CYDice.Next(2) == 0 ? MyRight : -MyRight, stable ? 0.4f : 0.7f);
            MOVER.RotateSpeed = (CYDice.Next(6) == 0 ? 0.1f : 0.05f);
            if (!rotateOnly) {
                // A roll of 0 cancels any drift, 1–2 means forward, 3 backward, 4–5 right and 6–7
                // left. Each move is taken only if there is room for twice the ship's extent on
                // that axis.
                switch (CYDice.Next(8)) {
                case 0: LOS.ClearAvailableSpace(); _doMove = false; break;
                case 1:
                case 2:
                    // direction is forward
                    if (LOS.HaveSpaceDetail(MyPosition, MyForward, 2 * CINFO.ExtentZ)) {
                        _nextMove = CYMover.DirectionEnum.Forward;
                        _doMove = true;
                    }
                    break;
                case 3:
                    // direction is backward
                    if (LOS.HaveSpaceDetail(MyPosition, -MyForward, 2 * CINFO.ExtentZ)) {
                        _nextMove = CYMover.DirectionEnum.Backward;
                        _doMove = true;
                    }
                    break;
                case 4:
                case 5:
                    if (LOS.HaveSpaceDetail(MyPosition, MyRight, 2 * CINFO.ExtentX)) {
                        _nextMove = CYMover.DirectionEnum.Right;
                        _doMove = true;
                    }
                    break;
                case 6:
                case 7:
                    if (LOS.HaveSpaceDetail(MyPosition, -MyRight, 2 * CINFO.ExtentX)) {
                        _nextMove = CYMover.DirectionEnum.Left;
                        _doMove = true;
                    }
                    break;
                }
            }
        }
        else {
            // Within a cycle, the ship drifts while more than 80% of IdleInterval remains, brakes
            // in the middle, and turns during the last 2. Example: IdleInterval 10 with a draw of
            // 10 drifts until 8 remain, while a draw of 7 never drifts.
            if (CYTimer.Remaining(_idleTimer) > 0.8f * IdleInterval) {
                if (!rotateOnly && _doMove) {
                    switch (_nextMove) {
                    case CYMover.DirectionEnum.Forward: MOVER.Thrust(0.07f); break;
                    case CYMover.DirectionEnum.Backward: MOVER.Thrust(-0.07f); break;
                    case CYMover.DirectionEnum.Right: MOVER.Strafe(0.05f); break;
                    case CYMover.DirectionEnum.Left: MOVER.Strafe(-0.05f); break;
                    }
                }
            }
            else if (CYTimer.Remaining(_idleTimer) <= 2) {
                if (rotateOnly) MOVER.StopMoving(_brakeSpeed);
                MOVER.RotateTo(_nextFacing);
            }
            else {
                MOVER.StopMoving(_brakeSpeed);
            }
        }
        if (MOVER.VerticalAvoidance) MOVER.CheckElevation(true);
    }

    private void KeepDistance(float range, float brakes) {
        // Holds a band 4 either side of range (30 gives 26–34). It uses the live target when the
        // status is clear or better and the last known position otherwise.
        if (TargetStatus >= TargetStatusEnum.clear) {
            MOVER.KeepDistance(Target, range - 4, range + 4, 0.5f, brakes);
        }
        else {
            MOVER.KeepDistance(LastTargetPosition, range - 4, range + 4, 0.5f, brakes);
        }
        if (CYTraceManager.TraceAction(CYTraceManager.ActionsEnum.Holding, gameObject)) {
            CYTraceManager.TraceLine(gameObject, "Holding");
        }
    }

    private void SweepSearchLight(float angle, float speed = 1) {
        // Each time the timer runs out, the sweep flips sides. The interval is divided by speed,
        // with non-positive speed counting as 1, so speed 2 halves it. The heading is scaled by
        // speed plus a random amount.
        if (CYTimer.Done(_searchlightTimer)) {
            CYTimer.Set(ref _searchlightTimer, _searchLightInterval / ((speed > 0) ? speed : 1)); // adjust for faster search
            _sweepRight = !_sweepRight;
            _sweepDirection = Vector3.forward.Rotate(_sweepRight ? -angle : angle);
            _sweepDirection = _sweepDirection * (speed + CYDice.NextFloat(0.75f));   // add some randomness to speed
        }
        SENSORS.SetSensorsHeading(_sweepDirection, false);
    }

    private void ResetSearchLight() {
        SENSORS.SetSensorsHeading(Vector3.forward, true);
    }

    private void CheckBoost() {
        if (!CY.BoostAvailable) _useBoost = false;
    }

    internal void SetBrakeSpeed(float min, float max) {
        // Simple AI always brakes at 1; other ships draw a random value between min and max.
        _brakeSpeed = _simpleAI ? 1 : CYDice.NextFloat(min, max);
    }

    internal bool RadialDistanceOkay(float distance) {
        // Hammerhead counts as far enough at RetreatRange and the other listed types at
        // CombatRange; any unlisted type returns false.
        switch (CurrentTacticalType) {
        case ShipTypeEnum.stingray:
            return distance >= CombatRange;
        case ShipTypeEnum.barracuda:
            return distance >= CombatRange;
        case ShipTypeEnum.sniper:
            return distance >= CombatRange;
        case ShipTypeEnum.hammerhead:
            return distance >= RetreatRange;
        case ShipTypeEnum.sentinel:
            return distance >= CombatRange;
        case ShipTypeEnum.vulture:
            return distance >= CombatRange;
        }
        return false;
    }

    internal bool RadialPositionOkay(Vector3 position) {
        // A position counts as matching when, seen from the target, it lies within 12 degrees of
        // this ship.
        return Vector3.Angle(MyPosition - Target.position, position - Target.position) < 12;
    }

    private bool WaitForThreat(bool set = false) {
        for (int n = 0; n < _localThreats.Count; n++) {
            // Destroyed threats are removed in place, and n is stepped back so the element that
            // moves into this slot is not skipped.
            if (_localThreats[n] == null) { _localThreats.RemoveAt(n); n--; continue; }
            if (_localThreats[n].Wait) {
                Transform TRANS = _localThreats[n].transform;
                float MY = TRANS.InverseTransformPoint(MyPosition).x;
                float TARG = Target == null ? TRANS.InverseTransformPoint(Destination).x : TRANS.InverseTransformPoint(Target.position).x;
                // Only Wait threats block. Blocking means this ship and its target (or Destination
                // when there is no target) lie on opposite sides of the threat's local X axis.
                // Example: this ship at x 3 and the target at x -5 block.
                if ((MY > 0 && TARG < 0) || (MY < 0 && TARG > 0)) {
                    if (set) { _blockingThreat = _localThreats[n]; _blockingThreatPos = _blockingThreat.transform.position; }
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Wait and Hurry threats both count; the ship is inside when it is within Buffer of the threat
    /// or its collider crosses the threat's center line. The first such threat is stored in
    /// _insideLocalThreat.
    /// </summary>
    private bool InsideThreat() {
        for (int n = 0; n < _localThreats.Count; n++) {
            if (_localThreats[n] == null) { _localThreats.RemoveAt(n); n--; continue; }
            if (_localThreats[n].Wait || _localThreats[n].Hurry) {
                if (Vector3.Distance(transform.position, _localThreats[n].transform.position) < _localThreats[n].Buffer
                                        || CINFO.VectorIntersects(_localThreats[n].CenterLineOrigin, _localThreats[n].CenterLineDirection)) {
                    _insideLocalThreat = _localThreats[n];
                    return true;
                }
            }
        }
        return false;
    }

    private bool CheckClearPath() {
        // A clear dodge is used only when dodges are configured and the roster reports this ship
        // standing on a clear path; a zero direction means there is no room, so nothing happens.
        if (_clearDodges != null && CurrentClearDodge != null && EncounterRoster.ShipIsOnClearPath(this)) {
            Vector3 DIR = GetDodgeDirection(Target);
            if (DIR != Vector3.zero) {
                StartDodge(CurrentClearDodge, DIR);
                SendCommEvent("Clearing", Target.gameObject);
                return true;
            }
        }
        return false;
    }

    private bool CheckForDodge() {
        // _testDodge bypasses the chance tables and their timer, but it still needs a target, a
        // facing target and room to dodge.
        if (Target == null || (_testDodge == null && (DodgeChances == null || DodgeChances.Count == 0 || DodgeChanceDice.TimerRunning))) {
            // no record, Target or timer
            return false;
        }
        // Dodging only happens when the threat faces this ship within 15 degrees; for a squad
        // target with an attack segment, that threat is the squad's target.
        Transform TARG = Squad.TargetHasAttackSegment ? Squad.Target : Target;
        // skip dodging if the target is not facing me
        if (TARG.Angle(MyPosition - TARG.position) > 15) return false;
        // determine doge direction, which also checks if there is room
        Vector3 DIR = GetDodgeDirection(TARG);
        if (DIR == Vector3.zero) return false;
        // if there is a specific test, then use that and exit
        if (_testDodge != null) {
            if (CheckDodgeRequirements(_testDodge, TARG)) {
                StartDodge(_testDodge, DIR);
                return true;
            }
            else return false;
        }
        // if no available dodge is possible, skip
        bool ALLZERO = true;
        // Dodges whose requirements pass start with weight 1 and all others with 0, so a table row
        // can scale but never revive a dodge that failed.
        for (int i = 0; i < CurrentDodgeList.Count; i++) {
            if (CheckDodgeRequirements(CurrentDodgeList[i], TARG)) {
                CurrentDodgeWeights[i] = 1;
                ALLZERO = false;
            }
            else {
                CurrentDodgeWeights[i] = 0;
            }
        }
        if (ALLZERO) return false;
        // loop through dodge chances table
        object REF = Squad.TargetHasAttackSegment ? (object)Squad.Entity : (object)Entity;
        ShipDodgeChances ROW = null;
        for (int n = 0; n < DodgeChances.Count; n++) {
            if (CheckDodgeCondition(DodgeChances[n], TARG, REF)) {
                ROW = DodgeChances[n];
                break;
            }
        }
        if (ROW == null) return false;
        // roll against the chance
        int I = ShipDodgeChances.GetChanceIndex(Squad.CountForDodge);
        if (!DodgeChanceDice.GetChance(ROW.Chances[I])) return false;
        // use the weights in the row to modify the weights on the ship's dodge record
        for (int i = 0; i < ROW.Weights.Count; i++) {
            CurrentDodgeWeights[i] = CurrentDodgeWeights[i] * ROW.Weights[i][I];
        }
        // roll against the weights to determine the dodge
        int J = (int)DodgeChoiceDice.GetValue(0, ROW.Totals[I]);
        ShipDodgeRecord DODGE = null;
        for (int i = 0; i < CurrentDodgeWeights.Length; i++) {
            J -= CurrentDodgeWeights[i];
            if (J <= 0) {
                DODGE = CurrentDodgeList[i];
                break;
            }
        }
        if (DODGE == null) return false;
        StartDodge(DODGE, DIR);
        SendCommEvent("Dodging", Target.gameObject);
        return true;
    }

    private Vector3 GetDodgeDirection(Transform target) {
        Vector3 DIRECTION = target.position - MyPosition;
        // Background squads skip the space check. Sides whose path would cross a clear path count
        // as having no room, and if neither side has DodgeSpace there is no dodge.
        if (!Squad.Background) {
            LOS.CheckAvailableSpace(CYLineOfSight.CheckSpaceEnum.bar, DodgeSpace * 1.5f, DIRECTION);
            if (LOS.SpaceLeft >= DodgeSpace && EncounterRoster.VectorIntersectsClearPath(MyPosition, LOS.CheckDirectionLeft)) LOS.SpaceLeft = 0;
            if (LOS.SpaceRight >= DodgeSpace && EncounterRoster.VectorIntersectsClearPath(MyPosition, LOS.CheckDirectionRight)) LOS.SpaceRight = 0;
            if (LOS.SpaceLeft < DodgeSpace && LOS.SpaceRight < DodgeSpace) return Vector3.zero;
            // The roomier side wins. On a tie with room on both sides, the choice falls through to
            // the cover, radial and random rules below.
            if (LOS.SpaceRight > LOS.SpaceLeft) return DIRECTION.RotateCW90();
            if (LOS.SpaceLeft > LOS.SpaceRight) return DIRECTION.RotateCCW90();
        }
        // could not dodge, now check cover, then radial, then random
        if (_coverPosition != Vector3.zero) {
            if (MyTransform.InverseTransformPoint(_coverPosition).x > 0) return DIRECTION.RotateCW90();
            return DIRECTION.RotateCCW90();
        }
        else if (_radialPosition != Vector3.zero) {
            if (MyTransform.InverseTransformPoint(_radialPosition).x > 0) return DIRECTION.RotateCW90();
            return DIRECTION.RotateCCW90();
        }
        if (CYDice.Next(2) != 0) return DIRECTION.RotateCW90();
        return DIRECTION.RotateCCW90();
    }
}
