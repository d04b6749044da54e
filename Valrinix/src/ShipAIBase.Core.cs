using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The core of the ship AI: the settings and state of a ship, the choice of action each tick
/// (Select) and the action bodies with their resets, and the maneuver runner.
/// </summary>
public partial class ShipAIBase : MonoBehaviour
{
	public enum ActionEnum : byte { start, none, rally, attack, defend, watch, disengage, grabbed, trigger, avoid, pursue, cover, search, patrol, post, returntopost, inspect, curious, aware, report, flee }
	/// <summary>
	/// Ordered by what is known of the target: up to seen the ship is calm, above seen the target
	/// is active, from inrange the ship fights it, and los and clear mean it is in sight.
	/// Unavailable and Despawning are targets that are not to be fought.
	/// </summary>
	public enum TargetStatusEnum : byte { none, Unavailable, Despawning, lost, known, seen, visible, intel, unsure, found, inrange, perfect, los, clear, destroyed }
	public enum SearchEnum : byte { none, lastpos, waypoint }
	public enum AttackEnum : byte { none, approach, attack, retreat }
	public enum ReportEnum : byte { no, yes, tag }
	public enum ShipTypeEnum : byte { stingray, barracuda, sniper, hammerhead, sentinel, vulture }
	public enum TacticsEnum : byte { None, DistanceLT, DistanceGT, NumbersLT, NumbersGT, NumbersInRankLT, NumbersInRankGT, PointsLT, PointsGT, HealthLT, HealthGT, HealthLTandNoShields, HealthGTandNoShields, SquadHealthLT, SquadHealthGT, Covering, CoveringLT, CoveringGT, Standoff }

	public const int NumShipTypes = 6;

	private const string _PlayerTag = "player";
	private const string _ValidTargetTag = "validTarget";
	private const string _DecoyTag = "Decoy";
	private const string _BugTag = "bug";
	private const string _MissileTag = "missile";
	private const string _AsteroidTag = "asteroid";
	private const string _CloseAttackTag = "closeAttack";
	private const string _ExitTag = "Exit";

	// collaborators
	internal CYGameInterface CY;
	internal CYMover MOVER;
	internal CYLineOfSight LOS;
	internal IShipSensors SENSORS;
	internal CYCollisionInfo CINFO;
	internal RadialAnalysis RADIAL;
	private CYEventManager _eventManager;

	// identity and squad
	public CYSoldierSquad Squad { get; set; }
	internal CYSoldierSquad OriginalSquad;
	/// <summary>
	/// The entry of Resources/CYShipData whose dodges this ship copies.
	/// </summary>
	public string ShipData;
	public int Rank;
	public float Points = 1f;
	public int MaxInSquad = 5;
	public int Faction { get; private set; }
	public bool LeaderIsMe { get { return Squad != null && Squad.Leader == this; } }
	internal uint SplitIndex, SplitIndexTopMask;
	private int _splitLevel;
	internal Vector3 SquadOffset, GuardFacing;
	internal int GuardIndex;
	internal bool CheckedIn;
	public bool IsGrabbed { get { return _grabbed; } set { _grabbed = value; } }
	public bool DestroyYourself;
	public bool ReportsTarget, ShipAttacks = true, LowerRanksStandoff, BridgingRadials = true, DefendDisengaged = true;
	/// <summary>
	/// Busy with a job of its own, so left out of formations and surround positions.
	/// </summary>
	internal bool Occupied { get { return Disengaged || Protect != null || TriggeredThreat != null || _grabbed; } }

	// pose
	internal Transform MyTransform;
	internal Vector3 MyPosition { get { return MyTransform.position; } }
	internal Vector3 MyForward { get { return MyTransform.forward; } }
	internal Vector3 MyRight { get { return MyTransform.right; } }
	internal Vector3 OriginalPosition, OriginalFacing;
	internal Vector3 Destination;
	internal float Distance;

	// simple ai
	private bool _simpleAI, _simpleAIRequested;
	public bool SimpleAI { get { return _simpleAI; } set { _simpleAI = value; } }
	public bool SimpleAIRequested { get { return _simpleAIRequested; } set { _simpleAIRequested = value; } }
	private int _AIFrameSimple, _AIFrameNormal;
	internal bool SkipFrames;

	// action
	public ActionEnum CurrentAction { get; set; }
	private ActionEnum _previousAction;
	internal bool PerformingManeuver { get; private set; }

	// settings
	public float ViewRange = 60f, CombatRange = 20f, AttackRange = 40f, RetreatRange = 30f, MissileRange = 50f, CommRange = 80f, MergeRange = 20f;
	public float ChaseSpeed = 1f, PatrolSpeed = 0.5f, BoostSpaceLong = 30f, FiringAngle = 15f, ShootAsteroidsRange;
	public float IdleInterval = 8f, DodgeSpace = 10f, ForwardSpace = 5f, MinLateralSpace = 3f, MaxLateralSpace = 6f;
	public float RecoverLOSInterval = 1f, DisengageHealth = 30f, StayOnTargetInterval = 5f, LookInterval = 2f, RallyInterval = 10f;
	public int CuriousLimit = 2, MinToDisengage = 2, MaxToDisengage = 10, MaxDisengaged = 1;
	public bool WeaponSwivels, AttacksBroadside, ClearForWeapon = true, DisengageWhenDown, DisengageTriggered;
	internal bool Disengaged;
	public CYShipData.PlayerTargetingEnum PlayerTargeting;
	public float DefendRange = 10f;
	public ProtectAssignment.RangeFromEnum DefendRangeFrom;
	public bool DefendStopTargetDestroyed = true, DefendStopTargetLOS, DefendStopSubjectLOS;
	internal ProtectAssignment Protect;

