/*
 * Coordinates a group of ship AI members as one Unity component. It keeps a rank-sorted member
 * list with per-rank start and count indexes, plus lists kept parallel to it. It shares one pooled
 * target record and target status among members, and drives group behaviour: patrol, search and
 * hiding-point inspection, cover, target reporting, threat triggering, radial surround positions,
 * and the barracuda approach, attack and retreat cycle. Update runs Initialize once, removes
 * destroyed ships, refreshes target status and the squad centre, may spawn a report squad or
 * trigger threats, then calls each member's DoUpdate. Squads split and merge through a shared
 * static pool, and members move by TransferMember, which pairs the source squad's DeleteMember
 * with AddMember here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Valrinix;

/// <summary>
/// Implements CYPoolableType so the nested SquadPool can reuse instances through ObjectPoolInit and
/// ObjectPoolRecycle instead of instantiating a prefab for every split-off squad.
/// </summary>
[Serializable]
public class CYSoldierSquad : MonoBehaviour, CYPoolableType
{
    /// <summary>
    /// Only the sign matters in this class: a negative value makes Background true. Background
    /// squads skip pathfinding setup, report squads, threat triggering and threat weeding, and use
    /// simplified barracuda and turn positions.
    /// </summary>
    public float YPlane;

    /// <summary>
    /// Stored as a byte. Passing none to CheckForMoveAdjust means "use the squad's FormationType";
    /// if FormationType is also none, no move adjustment is produced.
    /// </summary>
    public enum FormationEnum : byte
    {
        flock = 0,
        snake = 1,
        none = 2
    }
    
    /// <summary>
    /// Appends the instance id so squads cloned from the same prefab, which share a GameObject
    /// name, still get distinct names in trace output.
    /// </summary>
    public string Name { get { return this.gameObject.name + this.GetInstanceID(); } }
    public FormationEnum FormationType;
    public bool Background { get { return YPlane < 0f; } }
    /// <summary>
    /// Only MaxPoints gets the initializer of 10; Points and MinPoints start at 0. Points is a
    /// running sum of member Points, kept by AddMember and DeleteMember and compared with MaxPoints
    /// in SquadsExceedPoints.
    /// </summary>
    public float Points, MinPoints, MaxPoints = 10f;
    /// <summary>
    /// Cap on the combined member count two squads may have before SquadsExceedPoints reports that
    /// merging them is too much.
    /// </summary>
    public int MaxShips = 5;

    /// <summary>
    /// Cached in Awake so per-frame code avoids repeated transform lookups.
    /// </summary>
    private Transform _myTransform;
    internal Transform MyTransform { get { return _myTransform; } }
    /// <summary>
    /// Looked up by StartPF; stays null for background squads created from the scene, and
    /// GetTurnPosition only uses it on the non-background path.
    /// </summary>
    private IPathFinder PF;
    public GameObject SquadPrefab;
    /// <summary>
    /// When set, an emptied squad goes back to the pool in SquadEmpty and AbsorbSquad instead of
    /// only being cleared. SquadPool.AddObjects sets it on every squad it creates.
    /// </summary>
    public bool DestroyWhenEmpty;
    /// <summary>
    /// True for squads placed in the scene, so their first Update collects child ships through
    /// Initialize. Pool-created squads clear it, because their members arrive by TransferMember
    /// rather than as child components.
    /// </summary>
    private bool _needInit = true;

    public CYLeash Leash;
    public CYWayPoint PatrolWayPoint;
    /// <summary>
    /// Cleared by InitPatrol and ResetCheckIn; ResetCheckIn also clears each member's CheckedIn
    /// flag so CheckedIn() starts counting from zero.
    /// </summary>
    internal CYWayPoint CheckinWP;
    public bool PatrolForward = true;
    internal bool WaitAtNextWP;
    /// <summary>
    /// Either a CYWayPoint or a boxed Vector3, as the DrawSearch code tests both types before
    /// reading a position from it.
    /// </summary>
    private object _pursuitDestination;
    internal object PursuitDestination
    {
        get { return _pursuitDestination; }
        // A non-null value is pushed to every member at once with adjustLeader true. Assigning
        // null only clears the field and leaves the members' current destinations untouched.
        set
        {
            _pursuitDestination = value;
            if (value != null)
                SetDestinations(value, true);
        }
    }

    public bool SplitToSearch = true;
    /// <summary>
    /// PrevSearchPhase is reset alongside SearchPhase by InitMinor; AssignSearch puts SearchPhase
    /// straight into waypoint.
    /// </summary>
    internal ShipAIBase.SearchEnum SearchPhase, PrevSearchPhase;
    private object _searchWayPoint;
    /// <summary>
    /// Holds a CYWayPoint or a boxed Vector3. Setting it forwards a non-null value to every member
    /// with adjustLeader false; null only clears the field.
    /// </summary>
    internal object SearchWayPoint
    {
        get { return _searchWayPoint; }
        set
        {
            _searchWayPoint = value;
            if (value != null)
                SetDestinations(value, false);
        }
    }
    /// <summary>
    /// When set, SetSearchWayPoint takes LastSearchHub from it rather than from the current
    /// SearchWayPoint, then clears it, so it overrides which point counts as the previous hub
    /// exactly once.
    /// </summary>
    internal object TempSWP;
    internal CYWayPoint SearchStartWP;
    internal bool IsFirstSearchWP, SearchForward;
    internal Vector3 SearchLocation = Vector3.zero;
    /// <summary>
    /// Set by AssignSearch on a squad that was handed a search by another squad; cleared by
    /// CancelSearch, AssignCoverPoint and InitMinor.
    /// </summary>
    internal bool SearchIsAssigned;
    public bool ExactTimeLimit;
    public float SearchTimeLimit = 200f;
    public bool StopSearchOnLoop = true;
    /// <summary>
    /// Only MaxSearches gets the initializer of 3; SearchCount starts at 0 and is reset by
    /// LeaveCoverPoint, CancelSearch, AssignCoverPoint and InitMinor, and copied by AssignSearch.
    /// </summary>
    public int SearchCount, MaxSearches = 3;
    /// <summary>
    /// In AssignHidingPoints, a searching squad leaves its leader out of the inspection only when
    /// it has more ships than this. With the default 2, a squad of three starts assigning from
    /// index 1, while a squad of two includes the leader.
    /// </summary>
    public int LeaderInspectsLimit = 2;
    /// <summary>
    /// FindNextSearchHub rotates the previous search direction by a random angle between these only
    /// when the maximum exceeds the minimum; equal values (both 0 by default) disable the rotation.
    /// </summary>
    public float MinRadialSearchAngle, MaxRadialSearchAngle;
    /// <summary>
    /// Counts hiding points handed to members that are still being inspected. AssignHidingPoints
    /// sets it, and ReceiveInspectReport decrements it; at zero the leader is told to search the
    /// next hub.
    /// </summary>
    private int _inspectCount;
    /// <summary>
    /// Entries are either boxed Vector3 positions or CYHidingPoint components; every reader tests
    /// both types.
    /// </summary>
    internal List<object> HidingPoints = new List<object>();
    /// <summary>
    /// Vector3.zero means no hub yet. The gizmo code skips drawing it, and FindNextSearchHub
    /// measures its reference direction from the radial centre to this point.
    /// </summary>
    internal Vector3 LastSearchHub = Vector3.zero;
    /// <summary>
    /// Besides feeding CalcRadialHiding, it sets the cut-off in FindNextSearchHub: a radial must
    /// reach farther than 0.8 times this value (24 with the default 30) to count as a good search
    /// direction.
    /// </summary>
    public float RadialInspectRange = 30f;
    /// <summary>
    /// FindNextSearchHub extends good radials outward by this minus RadialInspectRange. With the
    /// defaults that is 45 - 30 = 15 units past the radial end point. CreateSearchSquad also places
    /// a new squad's first hub this far ahead of the centre.
    /// </summary>
    public float RadialSearchDistance = 45f;
    /// <summary>
    /// Written only by CheckForStragglers.
    /// </summary>
    internal bool Stragglers;

    public CYCoverPoint CoverPoint;
    internal string CoverTag;
    internal CYCoverPoint CurrentCoverPoint;

    /// <summary>
    /// Sorted by ascending Rank, so index 0 is the Leader. Each rank occupies one contiguous block
    /// described by _shipStart and _shipCount, and _predictedShipPositions and _shipRP are kept
    /// index-aligned with this list.
    /// </summary>
    private List<ShipAIBase> _ships = new List<ShipAIBase>();
    public List<ShipAIBase> Ships { get { return _ships; } }
    /// <summary>
    /// Out-of-range indexes return null instead of throwing.
    /// </summary>
    public ShipAIBase Ship(int i) { if (i >= 0 && i < _ships.Count) return _ships[i]; else return null; }
    public int TotalCount { get { return _ships.Count; } }
    /// <summary>
    /// Per-rank member counts, allocated in Allocate with ShipAIBase.NumShipTypes entries; the
    /// start index of each block lives in _shipStart.
    /// </summary>
    private int[] _shipCount;
    /// <summary>
    /// Out-of-range ranks read as 0; the setter and the increment and decrement helpers do no such
    /// bounds check.
    /// </summary>
    public int GetShipCount(int rank) { if (rank >= 0 && rank < ShipAIBase.NumShipTypes) return _shipCount[rank]; else return 0; }
    internal void SetShipCount(int rank, int n) { _shipCount[rank] = n; }
    private int IncrementShipCount(int rank) { return ++_shipCount[rank]; }
    private int DecrementShipCount(int rank) { return --_shipCount[rank]; }
    /// <summary>
    /// Counts members with exactly the same SplitIndex, including the given ship itself, so the
    /// result is at least 1 when that ship is a member.
    /// </summary>
    internal int SplitCount(ShipAIBase ship)
    {
        int n = 0;
        for (int i = 0; i < _ships.Count; ++i)
            if (_ships[i].SplitIndex == ship.SplitIndex)
                ++n;
        return n;
    }
    /// <summary>
    /// Clears the ship's SplitIndexTopMask bits and counts members whose index, with their own mask
    /// cleared, matches. Ships whose split indexes differ only in those top bits therefore fall
    /// into the same group.
    /// </summary>
    internal int PreviousSplitCount(ShipAIBase ship)
    {
        uint psi = ship.SplitIndex & ~ship.SplitIndexTopMask, n = 0;
        for (int i = 0; i < _ships.Count; ++i)
            if ((_ships[i].SplitIndex & ~_ships[i].SplitIndexTopMask) == psi)
                ++n;
        return (int)n;
    }
    /// <summary>
    /// Sums the counts of every rank numbered below the given one, which sit earlier in the list.
    /// With standoff, only ranks whose leader has LowerRanksStandoff count. Example: counts [1, 3,
    /// 2] and rank 2 gives 1 + 3 = 4; rank 0 always gives 0.
    /// </summary>
    internal int GetHigherShipCount(int rank, bool standoff = false)
    {
        int count = 0;
        for (int i = rank - 1; i >= 0; --i)
            if (_shipCount[i] > 0)
                if (!standoff || RankLeader(i).LowerRanksStandoff)
                    count += _shipCount[i];
        return count;
    }
    /// <summary>
    /// Members that do not attack, or are currently disengaged; recomputed on every read.
    /// </summary>
    internal int CountForDodge
    {
        get
        {
            int count = 0;
            for (int i = 0; i < _ships.Count; ++i)
                if (!_ships[i].ShipAttacks || _ships[i].Disengaged)
                    ++count;
            return count;
        }
    }
    /// <summary>
    /// Index of each rank's first member in _ships, or -1 while the rank is empty. Allocate and
    /// ClearLists set every entry to -1.
    /// </summary>
    private int[] _shipStart;
    internal int GetShipStart(int rank) { return _shipStart[rank]; }
    private void SetShipStart(int rank, int n) { _shipStart[rank] = n; }
    /// <summary>
    /// The end is exclusive. Start 2 with a count of 3 gives the range [2, 5). Returns false for an
    /// empty rank, whose start is -1; callers then skip their loops.
    /// </summary>
    internal bool ShipStartEnd(int rank, out int start, out int end)
    {
        start = _shipStart[rank];
        end = start + _shipCount[rank];
        return start >= 0;
    }
    /// <summary>
    /// Run after a ship has been inserted into the given rank: every later non-empty rank block
    /// moved down by one slot. Example: starts [0, 2, -1, 4] after inserting a rank-1 ship become
    /// [0, 2, -1, 5]; empty ranks keep -1.
    /// </summary>
    private void ShuffleStartOut(int rank)
    {
        for (int i = rank + 1; i < ShipAIBase.NumShipTypes; ++i)
            if (_shipStart[i] > -1)
                ++_shipStart[i];
    }
    /// <summary>
    /// Mirror of ShuffleStartOut after a removal: every later non-empty rank block moved up one
    /// slot.
    /// </summary>
    private void ShuffleStartIn(int rank)
    {
        for (int i = rank + 1; i < ShipAIBase.NumShipTypes; ++i)
            if (_shipStart[i] > -1)
                --_shipStart[i];
    }
    /// <summary>
    /// Walks ranks from highest to lowest and returns the first whose start is at or before index.
    /// Empty ranks (start -1) are skipped.
    /// </summary>
    private int FindShipRank(int index)
    {
        for (int i = ShipAIBase.NumShipTypes - 1; i >= 0; --i)
            if (GetShipStart(i) >= 0 && index >= GetShipStart(i))
                return i;
        return -1;
    }

    /// <summary>
    /// Simply the first list entry, so the leader is a ship of the lowest-numbered rank present and
    /// changes whenever such a ship is added or removed.
    /// </summary>
    public ShipAIBase Leader
    {
        get
        {
            if (_ships.Count == 0)
                return null;
            return _ships[0];
        }
    }

    /// <summary>
    /// The first ship in that rank's block, or null when the rank is out of range or empty.
    /// </summary>
    public ShipAIBase RankLeader(int rank)
    {
        if (rank >= 0 && rank < ShipAIBase.NumShipTypes && _shipCount[rank] != 0)
            return _ships[_shipStart[rank]];
        return null;
    }
    
    /// <summary>
    /// False for an empty squad, so an empty squad is not treated as a sniper group.
    /// </summary>
    public bool OnlySnipers
    {
        get
        {
            if (_ships.Count == 0) return false;
            for (int i = 0; i < _ships.Count; ++i)
                if (_ships[i].CurrentTacticalType != ShipAIBase.ShipTypeEnum.sniper)
                    return false;
            return true;
        }
    }

    /// <summary>
    /// Average of members' health percentages; 0 for an empty squad.
    /// </summary>
    public float HealthPercentage
    {
        get
        {
            if (_ships.Count == 0) return 0f;
            float perc = 0f;
            for (int i = 0; i < _ships.Count; ++i) perc += _ships[i].CY.HealthPercentage;
            return (perc / _ships.Count);
        }
    }

    // radial analysis
    private float RadialTimer;
    /// <summary>
    /// Per-rank throttle: UpdateTacticalPositions returns early while that rank's timer runs and
    /// re-arms it with RadialInterval.
    /// </summary>
    private float[] _tacticalTimers;
    /// <summary>
    /// Radial index per member, aligned with _ships. AddMember, DeleteMember and RemoveAt insert or
    /// remove the same slot, PickSurroundPoints pads it to the member count, and
    /// ResetTacticalPositions zeroes it.
    /// </summary>
    private List<int> _shipRP = new List<int>();
    /// <summary>
    /// Chooses between UpdateSurroundPoints and PickSurroundPoints in UpdateTacticalPositions;
    /// GetRadialPositions also sets it for every barracuda rank.
    /// </summary>
    internal bool HaveTacticalPositions(int rank) { return _haveTacticalPositions[rank]; }
    private bool[] _haveTacticalPositions;
    /// <summary>
    /// Created once in Allocate with the squad's Background flag at that moment. The loops in this
    /// class treat its radial arrays as 16 entries around RadialCenter.
    /// </summary>
    internal RadialAnalysis RADIAL;
    internal Vector3 RadialCenter { get { return RADIAL.RadialCenter; } set { RADIAL.RadialCenter = value; } }
    internal Single[] RadialDistances { get { return RADIAL.RadialDistances; } }
    internal Vector3[] RadialPositions { get { return RADIAL.RadialPositions; } }
    internal List<Vector3> CoverPositions { get { return RADIAL.CoverPositions; } }
    internal void ClearRadials() { RADIAL.ClearRadials(); }
    internal void ClearCover() { RADIAL.ClearCover(); }
    /// <summary>
    /// Fixes the second numeric argument at 4 and the flag at false; RandomizePosition calls the
    /// analysis directly with other values.
    /// </summary>
    internal void CalcRadialHiding(Vector3 center) { RADIAL.CalcRadialHiding(center, RadialInspectRange, 4f, false); }
    /// <summary>
    /// One entry per rank, created lazily: every accessor below calls InitBarracudaTactics first,
    /// so even reading a value creates the entry. The gizmo code therefore tests for null before
    /// reading.
    /// </summary>
    private BarracudaTactics[] _barracudaTactics;
    internal void InitBarracudaTactics(int rank) { if (_barracudaTactics[rank] == null) _barracudaTactics[rank] = new BarracudaTactics(); }
    internal float TurnPositionTimer(int rank) { InitBarracudaTactics(rank); return _barracudaTactics[rank].TurnPositionTimer; }
    internal void SetTurnPositionTimer(int rank, float value) { InitBarracudaTactics(rank); _barracudaTactics[rank].TurnPositionTimer = value; }

    // barracuda tactics
    internal ShipAIBase.AttackEnum CurrentPhase(int rank) { InitBarracudaTactics(rank); return _barracudaTactics[rank].CurrentPhase; }
    internal void SetCurrentPhase(int rank, ShipAIBase.AttackEnum phase) { InitBarracudaTactics(rank); _barracudaTactics[rank].CurrentPhase = phase; }
    internal ShipAIBase.AttackEnum NextPhase(int rank) { InitBarracudaTactics(rank); return _barracudaTactics[rank].NextPhase; }
    internal void SetNextPhase(int rank, ShipAIBase.AttackEnum phase) { InitBarracudaTactics(rank); _barracudaTactics[rank].NextPhase = phase; }
    internal int ApproachRadial(int rank) { InitBarracudaTactics(rank); return _barracudaTactics[rank].ApproachRadial; }
    internal void SetApproachRadial(int rank, int index) { InitBarracudaTactics(rank); _barracudaTactics[rank].ApproachRadial = index; }
    internal Vector3 ApproachPosition(int rank) { InitBarracudaTactics(rank); return _barracudaTactics[rank].ApproachPosition; }
    internal void SetApproachPosition(int rank, Vector3 position) { InitBarracudaTactics(rank); _barracudaTactics[rank].ApproachPosition = position; }
    /// <summary>
    /// The reset helpers mark a slot as unset with radial -1 and Vector3.zero. The drawing code and
    /// later position calculations test for zero to tell whether a position exists.
    /// </summary>
    internal void ResetApproachPosition(int rank) { InitBarracudaTactics(rank); _barracudaTactics[rank].ApproachRadial = -1; _barracudaTactics[rank].ApproachPosition = Vector3.zero; }
    internal int RetreatRadial(int rank) { InitBarracudaTactics(rank); return _barracudaTactics[rank].RetreatRadial; }
    internal void SetRetreatRadial(int rank, int index) { InitBarracudaTactics(rank); _barracudaTactics[rank].RetreatRadial = index; }
    internal Vector3 RetreatPosition(int rank) { InitBarracudaTactics(rank); return _barracudaTactics[rank].RetreatPosition; }
    internal void SetRetreatPosition(int rank, Vector3 position) { InitBarracudaTactics(rank); _barracudaTactics[rank].RetreatPosition = position; }
    internal void ResetRetreatPosition(int rank) { InitBarracudaTactics(rank); _barracudaTactics[rank].RetreatRadial = -1; _barracudaTactics[rank].RetreatPosition = Vector3.zero; }
    internal int AttackRadial(int rank) { InitBarracudaTactics(rank); return _barracudaTactics[rank].AttackRadial; }
    internal void SetAttackRadial(int rank, int index) { InitBarracudaTactics(rank); _barracudaTactics[rank].AttackRadial = index; }
    internal Vector3 AttackPosition(int rank) { InitBarracudaTactics(rank); return _barracudaTactics[rank].AttackPosition; }
    internal void SetAttackPosition(int rank, Vector3 position) { InitBarracudaTactics(rank); _barracudaTactics[rank].AttackPosition = position; }
    internal void ResetAttackPosition(int rank) { InitBarracudaTactics(rank); _barracudaTactics[rank].AttackRadial = -1; _barracudaTactics[rank].AttackPosition = Vector3.zero; }
    internal Vector3 TurnPosition(int rank) { InitBarracudaTactics(rank); return _barracudaTactics[rank].TurnPosition; }
    internal void SetTurnPosition(int rank, Vector3 position) { InitBarracudaTactics(rank); _barracudaTactics[rank].TurnPosition = position; }
    internal void ResetTurnPosition(int rank) { InitBarracudaTactics(rank); _barracudaTactics[rank].TurnPosition = Vector3.zero; }
    internal Vector3 TurnPositionTemp(int rank) { InitBarracudaTactics(rank); return _barracudaTactics[rank].TurnPositionTemp; }
    internal void SetTurnPositionTemp(int rank, Vector3 position) { InitBarracudaTactics(rank); _barracudaTactics[rank].TurnPositionTemp = position; }
    internal bool TurnRequested(int rank) { InitBarracudaTactics(rank); return _barracudaTactics[rank].TurnRequested; }
    internal void SetTurnRequested(int rank, bool value) { InitBarracudaTactics(rank); _barracudaTactics[rank].TurnRequested = value; }
    // barracuda tactics

    private List<ShipAIBase> _disengaged;
    public bool ShipsAreDisengaged { get { return _disengaged != null && _disengaged.Count > 0; } }
    private bool ShipIsDisengaged(ShipAIBase s) { return _disengaged != null && _disengaged.Count > 0 && _disengaged.Contains(s); }
    private int DisengagedCount { get { return (_disengaged == null) ? 0 : _disengaged.Count; } }

    /// <summary>
    /// ThreatRecord objects are pooled: WeedThreats and ClearLists recycle them, and
    /// CopyConfigValues gives a new squad its own copies. AbsorbSquad moves records between squads
    /// instead of copying them.
    /// </summary>
    private List<ThreatRecord> _threats = new List<ThreatRecord>();
    internal List<ThreatRecord> Threats { get { return _threats; } }

    /// <summary>
    /// Counter rather than a flag: setting Attacking true adds one and false subtracts one, so each
    /// true must be balanced. Two ships setting true and one setting false leaves the squad
    /// attacking.
    /// </summary>
    private int _attackCount;
    public bool Attacking { get { return _attackCount > 0; } internal set { _attackCount += (value ? 1 : -1); } }

    /// <summary>
    /// Radius of the physics overlap in CheckTriggerableThreats; a value of 0 or less skips the
    /// overlap and uses only the recorded threats.
    /// </summary>
    public float TriggerRange = 20f;
    /// <summary>
    /// TriggerChance and TriggerRecover are read in this class only when Allocate creates
    /// _triggerDice. MergeConfigValues changes the fields, but the dice is not rebuilt here
    /// afterwards.
    /// </summary>
    public float TriggerChance = 75f;
    public float TriggerRecover = 1f;
    private CYDice _triggerDice;
    private float _triggerTimer, _weedThreatsTimer;
    /// <summary>
    /// Seconds of look-ahead: both the target's predicted position and each member's predicted
    /// position are current position plus velocity times this. With 0.5 and velocity (8, 0, 0), the
    /// prediction is 4 units ahead.
    /// </summary>
    public float MovePredictInterval = 0.5f;
    private Vector3 _predictedTargetPosition = Vector3.zero;
    /// <summary>
    /// Index-aligned with _ships like _shipRP; created and padded in CheckTriggerableThreats and
    /// kept aligned by the add and remove methods.
    /// </summary>
    private List<Vector3> _predictedShipPositions;
    public float LostLOSInterval = 4f;
    public float LostTargetInterval = 10f;
    public float LostTargetUnsureInterval = 8f;
    public float SplitToSearchInterval = 5f;
    public float RadialInterval = 1.5f;
    public float TriggerInterval = 0.15f;
    private float _weedThreatsInterval = 1.0f;
    /// <summary>
    /// Despite the name, UpdateTimers decreases this countdown by 1 per Update call, so it runs in
    /// frames; the timeout warning in BeginBarracudaPhase reports it as frames.
    /// </summary>
    internal float BarracudaTurnPositionTimeLimit = 10f;

    // reporting
    private const string _ReportTag = "ReportToMe";
    public Transform ReportTo;
    /// <summary>
    /// Set by RequestReportSquad and acted on in the next non-background Update, which clears it
    /// before calling CreateReportSquad.
    /// </summary>
    private bool _reportRequested;
    /// <summary>
    /// The squad that reports on this squad's behalf. It equals this when this squad is itself the
    /// reporting squad, which is what SquadIsReporting tests.
    /// </summary>
    private CYSoldierSquad _reporter;
    /// <summary>
    /// Scans from the end of the rank-sorted list, so the last member that reports targets is
    /// chosen and the leader only when no later ship reports.
    /// </summary>
    internal ShipAIBase NextReporter
    {
        get
        {
            for (int i = _ships.Count - 1; i >= 0; --i)
                if (_ships[i].ReportsTarget)
                    return _ships[i];
            return null;
        }
    }
    /// <summary>
    /// False for an empty squad; otherwise true only when every member reports targets.
    /// </summary>
    public bool OnlyShipsThatReport
    {
        get
        {
            if (_ships.Count == 0) return false;
            for (int i = 0; i < _ships.Count; ++i)
                if (!_ships[i].ReportsTarget)
                    return false;
            return true;
        }
    }
    public bool SquadIsReporting { get { return _reporter == this; } }
    private Transform _reportingTo;
    public Transform ReportingTo { get { return _reportingTo; } internal set { _reportingTo = value; } }
    /// <summary>
    /// Squads this reporting squad represents; each of them points back here through _reporter.
    /// </summary>
    private List<CYSoldierSquad> _reportingFor;
    public bool ReportingFor(CYSoldierSquad s) { return _reportingFor != null && _reportingFor.Contains(s); }
    /// <summary>
    /// Adding a squad twice is ignored; a new entry also sets that squad's _reporter back-link to
    /// this squad.
    /// </summary>
    internal void ReportFor(CYSoldierSquad s)
    {
        if (_reportingFor == null) _reportingFor = new List<CYSoldierSquad>();
        if (!_reportingFor.Contains(s)) { _reportingFor.Add(s); s._reporter = this; }
    }
    /// <summary>
    /// Clears the back-link only on represented squads that still have members and still point
    /// here, so a squad that has moved to another reporter keeps its link.
    /// </summary>
    internal void CancelReporting()
    {
        if (_reportingFor != null)
        {
            for (int i = 0; i < _reportingFor.Count; ++i)
                if (_reportingFor[i].TotalCount > 0 && _reportingFor[i]._reporter == this)
                    _reportingFor[i]._reporter = null;
            _reportingFor.Clear();
        }
        _reporter = null;
        _reportingTo = null;
    }
    /// <summary>
    /// Unlike CancelReporting, it leaves the represented squads' _reporter links alone and only
    /// clears this squad's side.
    /// </summary>
    internal void ResetReporting()
    {
        _reportRequested = false;
        _reporter = null;
        _reportingTo = null;
        if (_reportingFor != null)
            _reportingFor.Clear();
    }

    // TargetInfo
    private TargetInfo _targetRecord;
    internal TargetInfo TargetRecord
    {
        get { return _targetRecord; }
        set
        {
            // Null recycles the current record and restarts LostTargetTimer; a non-null value is
            // stored directly.
            if (value == null)
            {
                if (_targetRecord != null)
                {
                    TargetInfo.Recycle(_targetRecord);
                    _targetRecord = null;
                    TargetHasAttackSegment = false;
                    CYTimer.Reset(ref LostTargetTimer);
                }
            }
            else
                _targetRecord = value;
        }
    }
    /// <summary>
    /// Both overloads return false without a record; otherwise they return whatever UpdateInfo
    /// returns.
    /// </summary>
    internal bool CopyTargetInfo(TargetInfo t) { return TargetRecord != null && TargetRecord.UpdateInfo(t); }
    internal bool CopyTargetInfo(Vector3 pos, Vector3 vel, float time) { return TargetRecord != null && TargetRecord.UpdateInfo(pos, vel, time); }
    /// <summary>
    /// Creates a fresh pooled record and applies the status to members that track the squad's
    /// target rather than their own record. Defaults mean a player target with perfect status.
    /// </summary>
    public void SetTarget(GameObject target, TargetInfo.TargetEnum type = TargetInfo.TargetEnum.player, ShipAIBase.TargetStatusEnum status = ShipAIBase.TargetStatusEnum.perfect)
    {
        TargetRecord = TargetInfo.NewTargetInfo(target, type, status);
        SetStayOnTarget(); SetTargetStatus(status);
    }
    public Transform Target { get { return TargetRecord != null ? TargetRecord.Target : null; } }
    public object Entity { get { return TargetRecord != null ? TargetRecord.Entity : null; } }
    public int NumberOfTargets { get { return TargetRecord != null ? TargetRecord.Targets.Count : 0; } }
    public int NumberOfEntities { get { return TargetRecord != null && TargetRecord.Entities != null ? TargetRecord.Entities.Count : 0; } }
    public bool TargetHasAttackSegment
    {
        get { return TargetRecord != null && TargetRecord.HasAttackSegment; }
        set { if (TargetRecord != null) TargetRecord.HasAttackSegment = value; }
    }
    public TargetInfo.TargetEnum TargetType { get { return TargetRecord != null ? TargetRecord.Type : TargetInfo.TargetEnum.none; } }
    public float LastTargetTime
    {
        // float.MinValue without a record, so any real report time compares as newer in
        // ReceiveTargetReport.
        get { return TargetRecord != null ? TargetRecord.LastTime : float.MinValue; }
        set { if (TargetRecord != null) TargetRecord.LastTime = value; }
    }
    public Vector3 LastTargetPosition
    {
        // Returns Vector3.zero when there is no record or the record's time is still exactly 0, so
        // an unset record does not send members to its default position.
        get { return TargetRecord != null && LastTargetTime != 0f ? TargetRecord.LastPosition : Vector3.zero; }
        set { if (TargetRecord != null) TargetRecord.LastPosition = value; }
    }
    internal bool TargetDestroyed { get { return TargetRecord != null && TargetRecord.Destroyed; } }

    // status
    private const float _SpeedAccumFrames = 30f;
    private const float _SpeedAccumWeight = 0.9f;
    /// <summary>
    /// These timers are handled through CYTimer.Set, Reset, Done, Running and Remaining rather than
    /// read as plain numbers.
    /// </summary>
    internal float PatrolPauseTimer;
    private float _lostLOSTimer;
    internal float LostTargetTimer;
    internal float SplitToSearchTimer;
    internal float RallyTimer;
    internal float BoredTimer;
    internal float SearchTimer;
    /// <summary>
    /// Status values are compared with &lt; and &gt;, so the enum's declaration order carries
    /// meaning. Without a record, reads give none and writes are ignored.
    /// </summary>
    public ShipAIBase.TargetStatusEnum TargetStatus
    {
        get { return TargetRecord != null ? TargetRecord.Status : ShipAIBase.TargetStatusEnum.none; }
        set { if (TargetRecord != null) TargetRecord.Status = value; }
    }
    /// <summary>
    /// Statuses above known are refused when there is no record. Unsure restarts LostTargetTimer
    /// with LostTargetUnsureInterval. Members with their own record keep their status; the others
    /// take the new one, and for known or unsure they are sent to LastTargetPosition.
    /// </summary>
    public void SetTargetStatus(ShipAIBase.TargetStatusEnum status)
    {
        if (status > ShipAIBase.TargetStatusEnum.known && TargetRecord == null) return; // danger, will robinson!
        if (status == ShipAIBase.TargetStatusEnum.unsure)
            CYTimer.Set(ref LostTargetTimer, LostTargetUnsureInterval);
        TargetStatus = status;
        foreach (ShipAIBase s in _ships)
            if (!s.HaveTargetRecord)
            {
                s.TargetStatus = status;
                if (status == ShipAIBase.TargetStatusEnum.known || status == ShipAIBase.TargetStatusEnum.unsure)
                    s.Destination = LastTargetPosition;
            }
    }
    /// <summary>
    /// Needs an existing record. It also stamps the position and Time.time into the record, but
    /// unlike the other overload it does not redirect members.
    /// </summary>
    public void SetTargetStatus(ShipAIBase.TargetStatusEnum status, Vector3 position)
    {
        if (TargetRecord == null) return;
        if (status == ShipAIBase.TargetStatusEnum.unsure)
            CYTimer.Set(ref LostTargetTimer, LostTargetUnsureInterval);
        TargetStatus = status;
        LastTargetPosition = position;
        LastTargetTime = Time.time;
        foreach (ShipAIBase s in _ships)
            if (!s.HaveTargetRecord)
                s.TargetStatus = status;
    }
    /// <summary>
    /// Drops the status one step: los or clear to inrange, inrange to unsure, unsure, intel and
    /// seen to known, known to lost, lost to none and a full Reset. Statuses not listed stay as
    /// they are.
    /// </summary>
    public void DownGradeTargetStatus()
    {
        switch (this.TargetStatus)
        {
            case ShipAIBase.TargetStatusEnum.los:
            case ShipAIBase.TargetStatusEnum.clear:
                this.SetTargetStatus(ShipAIBase.TargetStatusEnum.inrange);
                break;
            case ShipAIBase.TargetStatusEnum.inrange:
                this.SetTargetStatus(ShipAIBase.TargetStatusEnum.unsure);
                break;
            case ShipAIBase.TargetStatusEnum.unsure:
            case ShipAIBase.TargetStatusEnum.intel:
            case ShipAIBase.TargetStatusEnum.seen:
                this.SetTargetStatus(ShipAIBase.TargetStatusEnum.known);
                break;
            case ShipAIBase.TargetStatusEnum.known:
                this.SetTargetStatus(ShipAIBase.TargetStatusEnum.lost);
                break;
            case ShipAIBase.TargetStatusEnum.lost:
                this.SetTargetStatus(ShipAIBase.TargetStatusEnum.none);
                this.Reset();
                break;
        }
    }
    /// <summary>
    /// Forwards to every member.
    /// </summary>
    internal void SetStayOnTarget() { foreach (ShipAIBase s in _ships) s.SetStayOnTarget(); }
    // objects in background scene movement is always significant
    internal bool TargetMoving { get { return Background || _targetSpeedAccum > 1f; } }
    /// <summary>
    /// Vector3.zero when no prediction is active; the gizmo code skips drawing it then.
    /// </summary>
    public Vector3 PredictedTargetPosition { get { return _predictedTargetPosition; } }
    public Vector3 CenterPoint { get { return _centerpoint; } }
    public Vector3 Forward { get { return _forward; } }
    internal Vector3 Heading { get { return _heading; } set { _heading = value; } }
    /// <summary>
    /// Largest member view range; float.MinValue for an empty squad.
    /// </summary>
    public float ViewRange { get { float range = float.MinValue; foreach (ShipAIBase s in _ships) { if (s.ViewRange > range) range = s.ViewRange; } return range; } }

    /// <summary>
    /// Mean x and z of the members with y forced to 0, recomputed by UpdateSpatialInfo.
    /// </summary>
    private Vector3 _centerpoint;
    private Vector3 _forward;
    /// <summary>
    /// Helper transform created in Allocate under the pool container. UpdateSpatialInfo moves it to
    /// the centre point, and AlignToRoute and AlignToHeading turn it to face the heading.
    /// </summary>
    internal Transform Center;
    /// <summary>
    /// Direction the squad is meant to travel, set by InitPatrol, AlignToRoute and AlignToHeading;
    /// the gizmo draws it next to the members' averaged forward.
    /// </summary>
    private Vector3 _heading;

    // simple ai
    public bool NoSimpleAI;
    private bool _simpleAI; // simple ai simulates ai's by a single entity
    /// <summary>
    /// returns weather or not the group individual ships should perform the AI
    /// </summary>
    /// <returns></returns>
    public bool SimpleAI
    {
        get { return _simpleAI; }
        private set
        {
            if (NoSimpleAI || CYSimpleAI.Mode == CYSimpleAI.ActiveEnum.never) return;
            _simpleAI = value;
            foreach (ShipAIBase ship in _ships)
                ship.SimpleAI = value;
        }
    }
    /// <summary>
    /// Number of members currently asking for simple AI. The group switches on only when it matches
    /// the member count.
    /// </summary>
    private int _simpleAIRequests;
    /// <summary>
    /// this is used by the individual ships to ask for group-wide simple ai. when all individual ships are removed a group will use simple ai
    /// </summary>
    /// <param name="s"></param>
    /// <param name="status"></param>
    internal void RequestSimpleAI(ShipAIBase s, bool status)
    {
        if (NoSimpleAI || CYSimpleAI.Mode == CYSimpleAI.ActiveEnum.never) return;
        if (status)
        {
            ++_simpleAIRequests;
            if (_simpleAIRequests == _ships.Count) SimpleAI = true;
        }
        else
        {
            --_simpleAIRequests;
            SimpleAI = false;
        }
    }
    /// <summary>
    /// this should be used by the player directly and will force the ships to comply.
    /// only to be used when you are sure!
    /// </summary>
    /// <param name="status">the desired state you are forcing the ships to be</param>
    public void SetSimpleAIManual(bool status)
    {
        if (CYSimpleAI.Mode == CYSimpleAI.ActiveEnum.never) return;
        SimpleAI = status; _simpleAIRequests = status ? _ships.Count : 0;
        foreach (ShipAIBase ship in _ships)
            ship.SimpleAIRequested = status;
    }

    /// <summary>
    /// Static, so every squad shares one pool container and one pool; LevelOver drops both.
    /// </summary>
    private static GameObject Container;
    private static SquadPool Pool;
    /// <summary>
    /// Time of the last automatic toggle in the simple AI test mode.
    /// </summary>
    private float lastswitch;

    // Use this for initialization
    void Awake()
    {
        _myTransform = this.transform;
        ClearLists();
    }
    /// <summary>
    /// Writes the backing field directly, so the setter's checks and its push to members are
    /// skipped.
    /// </summary>
    void OnEnable()
    {
        if (CYSimpleAI.Mode == CYSimpleAI.ActiveEnum.always)
            _simpleAI = true;
    }
    /// <summary>
    /// The first squad to start creates the shared container and pool; later squads reuse them.
    /// </summary>
    void Start()
    {
        if (Container == null)
            Container = new GameObject("SoldierSquadPool");
        if (Pool == null) Pool = new SquadPool(SquadPrefab, Container);
        Allocate();
    }
    /// <summary>
    /// Idempotent: each piece is created only when missing, so repeated calls from Start,
    /// ObjectPoolInit, ObjectPoolRecycle and SquadPool.NewObject keep existing state. It expects
    /// the static Container to exist already, because the new Center is parented under it.
    /// </summary>
    private void Allocate()
    {
        if (Center == null)
        {
            GameObject centergo = new GameObject(String.Format("Center {0}-{1}", this.name, this.GetInstanceID()));
            this.Center = centergo.transform;
            this.Center.parent = Container.transform;
        }
        if (_triggerDice == null) _triggerDice = CYDice.Create(CYDice.TypeEnum.Exponential, 0f, TriggerChance, 100f, 1, TriggerRecover, CYDice.TimingEnum.Manual, true);
        if (_shipCount == null)
        {
            _haveTacticalPositions = new bool[ShipAIBase.NumShipTypes];
            _barracudaTactics = new BarracudaTactics[ShipAIBase.NumShipTypes];
            _tacticalTimers = new float[ShipAIBase.NumShipTypes];
            _shipCount = new int[ShipAIBase.NumShipTypes];
            _shipStart = new int[ShipAIBase.NumShipTypes];
            // -1 marks an empty rank; ShipStartEnd, FindShipRank and AddMember depend on this
            // value.
            for (int i = 0; i < ShipAIBase.NumShipTypes; ++i) _shipStart[i] = -1;
        }
        // The Background flag is captured at creation, so changing YPlane later does not rebuild
        // the analysis here.
        if (RADIAL == null) RADIAL = new RadialAnalysis(0, Background);
    }

    // end-of-game cleanup:
    public static void LevelOver()
    {
        Container = null;
        Pool = null;
    }

    // Initialize: called from Update the first time through
    private void Initialize()
    {
        if (!this.Background)
            StartPF();
        ShipAIBase[] ships = this.GetComponentsInChildren<ShipAIBase>(true);
        foreach (ShipAIBase ship in ships)
        {
            ship.Initialize();
            this.AddMember(ship);
            ship.PostAddInitialize();
            ship.OriginalSquad = this;
        }

        if (CYSimpleAI.Mode == CYSimpleAI.ActiveEnum.always)
            SimpleAI = true;
        
        // UpdateSpatialInfo divides by the member count, so an empty squad stops here.
        if (_ships.Count == 0)
            return;
        UpdateSpatialInfo();
        // Offsets are taken from the freshly computed centre so each ship remembers its slot in
        // the starting formation.
        foreach (ShipAIBase ship in ships)
            ship.SquadOffset = ship.MyTransform.position - _centerpoint;
        
        this.InitPatrol();
    }

    /// <summary>
    /// Stores the route and direction, then runs the parameterless InitPatrol.
    /// </summary>
    public void InitPatrol(CYWayPoint waypoint, bool forward = true)
    {
        PatrolWayPoint = waypoint;
        PatrolForward = forward;
        this.InitPatrol();
    }
    /// <summary>
    /// Without a patrol waypoint, each member heads back to its OriginalPosition and the heading
    /// becomes the current averaged forward. With one, check-in is cleared, each ship gets the
    /// waypoint and a patrol reset, and all members receive it as destination.
    /// </summary>
    public void InitPatrol()
    {
        if (PatrolWayPoint == null)
        {
            _heading = _forward;
            foreach (ShipAIBase ship in _ships) ship.Destination = ship.OriginalPosition;
        }
        else
        {
            CheckinWP = null;
            _heading = PatrolWayPoint.ArrivalDirection(PatrolForward);
            foreach (ShipAIBase ship in _ships)
            {
                ship._patrolWayPoint = PatrolWayPoint;
                ship.ResetPatrolState();
            }
            this.SetDestinations(PatrolWayPoint, true);
        }
    }
    /// <summary>
    /// Makes the members' current positions their home positions; InitMajor then resets squad state
    /// and InitPatrol uses those homes.
    /// </summary>
    public void SetPost() { foreach (ShipAIBase s in _ships) s.OriginalPosition = s.MyPosition; InitMajor(); }

    /// <summary>
    /// initialize the Pathfinder class
    /// </summary>
    private void StartPF()
    {
        PF = this.GetComponent(typeof(IPathFinder)) as IPathFinder;

        if (PF == null)
        {
            string warn = "CYSoldierSquad.Awake: cannot find CYPathFinder component";
            CYTraceManager.ErrorLine(this.gameObject, warn);
            Debug.LogError(CYTraceManager.FormatConsoleMessage(this.gameObject, warn));
            return;
        }
        PF.Initialize();
    }
    private bool _lookingForWP;
    internal bool LookingForWP { get { return _lookingForWP; } set { _lookingForWP = value; } }
    /// <summary>
    /// One shared status for the turn-path calculation, written by GetTurnPosition,
    /// TurnPositionCallback and FinishTurnPosition and read in BeginBarracudaPhase.
    /// </summary>
    private PathStatusEnum _pathCalcStatus;
    internal PathStatusEnum PathCalcStatus { get { return _pathCalcStatus; } set { _pathCalcStatus = value; } }
    private float _targetSpeedAccum;

    /// <summary>
    /// Editor-only switches for DoDrawGizmos; CopyConfigValues and MergeConfigValues carry most of
    /// them to other squads.
    /// </summary>
    public bool DrawSquad = false;
    public bool DrawLeader = false;
    public bool DrawRadials = false;
    public bool DrawRanges = false;
    public bool DrawSearch = false;
    public bool DrawLeash = false;
    private static Color _colorMembers;
    private static Color _colorHeading;
    private static Color _colorLeaders;
    private static Color _colorRadials;
    private static Color _colorRP;
    private static Color _colorAttack;
    private static Color _colorRetreat;
    private static Color _colorCRange;
    private static Color _colorRRange;
    private static Color _colorARange;
    private static Color _leashColor;
    /// <summary>
    /// Static constructor, so the shared gizmo colours are computed once per type rather than per
    /// squad.
    /// </summary>
    static CYSoldierSquad()
    {
        InitColors();
    }
    private static void InitColors()
    {
        _colorMembers = Color.Lerp(Color.cyan, Color.white, CYSoldierSquad._SpeedAccumWeight);
        _colorHeading = Color.Lerp(Color.magenta, Color.white, 0.5f);
        _colorLeaders = Color.Lerp(Color.white, Color.blue, 0.5f);
        _colorRadials = Color.Lerp(Color.white, Color.yellow, 0.5f);
        _colorRP = Color.Lerp(_colorRadials, Color.clear, 0.3f);
        _colorAttack = Color.Lerp(Color.red, Color.clear, 0.3f);
        _colorRetreat = Color.Lerp(Color.green, Color.clear, 0.3f);
        _colorCRange = Color.Lerp(Color.white, Color.blue, 0.25f);
        _colorRRange = Color.Lerp(Color.clear, Color.green, 0.5f);
        _colorARange = Color.Lerp(Color.clear, Color.red, 0.5f);
        _leashColor = Color.Lerp(Color.Lerp(Color.magenta, Color.yellow, 0.45f), Color.clear, 0.3f);
    }
    void OnDrawGizmos() { DoDrawGizmos(); }
    void OnDrawGizmosSelected() { DoDrawGizmos(); }
    /// <summary>
    /// Draws nothing until the squad has members and has been initialised. Most markers are raised
    /// 10 or 11 units on y so they stand above the ships.
    /// </summary>
    private void DoDrawGizmos()
    {
        if (_ships.Count == 0 || _needInit) return;
        if (this.Target != null && _predictedTargetPosition != Vector3.zero)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(_predictedTargetPosition, 1f);
            Gizmos.DrawLine(this.Target.position, _predictedTargetPosition);
        }
        if (DrawSquad)
        {
            Gizmos.color = _colorMembers;
            Gizmos.DrawWireSphere(_centerpoint, 1f);
            Gizmos.DrawLine(_centerpoint, _centerpoint + _forward * 10f);
            Gizmos.color = _colorHeading;
            Gizmos.DrawLine(_centerpoint, _centerpoint + _heading * 20f);
            foreach (ShipAIBase s in _ships)
                if (s != null && s.transform != null)
                {
                    Gizmos.color = Color.cyan;
                    Gizmos.DrawLine(_centerpoint, s.MyPosition);
                    Gizmos.color = Color.magenta;
                    // Magenta line and sphere connect each ship to its formation slot, the centre
                    // plus its stored SquadOffset.
                    Gizmos.DrawLine(s.MyPosition + Vector3.up * 10f, _centerpoint + s.SquadOffset + Vector3.up * 10f);
                    Gizmos.DrawSphere(_centerpoint + s.SquadOffset + Vector3.up * 10f, 0.5f);
                }
        }
        if (DrawLeader && _ships.Count > 1)
        {
            Gizmos.color = _colorLeaders;
            if (Leader != null && Leader.transform != null)
                Gizmos.DrawWireSphere(Leader.MyPosition + Vector3.up * 10f, Leader.CINFO.RadiusMax);
        }
        if (DrawRadials)
        {
            Gizmos.color = _colorRadials;
            foreach (Vector3 position in RadialPositions)
                if (position != Vector3.zero)
                    Gizmos.DrawWireSphere(position + Vector3.up * 10f, 0.5f);
            // For each rank with tactical positions: barracuda ranks show approach, attack,
            // retreat and turn markers, then each member's line to its current goal.
            for (int i = 0; i < ShipAIBase.NumShipTypes; ++i)
            {
                if (_haveTacticalPositions[i] && GetShipCount(i) != 0)
                {
                    if (RankLeader(i).CurrentTacticalType == ShipAIBase.ShipTypeEnum.barracuda && _barracudaTactics[i] != null)
                    {
                        if (ApproachPosition(i) != Vector3.zero)
                        {
                            Gizmos.color = Color.magenta;
                            Gizmos.DrawSphere(ApproachPosition(i) + Vector3.up * 10f, 1.5f);
                            if (AttackPosition(i) != Vector3.zero)
                                Gizmos.DrawLine(ApproachPosition(i) + Vector3.up * 10f, AttackPosition(i));
                        }
                        if (AttackPosition(i) != Vector3.zero)
                        {
                            Gizmos.color = Color.red;
                            Gizmos.DrawWireSphere(AttackPosition(i), 1.6f);
                        }
                        if (RetreatPosition(i) != Vector3.zero)
                        {
                            Gizmos.color = Color.blue;
                            Gizmos.DrawSphere(RetreatPosition(i) + Vector3.up * 11f, 1.4f);
                            if (AttackPosition(i) != Vector3.zero)
                                Gizmos.DrawLine(AttackPosition(i) + Vector3.up * 11f, RetreatPosition(i));
                        }
                        // A pending temporary turn position is drawn in preference to the
                        // committed one.
                        if (TurnPositionTemp(i) != Vector3.zero)
                        {
                            Gizmos.color = Color.Lerp(Color.green, Color.grey, 0.5f);
                            Gizmos.DrawWireSphere(TurnPositionTemp(i) + Vector3.up * 10f, 1.6f);
                            if (AttackPosition(i) != Vector3.zero)
                                Gizmos.DrawLine(AttackPosition(i) + Vector3.up * 10f, TurnPositionTemp(i));
                        }
                        else if (TurnPosition(i) != Vector3.zero)
                        {
                            Gizmos.color = Color.green;
                            Gizmos.DrawWireSphere(TurnPosition(i) + Vector3.up * 10f, 1.7f);
                            if (AttackPosition(i) != Vector3.zero)
                                Gizmos.DrawLine(AttackPosition(i) + Vector3.up * 10f, TurnPosition(i));
                        }
                    }
                    int start = 0, end = 0;
                    if (ShipStartEnd(i, out start, out end))
                    {
                        for (int j = start; j < end; ++j)
                        {
                            if (_ships[j].CurrentTacticalType == ShipAIBase.ShipTypeEnum.barracuda)
                            {
                                if (_barracudaTactics[i] != null)
                                {
                                    switch (_ships[j].AttackPhase)
                                    {
                                        case ShipAIBase.AttackEnum.attack:
                                            Gizmos.color = _colorAttack;
                                            if (AttackPosition(i) != Vector3.zero)
                                                Gizmos.DrawLine(_ships[j].MyPosition, AttackPosition(i));
                                            break;
                                        case ShipAIBase.AttackEnum.retreat:
                                            Gizmos.color = _colorRetreat;
                                            if (TurnPositionTemp(i) != Vector3.zero)
                                                Gizmos.DrawLine(_ships[j].MyPosition, TurnPositionTemp(i));
                                            else if (TurnPosition(i) != Vector3.zero)
                                                Gizmos.DrawLine(_ships[j].MyPosition, TurnPosition(i));
                                            break;
                                    }
                                }
                            }
                            else if (_ships[j].BridgingPosition != Vector3.zero)
                            {
                                Gizmos.color = _colorRP;
                                Gizmos.DrawLine(_ships[j].MyPosition, _ships[j].BridgingPosition);
                                Gizmos.DrawLine(_ships[j].BridgingPosition, _ships[j].RadialPosition);
                            }
                            else if (_ships[j].RadialPosition != Vector3.zero)
                            {
                                Gizmos.color = _colorRP;
                                Gizmos.DrawLine(_ships[j].MyPosition, _ships[j].RadialPosition);
                            }
                        }
                    }
                }
            }
        }
        if (DrawRanges)
        {
            // With the target at inrange or better, the range rings are drawn around the target;
            // otherwise view, comm and merge rings are drawn around the squad centre.
            if (this.TargetStatus >= ShipAIBase.TargetStatusEnum.inrange)
            {
                if (this.Target != null)
                {
                    Gizmos.color = _colorCRange;
                    for (int i = 0; i < ShipAIBase.NumShipTypes; ++i)
                        if (GetShipCount(i) > 0)
                            Gizmos.DrawWireSphere(Target.position + Vector3.up * 10f, RankLeader(i).CombatRange);
                    Gizmos.color = _colorRRange;
                    for (int i = 0; i < ShipAIBase.NumShipTypes; ++i)
                        if (GetShipCount(i) > 0)
                            Gizmos.DrawWireSphere(Target.position + Vector3.up * 10f, _ships[GetShipStart(i)].RetreatRange);
                    Gizmos.color = _colorARange;
                    for (int i = 0; i < ShipAIBase.NumShipTypes; ++i)
                        if (GetShipCount(i) > 0)
                            Gizmos.DrawWireSphere(Target.position + Vector3.up * 10f, _ships[GetShipStart(i)].AttackRange);
                }
            }
            else
            {
                Gizmos.color = _colorCRange;
                for (int i = 0; i < ShipAIBase.NumShipTypes; ++i)
                    if (GetShipCount(i) > 0)
                        Gizmos.DrawWireSphere(_centerpoint + Vector3.up * 10f, RankLeader(i).ViewRange);
                Gizmos.color = _colorRRange;
                for (int i = 0; i < ShipAIBase.NumShipTypes; ++i)
                    if (GetShipCount(i) > 0)
                        Gizmos.DrawWireSphere(_centerpoint + Vector3.up * 10f, _ships[GetShipStart(i)].CommRange);
                Gizmos.color = _colorARange;
                for (int i = 0; i < ShipAIBase.NumShipTypes; ++i)
                    if (GetShipCount(i) > 0)
                        Gizmos.DrawWireSphere(_centerpoint + Vector3.up * 10f, _ships[GetShipStart(i)].MergeRange);
            }
        }
        if (DrawSearch)
        {
            Vector3 destination = Vector3.zero;
            // While the target is lost, the search waypoint is shown; otherwise any pursuit
            // destination. Either may be a waypoint or a boxed position.
            if (TargetStatus == ShipAIBase.TargetStatusEnum.lost && SearchWayPoint != null)
                destination = SearchWayPoint is CYWayPoint ? (SearchWayPoint as CYWayPoint).MyPosition : (Vector3)SearchWayPoint;
            else if (PursuitDestination != null)
                destination = PursuitDestination is CYWayPoint ? (PursuitDestination as CYWayPoint).MyPosition : (Vector3)PursuitDestination;
            if (destination != Vector3.zero)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(CenterPoint + Vector3.up * 10f, destination + Vector3.up * 10f);
                Gizmos.DrawWireSphere(destination + Vector3.up * 10f, 10f);
            }
            if (HidingPoints.Count > 0)
            {
                Gizmos.color = Color.cyan;
                foreach (object o in HidingPoints)
                {
                    if (o is Vector3)
                        Gizmos.DrawSphere((Vector3)o + Vector3.up * 10f, 1f);
                    else if (o is CYHidingPoint)
                        Gizmos.DrawSphere((o as CYHidingPoint).MyPosition + Vector3.up * 10f, 1f);
                }
            }
            if (LastSearchHub != Vector3.zero)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawSphere(LastSearchHub + Vector3.up * 10f, 2f);
            }
        }
        if (DrawLeash && Leash != null)
        {
            foreach (ShipAIBase s in _ships)
                if (s != null && s.transform != null)
                {
                    Gizmos.color = _leashColor;
                    Gizmos.DrawLine(Leash.MyPosition, s.MyPosition);
                }
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if (_needInit) { _needInit = false; Initialize(); }
        WeedShips();
        if (_ships.Count == 0)
        {
            SquadEmpty();
            return;
        }
        // Test mode flips simple AI every CYSimpleAI.TestInterval seconds.
        if (CYSimpleAI.Mode == CYSimpleAI.ActiveEnum.test && Time.time > lastswitch + CYSimpleAI.TestInterval)
        {
            lastswitch = Time.time;
            this.SimpleAI = !this.SimpleAI;
        }
        UpdateTimers();
        UpdateTargetStatus();
        UpdateSpatialInfo();
        if (!Background)
        {
            // Report squad creation is deferred from RequestReportSquad to here so it happens at a
            // fixed point in the frame.
            if (_reportRequested)
            {
                _reportRequested = false;
                CreateReportSquad();
            }
            if (!SimpleAI)
                CheckTriggerableThreats();
        }
        for (int i = 0; i < _ships.Count; ++i) // this has to stay an int for loop since the list can be modified during the iteration down in DoUpdate
            _ships[i].DoUpdate();
        // Threats are weeded after members ran, so this frame's updates can still use records that
        // are about to be removed.
        if (!Background)
            WeedThreats();
    }
    /// <summary>
    /// Rebuilds the squad target status from its members each frame and applies the time-outs that
    /// downgrade it. Reporting squads are skipped because they only carry intel.
    /// </summary>
    private void UpdateTargetStatus()
    {
        if (this.Target == null || SquadIsReporting)
            return;
        // Target velocity is smoothed into _targetSpeedAccum (see the constants above) and used to
        // predict the target position MovePredictInterval seconds ahead.
        if (!Background && Attacking)
        {
            Vector3 vel = Leader.CY.GetVelocity(Target, null);
            _targetSpeedAccum *= CYSoldierSquad._SpeedAccumWeight;
            _targetSpeedAccum += vel.magnitude / CYSoldierSquad._SpeedAccumFrames;
            _predictedTargetPosition = Target.position + vel * MovePredictInterval;
        }
        else
            _predictedTargetPosition = Vector3.zero;

        // The squad status becomes the highest status among members that share the squad target,
        // or that have no target record of their own. The scan stops at the first status above
        // inrange, since nothing higher changes the handling below.
        ShipAIBase.TargetStatusEnum startStatus = TargetStatus;
        TargetStatus = ShipAIBase.TargetStatusEnum.none;
        foreach (ShipAIBase s in _ships)
            if (s._localTargetIsShared || (!s.HaveTargetRecord))
                if (s.TargetStatus > TargetStatus)
                {
                    TargetStatus = s.TargetStatus;
                    if (TargetStatus > ShipAIBase.TargetStatusEnum.inrange) break;
                }
        // A perfect status is kept while members report nothing better than inrange.
        if (startStatus == ShipAIBase.TargetStatusEnum.perfect && TargetStatus <= ShipAIBase.TargetStatusEnum.inrange)
            TargetStatus = ShipAIBase.TargetStatusEnum.perfect;
        // current target times out after not having LOS
        if (TargetStatus > ShipAIBase.TargetStatusEnum.inrange
            || TargetStatus == ShipAIBase.TargetStatusEnum.visible 
            || TargetStatus == ShipAIBase.TargetStatusEnum.known)
            CYTimer.Set(ref _lostLOSTimer, LostLOSInterval);
        // An inrange status turns into unsure: at once under simple AI; when the LOS timer has run
        // out, unless the squad is all snipers and one is within view range; or after half the LOS
        // interval, unless some ship is within view range. Example: with LostLOSInterval 4, that
        // is after 2 seconds.
        if (TargetStatus == ShipAIBase.TargetStatusEnum.inrange)
        {
            bool convert = false;
            if (SimpleAI)
                convert = true;
            else if (CYTimer.Done(_lostLOSTimer))
            {
                convert = true;
                if (!Background && OnlySnipers)
                {
                    foreach (ShipAIBase s in _ships)
                        if (TransformExtensions.Distance(s.transform, Target) < s.ViewRange)
                            convert = false;
                }
            }
            else if (CYTimer.Remaining(_lostLOSTimer) < (LostLOSInterval * 0.5f))
            {
                convert = true;
                if (!Background)
                {
                    foreach (ShipAIBase s in _ships)
                        if (TransformExtensions.Distance(s.transform, Target) < s.ViewRange)
                            convert = false;
                }
            }
            if (convert)
            {
                // Background squads and bug targets simply drop the target. Others become unsure,
                // and the lost-target timer gets 5 extra seconds when the last position is outside
                // the leash, so 10 becomes 15.
                if (Background || TargetType == TargetInfo.TargetEnum.bug)
                    Reset();
                else
                {
                    this.SetTargetStatus(ShipAIBase.TargetStatusEnum.unsure);
                    CYTimer.Set(ref LostTargetTimer, CYLeash.OutOfRange(Leash, LastTargetPosition) ? LostTargetInterval + 5f : LostTargetInterval);
                    CYTimer.Set(ref SplitToSearchTimer, SplitToSearchInterval);
                }
            }
        }
        else if (TargetStatus == ShipAIBase.TargetStatusEnum.seen)
        {
            // Once the lost-target timer expires, player and decoy targets fall back to known,
            // which keeps a position to hunt; other target types are dropped.
            if (CYTimer.Done(this.LostTargetTimer))
            {
                if (this.TargetType == TargetInfo.TargetEnum.player || this.TargetType == TargetInfo.TargetEnum.decoy)
                    this.SetTargetStatus(ShipAIBase.TargetStatusEnum.known);
                else
                    this.Reset();
            }
        }
        else if (TargetStatus == ShipAIBase.TargetStatusEnum.unsure && CYTimer.Done(this.LostTargetTimer))
        {
            if (this.TargetType == TargetInfo.TargetEnum.player || this.TargetType == TargetInfo.TargetEnum.decoy)
                this.SetTargetStatus(ShipAIBase.TargetStatusEnum.known);
            else
                this.Reset();
        }
        // OK, the barracuda group can be out of range for a little while before it's not barracudaing any more
        // they shouldn't just stop as soon as the target goes into shield or blink
        if (startStatus >= ShipAIBase.TargetStatusEnum.inrange && TargetStatus < ShipAIBase.TargetStatusEnum.inrange)
            ResetTacticalPositions();
        // add known position
        if (Target != null && TargetStatus >= ShipAIBase.TargetStatusEnum.inrange)
            this.TargetRecord.UpdateInfo(this.Target.position, Vector3.zero, Time.time);
    }
    // find status from background target info
    public void PreserveTargetStatus()
    {
        CYTimer.Set(ref LostTargetTimer, LostTargetInterval);
    }
    /// <summary>
    /// Under simple AI, the leader's transform stands in for the whole squad. Otherwise the centre
    /// is the mean x and z with y set to 0, and forward is the summed member forwards divided by
    /// the count, without normalising.
    /// </summary>
    private void UpdateSpatialInfo()
    {
        if (_ships.Count == 0)
            return;
        if (this.SimpleAI)
        {
            _forward = this.Leader.transform.forward;
            _centerpoint = this.Leader.transform.position;
            return;
        }
        float x = 0f; float z = 0f;
        _forward = Vector3.zero;
        foreach (ShipAIBase s in _ships)
            if (s != null)
            {
                x += s.transform.position.x;
                z += s.transform.position.z;
                _forward += s.transform.forward;
            }
        _forward /= _ships.Count;
        x /= _ships.Count;
        z /= _ships.Count;
        _centerpoint.Set(x, 0f, z);
        this.Center.position = _centerpoint;
    }
    /// <summary>
    /// Counts each active rank's TurnPositionTimer down by one per frame until it reaches 0 or
    /// below.
    /// </summary>
    private void UpdateTimers()
    {
        for (int i = 0; i < ShipAIBase.NumShipTypes; ++i)
            if (_barracudaTactics[i] != null)
                if (this.TurnPositionTimer(i) > 0f)
                    this.SetTurnPositionTimer(i, this.TurnPositionTimer(i) - 1f);
    }
    // remove destroyed ships:
    private void WeedShips()
    {
        for (int i = 0; i < _ships.Count; ++i)
            if (_ships[i] == null || _ships[i].transform == null || _ships[i].MyTransform == null)
            {
                Debug.Log(Time.frameCount + ": SHIP WAS DESTROYED WITHOUT CLEANING UP.  CHECK OBJECT POOL EXCLUSION. " + this.gameObject.name + "." + this.GetInstanceID());
                RemoveAt(i--);
            }
    }
    /// <summary>
    /// Runs at most once per _weedThreatsInterval seconds. It removes and recycles records whose
    /// threat is gone or invalid, and clears the Current flag on the ones it keeps.
    /// </summary>
    private void WeedThreats()
    {
        if (CYTimer.Running(_weedThreatsTimer))
            return;
        CYTimer.Set(ref _weedThreatsTimer, _weedThreatsInterval);
        for (int i = 0; i < _threats.Count; ++i)
        {
            if (_threats[i].Threat == null || !_threats[i].Valid)
            {
                ThreatRecord t = _threats[i];
                _threats.RemoveAt(i--);
                ThreatRecord.Recycle(t);
            }
            else
                _threats[i].Current = false;
        }
    }
    /// <summary>
    /// Flipped on every threat check, so consecutive checks alternate between looking for threats
    /// to neutralise near the squad and damaging threats near the predicted target.
    /// </summary>
    private bool negateThreat = false;
    private void CheckTriggerableThreats()
    {
        // Throttled by TriggerInterval, and skipped while the dice's own recovery timer runs.
        if (CYTimer.Running(_triggerTimer) || _triggerDice.TimerRunning)
            return;
        CYTimer.Set(ref _triggerTimer, TriggerInterval);
        negateThreat = !negateThreat;
        // Pads the predicted-position list so it has a slot for every member before the loop below
        // indexes it.
        if (_predictedShipPositions == null)
        {
            _predictedShipPositions = new List<Vector3>();
            for (int i = 0; i < _ships.Count; ++i) _predictedShipPositions.Add(Vector3.zero);
        }
        else if (_predictedShipPositions.Count < _ships.Count)
            for (int i = _predictedShipPositions.Count; i < _ships.Count; ++i) _predictedShipPositions.Add(Vector3.zero);
        for (int i = 0; i < _ships.Count; ++i)
            if (_ships[i] != null)
                _predictedShipPositions[i] = _ships[i].MyPosition + _ships[i].CY.MyVelocity * this.MovePredictInterval;
        List<CYThreatInfo> candidates = new List<CYThreatInfo>();
        if (_threats != null)
            foreach (ThreatRecord t in _threats)
            {
                if (t.Threat == null || t.Threat.ThreatLevel <= 0f) continue;
                CYThreatInfo.TriggerEnum willTrigger = t.Threat.CanTrigger;
                if (willTrigger == CYThreatInfo.TriggerEnum.CausesDamage)
                {
                    // A damaging threat counts only while attacking and within its effect radius
                    // plus 2 of the predicted target position. Example: radius 5 means within 7
                    // units.
                    if (!negateThreat && this.Attacking && Vector3Extensions.Distance(t.Threat.MyPosition, _predictedTargetPosition) < t.Threat.EffectRadius + 2f)
                        candidates.Add(t.Threat);
                }
                else if (willTrigger == CYThreatInfo.TriggerEnum.NegatesThreat)
                    if (negateThreat) candidates.Add(t.Threat);
            }
        if (TriggerRange > 0f)
        {
            // The neutralise pass searches around the squad centre with 1.5 times the trigger
            // range (30 for the default 20); the damage pass searches around the predicted target
            // position.
            Collider[] colliders = null;
            if (negateThreat)
                colliders = Physics.OverlapSphere(_centerpoint, TriggerRange * 1.5f, CYTagsManager.AvoidanceMask.value | CYTagsManager.MovingThreatsMask.value);
            else
                colliders = Physics.OverlapSphere(_predictedTargetPosition, TriggerRange, CYTagsManager.AvoidanceMask.value | CYTagsManager.MovingThreatsMask.value);
            foreach (Collider c in colliders)
            {
                if (c == null || c.transform == null)
                    continue;
                // The CYThreatInfo is taken from the collider's root object, so colliders on child
                // parts resolve to one threat.
                CYThreatInfo threat = this.Leader.CY.GetRootTransform(c.transform).GetComponent<CYThreatInfo>();
                if (threat == null || threat.ThreatLevel <= 0f)
                    continue;
                CYThreatInfo.TriggerEnum willTrigger = threat.CanTrigger;
                if (willTrigger == CYThreatInfo.TriggerEnum.CausesDamage)
                {
                    if (!negateThreat && this.Attacking && Vector3Extensions.Distance(threat.MyPosition, this._predictedTargetPosition) < threat.EffectRadius + 2f && !candidates.Contains(threat))
                        candidates.Add(threat);
                }
                else if (willTrigger == CYThreatInfo.TriggerEnum.NegatesThreat)
                {
                    if (negateThreat && !candidates.Contains(threat))
                        candidates.Add(threat);
                }
            }
        }
        // A threat is skipped when any member's predicted position lies inside its effect radius.
        // Otherwise the first free member with line of sight within attack range takes it, with a
        // random delay between half and the full reaction time. Each threat is given to at most
        // one ship.
        if (negateThreat)
        {
            foreach (CYThreatInfo threat in candidates)
            {
                bool ok = true;
                for (int i = 0; i < _ships.Count; ++i)
                    if (Vector3Extensions.Distance(threat.MyPosition, _predictedShipPositions[i]) < threat.EffectRadius)
                    {
                        ok = false;
                        break;
                    }
                if (ok)
                    foreach (ShipAIBase ship in _ships)
                        if (ship.TriggeredThreat == null && !ship.PerformingManeuver && ship.LOS.HasLOSDetail(threat.MyTransform, ship.AttackRange))
                        {
                            ship.TriggeredThreat = threat;
                            ship.LagTimer = CYDice.NextFloat(threat.ReactionTime * 0.5f, threat.ReactionTime);
                            this.SendCommEvent("NegateThreat", ship.gameObject, threat.gameObject, null);
                            ship.SendCommEvent("AcknowledgeNegateThreat", this.Leader.gameObject, threat.gameObject, null);
                            break;
                        }
            }
            return;
        }
        // For damaging threats, the member must track the squad target, have a status above
        // inrange, and have no current action or manoeuvre. The loop stops at the first such ship
        // with line of sight whether or not the dice roll succeeds, so a failed roll does not pass
        // the threat to the next ship.
        foreach (CYThreatInfo threat in candidates)
        {
            bool ok = true;
            for (int j = 0; j < _ships.Count; ++j)
                if (Vector3Extensions.Distance(threat.MyPosition, _predictedShipPositions[j]) < threat.EffectRadius)
                {
                    ok = false;
                    break;
                }
            if (ok)
            {
                foreach (ShipAIBase ship in _ships)
                {
                    if (ship.TriggeredThreat == null
                        && !ship.HaveTargetRecord && ship.TargetStatus > ShipAIBase.TargetStatusEnum.inrange && ship.CurrentAction == ShipAIBase.ActionEnum.none
                        && !ship.PerformingManeuver)
                    {
                        if (ship.LOS.HasLOSDetail(threat.MyTransform, ship.AttackRange))
                        {
                            if (!_triggerDice.TimerRunning && _triggerDice.GetChance(0f))
                            {
                                ship.TriggeredThreat = threat;
                                this.SendCommEvent("TriggerThreat", ship.gameObject, this.Target.gameObject, threat.gameObject);
                                ship.SendCommEvent("AcknowledgeTriggerThreat", this.Leader.gameObject, this.Target.gameObject, threat.gameObject);
                            }
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pool hook on reuse: reactivates the object, finds the pathfinder again and makes sure the
    /// per-rank arrays exist.
    /// </summary>
    public void ObjectPoolInit()
    {
        if(this.gameObject != null)
        {
            this.gameObject.SetActive(true);
            StartPF();
            Allocate();
        }
    }

    /// <summary>
    /// Pool hook on return: _needInit is cleared so a reused squad never collects child ships, and
    /// Clear empties members, indexes and target state before the object is deactivated.
    /// </summary>
    public void ObjectPoolRecycle()
    {
        _needInit = false;
        Allocate();
        Clear();
        if (this.gameObject != null)
            this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only flags the request; the next Update creates the report squad. Background squads and the
    /// global DoNotReport flag refuse. Leaving the cover point happens before any other check, so
    /// it applies even when the request is then refused.
    /// </summary>
    internal void RequestReportSquad(bool always = false)
    {
        if (CYShipData.DoNotReport || this.Background)
            return;
        LeaveCoverPoint();
        // nobody to report
        if (NextReporter == null || _reporter != null)
            return;
        // not dispatching new squad
        if (!always && TargetRecord != null && SearchWayPoint == null)
            return;
        // Without an explicit ReportTo, a destination must exist as an object tagged with
        // _ReportTag.
        if (ReportTo == null)
        {
            List<GameObject> destinations = CYTagsManager.FindByTag(_ReportTag);
            if (destinations == null || destinations.Count == 0)
                return;
        }
        _reportRequested = true;
    }
    /// <summary>
    /// Used from DeleteMember when a reporting squad loses a ship in view of a squad it represents.
    /// A new reporter is split from this squad and takes over the destination and the list of
    /// represented squads.
    /// </summary>
    internal void ReplaceReportSquad(Transform reportTo, List<CYSoldierSquad> reportFor)
    {
        LeaveCoverPoint();
        if (NextReporter == null)
            return;
        CYSoldierSquad replace = CreateReportSquad();
        replace._reportingTo = reportTo;
        if (reportFor != null)
        {
            if (replace._reportingFor != null)
                replace._reportingFor.Clear();
            for (int i = 0; i < reportFor.Count; ++i)
            {
                replace.ReportFor(reportFor[i]);
                reportFor[i]._reporter = replace;
            }
        }
    }
    /// <summary>
    /// A lone ship cannot split, so the squad itself becomes the reporter, switches to intel status
    /// and drops its search and cover state. Otherwise a pooled squad receives the config, the next
    /// reporting ship and an intel copy of the target record.
    /// </summary>
    internal CYSoldierSquad CreateReportSquad()
    {
        ShipAIBase s = NextReporter;  // next reporting ship
        if (s == null)
            return null;
        if (_ships.Count == 1)
        {
            _reporter = this;
            this.SetTargetStatus(ShipAIBase.TargetStatusEnum.intel);
            this.InitMinor();
            return this;
        }
        CYSoldierSquad newsquad = Pool.NewObject();
        if (newsquad == null)
        {
            string err = string.Format("CYSoldierSquad.CreateReportSquad: Cannot instantiate {0} prefab", SquadPrefab.name);
            CYTraceManager.ErrorLine(this.gameObject, err);
            Debug.LogError(CYTraceManager.FormatConsoleMessage(this.gameObject, err));
            return null;
        }
        this.CopyConfigValues(newsquad);
        newsquad.ReportTo = ReportTo;
        // The order matters: the new squad marks itself as reporter before ReportFor links this
        // squad back to it.
        newsquad._reporter = newsquad;
        newsquad.ReportFor(this);
        newsquad.TransferMember(s, this);
        newsquad.TargetRecord = TargetInfo.NewTargetInfo(this.TargetRecord, ShipAIBase.TargetStatusEnum.intel);
        newsquad.SetTargetStatus(ShipAIBase.TargetStatusEnum.intel);
        return newsquad;
    }
    internal void CreateFleeSquad(ShipAIBase s)  // can be other than leader.  fleeing ship AND the leader must be abandoned
    {
        // A lone ship just stops reporting and drops its search and cover state instead of
        // splitting off.
        if (_ships.Count == 1)
        {
            this.CancelReporting();
            this.InitMinor();
            return;
        }
        CYSoldierSquad newsquad = Pool.NewObject();
        if (newsquad == null)
        {
            string err = string.Format("CYSoldierSquad.CreateFleeSquad: Cannot instantiate {0} prefab", SquadPrefab.name);
            CYTraceManager.ErrorLine(this.gameObject, err);
            Debug.LogError(CYTraceManager.FormatConsoleMessage(this.gameObject, err));
            return;
        }
        // Unlike the other splits, timers are copied too, so the flee squad's LOS and lost-target
        // timers expire at the same moment as this squad's. Its target copy starts with status
        // none, and it inherits the patrol route.
        this.CopyConfigValues(newsquad);
        this.CopyTimerValues(newsquad);
        newsquad.TargetRecord = TargetInfo.NewTargetInfo(this.TargetRecord, ShipAIBase.TargetStatusEnum.none);
        newsquad.TransferMember(s, this);
        newsquad.PatrolWayPoint = this.PatrolWayPoint;
        newsquad.PatrolForward = this.PatrolForward;
    }
    /// <summary>
    /// With size 0 the split is automatic: it needs at least three ships and SplitToSearch, and
    /// takes about a third, rounded. Seven ships give (int)(7 / 3.0 + 0.5) = 2, eight give 3. A
    /// positive size always splits and hands over the current waypoint search, run the other way.
    /// </summary>
    internal CYSoldierSquad CreateSearchSquad(int size = 0)
    {
        if (size == 0)
            if (_ships.Count < 3 || !SplitToSearch)  // if size == 0, then really check: otherwise make it
                return null;
        CYSoldierSquad newsquad = Pool.NewObject();
        if (newsquad == null)
        {
            string err = string.Format("CYSoldierSquad.CreateSearchSquad: Cannot instantiate {0} prefab", SquadPrefab.name);
            CYTraceManager.ErrorLine(this.gameObject, err);
            Debug.LogError(CYTraceManager.FormatConsoleMessage(this.gameObject, err));
            return null;
        }
        this.CopyConfigValues(newsquad);
        if (size == 0)
        {
            // An automatic split starts its own lost-target search with a full time limit, its
            // first hub RadialSearchDistance ahead of this squad's centre.
            newsquad.TargetRecord = TargetInfo.NewTargetInfo(this.TargetRecord, ShipAIBase.TargetStatusEnum.known);
            newsquad.TargetStatus = ShipAIBase.TargetStatusEnum.lost;
            CYTimer.Set(ref newsquad.SearchTimer, newsquad.SearchTimeLimit);
            newsquad.SearchCount = 0;
            newsquad.LastSearchHub = _centerpoint + _forward.normalized * RadialSearchDistance;
        }
        else
        {
            // Expects SearchWayPoint to be a CYWayPoint; AssignHidingPoints checks that before
            // asking for a sized split.
            this.AssignSearch(newsquad);
            newsquad.SearchForward = !this.SearchForward;
            newsquad.SearchWayPoint = (this.SearchWayPoint as CYWayPoint).GetNextWayPointPrimary(ref newsquad.SearchForward);
        }
        // Index where the split begins counted from the end. Example: 7 ships with an automatic
        // size of 2 give 5.
        int splitStart = _ships.Count - (size > 0 ? size : (int)((double)_ships.Count / 3.0 + 0.5));
        // When the centre is within the leader's view range of the target, the transfer loop walks
        // from the front of the rank-sorted list. Otherwise it takes the last ships from the end
        // backward, which leaves the leader in place.
        if (Vector3Extensions.Distance(_centerpoint, this.Target) < this.Leader.ViewRange)
        {
            splitStart = _ships.Count - splitStart;
            for (int i = 0; i < splitStart; ++i)
            {
                ShipAIBase s = _ships[i];
                newsquad.TransferMember(s, this);
                s.Transfer(newsquad);
                s.Reset(false, true);
                s.TargetStatus = ShipAIBase.TargetStatusEnum.lost;
            }
        }
        else
        {
            for (int i = _ships.Count - 1; i >= splitStart; --i)
            {
                ShipAIBase s = _ships[i];
                newsquad.TransferMember(s, this);
                s.Transfer(newsquad);
                s.Reset(false, true);
                s.TargetStatus = ShipAIBase.TargetStatusEnum.lost;
            }
        }
        this.SendCommEvent("SearchHere", newsquad.Leader.gameObject, this.Target == null ? null : this.Target.gameObject);
        newsquad.SendCommEvent("SearchingHere", this.Leader.gameObject, this.Target == null ? null : this.Target.gameObject);
        return newsquad;
    }
    /// <summary>
    /// The given ship already holds its own target record t. A lone ship makes the whole squad
    /// adopt t. Otherwise a new squad takes ownership of t, the ship moves into it and reengages,
    /// and the new squad is registered with the EncounterRoster, with a barracuda setup for the
    /// ship's rank when needed.
    /// </summary>
    internal CYSoldierSquad CreateCombatSquad(ShipAIBase s, TargetInfo t)
    {
        if (_ships.Count == 1)
        {
            s.LocalTargetRecord = null;
            this.TargetRecord = t;
            s.DoReengage();
            this.SetStayOnTarget();
            return this;
        }
        CYSoldierSquad newsquad = Pool.NewObject();
        if (newsquad == null)
        {
            string err = string.Format("CYSoldierSquad.CreateCombatSquad: Cannot instantiate {0} prefab", SquadPrefab.name);
            CYTraceManager.ErrorLine(this.gameObject, err);
            Debug.LogError(CYTraceManager.FormatConsoleMessage(this.gameObject, err));
            return null;
        }
        this.CopyConfigValues(newsquad);
        newsquad.TargetRecord = t;
        s.LocalTargetRecord = null;
        newsquad.TransferMember(s, this);
        s.DoReengage();
        newsquad.SetTargetStatus(this.TargetStatus);
        newsquad.SetStayOnTarget();
        EncounterRoster.AddSquad(newsquad);
        if (s.CurrentTacticalType == ShipAIBase.ShipTypeEnum.barracuda)
            newsquad.SetupBarracudaAttack(s.Rank);
        return newsquad;
    }
    /// <summary>
    /// Copies tuning fields, not state. Threat records are duplicated through the pool so each
    /// squad recycles only its own copies.
    /// </summary>
    private void CopyConfigValues(CYSoldierSquad s)
    {
        if (s == this)
            return; // copy my own settings, well no
        if (CYTraceManager.ExtraDebug)
            Debug.Log(string.Format("Copying config from squad {0} to squad {1}", this, s));
        s.FormationType = this.FormationType;
        s.YPlane = this.YPlane;
        s.NoSimpleAI = this.NoSimpleAI;
        s.MinPoints = this.MinPoints;
        s.MaxPoints = this.MaxPoints;
        s.MaxShips = this.MaxShips;
        s.Leash = this.Leash;
        s.LostLOSInterval = this.LostLOSInterval;
        s.LostTargetInterval = this.LostTargetInterval;
        s.LostTargetUnsureInterval = this.LostTargetUnsureInterval;
        s.RadialInterval = this.RadialInterval;
        s.SearchTimeLimit = this.SearchTimeLimit;
        s.MaxSearches = this.MaxSearches;
        s.StopSearchOnLoop = this.StopSearchOnLoop;
        s.RadialInspectRange = this.RadialInspectRange;
        s.RadialSearchDistance = this.RadialSearchDistance;
        s.MinRadialSearchAngle = this.MinRadialSearchAngle;
        s.MaxRadialSearchAngle = this.MaxRadialSearchAngle;
        for (int i = 0; i < _threats.Count; ++i)
        {
            ThreatRecord threat = ThreatRecord.NewThreatRecord(_threats[i]);
            s._threats.Add(threat);
        }
        s.TriggerRange = this.TriggerRange;
        s.TriggerChance = this.TriggerChance;
        s.TriggerRecover = this.TriggerRecover;
        s.SquadPrefab = this.SquadPrefab;
        s.DrawSquad = this.DrawSquad;
        s.DrawLeader = this.DrawLeader;
        s.DrawRadials = this.DrawRadials;
        s.DrawRanges = this.DrawRanges;
        s.DrawSearch = this.DrawSearch;
    }
    /// <summary>
    /// Transfers remaining time rather than the raw timer value, so both squads' timers expire
    /// together.
    /// </summary>
    private void CopyTimerValues(CYSoldierSquad s)
    {
        CYTimer.Set(ref s._lostLOSTimer, CYTimer.Remaining(this._lostLOSTimer));
        CYTimer.Set(ref s.LostTargetTimer, CYTimer.Remaining(this.LostTargetTimer));
    }
    /// <summary>
    /// Hands an ongoing search to another squad: a known-status target copy, the remaining search
    /// time and the search count. It is marked as assigned and starts in the waypoint phase.
    /// </summary>
    internal void AssignSearch(CYSoldierSquad squad)
    {
        squad.TargetRecord = TargetInfo.NewTargetInfo(this.TargetRecord, ShipAIBase.TargetStatusEnum.known);
        squad.SetTargetStatus(ShipAIBase.TargetStatusEnum.known);
        CYTimer.Set(ref squad.SearchTimer, CYTimer.Remaining(SearchTimer));
        squad.SearchCount = SearchCount;
        squad.SearchIsAssigned = true;
        squad.SearchPhase = ShipAIBase.SearchEnum.waypoint;
    }
    /// <summary>
    /// Abandons any active search, resets every member and clears destinations, then falls back to
    /// known status. The cover tag comes from the configured CoverPoint's name when there is one,
    /// otherwise from the argument.
    /// </summary>
    public void AssignCoverPoint(string tag = null)
    {
        if (this.SearchWayPoint != null)
        {
            this.SearchWayPoint = null;
            this.SearchIsAssigned = false;
            this.SearchCount = 0;
            this.HidingPoints.Clear();
            this._inspectCount = 0;
        }
        foreach (ShipAIBase s in _ships)
        {
            s.Reset(true, true);
            s.Destination = Vector3.zero;
        }
        this.SetTargetStatus(ShipAIBase.TargetStatusEnum.known);
        if (CoverPoint == null)
        {
            CoverTag = tag;
            CurrentCoverPoint = null;
        }
        else
        {
            CoverTag = CoverPoint.name;
            CurrentCoverPoint = CoverPoint;
        }
    }
    /// <summary>
    /// Releases each member's spot at the current cover point before forgetting it, and resets the
    /// search count.
    /// </summary>
    public void LeaveCoverPoint()
    {
        if (CurrentCoverPoint != null)
            for (int i = 0; i < _ships.Count; ++i)
                CurrentCoverPoint.Remove(_ships[i]);
        CoverTag = null;
        CurrentCoverPoint = null;
        SearchCount = 0;
    }
    /// <summary>
    /// The leader faces straight away from the centre and each following ship is rotated one more
    /// step from the previous facing. The step is 360 / count in integer arithmetic: 3 ships give
    /// 120, 7 ships give 51.
    /// </summary>
    internal void FaceApart()
    {
        Vector3 first, current;
        float dif;
        Vector3 temp = Leader.MyPosition - _centerpoint;
        temp = temp.normalized;
        Leader.GuardFacing = temp;
        first = temp;
        dif = 360 / _ships.Count;
        for (int i = 1; i < _ships.Count; ++i)
        {
            _ships[i].GuardFacing = current = Vector3Extensions.Rotate(first, dif);
            first = current;
        }
    }
    /// <summary>
    /// Grants at once while the disengaged list is under the asking ship's MaxDisengaged. Otherwise
    /// it makes room by forcing back disengaged ships of a higher rank number whose disengage was
    /// not triggered, and grants as soon as the list is under the cap. Null entries are dropped on
    /// the way.
    /// </summary>
    internal bool RequestDisengage(ShipAIBase ship)
    {
        if (_disengaged == null || _disengaged.Count < ship.MaxDisengaged)
            return true;
        for (int i = 0; i < _disengaged.Count; ++i)
        {
            ShipAIBase s = _disengaged[i];
            if (s == null)
                _disengaged.RemoveAt(i--);
            else if (!s.DisengageTriggered && s.Rank > ship.Rank)
            {
                _disengaged.RemoveAt(i--);
                s.DoReengage();
                ship.SendCommEvent("ReengageEarly", s.gameObject, null);
                s.SendCommEvent("AcknowledgeReengageEarly", ship.gameObject, null);
            }
            if (_disengaged.Count < ship.MaxDisengaged)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Absorbed ships' entries are put in front of this squad's. Limits are re-checked only when
    /// this squad already had disengaged ships.
    /// </summary>
    private void MergeDisengaged(CYSoldierSquad squad)
    {
        if (squad.ShipsAreDisengaged)
        {
            if (_disengaged == null)
                _disengaged = new List<ShipAIBase>();
            bool hadsome = _disengaged.Count > 0;
            for (int i = squad._disengaged.Count - 1; i >= 0; --i)
                _disengaged.Insert(0, squad._disengaged[i]);
            if (hadsome)
                CheckForcedReengage();
        }
    }
    /// <summary>
    /// Forces a ship back into the fight when the squad size falls outside its MinToDisengage to
    /// MaxToDisengage range, or when the list is longer than its MaxDisengaged. Both sides are told
    /// through comm events.
    /// </summary>
    private void CheckForcedReengage()
    {
        if (ShipsAreDisengaged)
            for (int i = 0; i < _disengaged.Count; ++i)
            {
                ShipAIBase s = _disengaged[i];
                if (s == null)
                    _disengaged.RemoveAt(i--);
                else if (_ships.Count < s.MinToDisengage || _ships.Count > s.MaxToDisengage
                    || _disengaged.Count > s.MaxDisengaged)
                {
                    _disengaged.RemoveAt(i--);
                    s.DoReengage();
                    this.SendCommEvent("ReengageForced", s.gameObject, null);
                    s.SendCommEvent("AcknowledgeReengageForced", this.Leader.gameObject, null);
                }
            }
    }
    /// <summary>
    /// Resetting RadialTimer makes the next tactical update recompute radial positions. The nearest
    /// member able to defend disengaged ships is then assigned to protect this one.
    /// </summary>
    internal void Disengage(ShipAIBase ship)
    {
        if (_disengaged == null) _disengaged = new List<ShipAIBase>();
        if (!_disengaged.Contains(ship))
        {
            _disengaged.Add(ship);
            CYTimer.Reset(ref RadialTimer);
        }
        ShipAIBase protector = FindProtector(ship.MyTransform, true, false);
        if (protector != null)
        {
            protector.Protect = new ProtectAssignment(ship.MyTransform, protector);
            protector.SendCommEvent("ProvidingCover", ship.gameObject, this.Target.gameObject, null);
        }
    }
    /// <summary>
    /// Removes the ship from the disengaged list and cancels every protect assignment aimed at it.
    /// </summary>
    internal void Reengage(ShipAIBase ship)
    {
        if (ShipsAreDisengaged)
            _disengaged.Remove(ship);
        foreach (ShipAIBase s in _ships)
            if (s.Protect != null && s.Protect.Subject == ship.MyTransform)
                s.Protect = null;
    }
    /// <summary>
    /// Tries in order: a ship already on a more urgent priority assignment, any free ship, then for
    /// a prioritised assignment a ship taken from a zero-priority duty or from the disengaged.
    /// </summary>
    private ShipAIBase ReplaceProtector(ProtectAssignment p)
    {
        ShipAIBase replace = null;
        if (p.Priority > 0)
            replace = FindPriorityProtector(p.Subject, p.Priority);
        if (replace == null)
            replace = FindProtector(p.Subject, false, false);
        if (replace == null && p.Priority > 0)
            replace = FindProtector(p.Subject, false, true);
        return replace;
    }
    /// <summary>
    /// Picks the nearest member allowed to protect. Without steal, disengaged ships and any ship
    /// with an assignment are skipped; with steal, ships with a zero-priority assignment may be
    /// taken. Barracuda members are skipped whenever barracudaCount is positive.
    /// </summary>
    private ShipAIBase FindProtector(Transform ship, bool forDisengaged, bool steal)
    {
        ShipAIBase newProtector = null;
        float prevDistance = float.MaxValue;
        int barracudaCount = 0;
        for (int i = 0; i < _ships.Count; ++i)
            if (_ships[i].DefendDisengaged && _ships[i].CurrentTacticalType != ShipAIBase.ShipTypeEnum.barracuda)
                barracudaCount += GetShipCount(i);
        foreach (ShipAIBase s in _ships)
        {
            if (s.MyTransform == ship) continue;
            if (s.CurrentTacticalType == ShipAIBase.ShipTypeEnum.barracuda && barracudaCount > 0)
                continue;   // can't protect while barracuda
            if (forDisengaged && !s.DefendDisengaged) continue;// can't protect since this ship can't do what's being protected
            if (s.Disengaged && !steal) continue;   // don't want to protect somebody still attacking
            if (s.Protect != null && (!steal || s.Protect.Priority > 0)) continue;   // already have a target
            float d = Vector3Extensions.Distance(s.MyPosition, ship.position);
            if (d < prevDistance)
            {
                prevDistance = d;
                newProtector = s;
            }
        }
        return newProtector;
    }
    /// <summary>
    /// Considers ships whose assignment priority lies between 1 and priority - 1. A lower priority
    /// value wins, and distance decides among equal ones. Example: for priority 3, a ship on
    /// priority 1 beats a nearer ship on priority 2.
    /// </summary>
    private ShipAIBase FindPriorityProtector(Transform ship, int priority)
    {
        ShipAIBase newProtector = null;
        int highestPriority = priority - 1;
        float prevDistance = float.MaxValue;
        foreach (ShipAIBase s in _ships)
        {
            if (s.MyTransform == ship) continue;
            if (s.Protect == null || s.Protect.Priority == 0 || s.Protect.Priority > highestPriority)
                continue;
            float d = Vector3Extensions.Distance(s.MyPosition, ship.position);
            if (s.Protect.Priority < highestPriority)
            {
                highestPriority = s.Protect.Priority;
                prevDistance = d;
                newProtector = s;
            }
            else if (d < prevDistance)
            {
                prevDistance = d;
                newProtector = s;
            }
        }
        return newProtector;
    }
    public bool RecruitCompatible(CYSoldierSquad squad)
    {
        // Reference comparison, so two squads without a leash are also compatible.
        return squad.Leash == Leash;
    }
    /// <summary>
    /// True when the combined count passes MaxShips or the combined points pass MaxPoints. Example:
    /// 3 + 3 ships against MaxShips 5. Also true when a rank present in both would go over its
    /// leader's MaxInSquad.
    /// </summary>
    public bool SquadsExceedPoints(CYSoldierSquad squad)
    {
        if (_ships.Count + squad._ships.Count > MaxShips
            || Points + squad.Points > MaxPoints)
            return true;
        for (int i = 0; i < ShipAIBase.NumShipTypes; ++i)
            if (GetShipCount(i) > 0 && squad.GetShipCount(i) > 0)
                if (GetShipCount(i) + squad.GetShipCount(i) > RankLeader(i).MaxInSquad)
                    return true;
        return false;
    }
    /// <summary>
    /// Order matters: settings are merged before members arrive, tactical picks are cleared but
    /// barracuda timing is kept, threat records change owner, then members move. Only after that
    /// are the target copied, status recomputed and disengaged lists merged. The emptied squad is
    /// finally returned to the pool or cleared.
    /// </summary>
    public void AbsorbSquad(CYSoldierSquad squad)
    {
        if (CYTraceManager.TraceGeneral(1))
        {
            string err = string.Format("{0} absorbs squad {1}", this.Name, squad.Name);
            CYTraceManager.TraceLine(err);
            if (CYTraceManager.TraceInConsole)
                Debug.Log(CYTraceManager.FormatConsoleMessage(this.gameObject, err));
        }
        MergeConfigValues(squad);
        for (int i = 0; i < ShipAIBase.NumShipTypes; ++i)
            if (squad._barracudaTactics[i] != null && _barracudaTactics[i] == null)
                _barracudaTactics[i] = new BarracudaTactics(squad._barracudaTactics[i]);
        ResetTacticalPositions(false);
        if (squad == _reporter)
            _reporter = null;
        foreach (ThreatRecord t in squad._threats)
            if (!_threats.Contains(t))
                _threats.Add(t);
        // The records now belong to this squad, so the absorbed squad's Clear must not recycle them.
        squad._threats.Clear();
        // TransferMember removes the ship from the other squad's list, so the index steps back to
        // look at the slot again; grabbed ships stay behind.
        for (int i = 0; i < squad._ships.Count; ++i)
            if (!squad._ships[i].IsGrabbed)
            {
                TransferMember(squad._ships[i], squad);
                --i;
            }
        CopyTargetInfo(squad.TargetRecord);
        UpdateTargetStatus();
        // Members are capped at inrange, so a merged squad re-establishes line of sight itself.
        // Example: perfect becomes inrange, known stays known.
        ShipAIBase.TargetStatusEnum status = TargetStatus >= ShipAIBase.TargetStatusEnum.inrange ? ShipAIBase.TargetStatusEnum.inrange : TargetStatus;
        foreach (ShipAIBase s in _ships)
            s.TargetStatus = status;
        if (!Background)
            MergeDisengaged(squad);
        if (squad._ships.Count == 0)
        {
            EncounterRoster.RemoveSquad(squad);
            if (squad.DestroyWhenEmpty)
            {
                Pool.Recycle(squad);
            }
            else
                squad.Clear();
        }
    }
    /// <summary>
    /// Generally keeps the more permissive value of the two squads: a snake formation gives way to
    /// the other squad's formation, limits and ranges take the larger value, and some intervals
    /// take the smaller. Any draw flag set on either side stays on.
    /// </summary>
    private void MergeConfigValues(CYSoldierSquad squad)
    {
        if (FormationType == CYSoldierSquad.FormationEnum.snake && squad.FormationType != CYSoldierSquad.FormationEnum.snake) FormationType = squad.FormationType;
        if (squad.NoSimpleAI) NoSimpleAI = true;
        if (squad.MinPoints < MinPoints) MinPoints = squad.MinPoints;
        if (squad.MaxPoints > MaxPoints) MaxPoints = squad.MaxPoints;
        if (squad.MaxShips > MaxShips) MaxShips = squad.MaxShips;
        if (squad.LostLOSInterval > LostLOSInterval) LostLOSInterval = squad.LostLOSInterval;
        if (squad.LostTargetInterval > LostTargetInterval) LostTargetInterval = squad.LostTargetInterval;
        if (squad.LostTargetUnsureInterval < LostTargetUnsureInterval) LostTargetUnsureInterval = squad.LostTargetUnsureInterval;
        if (squad.RadialInterval < RadialInterval) RadialInterval = squad.RadialInterval;
        if (squad.SearchTimeLimit > SearchTimeLimit) SearchTimeLimit = squad.SearchTimeLimit;
        if (squad.MaxSearches > MaxSearches) MaxSearches = squad.MaxSearches;
        if (!squad.StopSearchOnLoop) StopSearchOnLoop = false;
        if (squad.RadialInspectRange > RadialInspectRange) RadialInspectRange = squad.RadialInspectRange;
        if (squad.RadialSearchDistance > RadialSearchDistance) RadialSearchDistance = squad.RadialSearchDistance;
        if (squad.MinRadialSearchAngle > MinRadialSearchAngle) MinRadialSearchAngle = squad.MinRadialSearchAngle;
        if (squad.MaxRadialSearchAngle > MaxRadialSearchAngle) MaxRadialSearchAngle = squad.MaxRadialSearchAngle;
        if (squad.TriggerRange > TriggerRange) TriggerRange = squad.TriggerRange;
        if (squad.TriggerChance > TriggerChance) TriggerChance = squad.TriggerChance;
        if (squad.TriggerRecover < TriggerRecover) TriggerRecover = squad.TriggerRecover;
        if (squad.DrawSquad) DrawSquad = true;
        if (squad.DrawLeader) DrawLeader = true;
        if (squad.DrawRadials) DrawRadials = true;
        if (squad.DrawRanges) DrawRanges = true;
    }
    public void TransferMember(ShipAIBase s, CYSoldierSquad squad)
    {
        // Removed from the old squad as not dead, so no death handling runs, then added here.
        squad.DeleteMember(s, false, Vector3.zero);
        this.AddMember(s);
    }
    /// <summary>
    /// insert the new member after the last ship with a rank not greater than its own
    /// </summary>
    /// <param name="s"></param>
    public bool AddMember(ShipAIBase s)
    {
        if (_ships.Contains(s))
        {
            string err = string.Format("CYSoldierSquad.AddMember: attempt to add ship {0} twice", CYTraceManager.FormatObject(s.gameObject));
            CYTraceManager.ErrorLine(this.gameObject, err);
            Debug.LogError(CYTraceManager.FormatConsoleMessage(this.gameObject, err));
            return false;
        }
        Points += s.Points;
        // FindLastIndex returns -1 when no member has an equal or lower rank, giving index 0.
        // Example: ranks [0, 1, 1, 3] and a new rank-1 ship give index 3, after which the rank-3
        // block start moves from 3 to 4.
        int i = 1 + _ships.FindLastIndex((ShipAIBase other) => other.Rank <= s.Rank);
        _ships.Insert(i, s);
        // The parallel lists get a matching zero slot so they stay aligned with _ships.
        if (_predictedShipPositions != null)
            _predictedShipPositions.Insert(Mathf.Min(i, _predictedShipPositions.Count), Vector3.zero);
        if (_shipRP != null)
            _shipRP.Insert(Mathf.Min(i, _shipRP.Count), 0);
        // A previously empty rank begins at the insert index.
        if (GetShipStart(s.Rank) < 0)
            SetShipStart(s.Rank, i);
        this.IncrementShipCount(s.Rank);
        this.ShuffleStartOut(s.Rank);
        s.Transfer(this);
        if (CYTraceManager.TraceGeneral(1))
            CYTraceManager.TraceLine(string.Format("{0} added {1}", this, CYTraceManager.FormatObject(s.gameObject)));
        // Existing members register the newcomer as an exception, presumably so they do not treat
        // it as an obstacle or threat; the remove path undoes this.
        foreach (ShipAIBase member in this._ships)
            if (member != s)
                member.AddException(s);
        // A ship that wants simple AI makes a one-ship squad go simple, otherwise it adopts the
        // group's current mode. A ship that does not want it switches a simple-AI group back to
        // full AI.
        if (s.SimpleAIRequested)
        {
            ++_simpleAIRequests;
            if (_ships.Count == 1) SimpleAI = true;
            else s.SimpleAI = SimpleAI;
        }
        else if (SimpleAI)
            SimpleAI = false;
        return true;
    }
    public bool DeleteMember(ShipAIBase s)
    {
        // The public form treats the ship as killed at its current position.
        return DeleteMember(s, true, s.MyPosition);
    }
    internal bool DeleteMember(ShipAIBase s, bool dead, Vector3 position)
    {
        int i = _ships.IndexOf(s);
        if (i < 0)
        {
            if (CYTraceManager.Warnings)
            {
                string warn = string.Format("CYSoldierSquad.DeleteMember: {0} is not a member", CYTraceManager.FormatObject(s.gameObject));
                if (CYTraceManager.Tracing)
                    CYTraceManager.WarningLine(this.gameObject, warn);
                if (CYTraceManager.WarningsInConsole)
                    Debug.LogWarning(CYTraceManager.FormatConsoleMessage(this.gameObject, warn));
            }
            return false;
        }

        // LeaderKilled is raised before removal so the event still goes out through the dying
        // leader.
        Points -= s.Points;
        // leader killed
        if (dead && s == Leader)
            SendCommEvent("LeaderKilled", s.gameObject, this.Target == null ? null : this.Target.gameObject);
        _ships.RemoveAt(i);
        if (_predictedShipPositions != null && i < _predictedShipPositions.Count)
            _predictedShipPositions.RemoveAt(i);
        if (_shipRP != null && i < _shipRP.Count)
            _shipRP.RemoveAt(i);
        if (CYTraceManager.TraceGeneral(1))
        {
            if (dead)
                CYTraceManager.TraceLine(string.Format("{0} {1} died{2}", this, CYTraceManager.FormatObject(s.gameObject), this._ships.Count == 0 ? ", squad is empty" : ""));
            else
                CYTraceManager.TraceLine(string.Format("{0} removed {1}{2}", this, CYTraceManager.FormatObject(s.gameObject), this._ships.Count == 0 ? ", squad is empty" : ""));
        }
        // The last ship leaving ends processing here; SquadEmpty disbands the squad before any
        // rank bookkeeping.
        if (_ships.Count == 0)
        {
            this.SquadEmpty();
            return true;
        }

        if (dead)
        {
            foreach (ShipAIBase ship in _ships)
                if (ship != null)
                    ship.SquadMemberDead(s);
            // A dead protector's assignment is handed on when it allows transfer. If the
            // replacement had its own transferable duty, that duty is reassigned first so it is
            // not lost.
            if (s.Protect != null && s.Protect.Transfer)
            {
                ShipAIBase replace = ReplaceProtector(s.Protect);
                if (replace != null)
                {
                    if (replace.Protect != null && replace.Protect.Transfer)
                    {
                        ShipAIBase replace2 = ReplaceProtector(replace.Protect);
                        if (replace2 != null)
                            replace.Protect.Assign(replace2);
                    }
                    s.Protect.Assign(replace);
                }
            }
            // When a reporting squad loses a ship, any represented squad with a member that could
            // see the death position starts a replacement reporter. The break only leaves that
            // squad's member loop.
            if (SquadIsReporting && _reportingTo != null && _reportingFor != null)
            {
                for (int squadIndex = 0; squadIndex < _reportingFor.Count; ++squadIndex)
                {
                    if (_reportingFor[squadIndex] != null)
                    {
                        for (int j = 0; j < _reportingFor[squadIndex].TotalCount; ++j)
                            if (_reportingFor[squadIndex]._ships[j] != null && _reportingFor[squadIndex]._ships[j].LOS.HasLOSSimple(position, _reportingFor[squadIndex]._ships[j].ViewRange))
                            {
                                _reportingFor[squadIndex].ReplaceReportSquad(_reportingTo, _reportingFor);
                                break;
                            }
                    }
                }
            }
        }

        // Rank counts and starts are updated after the list removal, and an emptied rank goes back
        // to -1.
        this.DecrementShipCount(s.Rank);
        if (this.GetShipCount(s.Rank) == 0)
            this.SetShipStart(s.Rank, -1);
        this.ShuffleStartIn(s.Rank);
        if (ShipsAreDisengaged)
            CheckForcedReengage();
        foreach (ShipAIBase ship in _ships)
            if (ship != null && ship != s)
                ship.RemoveException(s);
            
        // The request count follows the departing ship. If the remaining ships all requested
        // simple AI, the group switches on.
        if (s.SimpleAIRequested)
            --_simpleAIRequests;
        else if (!SimpleAI && _simpleAIRequests == _ships.Count)
            SimpleAI = true;
        // Cleared here; in TransferMember the following AddMember then attaches the ship to its
        // new squad.
        s.Squad = null;
        return true;
    }
    /// <summary>
    /// Used for ships that vanished without cleanup, so no death events or protector hand-over run.
    /// Rank bookkeeping is derived from the index through FindShipRank after the entry has already
    /// been removed.
    /// </summary>
    private void RemoveAt(int index)
    {
        if (index < 0 || index >= _ships.Count)
        {
            if (CYTraceManager.Warnings)
            {
                string warn = string.Format("CYSoldierSquad.RemoveAt: invalid index ({0})", index);
                if (CYTraceManager.Tracing)
                    CYTraceManager.WarningLine(this.gameObject, warn);
                if (CYTraceManager.WarningsInConsole)
                    Debug.LogWarning(CYTraceManager.FormatConsoleMessage(this.gameObject, warn));
            }
            return;
        }
        if (CYTraceManager.Warnings)
        {
            string warn = string.Format("CYSoldierSquad.RemoveAt: removing index ({0})", index);
            if (CYTraceManager.Tracing)
                CYTraceManager.WarningLine(this.gameObject, warn);
            if (CYTraceManager.WarningsInConsole)
                Debug.LogWarning(CYTraceManager.FormatConsoleMessage(this.gameObject, warn));
        }
        _ships.RemoveAt(index);
        if (_predictedShipPositions != null && index < _predictedShipPositions.Count)
            _predictedShipPositions.RemoveAt(index);
        if (_shipRP != null && index < _shipRP.Count)
            _shipRP.RemoveAt(index);

        int rank = FindShipRank(index);
        EncounterRoster.CheckForDeleted(rank);
        // if the last ship has been destroyed, squad disbands.
        if (_ships.Count == 0)
        {
            SquadEmpty();
            return;
        }
        this.DecrementShipCount(rank);
        if (this.GetShipCount(rank) == 0)
            this.SetShipStart(rank, -1);
        ShuffleStartIn(rank);
        if (ShipsAreDisengaged)
            CheckForcedReengage();
        // Requests are recounted from the remaining members instead of adjusted, since the
        // vanished ship's flag cannot be read.
        _simpleAIRequests = 0;
        for (int i = 0; i < _ships.Count; ++i)
            if (_ships[i].SimpleAIRequested)
                ++_simpleAIRequests;
        if (SimpleAI && _simpleAIRequests < _ships.Count)
            SimpleAI = false;
        else if (!SimpleAI && _simpleAIRequests == _ships.Count)
            SimpleAI = true;
    }
    /// <summary>
    /// Always leaves the encounter roster. Pooled squads go back to the pool, creating it again if
    /// LevelOver dropped it while the container still exists; others are only cleared.
    /// </summary>
    private void SquadEmpty()
    {
        EncounterRoster.RemoveSquad(this);
        if (DestroyWhenEmpty && Container != null)
        {
            if (Pool == null) Pool = new SquadPool(SquadPrefab, Container);
            Pool.Recycle(this);
        }
        else
            this.Clear();
    }


    public void Reset()
    {
        // Ships borrowed from other squads return to their original squad. Each such squad's
        // parallel lists are cleared once before it gets ships back, then reinitialised.
        if (_ships.Count > 0)    // each ship needs to be put back into its original squad
        {
            List<CYSoldierSquad> belongs = new List<CYSoldierSquad>();
            for (int i = 0; i < _ships.Count; ++i)
            {
                ShipAIBase s = _ships[i];
                s.Reset(true, true);
                if (s.OriginalSquad != this)
                {
                    if (!belongs.Contains(s.OriginalSquad))
                    {
                        belongs.Add(s.OriginalSquad);
                        if (s.OriginalSquad._predictedShipPositions != null)
                            s.OriginalSquad._predictedShipPositions.Clear();
                        if (s.OriginalSquad._shipRP != null)
                            s.OriginalSquad._shipRP.Clear();
                    }
                    s.OriginalSquad.TransferMember(s, this);
                    --i; // look at this index again
                }
            }
            foreach (CYSoldierSquad s in belongs)
                s.InitMajor();
        }
        this.InitMajor();
    }


    // reset, but don't throw away ships
    internal void Clear()
    {
        ClearLists();
        InitMajor();
        _simpleAI = false;
        _simpleAIRequests = 0;
    }
    /// <summary>
    /// Per-rank arrays are only touched after Allocate has created them.
    /// </summary>
    private void ClearLists()
    {
        _ships.Clear();
        if (ShipsAreDisengaged)
            _disengaged.Clear();
        if (_predictedShipPositions != null)
            _predictedShipPositions.Clear();
        if (_shipRP != null)
            _shipRP.Clear();
        if (_shipCount != null)
            for (int i = 0; i < ShipAIBase.NumShipTypes; ++i)
            {
                SetShipStart(i, -1);
                SetShipCount(i, 0);
                _haveTacticalPositions[i] = false;
                CYTimer.Reset(ref _tacticalTimers[i]);
            }
        ThreatRecord.Recycle(_threats);
    }
    // initialize general stuff
    private void InitMajor()
    {
        InitMinor();
        InitPatrol();
        TargetRecord = null;
        TargetStatus = ShipAIBase.TargetStatusEnum.none;
        CYTimer.Reset(ref _lostLOSTimer);
        CYTimer.Reset(ref LostTargetTimer);
        _reportRequested = false;
        _reporter = null;
        _reportingTo = null;
        if (_reportingFor != null)
            _reportingFor.Clear();
        _centerpoint = Vector3.zero;
        _forward = Vector3.zero;
    }

    /// <summary>
    /// Clears pursuit, search, inspection, cover and radial state without touching the target
    /// record. CreateReportSquad and CreateFleeSquad use it to retask a squad that cannot split.
    /// </summary>
    private void InitMinor()
    {
        CYTimer.Reset(ref PatrolPauseTimer);
        PursuitDestination = null;
        SearchPhase = ShipAIBase.SearchEnum.none;
        PrevSearchPhase = ShipAIBase.SearchEnum.none;
        SearchWayPoint = null;
        IsFirstSearchWP = false;
        SearchStartWP = null;
        SearchLocation = Vector3.zero;
        SearchIsAssigned = false;
        SearchForward = false;
        SearchCount = 0;
        LastSearchHub = Vector3.zero;
        LookingForWP = false;
        HidingPoints.Clear();
        _inspectCount = 0;
        LeaveCoverPoint();
        // radials
        ResetTacticalPositions();
        RADIAL.ClearRadials();
    }

    internal void SetShipActions(ShipAIBase.ActionEnum action)
    {
        foreach (ShipAIBase s in _ships) s.CurrentAction = action;
    }

    /// <summary>
    /// Acks in each case. With no target, the squad adopts the report as intel and heads to the
    /// reported position. For a newer report on the same target, any search is cancelled and the
    /// squad heads there. A different target or an older report only produces a reply.
    /// </summary>
    internal void ReceiveTargetReport(TargetInfo t, CYSoldierSquad sender)
    {
        GameObject targetGO = t.Target == null ? null : t.Target.gameObject;
        sender.SendCommEvent("ReportingTarget", this.Leader.gameObject, targetGO);
        if (TargetRecord == null)
        {
            this.SendCommEvent("AcknowledgeNewTargetReport", sender.Leader.gameObject, targetGO);
            TargetRecord = TargetInfo.NewTargetInfo(t, ShipAIBase.TargetStatusEnum.intel);
            SetTargetStatus(ShipAIBase.TargetStatusEnum.intel);
            SetDestinations(t.LastPosition, true);
        }
        else if (Target == t.Target && t.LastTime > LastTargetTime)
        {
            if (CopyTargetInfo(t))
            {
                this.SendCommEvent("AcknowledgeNewTargetSighting", sender.Leader.gameObject, targetGO);
                CancelSearch();
                SetTargetStatus(ShipAIBase.TargetStatusEnum.intel);
                SetDestinations(t.LastPosition, true);
            }
        }
        else if (Target != t.Target)
            SendCommEvent("AlreadyBusyWithOwnTarget", sender.Leader.gameObject, targetGO, Target == null ? null : Target.gameObject);
        else if (t.LastTime < this.LastTargetTime)
            SendCommEvent("TargetReportIsObsolete", sender.Leader.gameObject, targetGO);
    }

    internal void AssignGuardPoints(int max)
    {
        int i = 0;
        // Round-robin guard slots: with max 3, five ships get 0, 1, 2, 0, 1.
        foreach (ShipAIBase s in _ships)
        {
            s.GuardIndex = i;
            i = (i + 1) % max;
        }
    }
    internal void SetDestinations(object dest, bool adjustLeader)
    {
        // Null is ignored; values may be waypoints or boxed positions, passed on unchanged.
        if (dest != null)
            foreach (ShipAIBase s in _ships)
                s.SetDestination(dest, adjustLeader);
    }

    internal void SetBrakeSpeed(float min, float max)
    {
        foreach (ShipAIBase s in _ships)
            s.SetBrakeSpeed(min, max);
    }

    /// <summary>
    /// First tries radials within 30 units around the position and picks a random one whose free
    /// distance exceeds 15. Failing that, it tries cover positions within 40 units more than 15
    /// away. Otherwise it returns the position itself.
    /// </summary>
    internal Vector3 RandomizePosition(Vector3 position)
    {
        this.RADIAL.CalcRadialPositions(position, CYSoldierSquad._SpeedAccumFrames, 5f);
        List<Vector3> options = new List<Vector3>();
        for (int i = 0; i < 16; ++i)
            if (RADIAL.RadialDistances[i] > 15f)
                options.Add(RADIAL.RadialPositions[i]);
        if (options.Count == 1)
            return options[0];
        if (options.Count > 1)
        {
            int r = CYDice.Next(options.Count);
            return options[r];
        }
        this.RADIAL.CalcRadialHiding(position, 40f, 5f, true);
        options.Clear();
        for (int i = 0; i < this.RADIAL.CoverPositions.Count; ++i)
            if (Vector3Extensions.Distance(position, this.RADIAL.CoverPositions[i]) > 15f)
                options.Add(this.RADIAL.CoverPositions[i]);
        if (options.Count == 1)
            return options[0];
        if (options.Count > 1)
        {
            int r = CYDice.Next(options.Count);
            return options[r];
        }
        return position;
    }

    /// <summary>
    /// Picks the next search hub relative to the last one. It starts with inside-leash radials
    /// pointing away from it, at 90 degrees or more, pushed outward; then cover points the same
    /// way; then unextended fallbacks; finally the inside-leash radial with the widest angle.
    /// </summary>
    internal void FindNextSearchHub(List<Vector3> coverPoints)
    {
        Vector3 lastSearchDir = this.LastSearchHub - this.RadialCenter;
        if (this.MaxRadialSearchAngle > this.MinRadialSearchAngle)
        {
            float angle = CYDice.NextFloat(this.MinRadialSearchAngle, this.MaxRadialSearchAngle);
            if (CYDice.Next(1) == 0) angle = -angle;
            lastSearchDir = Vector3Extensions.Rotate(lastSearchDir, angle);
        }
        List<Vector3> goodRadials = new List<Vector3>();
        List<float> goodRadialsAngles = new List<float>();
        int goodRadialsCount = -1;
        float bestAngle = float.MinValue;
        for (int i = 0; i < 16; ++i)
            if (!CYLeash.OutOfRange(this.Leash, this.RadialPositions[i]) && this.RadialDistances[i] > this.RadialInspectRange * 0.8f)
            {
                float angle = Vector3.Angle(lastSearchDir, this.RadialPositions[i] - this.RadialCenter);
                // Inserting after the last larger angle keeps the list in descending angle order.
                // Example: [150, 100, 40] plus 120 gives [150, 120, 100, 40].
                int index = 1 + goodRadialsAngles.FindLastIndex((float a) => a > angle);
                goodRadialsAngles.Insert(index, angle);
                goodRadials.Insert(index, this.RadialPositions[i]);
            }
        for (int i = 0; i < goodRadials.Count; ++i)
        {
            // The list is descending, so the first angle under 90 ends the pointing-away
            // candidates.
            if (goodRadialsAngles[i] < 90.0)
                break;
            Vector3 extend = ExtendRadial(goodRadials[i], this.RadialSearchDistance - this.RadialInspectRange);
            if (extend != goodRadials[i] && !CYLeash.OutOfRange(this.Leash, extend))
            {
                this.SetSearchWayPoint(extend);
                return;
            }
        }
        List<Vector3> goodCover = new List<Vector3>();
        List<float> goodCoverAngles = new List<float>();
        if (coverPoints != null)
        {
            for (int i = 0; i < coverPoints.Count; ++i)
                if (!CYLeash.OutOfRange(this.Leash, coverPoints[i]))
                {
                    float angle = Vector3.Angle(lastSearchDir, coverPoints[i] - this.RadialCenter);
                    int index = 1 + goodCoverAngles.FindLastIndex((float a) => a > angle);
                    goodCoverAngles.Insert(index, angle);
                    goodCover.Insert(index, coverPoints[i]);
                }
            for (int i = 0; i < goodCover.Count; ++i)
            {
                if (goodCoverAngles[i] < 90.0)
                    break;
                // Cover points are pushed out to a total of RadialSearchDistance from the centre.
                // Example: a point 20 away with the default 45 is extended by 25.
                Vector3 extend = ExtendRadial(goodCover[i], this.RadialSearchDistance - Vector3.Distance(goodCover[i], this.RadialCenter));
                if (extend != goodCover[i] && !CYLeash.OutOfRange(this.Leash, extend))
                {
                    this.SetSearchWayPoint(extend);
                    return;
                }
            }
        }
        // Unextended fallback that takes the widest-angle good radial.
        for (int i = 0; i < goodRadials.Count; ++i)
            if (!CYLeash.OutOfRange(this.Leash, goodRadials[i]))
            {
                this.SetSearchWayPoint(goodRadials[0]);
                return;
            }
        for (int i = 0; i < goodRadials.Count; ++i)
        {
            if (goodRadialsAngles[i] <= 90.0)
            {
                Vector3 extend = ExtendRadial(goodRadials[i], this.RadialSearchDistance - this.RadialInspectRange);
                if (extend != goodRadials[i] && !CYLeash.OutOfRange(this.Leash, extend))
                {
                    this.SetSearchWayPoint(extend);
                    return;
                }
            }
        }
        for (int i = 0; i < goodCover.Count; ++i)
        {
            if (goodCoverAngles[i] <= 90.0)
            {
                Vector3 extend = ExtendRadial(goodCover[i], this.RadialSearchDistance - Vector3.Distance(goodCover[i], this.RadialCenter));
                if (extend != goodCover[i] && !CYLeash.OutOfRange(this.Leash, extend))
                {
                    this.SetSearchWayPoint(extend);
                    return;
                }
            }
        }
        for (int i = 0; i < goodCover.Count; ++i)
            if (!CYLeash.OutOfRange(this.Leash, goodCover[i]))
            {
                this.SetSearchWayPoint(goodCover[0]);
                return;
            }
        for (int i = 0; i < 16; ++i)
            if (this.RadialPositions[i] != Vector3.zero && !CYLeash.OutOfRange(this.Leash, this.RadialPositions[i]))
            {
                float angle = Vector3.Angle(lastSearchDir, this.RadialPositions[i] - this.RadialCenter);
                if (angle > bestAngle)
                {
                    goodRadialsCount = i;
                    bestAngle = angle;
                }
            }
        if (goodRadialsCount >= 0)
            this.SetSearchWayPoint(this.RadialPositions[goodRadialsCount]);
    }

    /// <summary>
    /// Pushes the point outward along the direction from the radial centre by range when the
    /// leader's LOS reports space. Otherwise it returns the point unchanged, and callers compare
    /// the result with the input to detect that case.
    /// </summary>
    private Vector3 ExtendRadial(Vector3 position, float range)
    {
        Vector3 newPosition = (position - this.RadialCenter).normalized * range;
        return Leader.LOS.HaveSpace(position, newPosition, range, 0f) ? position + newPosition : position;
    }

    /// <summary>
    /// The previous target becomes LastSearchHub, taken from TempSWP when set, before the new
    /// position is stored; the setter then pushes it to every member.
    /// </summary>
    internal void SetSearchWayPoint(Vector3 position)
    {
        if (this.TempSWP != null)
        {
            if (this.TempSWP is Vector3)
                this.LastSearchHub = (Vector3)this.TempSWP;
            else if (this.TempSWP is CYWayPoint)
                this.LastSearchHub = (this.TempSWP as CYWayPoint).MyPosition;
            TempSWP = null;
        }
        else if (this.SearchWayPoint is Vector3)
            this.LastSearchHub = (Vector3)this.SearchWayPoint;
        else if (this.SearchWayPoint is CYWayPoint)
            this.LastSearchHub = (this.SearchWayPoint as CYWayPoint).MyPosition;
        this.SearchWayPoint = position;
        this.SendCommEvent("NextSearch", null, null, null);
    }

    internal void AssignHidingPoints(bool search)
    {
        if (this.HidingPoints.Count == 0)
        {
            if (CYTraceManager.Warnings)
            {
                string warn = "CYSoldierSquad.AssignHidingPoints: No hiding points";
                if (CYTraceManager.Tracing)
                    CYTraceManager.WarningLine(this.gameObject, warn);
                if (CYTraceManager.WarningsInConsole)
                    Debug.LogWarning(CYTraceManager.FormatConsoleMessage(this.gameObject, warn));
            }
        }
        else
        {
            // On a waypoint search with more than two ships, surplus ships split off. Eight ships
            // with three points give 6 <= 8, so 4 go. Eight ships with five points give diff 3 >
            // 2, so 3 go.
            if (this.SplitToSearch && this.SearchWayPoint is CYWayPoint && _ships.Count > 2)
            {
                if (this.HidingPoints.Count * 2 <= _ships.Count)
                    this.CreateSearchSquad(_ships.Count / 2);
                else
                {
                    int diff = _ships.Count - this.HidingPoints.Count;
                    if (diff > 2)
                        this.CreateSearchSquad(diff);
                }
            }
            this._inspectCount = 0;
            // 1 keeps the leader out of inspection.
            int firstSearcherIndex = search && this._ships.Count > this.LeaderInspectsLimit ? 1 : 0;
            int shipIndex = this._ships.Count - 1;
            this.SendCommEvent("AssignHidingPoints", null, null);
            if (firstSearcherIndex == 0)
                this.SendCommEvent("LeaderTakesHidingPoint", null, null);
            // Simple AI hands points out in list order from the last ship backward. The full
            // version gives each point to the closest ship not yet assigned, then swaps targets
            // between pairs whose paths would cross.
            if (this.SimpleAI)
            {
                while (this.HidingPoints.Count > 0 && shipIndex >= firstSearcherIndex)
                {
                    this._ships[shipIndex].SendCommEvent("AcknowledgeHidingPoint", this.Leader.gameObject, null);
                    this._ships[shipIndex].AssignHidingPoint(this.HidingPoints[0]);
                    this.HidingPoints.RemoveAt(0);
                    ++this._inspectCount;
                    --shipIndex;
                }
            }
            else
            {
                List<ShipAIBase> inspectingShips = new List<ShipAIBase>();
                for (int i = this._ships.Count - 1; i >= firstSearcherIndex; --i)
                {
                    this._ships[i].SendCommEvent("AcknowledgeHidingPoint", this.Leader.gameObject, null);
                    inspectingShips.Add(this._ships[i]);
                }
                while (this.HidingPoints.Count > 0 && inspectingShips.Count > 0)
                {
                    int best = this.ClosestShip(this.HidingPoints[0], inspectingShips);
                    inspectingShips[best].AssignHidingPoint(this.HidingPoints[0]);
                    ++this._inspectCount;
                    this.HidingPoints.RemoveAt(0);
                    inspectingShips.RemoveAt(best);
                }
                foreach (ShipAIBase lhs in this._ships)
                {
                    if (lhs.HidingPoint != null)
                    {
                        Vector3 ld = lhs.HidingPoint is Vector3 ? (Vector3)lhs.HidingPoint - lhs.MyPosition : (lhs.HidingPoint as CYHidingPoint).MyPosition - lhs.MyPosition;
                        foreach (ShipAIBase rhs in this._ships)
                        {
                            if (lhs != rhs && rhs.HidingPoint != null)
                            {
                                Vector3 rd = rhs.HidingPoint is Vector3 ? (Vector3)rhs.HidingPoint - rhs.MyPosition : (rhs.HidingPoint as CYHidingPoint).MyPosition - rhs.MyPosition;
                                if (Vector3Extensions.LineSegmentsIntersect(lhs.MyPosition, ld, rhs.MyPosition, rd))
                                {
                                    object temp = lhs.HidingPoint;
                                    lhs.HidingPoint = rhs.HidingPoint;
                                    rhs.HidingPoint = temp;
                                    ld = lhs.HidingPoint is Vector3 ? (Vector3)lhs.HidingPoint - lhs.MyPosition : (lhs.HidingPoint as CYHidingPoint).MyPosition - lhs.MyPosition;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns -1 for an empty list or when no entry is a position or hiding point.
    /// </summary>
    private int ClosestShip(object hp, List<ShipAIBase> inspectingShips)
    {
        float close = float.MaxValue;
        int closestShip = -1;
        for (int i = 0; i < inspectingShips.Count; ++i)
        {
            float dist = float.MaxValue;
            if (hp is Vector3)
                dist = Vector3.Distance(inspectingShips[i].MyPosition, (Vector3)hp);
            else if (hp is CYHidingPoint)
                dist = Vector3.Distance(inspectingShips[i].MyPosition, (hp as CYHidingPoint).MyPosition);
            if (dist < close)
            {
                close = dist;
                closestShip = i;
            }
        }
        return closestShip;
    }

    internal void ReceiveInspectReport(ShipAIBase s)
    {
        CYHidingPoint hp = s.HidingPoint as CYHidingPoint;
        // A chained hiding point passes the ship on to the next link, but only for ships ranked
        // after the leader. Otherwise the ship takes another open point, the nearest under full
        // AI. With none left, the last report ends the inspection and the leader moves on.
        if (hp != null && hp.Next != null && this.Leader.Rank < s.Rank)
        {
            s.AssignHidingPoint(hp.Next);
            this.SendCommEvent("InspectFarther", s.gameObject, null);
            s.SendCommEvent("InspectingFarther", this.Leader.gameObject, null);
            Debug.DrawLine(Leader.transform.position, hp.Next.MyPosition, Color.white, 0.5f);
        }
        else if (this.HidingPoints.Count > 0)
        {
            int closest = this.SimpleAI ? 0 : this.ClosestHidingPoint(s);
            s.HidingPoint = this.HidingPoints[closest];
            this.HidingPoints.RemoveAt(closest);
        }
        else
        {
            --this._inspectCount;
            if (this._inspectCount == 0)
                this.Leader.SearchNext();
        }
    }

    private int ClosestHidingPoint(ShipAIBase ship)
    {
        float close = float.MaxValue;
        int closestHidingPoint = -1;
        for (int i = 0; i < HidingPoints.Count; ++i)
        {
            float dist = float.MaxValue;
            if (HidingPoints[i] is Vector3)
                dist = Vector3.Distance(ship.MyPosition, (Vector3)HidingPoints[i]);
            else if (HidingPoints[i] is CYHidingPoint)
                dist = Vector3.Distance(ship.MyPosition, (HidingPoints[i] as CYHidingPoint).MyPosition);
            if (dist < close)
            {
                close = dist;
                closestHidingPoint = i;
            }
        }
        return closestHidingPoint;
    }

    /// <summary>
    /// Only acts while a search waypoint exists; clearing it also drops every member's hiding
    /// point.
    /// </summary>
    internal void CancelSearch()
    {
        if (this.SearchWayPoint != null)
        {
            this.SearchWayPoint = null;
            this.SearchIsAssigned = false;
            this.SearchCount = 0;
            this.CancelInspect();
        }
    }

    internal void CancelInspect()
    {
        this.HidingPoints.Clear();
        this._inspectCount = 0;
        foreach (ShipAIBase s in this._ships)
            s.HidingPoint = null;
    }

    public void ReceiveAwareReport()
    {
        // Only acts when the squad knows no more than the target's general presence: members
        // reset, sensors clear, and the status is set to known.
        if (this.TargetStatus <= ShipAIBase.TargetStatusEnum.known)
        {
            foreach (ShipAIBase s in _ships)
            {
                s.Reset(true, true);
                s.SENSORS.ClearSensors();
            }
            this.SetTargetStatus(ShipAIBase.TargetStatusEnum.known);
        }
    }

    /// <summary>
    /// Barracuda ranks are excluded because they use the attack-pass positions instead. The radials
    /// themselves are recomputed only when the shared timer allows and either the position or the
    /// target is inside the leash, with the interval doubled for background squads: 1.5 becomes 3.
    /// </summary>
    internal void UpdateTacticalPositions(Vector3 position, int rank)
    {
        if (GetShipCount(rank) < 1 || CYTimer.Running(this._tacticalTimers[rank]) || this.RankLeader(rank).CurrentTacticalType == ShipAIBase.ShipTypeEnum.barracuda)
            return;
        CYTimer.Set(ref this._tacticalTimers[rank], RadialInterval);
        if (CYTimer.Done(RadialTimer) && (!CYLeash.OutOfRange(Leash, position) || !CYLeash.OutOfRange(Leash, this.Target)))
        {
            CYTimer.Set(ref RadialTimer, this.Background ? RadialInterval * 2f : RadialInterval);
            GetRadialPositions(position, ViewRange);
        }
        if (_haveTacticalPositions[rank])
            UpdateSurroundPoints(rank);
        else
            PickSurroundPoints(rank);
    }

    internal void UpdateRadialPositions(Vector3 position)
    {
        // Recomputes when the shared timer has run out or was set for more than 0.5 s, then sets
        // it to 0.5 s, so calls through here recompute at least every half second.
        if (CYTimer.Done(RadialTimer) || CYTimer.Remaining(RadialTimer) > 0.5f)
        {
            CYTimer.Set(ref RadialTimer, 0.5f);
            GetRadialPositions(position, ViewRange);
        }
    }

    /// <summary>
    /// Marks every barracuda rank as having positions, since their approach logic reads the radials
    /// directly.
    /// </summary>
    internal void GetRadialPositions(Vector3 center, float range)
    {
        this.RADIAL.CalcRadialPositions(center, range, 4f);
        for (int rank = 0; rank < ShipAIBase.NumShipTypes; ++rank)
            if (GetShipCount(rank) > 0 && RankLeader(rank).CurrentTacticalType == ShipAIBase.ShipTypeEnum.barracuda)
                this._haveTacticalPositions[rank] = true;
    }

    internal Vector3 ScaleRadialPosition(int i, float scale, Vector3 radial)
    {
        return this.RADIAL.ScaleRadialPosition(i, scale, radial);
    }
    internal int GetClosestRadialIndex(Vector3 position, Vector3 center)
    {
        return this.RADIAL.GetClosestRadialIndex(position, center);
    }

    /// <summary>
    /// Clears every rank's picks and zeroes _shipRP when any rank had picks; barracuda timing state
    /// is kept only when the argument is false.
    /// </summary>
    private void ResetTacticalPositions(bool barracudas = true)
    {
        if (_haveTacticalPositions == null)
            return;
        bool reset = false;
        for (int i = 0; i < ShipAIBase.NumShipTypes; ++i)
        {
            if (_haveTacticalPositions[i])
                reset = true;
            _haveTacticalPositions[i] = false;
            if (barracudas && _barracudaTactics[i] != null)
                _barracudaTactics[i].Reset();
        }
        if (reset && _shipRP != null)
            for (int i = 0; i < _shipRP.Count; ++i) _shipRP[i] = 0;
    }

    /// <summary>
    /// Spreads a rank's free members evenly over the radials the rank leader accepts. It starts at
    /// a random radial and steps by accepted count divided by member count, so 8 accepted radials
    /// and 4 ships step by 2, skipping rejected radials one at a time. Each ship then takes the
    /// remaining slot with the smallest angle around the target.
    /// </summary>
    internal bool PickSurroundPoints(int ordinal)
    {
        if (_shipRP == null)
        {
            _shipRP = new List<int>();
            for (int i = 0; i < _ships.Count; ++i) _shipRP.Add(0);
        }
        else if (_shipRP.Count < _ships.Count)
            for (int i = _shipRP.Count; i < _ships.Count; ++i) _shipRP.Add(0);
        int count = 0;
        for (int i = 0; i < 16; ++i)
            if (_ships[GetShipStart(ordinal)].RadialDistanceOkay(RadialDistances[i]))
                ++count;
        // No acceptable radial leaves the rank without positions and reports failure.
        if (count == 0)
        {
            _haveTacticalPositions[ordinal] = false;
            return false;
        }
        List<int> tempRP = new List<int>();
        float startDex = CYDice.Next(16);
        float scale = count / (float)this.GetShipCount(ordinal);

        for (int i = 0; i < this.GetShipCount(ordinal);)
        {
            int index = Mathf.RoundToInt(startDex) % 16;
            if (_ships[GetShipStart(ordinal)].RadialDistanceOkay(RadialDistances[index]))
            {
                tempRP.Add(index);
                startDex += scale;
                ++i;
            }
            else
                ++startDex;
        }
        int start = 0, end = 0;
        if (ShipStartEnd(ordinal, out start, out end))
        {
            for (int i = start; i < end; ++i)
                if (!_ships[i].Occupied)
                {
                    float minAngle = float.MaxValue;
                    int minPoint = -1;
                    for (int j = 0; j < tempRP.Count; ++j)
                    {
                        float angle = Vector3.Angle(_ships[i].MyPosition - Target.position, RadialPositions[tempRP[j]] - Target.position);
                        if (angle < minAngle)
                        {
                            minAngle = angle;
                            minPoint = j;
                        }
                    }
                    _shipRP[i] = tempRP[minPoint];
                    _ships[i].RadialPosition = RadialCenter + RADIAL.ScaleRadialPosition(tempRP[minPoint], _ships[i].CombatRange, RadialPositions[tempRP[minPoint]] - RadialCenter);
                    tempRP.RemoveAt(minPoint);
                    // When the chosen slot is more than 120 degrees around the target from the
                    // ship, an intermediate bridging radial is picked so the ship does not cut
                    // straight past the target.
                    if (_ships[i].BridgingRadials)
                    {
                        if (Vector3.Angle(_ships[i].transform.position - Target.position, _ships[i].RadialPosition - Target.position) > 120f)
                        {
                            int bridgingPoint = GetBridgingRP(_ships[i], _shipRP[i]);
                            _ships[i].BridgingPosition = bridgingPoint == -1 ? Vector3.zero : RadialCenter + RADIAL.ScaleRadialPosition(bridgingPoint, _ships[i].CombatRange, RadialPositions[bridgingPoint] - RadialCenter);
                        }
                        else
                            _ships[i].BridgingPosition = Vector3.zero;
                    }
                }
        }
        _haveTacticalPositions[ordinal] = true;
        return true;
    }

    /// <summary>
    /// Keeps each free member's radial if it is still acceptable, otherwise tries the next, then
    /// the previous radial. With fewer than two members placed, the whole rank is re-picked and a
    /// KeepSurrounded event is sent.
    /// </summary>
    internal bool UpdateSurroundPoints(int ordinal)
    {
        int count = 0;
        int start = 0;
        int end = 0;
        if (ShipStartEnd(ordinal, out start, out end))
        {
            for (int i = start; i < end; ++i)
            {
                if (!_ships[i].Occupied)
                {
                    if (_ships[i].RadialDistanceOkay(RadialDistances[_shipRP[i]]) && _ships[i].RadialPositionOkay(RadialPositions[_shipRP[i]]))
                    {
                        ++count;
                        if (_ships[i].RadialPosition == Vector3.zero)
                            _ships[i].RadialPosition = RadialCenter + RADIAL.ScaleRadialPosition(_shipRP[i], _ships[i].CombatRange, RadialPositions[_shipRP[i]] - RadialCenter);
                    }
                    else
                    {
                        int nextRadial = RadialAnalysis.RadialMod(_shipRP[i] + 1);
                        if (_ships[i].RadialDistanceOkay(RadialDistances[nextRadial]) && _ships[i].RadialPositionOkay(RadialPositions[nextRadial]))
                        {
                            _shipRP[i] = nextRadial;
                            _ships[i].RadialPosition = RadialCenter + RADIAL.ScaleRadialPosition(nextRadial, _ships[i].CombatRange, RadialPositions[nextRadial] - RadialCenter);
                            ++count;
                        }
                        else
                        {
                            int prevRadial = RadialAnalysis.RadialMod(_shipRP[i] - 1);
                            if (_ships[i].RadialDistanceOkay(RadialDistances[prevRadial]) && _ships[i].RadialPositionOkay(RadialPositions[prevRadial]))
                            {
                                _shipRP[i] = prevRadial;
                                _ships[i].RadialPosition = RadialCenter + RADIAL.ScaleRadialPosition(prevRadial, _ships[i].CombatRange, RadialPositions[prevRadial] - RadialCenter);
                                ++count;
                            }
                        }
                    }
                }
            }
        }
        if (count < 2)
        {
            SendCommEvent("KeepSurrounded", Target.gameObject, null);
            return PickSurroundPoints(ordinal);
        }
        return true;
    }

    /// <summary>
    /// Tries radials at offsets +4, +5, +3, -4, -5, -3 from the given one and returns the first the
    /// ship accepts, or -1.
    /// </summary>
    private int GetBridgingRP(ShipAIBase ship, int radial)
    {
        int candidate = RadialAnalysis.RadialMod(radial + 4);
        if (ship.RadialDistanceOkay(RadialDistances[candidate]))
            return candidate;
        candidate = RadialAnalysis.RadialMod(radial + 5);
        if (ship.RadialDistanceOkay(RadialDistances[candidate]))
            return candidate;
        candidate = RadialAnalysis.RadialMod(radial + 3);
        if (candidate < 0)
            candidate = 16 + candidate;
        if (ship.RadialDistanceOkay(RadialDistances[candidate]))
            return candidate;
        candidate = RadialAnalysis.RadialMod(radial - 4);
        if (candidate < 0)
            candidate = 16 + candidate;
        if (ship.RadialDistanceOkay(RadialDistances[candidate]))
            return candidate;
        candidate = RadialAnalysis.RadialMod(radial - 5);
        if (candidate < 0)
            candidate = 16 + candidate;
        if (ship.RadialDistanceOkay(RadialDistances[candidate]))
            return candidate;
        candidate = RadialAnalysis.RadialMod(radial - 3);
        if (ship.RadialDistanceOkay(RadialDistances[candidate]))
            return candidate;
        return -1;
    }

    /// <summary>
    /// Finds a same-rank member without a radial position that is within the ship's retreat range
    /// and less than 45 degrees apart from it as seen from the target.
    /// </summary>
    internal ShipAIBase ShipsTooClose(ShipAIBase s)
    {
        int start = 0;
        int end = 0;
        if (ShipStartEnd(s.Rank, out start, out end))
        {
            for (int i = start; i < end; ++i)
                if (_ships[i] != s && _ships[i].RadialPosition == Vector3.zero 
                    && Vector3Extensions.Distance(s.MyPosition, _ships[i].MyPosition) < s.RetreatRange 
                    && Vector3Extensions.Angle(s.MyPosition - Target.position, _ships[i].MyPosition - Target.position) < 45f)
                    return _ships[i];
        }
        return null;
    }

    internal void RequestRadialPosition(ShipAIBase s, ShipAIBase other)
    {
        // Starts at the radial opposite the other ship, 8 of 16 around, and widens up to six steps
        // each way, taking the farther-reaching of each plus and minus pair once either is
        // acceptable.
        int r = RadialAnalysis.RadialMod(this.RADIAL.GetClosestRadialIndex(other.MyPosition) + 8);
        for (int i = 0; i < 7; ++i)
        {
            int radialPlus = RadialAnalysis.RadialMod(r + i);
            int radialMinus = RadialAnalysis.RadialMod(r - i);
            if (s.RadialDistanceOkay(RadialDistances[radialPlus]) || i != 0 && s.RadialDistanceOkay(RadialDistances[radialMinus]))
            {
                if (RadialDistances[radialPlus] > RadialDistances[radialMinus])
                    s.RadialPosition = RadialCenter + this.RADIAL.ScaleRadialPosition(radialPlus, s.CombatRange, RadialPositions[radialPlus] - RadialCenter);
                else
                    s.RadialPosition = RadialCenter + this.RADIAL.ScaleRadialPosition(radialMinus, s.CombatRange, RadialPositions[radialMinus] - RadialCenter);
                break;
            }
        }
    }

    /// <summary>
    /// Each free member votes: +1 if it is within its combat range of the target, -1 if not. A
    /// negative sum starts an approach from the nearest ship; zero or more starts a retreat from
    /// the farthest. Example: one ship inside and two outside give -1, an approach.
    /// </summary>
    internal void SetupBarracudaAttack(int rank)
    {
        int start = 0;
        int end = 0;
        if (!ShipStartEnd(rank, out start, out end))
            return;
        ShipAIBase nearestShip = null;
        float nearestDist = float.MaxValue;
        ShipAIBase fartestShip = null;
        float fartestDist = float.MinValue;
        int withinAttackRange = 0;
        for (int i = start; i < end; ++i)
        {
            if (!_ships[i].Occupied)
            {
                float dist = _ships[i].transform.Distance(this.Attacking ? this.Target.position : this.LastTargetPosition);
                if (dist < nearestDist)
                {
                    nearestShip = _ships[i];
                    nearestDist = dist;
                }
                if (dist > fartestDist)
                {
                    fartestShip = _ships[i];
                    fartestDist = dist;
                }
                if (dist < _ships[i].CombatRange)
                    ++withinAttackRange;
                else
                    --withinAttackRange;
            }
        }
        if (nearestShip == null)
            return;
        ShipAIBase.AttackEnum phase = withinAttackRange < 0 ? ShipAIBase.AttackEnum.approach : ShipAIBase.AttackEnum.retreat;
        this.SetAttackPhase(rank, phase);
        if (phase == ShipAIBase.AttackEnum.approach)
            this.StartBarracudaPass(nearestShip);
        else
            this.StartBarracudaRetreat(fartestShip);
    }

    /// <summary>
    /// Sets the rank's next phase and flags members that follow the squad target, so each starts
    /// that phase on its next update.
    /// </summary>
    internal void SetAttackPhase(int rank, ShipAIBase.AttackEnum phase)
    {
        this.SetNextPhase(rank, phase);
        int start = 0;
        int end = 0;
        if (!ShipStartEnd(rank, out start, out end))
            return;
        for (int i = start; i < end; ++i)
        {
            if (!_ships[i].HaveTargetRecord)
            {
                _ships[i].AttackPhase = phase;
                _ships[i].NewAttackPhase = true;
            }
        }
    }

    /// <summary>
    /// Only a ship arriving in the rank's expected next phase advances the shared state; others
    /// just clear their flag. A retreat still waiting on the turn path re-flags the ship until the
    /// frame countdown runs out, then commits whatever turn position exists.
    /// </summary>
    internal void BeginBarracudaPhase(ShipAIBase ship, ShipAIBase.AttackEnum phase)
    {
        ship.NewAttackPhase = false;
        if (phase != this.NextPhase(ship.Rank))
            return;
        switch (phase)
        {
            case ShipAIBase.AttackEnum.approach:
                this.StartBarracudaPass(ship);
                this.SendCommEvent("NewAttackPass", this.Target.gameObject, null);
                this.SetCurrentPhase(ship.Rank, ShipAIBase.AttackEnum.approach);
                this.SetNextPhase(ship.Rank, ShipAIBase.AttackEnum.attack);
                break;
            case ShipAIBase.AttackEnum.attack:
                this.SetNextPhase(ship.Rank, ShipAIBase.AttackEnum.retreat);
                break;
            case ShipAIBase.AttackEnum.retreat:
                if (this.TurnRequested(ship.Rank) && this.PathCalcStatus == PathStatusEnum.WaitOnPathCalc)
                {
                    if (this.TurnPositionTimer(ship.Rank) > 0.0f)
                    {
                        ship.NewAttackPhase = true;
                        break;
                    }
                    if (CYTraceManager.Warnings)
                    {
                        string warn = string.Format("CYSoldierSquad.BeginBarracudaPhase: Turn position timed out after {0} frames", this.BarracudaTurnPositionTimeLimit);
                        if (CYTraceManager.Tracing)
                            CYTraceManager.WarningLine(this.gameObject, warn);
                        if (CYTraceManager.WarningsInConsole)
                            Debug.LogWarning(CYTraceManager.FormatConsoleMessage(this.gameObject, warn));
                    }
                }
                this.FinishTurnPosition(ship.Rank, true);
                this.SetNextPhase(ship.Rank, ShipAIBase.AttackEnum.approach);
                break;
        }
    }
    /// <summary>
    /// Moves the ship on in the cycle approach, attack, retreat, approach. The shared current phase
    /// moves only when it matched. Leaving attack commits the pending turn position but keeps the
    /// request open.
    /// </summary>
    internal void EndBarracudaPhase(ShipAIBase ship, ShipAIBase.AttackEnum phase)
    {
        ship.NewAttackPhase = true;
        switch (phase)
        {
            case ShipAIBase.AttackEnum.approach:
                if (phase == this.CurrentPhase(ship.Rank))
                    this.SetCurrentPhase(ship.Rank, ShipAIBase.AttackEnum.attack);
                ship.AttackPhase = ShipAIBase.AttackEnum.attack;
                break;
            case ShipAIBase.AttackEnum.attack:
                if (phase == this.CurrentPhase(ship.Rank))
                {
                    this.SetCurrentPhase(ship.Rank, ShipAIBase.AttackEnum.retreat);
                    this.FinishTurnPosition(ship.Rank, false);
                }
                ship.AttackPhase = ShipAIBase.AttackEnum.retreat;
                break;
            case ShipAIBase.AttackEnum.retreat:
                if (phase == this.CurrentPhase(ship.Rank))
                    this.SetCurrentPhase(ship.Rank, ShipAIBase.AttackEnum.approach);
                ship.AttackPhase = ShipAIBase.AttackEnum.approach;
                break;
        }
    }

    /// <summary>
    /// Radials are taken around the target at the leader's attack range. The order matters: retreat
    /// uses the approach radial, and the attack position uses both.
    /// </summary>
    internal void StartBarracudaPass(ShipAIBase leader)
    {
        this.GetRadialPositions(this.Target.position, leader.AttackRange);
        this.GetApproachPosition(leader);
        this.GetRetreatPosition(leader);
        this.GetAttackPosition(leader);
    }

    internal void StartBarracudaRetreat(ShipAIBase leader)
    {
        this.GetRadialPositions(this.Target.position, leader.AttackRange);
        this.GetRetreatPositionStarting(leader);
    }

    internal void ResetBarracudaPositions(int rank, bool turn = false)
    {
        this.ResetApproachPosition(rank);
        this.ResetRetreatPosition(rank);
        this.ResetAttackPosition(rank);
        if (!turn) return;
        this.ResetTurnPosition(rank);
    }

    /// <summary>
    /// A background squad, or a leader already within attack range, approaches from where the
    /// leader is. Otherwise the nearest radial with a positive distance is used, with the leader's
    /// position as fallback.
    /// </summary>
    internal void GetApproachPosition(ShipAIBase leader)
    {
        this.ResetApproachPosition(leader.Rank);
        if (this.Background || Vector3Extensions.Distance(leader.MyPosition, this.Attacking ? this.Target.position : this.LastTargetPosition) < leader.AttackRange)
        {
            this.ApproachPositionIsLeader(leader);
        }
        else
        {
            float closest = float.MaxValue;
            for (int i = 0; i < 16; ++i)
                if ((double)this.RadialDistances[i] > 0.0)
                {
                    float dist = Vector3Extensions.Distance(leader.MyPosition, this.RadialPositions[i]);
                    if (dist < closest)
                    {
                        closest = dist;
                        this.SetApproachRadial(leader.Rank, i);
                    }
                }
            if (this.ApproachRadial(leader.Rank) >= 0 && this.ApproachRadial(leader.Rank) < 16 && this.RadialPositions[this.ApproachRadial(leader.Rank)] != Vector3.zero)
                this.SetApproachPosition(leader.Rank, this.RadialPositions[this.ApproachRadial(leader.Rank)]);
            else
            {
                this.ApproachPositionIsLeader(leader);
                if (CYTraceManager.Warnings)
                {
                    string warn = "CYSoldierSquad.GetApproachPosition: Failed to get approach position, using Leader";
                    if (CYTraceManager.Tracing)
                        CYTraceManager.WarningLine(this.gameObject, warn);
                    if (!CYTraceManager.WarningsInConsole)
                        return;
                    Debug.LogWarning(CYTraceManager.FormatConsoleMessage(this.gameObject, warn));
                }
            }
        }
    }

    private void ApproachPositionIsLeader(ShipAIBase leader)
    {
        this.SetApproachRadial(leader.Rank, this.RADIAL.GetClosestRadialIndex(leader.MyPosition));
        this.SetApproachPosition(leader.Rank, leader.MyPosition);
    }

    /// <summary>
    /// Background: outside attack range the retreat starts from the leader, with a turn away from
    /// the target; inside, it uses the nearest radial. Otherwise, among radials the leader accepts,
    /// the longest-reaching ones are kept, and the nearest of them is used.
    /// </summary>
    internal void GetRetreatPositionStarting(ShipAIBase leader)
    {
        this.ResetRetreatPosition(leader.Rank);
        if (this.Background)
        {
            if (Vector3Extensions.Distance(leader.MyPosition, this.Attacking ? this.Target.position : this.LastTargetPosition) > leader.AttackRange)
            {
                this.RetreatPositionIsLeader(leader);
                this.GetTurnPosition(leader, leader.MyPosition, this.Attacking ? this.Target.position : this.LastTargetPosition);
            }
            else
            {
                this.SetRetreatRadial(leader.Rank, this.RADIAL.GetClosestRadialIndex(leader.MyPosition));
                this.SetRetreatPositionToRadial(leader);
            }
        }
        else
        {
            List<int> indexes = new List<int>(6);
            for (int i = 0; i < 16; ++i)
            {
                if (leader.RadialDistanceOkay(this.RadialDistances[i]))
                {
                    // Keeps at most six indexes in descending distance order; a new radial is
                    // inserted only when it would land in the first five slots.
                    int index = 1 + indexes.FindLastIndex((int rp) => this.RadialDistances[rp] > (double)this.RadialDistances[i]);
                    if (index < 5)
                    {
                        indexes.Insert(index, i);
                        if (indexes.Count > 6)
                            indexes.RemoveAt(6);
                    }
                }
            }
            if (indexes.Count == 0)
            {
                if (CYTraceManager.Warnings)
                {
                    string warn = "CYSoldierSquad.GetRetreatPositionStarting: Failed to get starting retreat radials";
                    if (CYTraceManager.Tracing)
                        CYTraceManager.WarningLine(this.gameObject, warn);
                    if (!CYTraceManager.WarningsInConsole) return;
                    Debug.LogWarning(CYTraceManager.FormatConsoleMessage(this.gameObject, warn));
                }
            }
            else
            {
                float closest = float.MaxValue;
                for (int i = 0; i < indexes.Count; ++i)
                {
                    float dist = Vector3Extensions.Distance(leader.MyPosition, this.RadialPositions[indexes[i]]);
                    if (dist != 0.0 && dist < closest)
                    {
                        closest = dist;
                        this.SetRetreatRadial(leader.Rank, indexes[i]);
                    }
                }
                this.SetRetreatPositionToRadial(leader);
            }
        }
    }

    internal void GetRetreatPosition(ShipAIBase leader)
    {
        this.ResetRetreatPosition(leader.Rank);
        // The retreat radial starts opposite the approach radial, 8 of 16. If unacceptable, it
        // alternates outward +1, -1, ... up to 6 steps; as a last resort it reuses the approach
        // radial when that is set.
        this.SetRetreatRadial(leader.Rank, RadialAnalysis.RadialMod(ApproachRadial(leader.Rank) + 8));
        if (this.Background || leader.RadialDistanceOkay(this.RadialDistances[this.RetreatRadial(leader.Rank)]))
        {
            this.SetRetreatPositionToRadial(leader);
        }
        else
        {
            for (int i = 1; i < 7; ++i)
            {
                int radialPlus = RadialAnalysis.RadialMod(this.RetreatRadial(leader.Rank) + i);
                if (leader.RadialDistanceOkay(this.RadialDistances[radialPlus]))
                {
                    this.SetRetreatRadial(leader.Rank, radialPlus);
                    this.SetRetreatPositionToRadial(leader);
                    return;
                }
                int radialMinus = RadialAnalysis.RadialMod(this.RetreatRadial(leader.Rank) - i);
                if (leader.RadialDistanceOkay(this.RadialDistances[radialMinus]))
                {
                    this.SetRetreatRadial(leader.Rank, radialMinus);
                    this.SetRetreatPositionToRadial(leader);
                    return;
                }
            }
            if (this.ApproachRadial(leader.Rank) < 0)
                return;
            this.SetRetreatRadial(leader.Rank, this.ApproachRadial(leader.Rank));
            this.SetRetreatPositionToRadial(leader);
        }
    }

    /// <summary>
    /// The retreat point is the radial scaled to the leader's combat range, or the leader's
    /// position if that yields zero. The turn position away from the target is always computed from
    /// it.
    /// </summary>
    private void SetRetreatPositionToRadial(ShipAIBase leader)
    {
        this.SetRetreatPosition(leader.Rank, this.RadialCenter + this.RADIAL.ScaleRadialPosition(this.RetreatRadial(leader.Rank), leader.CombatRange, this.RadialPositions[this.RetreatRadial(leader.Rank)] - this.RadialCenter));
        if (RetreatPosition(leader.Rank) == Vector3.zero)
        {
            this.RetreatPositionIsLeader(leader);
            if (CYTraceManager.Warnings)
            {
                string warn = "CYSoldierSquad.SetRetreatPosition: Failed to get retreat position, using Leader";
                if (CYTraceManager.Tracing)
                    CYTraceManager.WarningLine(this.gameObject, warn);
                if (CYTraceManager.WarningsInConsole)
                    Debug.LogWarning(CYTraceManager.FormatConsoleMessage(this.gameObject, warn));
            }
        }
        this.GetTurnPosition(leader, this.RetreatPosition(leader.Rank), this.Attacking ? this.Target.position : this.LastTargetPosition);
    }

    private void RetreatPositionIsLeader(ShipAIBase leader)
    {
        this.SetRetreatRadial(leader.Rank, this.RADIAL.GetClosestRadialIndex(leader.MyPosition));
        this.SetRetreatPosition(leader.Rank, leader.MyPosition);
    }

    /// <summary>
    /// Background squads strike four radials either side of the approach. Otherwise the strike
    /// radial depends on the approach-to-retreat offset: 1 or less uses the retreat radial, 2 uses
    /// the neighbour toward the approach, and larger offsets take the smallest-distance radial
    /// along the arcs. The point is limited to combat range.
    /// </summary>
    internal void GetAttackPosition(ShipAIBase leader)
    {
        if (this.Background)
        {
            int adjust = CYDice.Next(2) != 0 ? 4 : -4;
            this.SetAttackRadial(leader.Rank, RadialAnalysis.RadialMod(this.ApproachRadial(leader.Rank) + adjust));
            this.SetAttackPosition(leader.Rank, this.RadialPositions[this.AttackRadial(leader.Rank)]);
        }
        else
        {
            bool towardsPositive = false;
            int offset = RadialAnalysis.RadialDiff(ApproachRadial(leader.Rank), RetreatRadial(leader.Rank), out towardsPositive);
            if (offset <= 1)
                SetAttackRadial(leader.Rank, RetreatRadial(leader.Rank));
            else if (offset < 3)
                this.SetAttackRadial(leader.Rank, RadialAnalysis.RadialMod(this.RetreatRadial(leader.Rank) + (towardsPositive ? -1 : 1)));
            else
            {
                int goodPositive1 = -1;
                int goodPositive2 = -1;
                if (towardsPositive || offset > 5)
                {
                    float minDistance = float.MaxValue;
                    for (int index = RadialAnalysis.RadialMod(this.ApproachRadial(leader.Rank) + (towardsPositive ? 2 : 4)); towardsPositive && index != this.RetreatRadial(leader.Rank) || !towardsPositive && index != RadialAnalysis.RadialMod(this.RetreatRadial(leader.Rank) + 4); index = RadialAnalysis.RadialMod(index + 1))
                    {
                        if (RadialDistances[index] < (double)minDistance)
                        {
                            minDistance = RadialDistances[index];
                            goodPositive1 = index;
                        }
                    }
                }
                if (!towardsPositive || offset > 5)
                {
                    float minDistance = float.MaxValue;
                    for (int index = RadialAnalysis.RadialMod(this.ApproachRadial(leader.Rank) - (!towardsPositive ? 2 : 4)); (!towardsPositive && index != this.RetreatRadial(leader.Rank) || towardsPositive && index != RadialAnalysis.RadialMod(this.RetreatRadial(leader.Rank) - 4)); index = RadialAnalysis.RadialMod(index - 1))
                    {
                        if (this.RadialDistances[index] < (double)minDistance)
                        {
                            minDistance = this.RadialDistances[index];
                            goodPositive2 = index;
                        }
                    }
                }
                if (goodPositive1 >= 0 && goodPositive2 >= 0)
                    this.SetAttackRadial(leader.Rank, this.RadialDistances[goodPositive1] > (double)this.RadialDistances[goodPositive2] ? goodPositive1 : goodPositive2);
                else
                    this.SetAttackRadial(leader.Rank, goodPositive1 >= 0 ? goodPositive1 : goodPositive2);
            }
            if (this.RadialDistances[this.AttackRadial(leader.Rank)] > leader.CombatRange)
                this.SetAttackPosition(leader.Rank, this.RadialCenter + this.RADIAL.ScaleRadialPosition(this.AttackRadial(leader.Rank), leader.CombatRange, this.RadialPositions[this.AttackRadial(leader.Rank)] - this.RadialCenter));
            else
                this.SetAttackPosition(leader.Rank, this.RadialPositions[this.AttackRadial(leader.Rank)]);
            if (!(this.AttackPosition(leader.Rank) == Vector3.zero) || !CYTraceManager.Warnings)
                return;
            string warn = "CYSoldierSquad.GetRetreatPosition: Failed to get closest position";
            if (CYTraceManager.Tracing)
                CYTraceManager.WarningLine(this.gameObject, warn);
            if (!CYTraceManager.WarningsInConsole)
                return;
            Debug.LogWarning(CYTraceManager.FormatConsoleMessage(this.gameObject, warn));
        }
    }

    /// <summary>
    /// Without a retreat range, the turn point is the start. Background squads go straight away
    /// from the avoid point: start (10, 0, 0), avoid at the origin and range 20 give (30, 0, 0).
    /// Off the path graph, a trimmed direct point is used; otherwise an asynchronous away-path is
    /// requested under a frame time-out, with the start as a placeholder.
    /// </summary>
    internal void GetTurnPosition(ShipAIBase leader, Vector3 start, Vector3 avoid)
    {
        this.SetTurnRequested(leader.Rank, true);
        if (leader.RetreatRange == 0.0)
        {
            this.SetTurnPositionTemp(leader.Rank, start);
        }
        else if (this.Background)
        {
            this.SetTurnPositionTemp(leader.Rank, start + (start - avoid).normalized * leader.RetreatRange);
        }
        else
        {
            int node = -1;
            this.PF.GetNearestNodeOnGraph(start, ref node);
            if (node < 0)
            {
                this._pathCalcStatus = PathStatusEnum.Done;
                Vector3 direction = (start - avoid).normalized;
                this.SetTurnPositionTemp(leader.Rank, leader.TrimPosition(leader.AdjustForThreat(start + direction * leader.RetreatRange), start));
            }
            else
            {
                this._pathCalcStatus = PathStatusEnum.WaitOnPathCalc;
                this.SetTurnPositionTimer(leader.Rank, this.BarracudaTurnPositionTimeLimit);
                // The cast binds before the multiply, so a retreat range of 12.7 gives 12000.
                this.PF.StartAwayPathCalc(start, avoid, (int)leader.RetreatRange * 1000, (computedRelativePath, error)
                    => this.TurnPositionCallback(computedRelativePath, error, leader.Rank));
                this.SetTurnPositionTemp(leader.Rank, start);
            }
        }
    }

    /// <summary>
    /// The countdown is cleared either way. On success the path's last point becomes the pending
    /// turn position; an error leaves the earlier placeholder.
    /// </summary>
    private void TurnPositionCallback(List<Vector3> path, bool error, int rank)
    {
        this.SetTurnPositionTimer(rank, 0f);
        if (error)
        {
            this._pathCalcStatus = PathStatusEnum.Error;
            if (!CYTraceManager.Warnings)
                return;
            string warn = "CYSoldierSquad.TurnPositionCallback: Pathfinding error";
            if (CYTraceManager.Tracing)
                CYTraceManager.WarningLine(this.gameObject, warn);
            if (!CYTraceManager.WarningsInConsole)
                return;
            Debug.LogWarning(CYTraceManager.FormatConsoleMessage(this.gameObject, warn));
        }
        else
        {
            this._pathCalcStatus = PathStatusEnum.Done;
            this.SetTurnPositionTemp(rank, path[path.Count - 1]);
            if (!(this.TurnPositionTemp(rank) == Vector3.zero) || !CYTraceManager.Warnings)
                return;
            string warn = "CYSoldierSquad.TurnPositionCallback: Pathfinding gives Vector3.zero";
            if (CYTraceManager.Tracing)
                CYTraceManager.WarningLine(this.gameObject, warn);
            if (!CYTraceManager.WarningsInConsole)
                return;
            Debug.LogWarning(CYTraceManager.FormatConsoleMessage(this.gameObject, warn));
        }
    }

    /// <summary>
    /// Commits the pending turn point. Clearing also closes the request, the path status and the
    /// time-out, so the next retreat starts fresh.
    /// </summary>
    internal void FinishTurnPosition(int rank, bool clear)
    {
        this.SetTurnPosition(rank, this.TurnPositionTemp(rank));
        if (clear)
        {
            this.SetTurnRequested(rank, false);
            this._pathCalcStatus = PathStatusEnum.Done;
            this.SetTurnPositionTimer(rank, 0.0f);
            this.SetTurnPositionTemp(rank, Vector3.zero);
        }
        if (!(this.TurnPosition(rank) == Vector3.zero) || !CYTraceManager.Warnings)
            return;
        string warn = "CYSoldierSquad.GetRetreatPosition: Failed to get turn position";
        if (CYTraceManager.Tracing)
            CYTraceManager.WarningLine(this.gameObject, warn);
        if (!CYTraceManager.WarningsInConsole)
            return;
        Debug.LogWarning(CYTraceManager.FormatConsoleMessage(this.gameObject, warn));
    }

    /// <summary>
    /// Both outputs are 0 unless a flock or snake adjustment applies.
    /// </summary>
    internal void CheckForMoveAdjust(ShipAIBase me, out float speed, out float lateral, FormationEnum formation, bool barracuda = false)
    {
        speed = 0f;
        lateral = 0f;
        if (formation == FormationEnum.none)
            formation = this.FormationType;
        switch (formation)
        {
            case FormationEnum.none: break;
            case FormationEnum.flock:
                this.MoveAdjustFlock(me, out speed, out lateral);
                break;
            case FormationEnum.snake:
                this.MoveAdjustSnake(me, out speed, out lateral, barracuda);
                break;
        }
    }

    /// <summary>
    /// The predecessor is the nearest member ahead on the same split whose heading differs by under
    /// 60 degrees. Large gaps speed up: 30 with a forward space of 10 gives 0.225, and 15 gives
    /// 0.15. Crowding sidesteps toward the roomier side or slows down. Positive speed is capped at
    /// 0.3, so a gap of 50 gives 0.3.
    /// </summary>
    internal void MoveAdjustFlock(ShipAIBase me, out float speed, out float lateral)
    {
        speed = 0f;
        lateral = 0f;
        float smallestDistance = float.MaxValue;
        ShipAIBase predecessor = null;
        foreach (ShipAIBase ship in _ships)
        {
            if (ship.Occupied || ship.SplitIndex != me.SplitIndex || ship == me || TransformExtensions.Angle(ship.transform, me.transform) >= 60f) continue;
            float d = me.transform.InverseTransformPoint(ship.transform.position).z;
            if (d > 0f && d < smallestDistance)
            {
                smallestDistance = d;
                predecessor = ship;
            }
        }
        if (predecessor == null) return;
        float fwdspace = Mathf.Max(me.ForwardSpace, predecessor.ForwardSpace);
        float latspace = Mathf.Max(me.MinLateralSpace, predecessor.MinLateralSpace);
        if (smallestDistance > fwdspace * 2f)
            speed = 0.075f * smallestDistance / fwdspace;
        else if (smallestDistance > fwdspace)
            speed = 0.05f * smallestDistance / (fwdspace / 2f);
        else if (TransformExtensions.Distance(predecessor.transform, me.transform) < latspace)
        {
            me.LOS.CheckAvailableSpace(CYLineOfSight.CheckSpaceEnum.bar, latspace, me.MyTransform.forward);
            if (me.LOS.SpaceRight > latspace && me.LOS.SpaceRight > me.LOS.SpaceLeft)
                lateral = 0.4f;
            else if (me.LOS.SpaceLeft > (double)latspace)
                lateral = -0.4f;
            else if (me.LOS.SpaceRight > me.CINFO.ExtentX * 0.8f && me.LOS.SpaceLeft > me.CINFO.ExtentX * 0.8f)
                lateral = 0f;
            else
                speed = -0.1f;
        }
        if (speed > 0f) speed = Mathf.Clamp(speed, 0f, 0.3f);
    }

    /// <summary>
    /// Tracks the nearest member ahead and the nearest behind. A gap ahead beyond forward space
    /// speeds up: 20 over 10 gives 0.1. Crowding ahead slows down unless a follower is close. A
    /// crowding follower speeds the ship up when the way ahead allows. Within three forward spaces,
    /// drifting sideways past MaxLateralSpace steers back.
    /// </summary>
    internal void MoveAdjustSnake(ShipAIBase me, out float speed, out float lateral, bool barracuda = false)
    {
        speed = 0f;
        lateral = 0f;
        float smallestDistance = float.MaxValue;
        float smallestNegativeDistance = float.MinValue;
        ShipAIBase predecessor = null;
        ShipAIBase follower = null;
        foreach (ShipAIBase ship in _ships)
        {
            if (ship.Occupied) continue;
            if (ship.SplitIndex != me.SplitIndex) continue;
            if (!barracuda || ship.CurrentTacticalType == ShipAIBase.ShipTypeEnum.barracuda)
                if (ship != me && TransformExtensions.Angle(ship.transform, me.transform) < 60f)
                {
                    float d = me.transform.InverseTransformPoint(ship.transform.position).z;
                    if (d > 0f)
                    {
                        if (d < smallestDistance)
                        {
                            smallestDistance = d;
                            predecessor = ship;
                        }
                    }
                    else if (d > smallestNegativeDistance)
                    {
                        smallestNegativeDistance = d;
                        follower = ship;
                    }
                }
        }
        // Turns the negative z offset of the follower into a positive gap for the comparisons
        // below.
        smallestNegativeDistance = -smallestNegativeDistance;
        if (predecessor != null)
        {
            if (smallestDistance > me.ForwardSpace)
            {
                speed = 0.05f * smallestDistance / me.ForwardSpace;
                speed = Mathf.Clamp(speed, 0f, 0.3f);
            }
            else if (smallestDistance < predecessor.ForwardSpace && (follower == null || smallestNegativeDistance > follower.ForwardSpace))
                speed = -0.1f;
        }
        if (follower != null && smallestNegativeDistance < (double)follower.ForwardSpace && (predecessor == null || smallestDistance > me.ForwardSpace))
            speed = 0.1f;
        if (predecessor == null)
            return;
        if (smallestDistance < me.ForwardSpace * 3f)
        {
            float latDistance = me.transform.InverseTransformPoint(predecessor.MyPosition).x;

            if (latDistance > me.MaxLateralSpace)
                lateral = 0.15f;
            else if (latDistance < -me.MaxLateralSpace)
                lateral = -0.15f;
        }
    }

    /// <summary>
    /// A member counts as a straggler when it is farther from the leader than 100 units in snake
    /// formation, 50 otherwise.
    /// </summary>
    internal void CheckForStragglers(ShipAIBase leader)
    {
        float dif = this.FormationType == CYSoldierSquad.FormationEnum.snake ? 100 : 50;
        foreach (ShipAIBase ship in _ships)
            if (ship != leader && leader.MyPosition.Distance(ship.MyPosition) > dif)
            {
                Stragglers = true;
                return;
            }
        Stragglers = false;
    }

    /// <summary>
    /// Heading and the Center helper transform take the route's arrival direction for the current
    /// patrol direction.
    /// </summary>
    internal void AlignToRoute(CYWayPoint p)
    {
        _heading = p.ArrivalDirection(PatrolForward);
        Center.LookAt(_centerpoint + _heading);
    }

    internal void AlignToHeading(Vector3 heading)
    {
        _heading = heading;
        Center.LookAt(_centerpoint + _heading);
    }

    /// <summary>
    /// All squad comm events go out through the leader, so this needs at least one member.
    /// </summary>
    internal void SendCommEvent(string c, GameObject g0 = null, GameObject g1 = null, GameObject g2 = null)
    {
        Leader.SendCommEvent(c, g0, g1, g2);
    }

    internal void AlertCommEvent(string msg, CYSoldierSquad S)
    {
        SendCommEvent(msg, S.Leader.gameObject, this.Target == null ? null : this.Target.gameObject);
    }

    internal void AlertCommReply(string reply, CYSoldierSquad S)
    {
        // The third object is filled only when this squad's target differs from the other squad's.
        SendCommEvent(reply, S.Leader.gameObject, S.Target == null ? null : S.Target.gameObject, this.Target == null || this.Target == S.Target ? null : this.Target.gameObject);
    }

    internal void ResetCheckIn()
    {
        this.CheckinWP = null;
        foreach (ShipAIBase s in _ships)
            s.CheckedIn = false;
    }
    internal int CheckedIn()
    {
        int count = 0;
        foreach (ShipAIBase s in _ships) if (s.CheckedIn) ++count;
        return count;
    }

    // object pool fulfillment
    internal int RefCount { get { return 0; } set { ; } }

    public override String ToString()
    {
        return string.Format(String.Format("{0}[{1}]", Name, _ships.Count));
    }

    /// <summary>
    /// Its prefab and container are static, so they are shared by every pool instance.
    /// </summary>
    private class SquadPool : CYObjectPool<CYSoldierSquad>
    {
        private static GameObject Prefab;
        private static GameObject Container;

        public SquadPool(GameObject prefab, GameObject container) : base(-1, 0, false)
        {
            Prefab = prefab;
            // The container is only kept when pooling is on, since only pooled squads get parented
            // under it.
            if (!CYShipData.UseObjectPooling)
                return;
            Container = container;
        }

        /// <summary>
        /// Fills the pool with new squads flagged DestroyWhenEmpty under the container, stopping at
        /// the first failed instantiation.
        /// </summary>
        protected override void AddObjects(int count)
        {
            if (!CYShipData.UseObjectPooling)
                return;
            for (int i = 0; i < count; ++i)
            {
                GameObject go = UnityEngine.Object.Instantiate(Prefab, Vector3.zero, Quaternion.identity) as GameObject;
                if (go == null)
                {
                    string err = string.Format("CYSoldierSquad.SquadPool.AddSquads: cannot instantiate {0} prefab", Prefab.name);
                    CYTraceManager.ErrorLine(err);
                    Debug.LogError(err);
                    return;
                }
                CYSoldierSquad squad = go.GetComponent<CYSoldierSquad>();
                if (squad == null)
                {
                    string err = "CYSoldierSquad.SquadPool.AddSquads: cannot find CYSoldierSquad component";
                    CYTraceManager.ErrorLine(err);
                    Debug.LogError(err);
                    return;
                }
                squad.DestroyWhenEmpty = true;
                squad.transform.parent = Container.transform;
                base.Recycle(squad);
            }
        }

        /// <summary>
        /// Without pooling, a fresh prefab instance goes through the same setup a recycled squad
        /// gets: no child scan, pathfinder, arrays and a cleared state.
        /// </summary>
        public override CYSoldierSquad NewObject()
        {
            if (CYShipData.UseObjectPooling)
                return base.NewObject();
            CYSoldierSquad squad = (UnityEngine.Object.Instantiate(Prefab, Vector3.zero, Quaternion.identity) as GameObject).GetComponent<CYSoldierSquad>();
            squad._needInit = false;
            squad.StartPF();
            squad.Allocate();
            squad.Clear();
            return squad;
        }

        /// <summary>
        /// Without pooling, a returned squad is destroyed instead of stored.
        /// </summary>
        public override void Recycle(CYSoldierSquad obj)
        {
            if (CYShipData.UseObjectPooling)
            {
                base.Recycle(obj);
                return;
            }
            UnityEngine.Object.Destroy(obj);
        }
    }
}
