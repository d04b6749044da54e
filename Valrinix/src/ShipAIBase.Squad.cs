/*
 * Decides whether and how a ship dodges, keeps its queue of running maneuvers, resets its AI
 * state, cleans up when it is destroyed, merges or alerts nearby friendly squads, and fills the
 * squad's hiding-point list for searches. Most methods read or write the shared Squad object, so
 * one ship's reset, death or recruit call changes squad-wide state. Recruit, SpreadAlert and
 * CheckForPlayer all wait on the same _recruitTimer, but only the first two set it. FilterForComm
 * returns true to reject a collider, and the comm routines act only on the ships it lets through.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class ShipAIBase : MonoBehaviour
{
  /// <summary>
  /// Tests the gates in order: the record must be ready, Distance must be at least dodge.Range, and
  /// boost must be available if the record uses it. A record with no angle and no direction passes
  /// once those gates pass; otherwise the target's bearing and the free space in the chosen
  /// direction decide the result.
  /// </summary>
  private bool CheckDodgeRequirements (ShipDodgeRecord dodge, Transform target)
  {
    if (!dodge.Ready) {
      return false;
    }
    if (Distance < dodge.Range) {
      return false;
    }

    if (dodge.Boost && !CY.BoostAvailable) {
      return false;
    }
    if (dodge.Angle == ShipDodgeRecord.AngleEnum.none && dodge.Direction == ShipDodgeRecord.DirectionEnum.none) {
      return true;
    }

    // A dot above 0.7 or below -0.7 (target well ahead or well behind) counts as parallel,
    // anything between counts as perpendicular. For example, a target straight ahead gives 1 and
    // is parallel, while one directly abeam gives 0 and is perpendicular.
    float dot = Vector3.Dot (MyForward, (target.position - MyPosition).normalized);
    //This is shorthand check because velocity vector and perp vector are practically the same.
    ShipDodgeRecord.AngleEnum findDirection = dot > 0.7f || dot < -0.7f ?
      ShipDodgeRecord.AngleEnum.parallel : ShipDodgeRecord.AngleEnum.perpendicular; 

    // A record whose Angle is none matches either bearing, so only its Direction is checked below.
    switch (dodge.Angle) {
    case ShipDodgeRecord.AngleEnum.parallel:
      if (findDirection == ShipDodgeRecord.AngleEnum.perpendicular)
        return false;
      break;
    case ShipDodgeRecord.AngleEnum.perpendicular:
      if (findDirection == ShipDodgeRecord.AngleEnum.parallel)
        return false;
      break;
    }

    if (dodge.Direction == ShipDodgeRecord.DirectionEnum.none) {
      return true;
    }

    ShipDodgeRecord.DirectionEnum currentDirection = ShipDodgeRecord.DirectionEnum.none;

    // Locates the target on our local axes: on the z axis for a parallel bearing, on the x axis
    // for a perpendicular one. For example, a target at local (3, 0, -20) is parallel with
    // negative z, so currentDirection becomes backward.
    currentDirection = findDirection == ShipDodgeRecord.AngleEnum.parallel ?
      (MyTransform.InverseTransformPoint (Target.position).z > 0f ?
        ShipDodgeRecord.DirectionEnum.forward : ShipDodgeRecord.DirectionEnum.backward) :
      (MyTransform.InverseTransformPoint (Target.position).x > 0f ? 
        ShipDodgeRecord.DirectionEnum.right : ShipDodgeRecord.DirectionEnum.left);

    // Starts true, so any dodge.Direction value that the inner switches do not handle passes the
    // clearance check.
    bool openSpace = true;

    // The requested direction is read relative to where the target sits. Moves along the target's
    // own axis probe with HaveSpaceDetail, and side moves compare the LOS.SpaceLeft or SpaceRight
    // figures against DodgeSpace. With the target behind, a left dodge tests SpaceRight; with the
    // target on the right, a left dodge probes along +MyRight.
    switch (currentDirection) {
    case ShipDodgeRecord.DirectionEnum.forward:
      switch (dodge.Direction) {
      case ShipDodgeRecord.DirectionEnum.forward:
        openSpace = LOS.HaveSpaceDetail (MyPosition, MyForward, DodgeSpace);
        break;
      case ShipDodgeRecord.DirectionEnum.backward:
        openSpace = LOS.HaveSpaceDetail (MyPosition, -MyForward, DodgeSpace);
        break;
      case ShipDodgeRecord.DirectionEnum.left:
        openSpace = (LOS.SpaceLeft > DodgeSpace);
        break;
      case ShipDodgeRecord.DirectionEnum.right:
        openSpace = (LOS.SpaceRight > DodgeSpace);
        break;
      }
      break;
    case ShipDodgeRecord.DirectionEnum.backward:
      switch (dodge.Direction) {
      case ShipDodgeRecord.DirectionEnum.forward:
        openSpace = LOS.HaveSpaceDetail (MyPosition, MyForward, DodgeSpace);
        break;
      case ShipDodgeRecord.DirectionEnum.backward:
        openSpace = LOS.HaveSpaceDetail (MyPosition, -MyForward, DodgeSpace);
        break;
      case ShipDodgeRecord.DirectionEnum.left:
        openSpace = (LOS.SpaceRight > DodgeSpace);
        break;
      case ShipDodgeRecord.DirectionEnum.right:
        openSpace = (LOS.SpaceLeft > DodgeSpace);
        break;
      }
      break;
    case ShipDodgeRecord.DirectionEnum.left:
      switch (dodge.Direction) {
      case ShipDodgeRecord.DirectionEnum.forward:
        openSpace = (LOS.SpaceRight > DodgeSpace);
        break;
      case ShipDodgeRecord.DirectionEnum.backward:
        openSpace = (LOS.SpaceLeft > DodgeSpace);
        break;
      case ShipDodgeRecord.DirectionEnum.left:
        openSpace = LOS.HaveSpaceDetail (MyPosition, -MyRight, DodgeSpace);
        break;
      case ShipDodgeRecord.DirectionEnum.right:
        openSpace = LOS.HaveSpaceDetail (MyPosition, MyRight, DodgeSpace);
        break;
      }
      break;
    case ShipDodgeRecord.DirectionEnum.right:
      switch (dodge.Direction) {
      case ShipDodgeRecord.DirectionEnum.forward:
        openSpace = (LOS.SpaceLeft > DodgeSpace);
        break;
      case ShipDodgeRecord.DirectionEnum.backward:
        openSpace = (LOS.SpaceRight > DodgeSpace);
        break;
      case ShipDodgeRecord.DirectionEnum.left:
        openSpace = LOS.HaveSpaceDetail (MyPosition, MyRight, DodgeSpace);
        break;
      case ShipDodgeRecord.DirectionEnum.right:
        openSpace = LOS.HaveSpaceDetail (MyPosition, -MyRight, DodgeSpace);
        break;
      }
      break;
    }
    return openSpace;
  }

  /// <summary>
  /// Maps each condition to a live test, and each NoShields variant adds CY.NoShields to its base
  /// test. Facing always passes here, and a condition without a case returns false. TooClose adds
  /// our half-length to the range: with ExtentZ 10 and Range 5 it fires once Distance drops below
  /// 15.
  /// </summary>
  private bool CheckDodgeCondition (ShipDodgeChances chances, Transform target, object entity)
  {
    switch (chances.Condition) {
    case ShipDodgeChances.ConditionEnum.Facing:
      return true;
    case ShipDodgeChances.ConditionEnum.FacingNoShields:
      return CY.NoShields;
    case ShipDodgeChances.ConditionEnum.Closing:
      return TargetClosing (chances, target, entity,true);
    case ShipDodgeChances.ConditionEnum.ClosingNoShields:
      return TargetClosing (chances, target, entity, true) && CY.NoShields;
    case ShipDodgeChances.ConditionEnum.TooClose:
      return Distance < CINFO.ExtentZ + chances.Range;
    case ShipDodgeChances.ConditionEnum.TooCloseNoShields:
      return Distance < CINFO.ExtentZ + chances.Range && CY.NoShields;
    case ShipDodgeChances.ConditionEnum.Firing:
      return CY.TargetShooting(target, 0, entity);
    case ShipDodgeChances.ConditionEnum.FiringNoShields:
      return CY.TargetShooting (target, 0, entity) && CY.NoShields;
    case ShipDodgeChances.ConditionEnum.Targeting:
      return CY.TargetShooting(target, 1, entity);
    case ShipDodgeChances.ConditionEnum.TargetingNoShields:
      return CY.TargetShooting (target, 1, entity) && CY.NoShields;
    case ShipDodgeChances.ConditionEnum.Covering:
      // Covering only fires while the squad is disengaged and the target is shooting at anything.
      return Squad.ShipsAreDisengaged && CY.TargetShootingAny(target, entity);
    case ShipDodgeChances.ConditionEnum.CoveringNoShields:
      return Squad.ShipsAreDisengaged && CY.TargetShootingAny (target, entity) && CY.NoShields;
    case ShipDodgeChances.ConditionEnum.Tag:
      return CYTagsManager.CheckTag (Target.gameObject, chances.Tag);
    case ShipDodgeChances.ConditionEnum.TagNoShields:
      return CYTagsManager.CheckTag (Target.gameObject, chances.Tag) && CY.NoShields;
    }
    return false;
  }

  /// <summary>
  /// Passes chances.Range through as the close-attack range.
  /// </summary>
  private bool TargetClosing (ShipDodgeChances chances, Transform target, object entity, bool checkCloseAttack)
  {
    return TargetClosing (chances.Range, target, entity, checkCloseAttack);
  }

  /// <summary>
  /// When checkCloseAttack is set, the target must carry _CloseAttackTag and be within range before
  /// its motion is examined. A target is then closing only if its speed is at least 15 and its
  /// velocity points within 15 of the line from it to us. For example, a target moving at 20
  /// straight at us passes, while one moving at 10 fails whatever its heading.
  /// </summary>
  private bool TargetClosing (float range, Transform target, object entity, bool checkCloseAttack)
  {
    if (checkCloseAttack) {
      if (!CYTagsManager.CheckTag (target.gameObject, _CloseAttackTag) || target.Distance (MyTransform) > range) {
        return false;
      }
    }
    Vector3 targetVelocity = CY.GetVelocity (target, entity);
    if (targetVelocity.magnitude < 15f) { // only check angle if moving fast enough
      return false;
    }

    return Vector3Extensions.Angle (targetVelocity, MyPosition - target.position) < 15f;
  }

  /// <summary>
  /// A direction-indexed maneuver gets the single direction, and a pos_neg maneuver gets both signs
  /// of it. Any other DirIndexed value starts nothing, but the mover is still reset and the
  /// maneuver is still queued.
  /// </summary>
  private void StartDodge (ShipDodgeRecord dodge, Vector3 direction)
  {
    switch (dodge.Dodge.DirIndexed) {
      case Maneuver.DirIndexedEnum.yes:
        dodge.Dodge.Start (direction);
        break;
      case Maneuver.DirIndexedEnum.pos_neg:
        dodge.Dodge.Start (new Vector3[] { -direction, direction });
        break;
    }

    MOVER.Reset(true);
    AddManeuver (dodge.Dodge);
  }

  /// <summary>
  /// Resets the maneuver of every record in the current dodge list; a null list does nothing.
  /// </summary>
  private void CancelDodging ()
  {
    if (CurrentDodgeList != null) {
      foreach (var dodgeRecord in CurrentDodgeList) {
        dodgeRecord.Dodge.Reset ();
      }
    }
  }

  /// <summary>
  /// Creates the list on first use. A subframe-timed maneuver takes the single _fixedManeuver slot
  /// and replaces whatever was there; any other maneuver goes to the front of the list, so the
  /// newest comes first.
  /// </summary>
  private void AddManeuver (Maneuver m)
  {
    if (_activeManeuvers == null) {
      _activeManeuvers = new List<Maneuver> (4);
    }
    //Handle fixed maneuvers
    if (m.Timing == Maneuver.TimingEnum.subframes) {
      _fixedManeuver = m;
    } else {
      _activeManeuvers.Insert (0, m);
    }
  }

  /// <summary>
  /// Only the SentinelTest type is dispatched; every other type is ignored.
  /// </summary>
  internal void RunSpecialManeuver (Maneuver.SpecialEnum type, Maneuver m)
  {
    if (type == Maneuver.SpecialEnum.SentinelTest) {
      SentinelTest (m);
    }
  }

  private void SentinelTest (Maneuver m)
  {
    Debug.Log ("Running SentinelTest");
  }

  /// <summary>
  /// Reads the squad's flag. Writes reach the squad only when this ship is the leader; on other
  /// ships they are dropped.
  /// </summary>
  private bool LookingForWP {
    get { return Squad.LookingForWP; }
    set {
      if (LeaderIsMe) {
        Squad.LookingForWP = value;
      }
    }
  }

  //-------------------------------------------Squad methods
  internal void SendCommEvent (string s, GameObject g0 = null, GameObject g1 = null, GameObject g2 = null)
  {
    CY.SendCommEvent (s, g0, g1, g2);
  }

  /// <summary>
  /// Squad is replaced before the test, so the Background check reads the new squad. The old
  /// squad's ships are removed from the MOVER.CA exceptions and the new squad's ships are added; a
  /// null old squad, as on a first assignment, skips the removal.
  /// </summary>
  internal void Transfer (CYSoldierSquad squad)
  {
    CYSoldierSquad oldSquad = Squad;
    Squad = squad;
    if (!Squad.Background && CAException (CurrentAction)) {
      if (oldSquad != null) {
        MOVER.CA.RemoveExceptions (oldSquad.Ships);
      }
      MOVER.CA.AddExceptions (squad.Ships); //Add the new squad ships
    }
    if (CYTraceManager.TraceGeneral (1, gameObject)) {
      CYTraceManager.TraceLine (gameObject, "Transfer to {0}", squad);
    }
  }

  internal void SquadMemberDead (ShipAIBase s)
  {
    if (CYTraceManager.TraceGeneral (1, gameObject)) {
      CYTraceManager.TraceLine (gameObject, "My squadmate in {0} died", Squad);
    }
    // The report request is made only when the dead ship did not report its target and the squad
    // relies on reporting ships.
    if (!s.ReportsTarget && Squad.OnlyShipsThatReport) {
      Squad.RequestReportSquad(true);
    }
  }

  void OnApplicationQuit ()
  {
    // Lets ShipDestroyed skip all cleanup while the application shuts down.
    _isQuitting = true;
  }

  void OnDestroy ()
  {
    // If ShipDestroyed has already run, for example through a direct call, a later OnDestroy only
    // logs a warning, so cleanup runs at most once.
    if (_alreadyDestroyed) {
      Debug.LogWarning (string.Format ("{0}: ship {1} in squad {2} OnDestroy called again",
        Time.time, CYTraceManager.FormatObject (gameObject), Squad?.GetInstanceID ()));
    } else {
      ShipDestroyed ();
    }
  }

  public void ShipDestroyed ()
  {
    // The flag is set before the quitting check, so OnDestroy sees it even when cleanup is
    // skipped.
    _alreadyDestroyed = true;
    if (_isQuitting) {
      return;
    }

    CancelClearPath ();
    EncounterRoster.RemoveShip (this);
    CYEventManager.DeRegister (gameObject);
    if (Squad != null && !Squad.Equals (null)) {
      if (Squad.CurrentCoverPoint != null) {
        Squad.CurrentCoverPoint.Remove (this);
      }
      // Runs before DeleteMember, so TotalCount still includes this ship, and more than 1 means
      // someone else is left to react. A death that was not ordered, while the target is at most
      // lost, makes the squad aware, aims its search at the spot where the ship died and sends
      // UnexpectedDeath.
      if (!DestroyYourself && _targetStatus <= TargetStatusEnum.lost && Squad != null && Squad.TotalCount > 1) {
        Squad.ReceiveAwareReport ();
        Squad.SearchLocation = MyPosition;
        Squad.SendCommEvent ("UnexpectedDeath", gameObject);
      }
      Squad.DeleteMember (this, true, MyPosition);
    }
    if (CYTraceManager.TraceThisObject (gameObject)) {
      CYTraceManager.TraceLine (gameObject, "DIED");
    }
  }

  public bool SetClearPath ()
  {
    return EncounterRoster.SetClearPath (this, Target);
  }

  /// <summary>
  /// The hold time is 0 unless the call is a timeout. It is then the time a shot from weapon 0
  /// needs to reach the target, with a velocity of 0 replaced by 100. For example, a target 250
  /// away with no muzzle velocity gives 2.5.
  /// </summary>
  public void CancelClearPath (bool timeout = false)
  {
    //Presume hit scan unless projectile setup is found
    float timeRemaining = 0f;
    if (timeout) {
      float muzzleVelocity = CY.GetMuzzleVelocity (0);
      if (muzzleVelocity == 0f)
        muzzleVelocity = 100f;
      timeRemaining = MyTransform.Distance (Target) / muzzleVelocity;
    }
    EncounterRoster.CancelClearPath (this, timeRemaining);
  }

  /// <summary>
  /// Puts the ship back at its post position or on its patrol route, then resets each subsystem in
  /// turn and the mover. The target status and the action are cleared only when their flags ask for
  /// it.
  /// </summary>
  public void Reset (bool status, bool action)
  {
    _coverIndex = -1;
    _waitingForThreat = false;

    if (CurrentAction == ActionEnum.post) {
      Destination = OriginalPosition;
    } else if (CurrentAction == ActionEnum.patrol) {
      if (Squad.PatrolWayPoint == null) {
        Destination = OriginalPosition;
      } else {
        // The squad's patrol waypoint is copied into _patrolWayPoint only on the first reset, so
        // later resets keep this ship's own copy.
        if (_patrolWayPoint == null) {
          _patrolWayPoint = Squad.PatrolWayPoint;
        }
        //Localize data.  When ship remains free flying (like player), it still needs access to waypoint, so keep it!
        SetDestination (_patrolWayPoint, Squad.TotalCount > 1);
      }
    }

    Distance = 0f;

    SkipFrames = true;

    ResetSearchLight ();

    ResetSensors (true); //Clear sensor manager.  NOTE: Follow leader reads from manager

    ResetPatrolState ();

    ResetSearchState ();

    ResetReporting ();

    ResetCombat ();

    ResetCover ();

    MOVER.Reset (true);

    // Status and action are cleared independently; clearing the action also drops _previousAction.
    if (status)
      TargetStatus = TargetStatusEnum.none;
    if (action) {
      CurrentAction = ActionEnum.none;
      _previousAction = ActionEnum.none;
    }
  }

  /// <summary>
  /// The sensor list is cleared only when the manager is being switched on. The scan restarts at
  /// index 0 with step 1, and the look and inspect timers and the curiosity, follow, search and
  /// leash flags start over.
  /// </summary>
  private void ResetSensors (bool active)
  {
    SENSORS.ToggleSensorsManager (active);
    if (active) {
      SENSORS.ClearSensors ();
    }
    _sensorIndex = 0;
    _sensorInc = 1;

    //LOOK RECORD KEEPING
    CYTimer.Reset(ref _lookTimer);
    CYTimer.Reset(ref _inspectTimer);
    _curiousCount = 0;
    _follow = false;
    _doSearch = false;
    _leashed = false;
    SensorEntry.Recycle (_sensorList);
  }

  internal void ResetPatrolState ()
  {
    ResetPatrolData ();
    _followingWayPoint = null;
    _followingDest = Vector3.zero;
    _patrolRecord = null;
  }

  /// <summary>
  /// Setting LookingForWP goes through the property, so the squad flag is cleared only when this
  /// ship leads.
  /// </summary>
  private void ResetSearchState ()
  {
    HidingPoint = null;
    LookingForWP = false;
    _findWPifNewLeader = false;
    _findWPError = false;
    _startMPCalc = false;
    _foundNearWPs = false;
    _foundAheadWPs = false;
    _MPPositions = null;
    if (_waypoints != null) {
      _waypoints.Clear ();
    }
  }

  /// <summary>
  /// This resets reporting for the whole squad, not only for this ship.
  /// </summary>
  private void ResetReporting ()
  {
    Squad.ResetReporting ();
  }

  /// <summary>
  /// Sets the attack phase to none and marks it as new. Protect is dropped only when its priority
  /// is zero. Fixed and queued maneuvers are each reset before they are discarded.
  /// </summary>
  private void ResetCombat ()
  {
    _attackPhase = AttackEnum.none;
    _newAttackPhase = true;
    _radialPosition = Vector3.zero;
    _bridgingPosition = Vector3.zero;
    _outOfPosition = false;
    _doStandoff = false;
    _grabbed = false;
    _useBoost = false;
    _localTargetIsShared = false;
    Disengaged = false;

    RADIAL.ClearCover ();

    if (Protect != null && Protect.Priority == 0) {
      Protect = null;
    }
    if (_fixedManeuver != null) {
      _fixedManeuver.Reset ();
      _fixedManeuver = null;
    }
    if (_activeManeuvers != null) {
      foreach (Maneuver m in _activeManeuvers) {
        m.Reset ();
      }
      _activeManeuvers.Clear ();
    }
  }

  private void ResetTactics ()
  {
    // Points at the last tactic; an empty TacticalTypes array leaves the index at -1.
    _tacticalIndex = TacticalTypes.Length - 1;
  }

  private void ResetCover ()
  {
    _coverPosition = Vector3.zero;
  }

  //----------------------------------------------------------------
  //----------------NON-STATE BASED ROUTINES - GENERALLY NEED TO BE MADE STATE BASED
  //----------------------------------------------------------------

  //-----COMM

  private void CheckForPlayer ()
  {
    // Shares the recruit gate with Recruit and SpreadAlert but does not restart the timer itself.
    if (CYTimer.Running(_recruitTimer)) {
      return;
    }
    if (TargetType == TargetInfo.TargetEnum.player) {
      return;
    }
    // The player ship is found by name on each call; if it is within ViewRange and in line of
    // sight, it becomes the squad target with status clear and no report.
    GameObject playerShip = GameObject.Find ("Player1");
    if (playerShip == null) {
      return;
    }
    if (LOS.HasLOSSimple (playerShip.transform, ViewRange)) {
      NewSquadTarget (playerShip, TargetInfo.TargetEnum.player,TargetStatusEnum.clear, ReportEnum.no);
    }
  }

  private void Recruit (bool restrict = false)
  {
    if (CYTimer.Running(_recruitTimer)) {
      return;
    }
    // Background squads wait twice as long; with an interval of 3 the next attempt comes after 6.
    CYTimer.Set (ref _recruitTimer, Squad.Background ? _recruitInterval*2f : _recruitInterval);
    if (restrict) {
      // The timer is already set, so a full squad (by points or by ship count) waits a whole
      // interval before it tries again.
      if (Squad.Points >= Squad.MaxPoints || Squad.TotalCount >= Squad.MaxShips) {
        return; 
      }
    }
    float radius = restrict ? CommRange : MergeRange;
    // The sphere uses the enemies mask; FilterForComm then rejects anything not in our faction.
    Collider[] cols = Physics.OverlapSphere (MyPosition, radius, CYTagsManager.EnemiesMask);
    ShipAIBase ship = null;
    for (int i = 0; i < cols.Length; i++) {
      // FilterForComm returns false for a ship that passed, so ship is non-null inside this block.
      if (!FilterForComm (cols [i],out ship, restrict)) {
        if (ship.Squad.SquadIsReporting) {
          continue;
        }
        
        // Squads with the same target merge if they are compatible. When OnlyShipsThatReport is
        // set, the other squad absorbs ours; otherwise ours absorbs theirs.
        if (ship.Squad.Target == Squad.Target) {
          if (Squad.RecruitCompatible (ship.Squad)) {
            if (Squad.OnlyShipsThatReport) {
              ship.Squad.AbsorbSquad (Squad);
            } else {
             Squad.AbsorbSquad (ship.Squad);
            }
          }
        } else {
          // With a different target, a restricted call handles only the first such ship: it alerts
          // that squad if the two squads together exceed the points limit, and otherwise recruits
          // it. An unrestricted call recruits only a ship within CommRange, then stops.
          if (restrict) {
            if (Squad.SquadsExceedPoints (ship.Squad)) {
              if (CYShipData.SpreadAlertOffscreen || !_simpleAIRequested) {
                Alert (ship.Squad);
              }
            } else {
              DoRecruit (ship.Squad);
            }
            return;
          } else {
            float distance = MyTransform.Distance (ship.MyTransform);
            if (distance < CommRange) {
              DoRecruit(ship.Squad);
              return;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// If the other squad is busy with a different target, each side just announces itself. Otherwise
  /// compatible squads merge, in the same direction rule as Recruit, and an incompatible one is
  /// alerted unless our squad is in the background.
  /// </summary>
  private void DoRecruit (CYSoldierSquad S)
  {
    if (S.Target != null && S.Target != Squad.Target) {
      Squad.AlertCommEvent ("Recruit", S);
      S.AlertCommReply ("AlreadyBusyWithOwnTarget",Squad);
    } else {
      if (Squad.RecruitCompatible (S)) {
        if (Squad.OnlyShipsThatReport) {
          S.AlertCommEvent ("Recruit",S);
          Squad.AlertCommReply("AcknowledgeRecruit",Squad);
          S.AbsorbSquad (Squad);
        } else {
          Squad.AlertCommEvent ("Recruit",S);
          S.AlertCommReply("AcknowledgeRecruit",Squad);
          Squad.AbsorbSquad (S);          
        }
      } else {
        if (!Squad.Background) {
          if (CYShipData.SpreadAlertOffscreen || !_simpleAIRequested) {
            Alert (S);
          }
        }
      }
    }
  }

  /// <summary>
  /// Skipped for background squads and while the shared timer runs. The first passing ship with a
  /// different target ends the loop: its squad is absorbed if it has a next reporter and no target,
  /// and is alerted otherwise.
  /// </summary>
  private void SpreadAlert ()
  {
    if (Squad.Background) {
      return;
    }
    if (CYTimer.Running(_recruitTimer)) {
      return;
    }
    CYTimer.Set (ref _recruitTimer, _recruitInterval);

    Collider[] cols = Physics.OverlapSphere (MyPosition, CommRange, CYTagsManager.EnemiesMask);
    ShipAIBase ship = null;
    for (int i = 0; i < cols.Length; i++) {
      if (!FilterForComm (cols [i],out ship, true, true)) {
        if (ship.Squad.Target == Squad.Target) {
          continue;
        }
        if (ship.Squad.NextReporter != null && ship.Squad.Target == null) {
          Squad.AlertCommEvent ("Recruit", ship.Squad);
          ship.Squad.AlertCommReply ("AcknowledgeRecruit", Squad);
          Squad.AbsorbSquad (ship.Squad);
        } else {
		      Alert (ship.Squad);
        }
        return;
      }
    }
  }

  private void Alert (CYSoldierSquad S)
  {
	  // The announced order depends on whether the other squad has a patrol waypoint: without one
	  // it is told to guard, with one it is told to search.
	  Squad.AlertCommEvent (S.PatrolWayPoint == null ? "GuardPosition" : "GoSearch", S);

    if (S.Target != null && S.Target != Squad.Target) {
      S.AlertCommReply ("AlreadyBusyWithOwnTarget", Squad);
    } else {
      // A squad without a waypoint is given a cover point from _ExitTag only if it has no cover
      // tag yet; a squad with a waypoint gets a search assigned by our squad.
      if (S.PatrolWayPoint == null) {
        if (string.IsNullOrEmpty (S.CoverTag)) {
          S.AlertCommReply ("AcknowledgeGuardPosition",Squad);
          S.AssignCoverPoint (_ExitTag);
        } else {
          S.AlertCommReply ("AlreadyGuarding",Squad);
        }
      } else {
        S.AlertCommReply ("AcknowledgeGoSearch",Squad);
        Squad.AssignSearch (S);
      }
    }
  }

  /// <summary>
  /// Returns true to reject. The collider is rejected if it belongs to another faction, has no ship
  /// AI, is this ship, has no squad or shares our squad, or sits on a different YPlane. It is also
  /// rejected when both ships' target status is seen or lost, or when the other ship runs simple AI
  /// and alerts are not spread offscreen.
  /// </summary>
  private bool FilterForComm (Collider c, out ShipAIBase ship, bool restrict, bool search = false)
  {
    ship = null;
    Transform target = CY.GetRootTransform (c.transform);
    if (CY.GetFaction (target) != Faction) {
      return true;
    }
    ship = CY.GetShipAI (target);
    if (ship == null) {
      if (CYTraceManager.Warnings) {
        string msg = string.Format ("ShipAIBase.FilterForComm: Enemy Layer object {0}({1}) in my faction ({2}) has no ShipAIBase component",target.gameObject.name,target.gameObject.GetInstanceID (), Faction);
        if (CYTraceManager.Tracing) {
          CYTraceManager.WarningLine (gameObject, msg);
        }
        if (CYTraceManager.TraceInConsole) {
          Debug.Log (CYTraceManager.FormatConsoleMessage (gameObject, msg));
        }
      }
      return true;
    }

    if (ship == this) {
      return true;
    }
    if (ship.Squad == null) {
      string msg = "ShipAIBase.FilterForComm: Ship has no squad";
      if (CYTraceManager.Tracing) {
        CYTraceManager.WarningLine (gameObject, msg);
      }
      if (CYTraceManager.WarningsInConsole) {
        Debug.LogWarning (CYTraceManager.FormatConsoleMessage (gameObject, msg));
      }
      return true;
    }

    if (ship.Squad == Squad) {
      return true;
    }
    if (ship.Squad.YPlane != Squad.YPlane) {
      return true;
    }
    if ((ship._targetStatus == TargetStatusEnum.seen || ship._targetStatus == TargetStatusEnum.lost) && 
        (_targetStatus == TargetStatusEnum.seen || _targetStatus == TargetStatusEnum.lost)) {
      return true;
    }

    if (!CYShipData.SpreadAlertOffscreen && ship._simpleAIRequested) {
      return true;
    }

    // Line of sight within CommRange is required when the other squad has no target, or on a
    // restricted call when this ship is not running simple AI.
    if ((ship.Squad.Target == null) || 
      restrict && !_simpleAIRequested) {
      if (!LOS.HasLOSSimple (ship.transform, CommRange)) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// A zero hub only logs a warning, but still marks points as picked so the search can go on.
  /// </summary>
  private void PickHidingPoints (Vector3 hub)
  {
    if (hub == Vector3.zero) {
      if (CYTraceManager.Warnings) {
        var msg = "ShipAIBase.PickHidingPoints: hub is zero vector";
        if (CYTraceManager.Tracing) {
          CYTraceManager.WarningLine (gameObject, msg);
        }
        if (CYTraceManager.WarningsInConsole) {
          Debug.LogWarning (CYTraceManager.FormatConsoleMessage (gameObject, msg));
        }
      }
      _pickedHidingPoints = true;
    } else {
      Squad.CalcRadialHiding (hub);
            
      CY.ValidateTargetPoints (hub, Squad.RADIAL.CoverPositions, 1);
             

      // In a last-position search with a target and a leash, points are insertion-sorted by their
      // angle from the hub-to-last-target direction. For example, angles 40, 10, 25 go in at
      // indices 0, 0 and 1, giving 10, 25, 40. Equal angles go after existing ones, and the
      // indices count from the front of Squad.HidingPoints.
      if (Squad.SearchPhase == SearchEnum.lastpos && Target != null && Squad.Leash != null) {
        var vectorFromHubToTarget = LastTargetPosition - hub;

        List<float> indexCountList = new List<float> (Squad.CoverPositions.Count);
        foreach (var hidingPoint in Squad.CoverPositions) {
          var vectorToCoverPositions = hidingPoint - hub;
          float angle = Vector3Extensions.Angle (vectorFromHubToTarget, vectorToCoverPositions);

          var indexTo = (1 + indexCountList.FindLastIndex (a => a <= angle));
  
          Squad.HidingPoints.Insert (indexTo, hidingPoint);
          indexCountList.Insert (indexTo, angle);
        }
      } else {
        foreach (var hidingPoint in Squad.CoverPositions) {
          Squad.HidingPoints.Add (hidingPoint);
        }
      }
      _pickedHidingPoints = true;
    }
  }

  /// <summary>
  /// A null hub or one with no points only logs a warning and still marks points as picked. Simple
  /// AI takes every non-null point; otherwise each point is kept with probability SearchChance.
  /// </summary>
  private void PickHidingPoints (CYWayPoint hub)
  {
    if (hub == null || hub.NoPoints) {
      if (CYTraceManager.Warnings) {
        var msg = hub == null ? "ShipAIBase.PickHidingPoints: hub is null" : "ShipAIBase.DoPickHidingPoints: Waypoint has no hiding points";
        if (CYTraceManager.Tracing) {
          CYTraceManager.WarningLine (gameObject, msg);
        }
        if (CYTraceManager.WarningsInConsole) {
          Debug.LogWarning (CYTraceManager.FormatConsoleMessage (gameObject, msg));
        }
      }
    } else {
      //Have to return every point, otherwise ALERT from faster ships will leave this chronologically slower ship bereft of hiding points.
      if (_simpleAI) {
        foreach (var hidingPoint in hub.Points) {
          if (hidingPoint == null) {
            continue;
          }
          Squad.HidingPoints.Add (hidingPoint);
        }
      } else {
        var failedChance = new List<CYHidingPoint>();
        foreach (var hidingPoint in hub.Points) {
          if (hidingPoint == null) {
            continue;
          }
          //Having this involves search more than once
          if (CYDice.NextFloat () < hidingPoint.SearchChance) {
            Squad.HidingPoints.Add (hidingPoint);
          } else {
            failedChance.Add (hidingPoint);
          }
        }
        // No point passed and none failed, so the waypoint has no non-null points and the squad
        // has nothing to search this time.
        if (Squad.HidingPoints.Count == 0 && failedChance.Count == 0) {
          //Only encountered at frame level -- shouldn't happen otherwise.
          if (CYTraceManager.Warnings) {
            var msg = "ShipAIBase.DoPickHidingPoints: Waypoint has no non-null hiding points";
            if (CYTraceManager.Tracing) {
              CYTraceManager.WarningLine (gameObject, msg);
            }
            if (CYTraceManager.WarningsInConsole) {
              Debug.LogWarning (CYTraceManager.FormatConsoleMessage (gameObject, msg));
            }
          }
        } else {
          // If every roll passed and there is more than one point, the point with the lowest
          // SearchChance is dropped. Entries that are not CYHidingPoint are skipped, and on ties
          // the first one found is removed.
          if (Squad.HidingPoints.Count == hub.Points.Count && Squad.HidingPoints.Count > 1) {
            float chance = float.MaxValue;
            int removeIndex = -1;
            for (int i = 0; i < Squad.HidingPoints.Count; i++) {
              var point = (Squad.HidingPoints[i] as CYHidingPoint);
              if (point != null) {
                if (point.SearchChance < chance) {
                  chance = point.SearchChance;
                  removeIndex = i;
                }
              } 
            }
            if (removeIndex >= 0 && removeIndex < Squad.HidingPoints.Count) {
              Squad.HidingPoints.RemoveAt (removeIndex);
            }
          } else { //Try at least one search
            // Otherwise a minimum is enforced: the point count minus 2 above four points, minus 1
            // above two, else 1. Failed points are added back, highest chance first. For example,
            // with 5 points and 2 passed, the minimum is 3, so the best failed point is added.
            int minPoints = 1;
            if (hub.Points.Count > 4) { //try skipping two points
              minPoints = hub.Points.Count - 2;
            } else if (hub.Points.Count > 2) { //try skipping one point
              minPoints = hub.Points.Count - 1;
            }
            while (Squad.HidingPoints.Count < minPoints) {
              float chance = float.MinValue;
              int takeIndex = -1;
              for (int i = 0; i < failedChance.Count; i++) {
                if (failedChance[i].SearchChance > chance) {
                  chance = failedChance[i].SearchChance;
                  takeIndex = i;
                }
              }
              if (takeIndex >= 0 && takeIndex < failedChance.Count) {
                Squad.HidingPoints.Add (failedChance[takeIndex]);
                failedChance.RemoveAt (takeIndex);
              } else {
                break;
              }
            }
          }
        }
      }
    }

    // Marked as picked on every path; SearchCount rises only when the squad has something to
    // search.
    _pickedHidingPoints = true;
    if (Squad.HidingPoints.Count > 0) {
      Squad.SearchCount++;
    }
  }

  public void DownGradeTargetStatus ()
  {
    // Only the leader lowers the squad-wide target status; calls from other ships do nothing.
    if (LeaderIsMe) {
      Squad.DownGradeTargetStatus ();
    }
  }
}