	// tactics
	public ShipTypeEnum[] TacticalTypes = { ShipTypeEnum.stingray };
	public TacticsEnum[] TacticalConditions1 = { TacticsEnum.None }, TacticalConditions2;
	public float[] TacticalTriggerValues1 = { 0f }, TacticalTriggerValues2;
	public float[] TacticalMinTimes = { 5f };
	private int _tacticalIndex;
	private float _tacticsTimer;
	internal ShipTypeEnum CurrentTacticalType { get { return TacticalTypes[_tacticalIndex < 0 ? 0 : _tacticalIndex]; } }
	private CYShipData CurrentProfile { get { return CYShipData.Find(CurrentTacticalType.ToString()); } }
	private bool _startBarracuda, _outOfPosition, _doStandoff;
	private AttackEnum _attackPhase;
	private CYSoldierSquad _attackingSquad;
	private bool _newAttackPhase;
	internal AttackEnum AttackPhase { get { return _attackPhase; } set { _attackPhase = value; } }
	internal bool NewAttackPhase { get { return _newAttackPhase; } set { _newAttackPhase = value; } }
	private Vector3 _radialPosition, _bridgingPosition, _coverPosition;
	internal Vector3 RadialPosition { get { return _radialPosition; } set { _radialPosition = value; } }
	internal Vector3 BridgingPosition { get { return _bridgingPosition; } set { _bridgingPosition = value; } }
	private int _coverIndex = -1;

	// target
	private TargetStatusEnum _targetStatus;
	private TargetInfo _localTargetRecord;
	internal bool _localTargetIsShared;
	public TargetStatusEnum TargetStatus { get { return _targetStatus; } set { _targetStatus = value; } }
	/// <summary>
	/// A record of the ship's own (a missile, or one of several squad targets), else null.
	/// </summary>
	internal TargetInfo LocalTargetRecord
	{
		get { return _localTargetRecord; }
		set
		{
			_localTargetRecord = value;
			_localTargetIsShared = value != null && Squad != null && Squad.TargetRecord != null && Squad.TargetRecord.Targets.Contains(value.Target);
		}
	}
	internal bool HaveTargetRecord { get { return _localTargetRecord != null; } }
	/// <summary>
	/// The ship's own record, else the squad's; setting only replaces the ship's own.
	/// </summary>
	internal TargetInfo TargetRecord { get { return _localTargetRecord ?? (Squad == null ? null : Squad.TargetRecord); } set { LocalTargetRecord = value; } }
	public Transform Target { get { TargetInfo t = TargetRecord; return t == null ? null : t.Target; } }
	internal object Entity { get { TargetInfo t = TargetRecord; return t == null ? null : t.Entity; } }
	internal TargetInfo.TargetEnum TargetType { get { TargetInfo t = TargetRecord; return t == null ? TargetInfo.TargetEnum.none : t.Type; } }
	internal bool TargetDestroyed { get { TargetInfo t = TargetRecord; return t != null && t.Destroyed; } }
	internal Vector3 LastTargetPosition { get { return HaveTargetRecord ? _localTargetRecord.LastPosition : (Squad == null ? Vector3.zero : Squad.LastTargetPosition); } }

	// timers
	private float _reactionTimer, _lagTimer, _threatTimer, _threatInterval = 0.5f, _stayOnTargetTimer;
	private float _targetSelectTimer, _targetSelectInterval = 1f, _recoverLOSTimer;
	private float _recruitTimer, _recruitInterval = 2f, _disengageRequestTimer, _disengageRequestInterval = 1f;
	private float _idleTimer, _searchlightTimer, _searchLightInterval = 1.5f, _shotTimer, _lookTimer, _inspectTimer;
	internal float LagTimer { set { CYTimer.Set(ref _lagTimer, value); } }

	// sensing and threats
	private List<SensorEntry> _sensorList = new List<SensorEntry>();
	private int _curiousCount, _sensorIndex, _sensorInc = 1;
	private Vector3 _myPositionLastSeen;
	private bool _grabbed, _follow, _doSearch, _leashed;
	private List<ThreatRecord> Threats { get { return Squad.Threats; } }
	private List<CYThreatInfo> _localThreats = new List<CYThreatInfo>();
	private CYThreatInfo _blockingThreat, _insideLocalThreat;
	private Vector3 _blockingThreatPos;
	internal CYThreatInfo TriggeredThreat;

	// movement and combat
	private float _brakeSpeed = 1f, _realFiringAngle;
	private bool _useBoost, _waitingForThreat, _doMove, _drawShot, _sweepRight;
	private Vector3 _predictedPosition, _nextFacing, _sweepDirection = Vector3.forward;
	private CYMover.DirectionEnum _nextMove, _targetSide = CYMover.DirectionEnum.Forward;

	// dodging and maneuvers
	private List<ShipDodgeRecord> _clearDodges;
	private ShipDodgeRecord CurrentClearDodge;
	private ShipDodgeRecord _testDodge;
	private List<ShipDodgeChances> DodgeChances;
	private CYDice DodgeChanceDice, DodgeChoiceDice;
	private List<ShipDodgeRecord> CurrentDodgeList;
	private int[] CurrentDodgeWeights;
	private List<Maneuver> _activeManeuvers;
	private Maneuver _fixedManeuver;
	public float DodgeRecover = 2f;

	// patrol and search
	internal CYWayPoint _patrolWayPoint;
	private CYWayPoint _followingWayPoint;
	private Vector3 _followingDest;
	private PatrolRecord _patrolRecord;
	private float _patrolSpeedAdjust = 1f;
	internal object HidingPoint;
	private bool _pickedHidingPoints;
	private bool _findWPError, _findWPifNewLeader, _startMPCalc, _foundNearWPs, _foundAheadWPs;
	private List<Vector3>[] _MPPositions;
	private List<CYWayPoint> _waypoints;

	// life cycle
	private bool _isQuitting, _alreadyDestroyed;

	/// <summary>
	/// Called by the squad before the ship joins it: fetches the ship's parts, registers for
	/// events, stores the original pose and copies the ship's dodges.
	/// </summary>
	internal void Initialize()
	{
		MyTransform = transform;
		CY = GetComponent<CYGameInterface>();
		MOVER = GetComponent<CYMover>();
		LOS = GetComponent<CYLineOfSight>();
		SENSORS = GetComponent<AIBrain>().entity.sensors as IShipSensors;
		CINFO = GetComponent<CYCollisionInfo>() ?? gameObject.AddComponent<CYCollisionInfo>();
		RADIAL = new RadialAnalysis(0, false);
		_eventManager = CYEventManager.Register(gameObject);
		Faction = CY.Faction;
		OriginalPosition = Destination = MyPosition;
		OriginalFacing = _nextFacing = MyForward;
		int frame = CYSimpleAI.NextShip();
		_AIFrameSimple = frame % CYSimpleAI.SimpleFrames;
		_AIFrameNormal = frame % CYSimpleAI.NormalFrames;
		CurrentAction = _previousAction = ActionEnum.start;
		ResetTactics();
		CYShipData data = CYShipData.Find(ShipData);
		if (data != null && data.Dodges.Count > 0)
		{
			CurrentDodgeList = new List<ShipDodgeRecord>();
			foreach (ShipDodgeRecord r in data.Dodges)
				CurrentDodgeList.Add(new ShipDodgeRecord(r, this));
			CurrentDodgeWeights = new int[CurrentDodgeList.Count];
			DodgeChances = data.DodgeChances;
			_clearDodges = CurrentDodgeList.FindAll(r => r.Direction == ShipDodgeRecord.DirectionEnum.left || r.Direction == ShipDodgeRecord.DirectionEnum.right);
			CurrentClearDodge = _clearDodges.Count > 0 ? _clearDodges[0] : null;
		}
		DodgeChanceDice = CYDice.Create(CYDice.TypeEnum.Linear, 0f, 0f, 100f, 1, DodgeRecover, CYDice.TimingEnum.Manual, true);
		DodgeChoiceDice = CYDice.Create(CYDice.TypeEnum.Linear, 0f, 0f, 100f, 1, 0f, CYDice.TimingEnum.Manual, true);
	}

	/// <summary>
	/// Called once the ship is in its squad: staggers the first reaction and leaves the start
	/// state.
	/// </summary>
	internal void PostAddInitialize()
	{
		CYTimer.Set(ref _reactionTimer, CYDice.NextFloat(0.1f, 0.5f));
		CYTimer.Set(ref _threatTimer, CYDice.NextFloat(_threatInterval));
		CurrentAction = ActionEnum.none;
	}

	/// <summary>
	/// The pose is there from the start, so a ship its squad has not started yet can still leave it.
	/// </summary>
	void Awake()
	{
		MyTransform = transform;
	}

	void Update()
	{
		RunManeuvers(false);
	}

	void FixedUpdate()
	{
		RunManeuvers(true);
	}

	/// <summary>
	/// Runs the newest running maneuver and counts down all of them, the subframe one in the fixed
	/// step; finished ones are dropped once their recovery wait is over.
	/// </summary>
	private void RunManeuvers(bool fixedStep)
	{
		if (fixedStep)
		{
			if (_fixedManeuver != null)
			{
				_fixedManeuver.UpdateTimer();
				if (_fixedManeuver.Running)
					_fixedManeuver.Run();
				else if (!_fixedManeuver.Waiting)
					_fixedManeuver = null;
			}
		}
		else if (_activeManeuvers != null)
		{
			bool ran = false;
			for (int i = 0; i < _activeManeuvers.Count; i++)
			{
				Maneuver m = _activeManeuvers[i];
				m.UpdateTimer();
				if (m.Running && !ran)
				{
					m.Run();
					ran = true;
				}
				else if (!m.Running && !m.Waiting)
					_activeManeuvers.RemoveAt(i--);
			}
		}
		PerformingManeuver = (_fixedManeuver != null && _fixedManeuver.Running && _fixedManeuver.Exclusive)
			|| (_activeManeuvers != null && _activeManeuvers.Exists(m => m.Running && m.Exclusive));
	}

	/// <summary>
	/// Whether a running maneuver holds the weapon (its ability) off.
	/// </summary>
	private bool SuppressingManeuver(int weapon)
	{
		return (_fixedManeuver != null && _fixedManeuver.Running && _fixedManeuver.Suppress == weapon)
			|| (_activeManeuvers != null && _activeManeuvers.Exists(m => m.Running && m.Suppress == weapon));
	}

	#region TARGETS

	/// <summary>
	/// Gives the squad a new target, first asking for a reporter: always (yes), or when the squad
	/// had no target or was searching (tag).
	/// </summary>
	internal void NewSquadTarget(GameObject obj, TargetInfo.TargetEnum type, TargetStatusEnum status, ReportEnum report)
	{
		if (report == ReportEnum.yes)
			Squad.RequestReportSquad(true);
		else if (report == ReportEnum.tag)
			Squad.RequestReportSquad();
		LocalTargetRecord = null;
		Squad.CancelSearch();
		Squad.SetTarget(obj, type, status);
		_targetStatus = status;
		Squad.SendCommEvent("NewTarget", obj);
	}

	/// <summary>
	/// A target of this ship's own, such as a missile.
	/// </summary>
	internal void NewShipTarget(GameObject obj, TargetInfo.TargetEnum type, TargetStatusEnum status)
	{
		LocalTargetRecord = TargetInfo.NewTargetInfo(obj, type, status);
		_localTargetIsShared = false;
		_targetStatus = status;
		SetStayOnTarget();
	}

	public void SetTarget(GameObject obj, TargetInfo.TargetEnum type, TargetStatusEnum status)
	{
		Squad.SetTarget(obj, type, status);
	}

	/// <summary>
	/// Keeps the target for a while before an attacker can draw the ship away.
	/// </summary>
	internal void SetStayOnTarget()
	{
		CYTimer.Set(ref _stayOnTargetTimer, StayOnTargetInterval);
	}

	public void DrawDebugLine(Vector3 position, float duration, Color color)
	{
		Debug.DrawLine(MyPosition, position, color, duration);
	}

	#endregion

	#region DESTINATIONS

	/// <summary>
	/// Heads for a waypoint or a position, keeping the ship's place in the formation; the leader
	/// keeps its own offset only with adjustLeader.
	/// </summary>
	internal void SetDestination(object dest, bool adjustLeader)
	{
		CYWayPoint wp = dest as CYWayPoint;
		Vector3 position = wp != null ? wp.MyPosition : (Vector3)dest;
		_followingWayPoint = wp;
		_followingDest = position;
		Destination = position + (adjustLeader || !LeaderIsMe ? SquadOffset : Vector3.zero);
		MOVER.TargetReached = false;
	}

	/// <summary>
	/// The distance to the target, or to its last known position.
	/// </summary>
	private void SetDestAndDistance()
	{
		if (Target != null)
			Distance = MyPosition.Distance(Target.position);
		else
			Distance = LastTargetPosition == Vector3.zero ? 0f : MyPosition.Distance(LastTargetPosition);
	}

	internal void ResetPatrolData()
	{
		_patrolSpeedAdjust = 1f;
		CheckedIn = false;
	}

	/// <summary>
	/// Moves the point out of any threat the squad knows.
	/// </summary>
	internal Vector3 AdjustForThreat(Vector3 position)
	{
		CYCollisionInfo.ContainEnum status;
		foreach (ThreatRecord r in Threats)
			if (r.Threat != null && r.Threat.PointIsInside(position, out status))
			{
				Vector3 away = position - r.Threat.MyPosition;
				away.y = 0f;
				if (away == Vector3.zero)
					away = -MyForward;
				position = r.Threat.MyPosition + away.normalized * (r.Threat.RadiusMax + r.Threat.Buffer + 2f);
			}
		return position;
	}

	/// <summary>
	/// Pulls the point back inside the leash and short of obstacles on the way from from.
	/// </summary>
	internal Vector3 TrimPosition(Vector3 position, Vector3 from)
	{
		CYLeash leash = Squad.Leash;
		if (CYLeash.OutOfRange(leash, position))
			position = leash.MyPosition + (position - leash.MyPosition).normalized * leash.Range;
		Vector3 delta = position - from;
		float free = LOS.CheckSpace(from, delta, delta.magnitude, 0f);
		return free < delta.magnitude ? from + delta.normalized * Mathf.Max(0f, free - 4f) : position;
	}

	#endregion

	#region SELECT

	/// <summary>
	/// Picks this tick's action from what the ship and its squad know: its own jobs first
	/// (grabbed, reporting, triggering, avoiding), then the target, then calm duties.
	/// </summary>
	private ActionEnum Select()
	{
		if (Squad == null)
			return ActionEnum.none;
		if (CY.IsVisible == _simpleAIRequested)
		{
			_simpleAIRequested = !CY.IsVisible;
			Squad.RequestSimpleAI(this, _simpleAIRequested);
		}
		if (CurrentAction != ActionEnum.attack)
			SetAttacking(false);
		_localThreats.Clear();
		foreach (ThreatRecord r in Threats)
			if (r.Threat != null && r.Valid && (r.Threat.Wait || r.Threat.Hurry) && MyPosition.Distance(r.Threat.MyPosition) < 30f)
				_localThreats.Add(r.Threat);

		if (_grabbed)
			return ActionEnum.grabbed;
		if (Squad.SquadIsReporting)
			return ActionEnum.report;
		if (TriggeredThreat != null)
			return ActionEnum.trigger;
		if (InsideThreat())
			return ActionEnum.avoid;
		if (TargetStatus > TargetStatusEnum.seen && Target != null)
		{
			// A searching squad that finds its target sends a reporter.
			if (Squad.SearchWayPoint != null && LeaderIsMe)
			{
				Squad.RequestReportSquad();
				Squad.CancelSearch();
			}
			if (Disengaged)
				return ActionEnum.disengage;
			if (Protect != null)
				return ActionEnum.defend;
			if (!ShipAttacks && !ReportsTarget)
				return ActionEnum.flee;
			if (TargetStatus >= TargetStatusEnum.inrange)
				return ShipAttacks && !_doStandoff ? ActionEnum.attack : ActionEnum.watch;
			return ActionEnum.pursue;
		}
		if (!string.IsNullOrEmpty(Squad.CoverTag))
			return ActionEnum.cover;
		if (HidingPoint != null)
			return ActionEnum.inspect;
		if (TargetStatus >= TargetStatusEnum.lost && TargetStatus <= TargetStatusEnum.seen)
			return ActionEnum.search;
		if (_sensorList.Count > 0)
			return _sensorList[0].Aware ? ActionEnum.aware : ActionEnum.curious;
		if (Squad.Stragglers)
			return ActionEnum.rally;
		if (Squad.PatrolWayPoint != null)
			return ActionEnum.patrol;
		if (CurrentAction == ActionEnum.post || MyPosition.Distance(OriginalPosition) <= MOVER.ArriveRange)
			return ActionEnum.post;
		return ActionEnum.returntopost;
	}

	/// <summary>
	/// Calm ships watch for the player, and the leader merges with idle squads near by.
	/// </summary>
	private void Lookout()
	{
		CheckForPlayer();
		if (LeaderIsMe)
			Recruit();
	}

	private void JustWait()
	{
		_waitingForThreat = true;
		WaitForThreat(true);
		MOVER.StopMoving(_brakeSpeed);
		if (_blockingThreat != null)
			MOVER.RotateTo(_blockingThreatPos - MyPosition);
	}

	#endregion

	#region COMBAT ACTIONS

	private void Attack()
	{
		// A lag delay runs the action chosen before, whose target may be gone by now.
		if (Target == null)
			return;
		SetAttacking(true);
		if (_previousAction != ActionEnum.attack)
		{
			SetBrakeSpeed(0.5f, 1f);
			SkipFrames = false;
			_useBoost = true;
			SendCommEvent("Attack", Target.gameObject);
		}
		PickTactics();
		SetFiringAngle();
		if (LeaderIsMe)
			Recruit(true);
		if (CheckDisengage() || CheckClearPath() || CheckForDodge())
			return;
		if (PerformingManeuver)
		{
			TryToShoot(0, false);
			return;
		}
		Vector3 toTarget = Target.position - MyPosition;
		// The leash holds the ship at its limit when the target draws it away.
		_leashed = CYLeash.ObeyLeash(Squad.Leash, MyPosition, Target.position);
		if (_leashed)
			MOVER.StopMoving(_brakeSpeed);
		else switch (CurrentTacticalType)
		{
			case ShipTypeEnum.barracuda:
				BarracudaPass();
				break;
			case ShipTypeEnum.sniper:
				KeepDistance(AttackRange * 0.8f, _brakeSpeed);
				break;
			case ShipTypeEnum.hammerhead:
				MOVER.MoveTo(Target.position, ChaseSpeed, _brakeSpeed, true);
				break;
			case ShipTypeEnum.sentinel:
				MOVER.StopMoving(_brakeSpeed);
				break;
			case ShipTypeEnum.vulture:
				KeepDistance(CY.NoShields ? CombatRange : RetreatRange, _brakeSpeed);
				break;
			default:
				Surround();
				break;
		}
		if (AttacksBroadside)
			_targetSide = MyTransform.InverseTransformPoint(Target.position).x > 0 ? CYMover.DirectionEnum.Right : CYMover.DirectionEnum.Left;
		TryToShoot(0, CurrentTacticalType != ShipTypeEnum.barracuda || _attackPhase == AttackEnum.attack);
		TryMissiles(toTarget);
		ClearAsteroids();
	}

	/// <summary>
	/// Takes a slot around the target (by way of a bridging point) and holds combat range there.
	/// </summary>
	private void Surround()
	{
		Squad.UpdateTacticalPositions(Target.position, Rank);
		if (_radialPosition == Vector3.zero)
		{
			ShipAIBase other = Squad.ShipsTooClose(this);
			if (other != null)
				Squad.RequestRadialPosition(this, other);
		}
		Vector3 goal = _bridgingPosition != Vector3.zero ? _bridgingPosition : _radialPosition;
		if (goal == Vector3.zero)
		{
			KeepDistance(CombatRange, _brakeSpeed);
			return;
		}
		MoveAsSquad(goal, ChaseSpeed, false, CYSoldierSquad.FormationEnum.none);
		if (MOVER.TargetReached)
		{
			if (_bridgingPosition != Vector3.zero)
				_bridgingPosition = Vector3.zero;
			else
				KeepDistance(CombatRange, _brakeSpeed);
		}
		_outOfPosition = !MOVER.TargetReached;
	}

	/// <summary>
	/// One barracuda pass: approach, attack run through the target's radial, retreat to the turn
	/// point, over the squad's phase state for the rank.
	/// </summary>
	private void BarracudaPass()
	{
		if (_startBarracuda || _attackPhase == AttackEnum.none)
		{
			_startBarracuda = false;
			Squad.SetupBarracudaAttack(Rank);
		}
		if (_newAttackPhase)
			Squad.BeginBarracudaPhase(this, _attackPhase);
		Vector3 goal;
		switch (_attackPhase)
		{
			case AttackEnum.approach: goal = Squad.ApproachPosition(Rank); break;
			case AttackEnum.attack: goal = Squad.AttackPosition(Rank); break;
			case AttackEnum.retreat: goal = Squad.TurnPosition(Rank) != Vector3.zero ? Squad.TurnPosition(Rank) : Squad.RetreatPosition(Rank); break;
			default: return;
		}
		if (_newAttackPhase || goal == Vector3.zero)
			return;
		MoveAsSnake(goal, _attackPhase == AttackEnum.attack ? 1f : ChaseSpeed);
		if (MOVER.TargetReached)
			Squad.EndBarracudaPhase(this, _attackPhase);
	}

	/// <summary>
	/// Counts the ship in its squad's attack while it attacks, and out again however the attack
	/// ended (a reset or a move to another squad included).
	/// </summary>
	private void SetAttacking(bool on)
	{
		if (_attackingSquad != null && (!on || _attackingSquad != Squad))
		{
			_attackingSquad.Attacking = false;
			_attackingSquad = null;
		}
		if (on && _attackingSquad == null)
		{
			_attackingSquad = Squad;
			Squad.Attacking = true;
		}
	}

	private void AttackReset()
	{
		SetAttacking(false);
		if (CurrentTacticalType == ShipTypeEnum.barracuda)
			Squad.ResetBarracudaPositions(Rank);
		_attackPhase = AttackEnum.none;
		_radialPosition = _bridgingPosition = Vector3.zero;
		CancelClearPath(true);
	}

	/// <summary>
	/// Holds off from the target, at the standoff distance when higher ranks are close in.
	/// </summary>
	private void Watch()
	{
		if (Target == null)
			return;
		if (_previousAction != ActionEnum.watch)
			SendCommEvent("Watching", Target.gameObject);
		PickTactics();
		KeepDistance(_doStandoff ? RetreatRange : CombatRange, _brakeSpeed);
		if (LeaderIsMe)
			SpreadAlert();
	}

	private void WatchReset()
	{
		_doStandoff = false;
	}

	/// <summary>
	/// Guards the protected ship between it and the target, firing from there.
	/// </summary>
	private void Defend()
	{
		if (Target == null)
			return;
		SetFiringAngle();
		Vector3 position = GetDefendPosition();
		MOVER.MoveTo(position, ChaseSpeed, _brakeSpeed);
		if (MOVER.TargetReached)
			TryToShoot(0);
	}

	private void DefendReset()
	{
		MOVER.Reset(true);
	}

	/// <summary>
	/// Keeps out at retreat range until the shields are back.
	/// </summary>
	private void Disengage()
	{
		if (Target == null)
			return;
		if (_previousAction != ActionEnum.disengage)
			SendCommEvent("Disengaging", Target.gameObject);
		if (CheckReengage())
			return;
		KeepDistance(RetreatRange, _brakeSpeed);
		if (CheckForDodge())
			return;
	}

	private void DisengageReset()
	{
		MOVER.Reset(true);
	}

	/// <summary>
	/// Held by something: pull away from it at full thrust, firing on it.
	/// </summary>
	private void Grabbed()
	{
		MOVER.Reset(true);
		CY.Boost(true);
		CY.Thrust(-1f);
		if (Target != null)
		{
			MOVER.RotateTo(Target.position - MyPosition);
			CY.FireWeapon(0, Target.position - MyPosition);
		}
	}

	private void GrabbedReset()
	{
		CY.Reset();
	}

	/// <summary>
	/// Turns on the threat the squad picked and sets it off with a shot once it is in the sights.
	/// </summary>
	private void Trigger()
	{
		if (TriggeredThreat == null)
			return;
		Transform aim = TriggeredThreat.ShootThisObject != null ? TriggeredThreat.ShootThisObject : TriggeredThreat.transform;
		Vector3 dir = aim.position - MyPosition;
		MOVER.StopMoving(_brakeSpeed);
		MOVER.RotateTo(dir);
		if (Vector3.Angle(MyForward, dir) < Mathf.Max(FiringAngle, 10f))
		{
			CY.FireWeapon(0, dir);
			SendCommEvent("ThreatTriggered", aim.gameObject);
			TriggeredThreat = null;
		}
	}

	private void TriggerReset()
	{
		TriggeredThreat = null;
	}

	/// <summary>
	/// Leaves the threat the ship is inside, straight out from its centre.
	/// </summary>
	private void Avoid()
	{
		if (_insideLocalThreat == null)
			return;
		Vector3 away = MyPosition - _insideLocalThreat.MyPosition;
		away.y = 0f;
		if (away == Vector3.zero)
			away = MyForward;
		MOVER.MoveTo(_insideLocalThreat.MyPosition + away.normalized * (_insideLocalThreat.RadiusMax + _insideLocalThreat.Buffer + 3f), 1f, _brakeSpeed, true);
	}

	private void AvoidReset()
	{
		_insideLocalThreat = null;
	}

	/// <summary>
	/// Runs for the last known position of the target; the leader counts a position reached
	/// without a sighting as unsure, so the squad's timers take over.
	/// </summary>
	private void Pursue()
	{
		if (_previousAction != ActionEnum.pursue)
		{
			SetBrakeSpeed(0.25f, 0.5f);
			_useBoost = true;
			if (LeaderIsMe && Squad.PursuitDestination == null && LastTargetPosition != Vector3.zero)
				Squad.PursuitDestination = LastTargetPosition;
		}
		CheckBoost();
		if (CYLeash.ApproachingLimit(Squad.Leash, this))
			_useBoost = false;
		_leashed = CYLeash.ObeyLeash(Squad.Leash, MyPosition, Destination);
		if (_leashed)
			MOVER.StopMoving(_brakeSpeed);
		else
			MoveAsSquad(Destination, ChaseSpeed);
		if (!MOVER.TargetReached && !_leashed)
		{
			if (_useBoost && MyPosition.Distance(Destination) > BoostSpaceLong)
				MOVER.TryBoost(BoostSpaceLong, true);
			ClearAsteroids();
			return;
		}
		SweepSearchLight(60f);
		if (LeaderIsMe && TargetStatus != TargetStatusEnum.unsure && TargetStatus < TargetStatusEnum.inrange)
			Squad.SetTargetStatus(TargetStatusEnum.unsure);
	}

	private void PursueReset()
	{
		if (LeaderIsMe)
			Squad.PursuitDestination = null;
		_useBoost = false;
	}

	/// <summary>
	/// Breaks away from the squad and keeps well clear of the target.
	/// </summary>
	private void Flee()
	{
		if (Target == null)
			return;
		if (_previousAction != ActionEnum.flee)
		{
			SendCommEvent("Fleeing", Target.gameObject);
			Squad.CreateFleeSquad(this);
			_useBoost = true;
		}
		Vector3 away = MyPosition - Target.position;
		away.y = 0f;
		MOVER.MoveTo(TrimPosition(AdjustForThreat(Target.position + away.normalized * (ViewRange + RetreatRange)), MyPosition), 1f, _brakeSpeed);
		CheckBoost();
		if (_useBoost)
			MOVER.TryBoost(BoostSpaceLong, true);
	}

	private void FleeReset()
	{
		_useBoost = false;
	}

	#endregion

	#region CALM ACTIONS

	/// <summary>
	/// Follows the patrol route: waits at each waypoint for its pause, and at a rendezvous for
	/// the whole squad; a split waypoint divides the squad over its branches.
	/// </summary>
	private void Patrol()
	{
		if (_previousAction != ActionEnum.patrol)
		{
			SetBrakeSpeed(0.5f, 1f);
			SkipFrames = true;
			if (_patrolWayPoint == null)
				_patrolWayPoint = Squad.PatrolWayPoint;
			SetDestination(_patrolWayPoint, Squad.TotalCount > 1);
		}
		Lookout();
		if (LeaderIsMe)
			Squad.CheckForStragglers(this);
		if (CYTimer.Running(Squad.PatrolPauseTimer) || _patrolWayPoint == null)
		{
			IdleBehavior(true, true);
			return;
		}
		MoveAsSquad(Destination, PatrolSpeed * _patrolSpeedAdjust);
		if (!MOVER.TargetReached)
			return;
		bool forward = Squad.PatrolForward;
		if (_patrolWayPoint.IsRendezvous(forward) && _splitLevel > 0)
		{
			CheckedIn = true;
			Squad.CheckinWP = _patrolWayPoint;
			if (Squad.CheckedIn() < Squad.TotalCount)
			{
				IdleBehavior(true, true);
				return;
			}
			Squad.ResetCheckIn();
			foreach (ShipAIBase s in Squad.Ships)
				s.EndSplit();
		}
		PatrolRecord record;
		_patrolWayPoint.GetPatrolRecord(this, out record);
		_patrolRecord = record;
		CYWayPoint next = _patrolWayPoint.GetAssignmentCounted(this, forward, record);
		if (_patrolWayPoint.Splits(forward) && record.SplitAssignment)
		{
			int branch = record.GetAssignment(this);
			_patrolSpeedAdjust = _patrolWayPoint.SpeedAdjust(branch, forward);
			SplitIndexTopMask = 7u << (3 * _splitLevel);
			SplitIndex = (SplitIndex & ~SplitIndexTopMask) | ((uint)branch << (3 * _splitLevel));
			_splitLevel++;
		}
		if (record.Count >= Squad.TotalCount)
			record.Reset();
		if (next == null)
		{
			next = _patrolWayPoint.GetNextWayPointPrimary(ref forward);
			if (LeaderIsMe)
				Squad.PatrolForward = forward;
		}
		if (LeaderIsMe)
		{
			CYTimer.Set(ref Squad.PatrolPauseTimer, _patrolWayPoint.CalcPause());
			if (next != null)
				Squad.AlignToRoute(next);
		}
		_patrolWayPoint = next;
		if (next != null)
			SetDestination(next, Squad.TotalCount > 1 && _splitLevel == 0);
	}

	/// <summary>
	/// Leaves the last split of the route, back to the squad's shared index.
	/// </summary>
	private void EndSplit()
	{
		if (_splitLevel == 0)
			return;
		_splitLevel--;
		SplitIndex &= ~(7u << (3 * _splitLevel));
		SplitIndexTopMask = _splitLevel > 0 ? 7u << (3 * (_splitLevel - 1)) : 0u;
		_patrolSpeedAdjust = 1f;
	}

	private void PatrolReset()
	{
		CheckedIn = false;
	}

	/// <summary>
	/// Holds the post: idles about the original facing and sweeps the sensors.
	/// </summary>
	private void Post()
	{
		Lookout();
		IdleBehavior(true, false);
		SweepSearchLight(45f);
	}

	private void PostReset()
	{
		ResetSearchLight();
	}

	private void ReturnToPost()
	{
		if (_previousAction != ActionEnum.returntopost)
			SetBrakeSpeed(0.5f, 1f);
		Lookout();
		MoveAsSquad(OriginalPosition, PatrolSpeed, false, CYSoldierSquad.FormationEnum.none);
		if (MOVER.TargetReached)
			MOVER.RotateTo(OriginalFacing);
	}

	private void ReturnToPostReset()
	{
		MOVER.Reset(false);
	}

	/// <summary>
	/// Straggling ships close up on the leader, who waits; the rally ends when all are close or
	/// its time is up.
	/// </summary>
	private void Rally()
	{
		if (LeaderIsMe)
		{
			if (_previousAction != ActionEnum.rally)
			{
				CYTimer.Set(ref Squad.RallyTimer, RallyInterval);
				SendCommEvent("Rally");
			}
			Squad.CheckForStragglers(this);
			if (CYTimer.Done(Squad.RallyTimer))
				Squad.Stragglers = false;
			MOVER.StopMoving(_brakeSpeed);
			return;
		}
		ShipAIBase leader = Squad.Leader;
		MOVER.MoveTo(leader.MyPosition + SquadOffset - leader.SquadOffset, ChaseSpeed, _brakeSpeed);
		if (_useBoost && !MOVER.TargetReached)
			MOVER.TryBoost(BoostSpaceLong, true);
	}

	private void RallyReset()
	{
		MOVER.Reset(false);
	}

	/// <summary>
	/// Takes a slot at the squad's cover point (or by the object tagged CoverTag) and guards it,
	/// the ships facing apart.
	/// </summary>
	private void Cover()
	{
		if (_coverPosition == Vector3.zero)
		{
			CYCoverPoint point = Squad.CurrentCoverPoint;
			if (point != null && point.Full && point.NextOpen != null)
				point = Squad.CurrentCoverPoint = point.NextOpen;
			if (point != null)
			{
				point.Add(this);
				_coverIndex = Squad.Ships.IndexOf(this);
				_coverPosition = point.NoPoints || _coverIndex >= point.Points.Count ? point.MyPosition + SquadOffset : point.Points[_coverIndex].position;
			}
			else
			{
				List<GameObject> found = CYTagsManager.FindByTag(Squad.CoverTag);
				if (found == null || found.Count == 0)
				{
					Squad.CoverTag = null;
					return;
				}
				found.Sort((a, b) => MyPosition.Distance(a.transform.position).CompareTo(MyPosition.Distance(b.transform.position)));
				_coverPosition = found[0].transform.position + SquadOffset;
			}
			if (LeaderIsMe)
				Squad.FaceApart();
		}
		MoveAsSquad(_coverPosition, PatrolSpeed, false, CYSoldierSquad.FormationEnum.none);
		if (MOVER.TargetReached)
		{
			MOVER.RotateTo(GuardFacing == Vector3.zero ? OriginalFacing : GuardFacing);
			SweepSearchLight(30f);
		}
	}

	private void CoverReset()
	{
		if (Squad != null && Squad.CurrentCoverPoint != null)
			Squad.CurrentCoverPoint.Remove(this);
		ResetCover();
		_coverIndex = -1;
	}

	/// <summary>
	/// The search: the leader sets out the hubs (the last known position, then radial hubs, or
	/// the patrol route's waypoints), the squad goes to each, and the hiding points there are
	/// handed out for inspection. It ends when its time or its searches run out.
	/// </summary>
	private void Search()
	{
		if (_previousAction != ActionEnum.search)
		{
			SetBrakeSpeed(0.5f, 1f);
			SkipFrames = false;
		}
		Lookout();
		if (LeaderIsMe)
		{
			if (Squad.SearchWayPoint == null)
				StartSearch();
			else if (CYTimer.Done(Squad.SearchTimer) || Squad.SearchCount > Squad.MaxSearches)
			{
				SendCommEvent("SearchOver");
				Squad.Reset();
				return;
			}
		}
		if (Squad.SearchWayPoint == null)
		{
			IdleBehavior(false, true);
			return;
		}
		MoveAsSquad(Destination, PatrolSpeed * 1.5f);
		SweepSearchLight(60f, 1.5f);
		if (LeaderIsMe && MOVER.TargetReached && !_pickedHidingPoints)
		{
			CYWayPoint wp = Squad.SearchWayPoint as CYWayPoint;
			if (wp != null)
				PickHidingPoints(wp);
			else
				PickHidingPoints((Vector3)Squad.SearchWayPoint);
			if (Squad.HidingPoints.Count > 0)
				Squad.AssignHidingPoints(true);
			else
				SearchNext();
		}
	}

	private void StartSearch()
	{
		_pickedHidingPoints = false;
		// An assigned search keeps the time it was handed, if any is left.
		if (!Squad.SearchIsAssigned || CYTimer.Done(Squad.SearchTimer))
			CYTimer.Set(ref Squad.SearchTimer, Squad.SearchTimeLimit);
		Vector3 lastPosition = Squad.SearchLocation != Vector3.zero ? Squad.SearchLocation : LastTargetPosition;
		if (Squad.SearchPhase == SearchEnum.none)
			Squad.SearchPhase = lastPosition != Vector3.zero || Squad.PatrolWayPoint == null ? SearchEnum.lastpos : SearchEnum.waypoint;
		SendCommEvent("StartSearch");
		if (Squad.SearchPhase == SearchEnum.waypoint)
		{
			Squad.SearchStartWP = _patrolWayPoint != null ? _patrolWayPoint : Squad.PatrolWayPoint;
			Squad.IsFirstSearchWP = true;
			Squad.SearchWayPoint = Squad.SearchStartWP;
		}
		else
		{
			if (lastPosition == Vector3.zero)
				lastPosition = MyPosition + MyForward * Squad.RadialSearchDistance;
			Squad.LastSearchHub = MyPosition;
			Squad.SearchWayPoint = lastPosition;
			// A search squad splits off to look for a lost target; a sound alone gives none to copy.
			if (Squad.TargetRecord != null)
				Squad.CreateSearchSquad();
		}
	}

	/// <summary>
	/// The leader moves the search on: the next waypoint of the route (the search ends where it
	/// loops, with StopSearchOnLoop), or the next radial hub.
	/// </summary>
	internal void SearchNext()
	{
		_pickedHidingPoints = false;
		foreach (ShipAIBase s in Squad.Ships)
			s._pickedHidingPoints = false;
		CYWayPoint wp = Squad.SearchWayPoint as CYWayPoint;
		if (wp != null)
		{
			Squad.TempSWP = wp;
			CYWayPoint next = wp.GetNextWayPointPrimary(ref Squad.SearchForward);
			Squad.IsFirstSearchWP = false;
			if (next == null || (Squad.StopSearchOnLoop && next == Squad.SearchStartWP))
				Squad.SearchCount = Squad.MaxSearches + 1;
			else
				Squad.SearchWayPoint = next;
			return;
		}
		Vector3 hub = Squad.SearchWayPoint is Vector3 ? (Vector3)Squad.SearchWayPoint : MyPosition;
		Squad.CalcRadialHiding(hub);
		Squad.FindNextSearchHub(Squad.CoverPositions);
	}

	private void SearchReset()
	{
		ResetSearchLight();
	}

	/// <summary>
	/// Goes to the hiding point handed out, looks it over, and reports back to the squad.
	/// </summary>
	private void Inspect()
	{
		if (_previousAction != ActionEnum.inspect)
			CYTimer.Reset(ref _inspectTimer);
		Lookout();
		Vector3 point = HidingPoint is Vector3 ? (Vector3)HidingPoint : ((CYHidingPoint)HidingPoint).MyPosition;
		if (CYTimer.Done(_inspectTimer) && _inspectTimer != 0f)
		{
			object done = HidingPoint;
			_inspectTimer = 0f;
			Squad.ReceiveInspectReport(this);
			if (HidingPoint == done)
				HidingPoint = null;
			return;
		}
		if (_inspectTimer != 0f)
		{
			SweepSearchLight(90f, 2f);
			return;
		}
		MOVER.MoveTo(point, PatrolSpeed * 1.5f, _brakeSpeed);
		if (MOVER.TargetReached)
			CYTimer.Set(ref _inspectTimer, LookInterval);
	}

	/// <summary>
	/// Keeps the hiding point, so a failsafe or path failure can still report it.
	/// </summary>
	internal void AssignHidingPoint(object point)
	{
		HidingPoint = point;
		CYTimer.Reset(ref _inspectTimer);
	}

	private void InspectReset()
	{
		CYTimer.Reset(ref _inspectTimer);
		ResetSearchLight();
	}

	/// <summary>
	/// Stops to look toward a faint contact; each look counts, and past CuriousLimit contacts
	/// count as aware.
	/// </summary>
	private void Curious()
	{
		if (_sensorList.Count == 0)
			return;
		SensorEntry entry = _sensorList[0];
		if (_previousAction != ActionEnum.curious)
		{
			_curiousCount++;
			CYTimer.Set(ref _lookTimer, LookInterval);
			SendCommEvent("Curious", entry.Obj);
		}
		MOVER.StopMoving(_brakeSpeed);
		MOVER.RotateTo(entry.Location - MyPosition);
		SENSORS.SetSensorsHeading(MyTransform.InverseTransformDirection(entry.Location - MyPosition), false);
		if (CYTimer.Done(_lookTimer))
			SensorEntry.Recycle(_sensorList, s => s == entry);
	}

	private void CuriousReset()
	{
		ResetSearchLight();
	}

	/// <summary>
	/// Goes to where something was sensed: an attacker reported is taken as the squad's target;
	/// otherwise, with nothing found there, the squad is told to search the spot.
	/// </summary>
	private void Aware()
	{
		if (_sensorList.Count == 0)
			return;
		SensorEntry entry = _sensorList[0];
		if (_previousAction != ActionEnum.aware)
		{
			SendCommEvent("Aware", entry.Obj);
			CYTimer.Reset(ref _lookTimer);
		}
		if (LeaderIsMe)
			SpreadAlert();
		if (entry.Type == ReferenceTypeEnum.report && entry.Obj != null)
		{
			NewSquadTarget(entry.Obj, GetTargetType(entry.Obj), TargetStatusEnum.unsure, ReportEnum.yes);
			SensorEntry.Recycle(_sensorList);
			return;
		}
		if (_lookTimer == 0f)
		{
			MOVER.MoveTo(entry.Location, ChaseSpeed, _brakeSpeed);
			if (MOVER.TargetReached)
				CYTimer.Set(ref _lookTimer, LookInterval);
			return;
		}
		SweepSearchLight(90f, 2f);
		if (CYTimer.Done(_lookTimer))
		{
			Squad.SearchLocation = entry.Location;
			Squad.ReceiveAwareReport();
		}
	}

	private void AwareReset()
	{
		CYTimer.Reset(ref _lookTimer);
		SensorEntry.Recycle(_sensorList);
	}

	#endregion
}
