/*
 * Runs scripted multi-step ship AI maneuvers and loads their definitions from a text asset. Setup
 * parses maneuver blocks into per-step lists, and FinishManeuver packs those lists into arrays on
 * a shared ManeuverCommon and registers the maneuver in a static name-keyed library. Find and Copy
 * hand out objects that share that data, and each copy keeps its own step, timer, direction and
 * suppress state. A caller sets Ship and calls Start; then, each update, it calls UpdateTimer to
 * advance steps and Run to push the current step's thrust, strafe, boost, brakes, rotation, roll
 * and abilities to the ship's CY controls. The single timer encodes the phase: positive while a
 * step runs, zero or just below when ready, and below -1 while recovering after the last step.
 */
using UnityEngine;
using System.Collections.Generic;

public class Maneuver
{
    /// <summary>
    /// Chooses how UpdateTimer counts down a step's interval. With seconds it subtracts
    /// Time.deltaTime; with frames and subframes it subtracts 1 per call. Subframes also routes
    /// engine settings to the CY Fixed methods.
    /// </summary>
    public enum TimingEnum : byte { seconds, frames, subframes };
    /// <summary>
    /// A step whose Special is not none is handed whole to the ship's RunSpecialManeuver, and the
    /// normal engine settings are skipped for it.
    /// </summary>
    public enum SpecialEnum : byte { none, SentinelTest };
    public static class DirIndexedEnum { public const int yes = 0, pos_neg = 2; }	// yes: the one direction given; pos_neg: indexed over it and its opposite
    /// <summary>
    /// Holds prototypes filled by FinishManeuver and emptied at the start of Setup. Find returns
    /// these shared objects themselves, while Copy wraps their data in new instances.
    /// </summary>
    protected static Valrinix.TypeLibrary<Maneuver> Library = new Valrinix.TypeLibrary<Maneuver>();

	/// <summary>
	/// Shared by reference with every copy made from the same library entry. Any setter that writes
	/// through it (Timing, Steps, DirIndexed, StrafeDir) therefore changes all of those copies.
	/// </summary>
	private readonly ManeuverCommon _common;		// maneuver info read from data
	private ShipAIBase _ship;		// AI performing the maneuver
	/// <summary>
	/// Set by the Start overloads. Start() alone keeps the previous value. An empty array becomes
	/// null, which turns off the direction-based strafe sign, roll sign and rotation in Run.
	/// </summary>
	private Vector3[] _direction;		// direction to be used in maneuver

	// Dynamic Values
	private int _currentStep = 0;		// current step in maneuver
	/// <summary>
	/// Set when a step begins and cleared at the end of Run, so Run switches roll and changes
	/// abilities only on the first call of each step.
	/// </summary>
	private bool _newStep = false;	// new step
	/// <summary>
	/// Positive means time or frames left in the step. Zero means ready. Below -1 means a recovery
	/// wait, which UpdateTimer counts up toward -1.
	/// </summary>
	private float _timer = 0;			// time left in step
	private bool _exclusive = true;	// exclusive maneuver
	/// <summary>
	/// -1 means nothing is suppressed. Otherwise it holds the ability index that Run last turned
	/// off through a negative Ability entry. It is cleared at the end of the maneuver and by Reset.
	/// </summary>
	private int _suppress = -1;		// ability suppressed

    /// <summary>
    /// Ability index that Run activates when a step begins with nonzero roll and deactivates when a
    /// step begins with zero roll.
    /// </summary>
    const int _RollAbility = 3;


    // Constructors
    public Maneuver(string name)
    {
        // Only the name is filled here; the per-step arrays stay null until FinishManeuver sets
        // them.
        _common = new ManeuverCommon();
        _common.Name = name;
    }
    public Maneuver(Maneuver m)
    {
        // Takes only the shared definition. Step, timer, direction, suppress and exclusive start
        // at their defaults, and no ship is set. Ship must therefore be assigned on the copy
        // before Start, Reset, NextStep or Run, because all of them call _ship.CY.
        _common = m._common;
    }		// shallow copy


    // Properties
    public string Name => _common.Name;
    
    public bool Exclusive { get { return _exclusive; } set { _exclusive = value; } }
    public int Suppress => _suppress;

    public TimingEnum Timing { get { return _common.Timing; } set { _common.Timing = value; } }

    public int Steps { get { return _common.Steps; } set { _common.Steps = value; } }
    
    /// <summary>
    /// Holds one entry per step, plus one extra recovery entry when FinishManeuver was given a
    /// nonzero recover value.
    /// </summary>
    float[] Interval { get { return _common.Interval; } set { _common.Interval = value; } }
    public float WaitInterval {
        get {
            // The entry just past the last step is the recover time. Without it there is no wait
            // after the maneuver ends.
            if (Interval.Length > Steps)
                return Interval[Steps];
            return 0;
        }
    }

    /// <summary>
    /// True only at step 0 with the timer in (-1, 0]. That covers the state before any Start, the
    /// end of a maneuver with no recovery, and the moment a recovery wait has counted up past -1.
    /// Start sets a positive timer, so a started maneuver is not Ready.
    /// </summary>
    public bool Ready { get { return _currentStep == 0 && _timer > -1 && _timer <= 0; } }
    /// <summary>
    /// Step 0 with a positive timer also counts as running; this is the state Start leaves.
    /// </summary>
    public bool Running { get { return _timer > 0 || _currentStep > 0; } }
	/// <summary>
	/// For example, recover 2 sets the timer to -3. The maneuver stays Waiting until about 2
	/// seconds of deltaTime have been added.
	/// </summary>
	public bool Waiting { get { return _timer < -1; } }
	public bool NewStep => _newStep;

    public int DirIndexed { get { return _common.DirIndexed; } set { _common.DirIndexed = value; } }

    public bool StrafeDir { get { return _common.StrafeDir; } set { _common.StrafeDir = value; } }

    public virtual ShipAIBase Ship { set { _ship = value; } }

    public SpecialEnum[] Special { get { return _common.Special; } private set { _common.Special = value; } }	// special maneuver

    public float[] Thrust { get { return _common.Thrust; } private set { _common.Thrust = value; } }		// thrust value as percentage
    public float[] Strafe { get { return _common.Strafe; } private set { _common.Strafe = value; } }		// strafe value as percentage
    public bool[] Boost { get { return _common.Boost; } private set { _common.Boost = value; } }		// boost
    public float[] Brakes { get { return _common.Brakes; } private set { _common.Brakes = value; } }		// brakes value as percentage
    public float[] Rotate { get { return _common.Rotate; } private set { _common.Rotate = value; } }		// rotate speed
    public float[] Roll { get { return _common.Roll; } private set { _common.Roll = value; } }		// roll amount
    public int[] DirIndex { get { return _common.DirIndex; } private set { _common.DirIndex = value; } }		// direction index
    public float[] PivotShift { get { return _common.PivotShift; } private set { _common.PivotShift = value; } }		// pivot shift value
    public int[] Ability { get { return _common.Ability; } private set { _common.Ability = value; } }		// ability index: negative is off, int.MaxValue is none

	public static void ClearLibrary() { Library.Clear(); }

    public static Maneuver Find(string name) { return Library.Find(name); }
    
    public static Maneuver Copy(string name) {
        // Find returns the shared library object, so a new instance is built around its data and
        // that instance is the one callers drive.
        Maneuver m = Library.Find(name);

        if (m == null)
        {
            Debug.LogError("Maneuver " + name + " not found");
            return null;
        }
        return new Maneuver(m);
    }
    public static Maneuver Copy(Maneuver m) { return new Maneuver(m); }		// shallow copy


    // reset to initial state
    public void Reset()
    {
		// Clears per-instance step state and the ship's CY controls and pivot shift. _direction
		// and the shared definition are left as they are.
		_currentStep = 0;
		_newStep = false;
		_timer = 0;
        _suppress = -1;
        _ship.CY.Reset();
        _ship.CY.SetPivotShift(0);
    }
    
    
    // run maneuver
    public void Start()
    {
		_currentStep = 0;
		_newStep = true;
        // A zero interval still gets a timer of 1 so that Running is true. Such a step ends
        // through the ability check in UpdateTimer, not by counting down.
        _timer = Interval[0] == 0 ? 1 : Interval[0];			// don't wait first interval, no matter how long
        _ship.CY.Reset();
	}
    public void Start(Vector3 direction)
    {
		Start();
		_direction = new Vector3[]{ direction };
	}
    public void Start(Vector3[] direction)
    {
		Start();
		_direction = (direction.Length > 0) ? direction : null;
	}

    public void UpdateTimer()
    {
        // The recovery wait counts with Time.deltaTime whatever the Timing is. It ends once the
        // timer reaches -1 or above, at which point Waiting is false.
        if (_timer < -1)
            _timer += Time.deltaTime; // wait
        else if (Interval[_currentStep] == 0)
        {
            // A zero interval makes the step last while its ability is active. With no Ability
            // array, a negative (off) entry, or an inactive ability, the step ends on this call.
            if (Ability == null || Ability[_currentStep] < 0 || !_ship.CY.AbilityActive(Ability[_currentStep]))
                NextStep();
        }
        else if (_timer > 0)
        {
            // For example, interval 30 with frames timing ends after 30 calls; with seconds timing
            // it ends after 30 seconds of deltaTime.
            _timer -= Timing == TimingEnum.seconds ? Time.deltaTime : 1;

            if (_timer <= 0)
                NextStep();
        }
    }
    public void NextStep()
    {
        // Wraps to 0 after the last step. For example, Steps 3 with current step 2 gives 0, which
        // ends the maneuver.
        int step = (_currentStep+1) % Steps;

        if (step == 0)		// end of maneuver
        {
            _suppress = -1;		// always clear suppress at end of maneuver

			_ship.CY.Reset();		// reset everything
            _ship.CY.SetPivotShift(0);
            // Without a recover value the timer is reset to zero, so the maneuver is Ready again
            // at once.
            if (WaitInterval > 0)	// instead of resetting timer
                _timer = -(1 + WaitInterval);
            else
                _timer = 0;
		}
        else
        {
            // If the step being left still has its ability active, that ability is turned off, so
            // an ability started by a step lasts only for that step. Negative entries are skipped
            // because they already turned an ability off.
            if (Ability != null && Ability[_currentStep] >= 0 && _ship.CY.AbilityActive(Ability[_currentStep]))
            	_ship.CY.DeactivateAbility(Ability[_currentStep]);		// deactivate any active abilities

			_newStep = true;
            _timer = Interval[step] == 0 ? 1 : Interval[step];		// don't wait first interval, no matter how long
        }
		// Updated only after both branches, because the ability check above needs the index of the
		// step being left.
		_currentStep = step;
	}

    public void Run()			// run the current step of the maneuver
	{
		// The early return also skips clearing _newStep at the end of Run, so NewStep stays true
		// for every Run call during a special step.
		if (Special != null && Special[_currentStep] != SpecialEnum.none)
		{
            if (PivotShift != null)			// only applies to special
                _ship.CY.SetPivotShift(PivotShift[_currentStep]);

            _ship.RunSpecialManeuver(Special[_currentStep], this);

			return;		// special overrides everything else
		}

		// Boost, thrust and brakes are rewritten on every call. A null array means false or 0, so
		// a step that sets none of them cancels what the previous step set.
		SetBoost( Boost != null && Boost[_currentStep] );		// reset boost

		SetThrust( Thrust == null ? 0 : Thrust[_currentStep] );		// set latest thrust and brake settings

        SetBrakes( Brakes == null ? 0 : Brakes[_currentStep] );

        if (Strafe == null || Strafe[_currentStep] == 0)
            SetStrafe(0);
        else
        {
            float amt = Strafe[_currentStep];

            // With StrafeDir, the configured strafe amount keeps its size but its sign is flipped
            // so the strafe goes toward the side on which the chosen direction lies in ship-local
            // space.
            if (StrafeDir && _direction != null && _direction.Length > 0)
            {
                Vector3 dir = Vector3.zero;

                // This direction choice is repeated for rotation and roll. With DirIndexed, the
                // step's DirIndex picks an entry, and dir stays zero when that index is out of
                // range. With a single direction, every step uses it. Otherwise each step uses the
                // entry at its own step index.
                if (DirIndexed > 0)
                { 
                    if (DirIndex != null && DirIndex.Length > _currentStep && _direction.Length > DirIndex[_currentStep])
                        dir = _direction[DirIndex[_currentStep]];
                }
                else if (_direction.Length == 1)
                    dir = _direction[0];
                else
                    dir = _direction[_currentStep];

                float sx = _ship.MyTransform.InverseTransformDirection(dir).x;

                // For example, amount 0.5 with the direction at local x -3 becomes -0.5. A local x
                // of exactly 0 keeps the configured sign.
                if ((sx < 0 && amt > 0) || (sx > 0 && amt < 0))
                    amt = -amt;
            }

            SetStrafe(amt);
        }

        // Rotation happens only for a nonzero rate when a direction is available.
        if (Rotate != null && Rotate[_currentStep] != 0 && _direction != null && _direction.Length > 0)
        {
            Vector3 dir = Vector3.zero;

            if (DirIndexed > 0)
            {
                if (DirIndex != null && DirIndex.Length > _currentStep && _direction.Length > DirIndex[_currentStep])
                    dir = _direction[DirIndex[_currentStep]];
            }
            else if (_direction.Length == 1)
                dir = _direction[0];
            else
                dir = _direction[_currentStep];

            // A zero vector, for example from an out-of-range DirIndex, means neither rotation nor
            // pivot shift is applied on this call.
            if (dir != Vector3.zero)
            {
                if (PivotShift != null)			// only applies to rotating
                    _ship.CY.SetPivotShift(PivotShift[_currentStep]);

                // The direction supplies only the axis and Rotate supplies the size. For example,
                // dir (0,0,5) with rate 2 yields (0,0,2).
                SetRotate(dir.normalized * Rotate[_currentStep]);
            }
        }

        if (Roll != null)
        {
            // The roll ability is switched only when a step begins, not on every call.
            if (_newStep)
            {
                if (Roll[_currentStep] == 0)
                    _ship.CY.DeactivateAbility(_RollAbility);		// turn off rolling
                else
                    _ship.CY.ActivateAbility(_RollAbility);			// turn on rolling
            }

            if (Roll[_currentStep] != 0)		// do roll
            {
                float amt = Roll[_currentStep];

                if (StrafeDir && _direction != null && _direction.Length > 0)
                {
                    Vector3 dir = Vector3.zero;

                    if (DirIndexed > 0)
                    {
                        if (DirIndex != null && DirIndex.Length > _currentStep && _direction.Length > DirIndex[_currentStep])
                            dir = _direction[DirIndex[_currentStep]];
                    }
                    else if (_direction.Length == 1)
                        dir = _direction[0];
                    else
                        dir = _direction[_currentStep];

                    float sx = _ship.MyTransform.InverseTransformDirection(dir).x;

                    if ((sx < 0 && amt > 0) || (sx > 0 && amt < 0))
                        amt = -amt;
                }

                // The per-call roll is scaled by 30 minus the time left. For example, roll 0.1
                // with a timer of 10 gives 2 degrees, and as the timer counts down each call rolls
                // further. The result turns the transform about its local z axis and is reported
                // to CY.
                amt *= 30 - _timer;
                _ship.MyTransform.Rotate(0, 0, amt);
                _ship.CY.SetShipRoll(amt);
            }
        }

        // int.MaxValue means leave abilities as they are. Any other value acts only on the first
        // Run of the step.
        if (Ability != null && Ability[_currentStep] != int.MaxValue && _newStep)		// activate or turn off abilities
        {
            // For example, 4 activates ability 4, while -4 records suppress 4 and deactivates
            // ability 4.
            if (Ability[_currentStep] >= 0)
                _ship.CY.ActivateAbility( Ability[_currentStep] );
            else
            {
                // int.MinValue encodes "ability 0 off", since -0 cannot be stored; it is recorded
                // as suppress 0 and passed to DeactivateAbility as 0.
                _suppress = Ability[_currentStep] == int.MinValue ? 0 : -Ability[_currentStep];
                _ship.CY.DeactivateAbility(_suppress);		// deactivate ability
            }
        }

        // Cleared last so that roll and ability handling above both see the new-step flag on the
        // first call.
        _newStep = false;		// clear new step
    }

    /// <summary>
    /// Each Set helper sends the value to the CY Fixed method when timing is subframes, and to the
    /// plain method for seconds and frames.
    /// </summary>
    void SetThrust(float value) {
        if (Timing == TimingEnum.subframes)
            _ship.CY.ThrustFixed(value);
        else
            _ship.CY.Thrust(value);
    }
    void SetStrafe(float value) {
        if (Timing == TimingEnum.subframes)
            _ship.CY.StrafeFixed(value);
        else
            _ship.CY.Strafe(value);
    }
    void SetBoost(bool boost) {
        if (Timing == TimingEnum.subframes)
            _ship.CY.BoostFixed(boost);
        else
            _ship.CY.Boost(boost);
    }
    void SetBrakes(float value) {
        if (Timing == TimingEnum.subframes)
            _ship.CY.BrakeFixed(value);
        else
            _ship.CY.Brake(value);
    }
    void SetRotate(Vector3 direction) {
        if (Timing == TimingEnum.subframes)
            _ship.CY.RotateFixed(direction);
        else
            _ship.CY.Rotate(direction);
    }

    /// <summary>
    /// Reads the asset line by line. A "maneuver &lt;name&gt;" line starts a definition.
    /// Whole-maneuver options (timing, recover, strafedir, dirindexed) may follow. Each "interval
    /// &lt;value&gt;" line opens a step, and the lines after it set that step's values. Any error
    /// logs a message and stops the whole parse, leaving only the maneuvers already finished in the
    /// library.
    /// </summary>
    public static void Setup(TextAsset file)
    {
        // Emptied first so that a reload replaces every earlier definition.
        ClearLibrary();

        CYReader cyr = new CYReader(file.text, true);

        if (cyr == null)
        {
            string tmp = $"Maneuver.Setup: cannot create CYReader from text asset '{file.name}'";
            CYTraceManager.ErrorLine(tmp);
            Debug.LogError(tmp);
            return;
        }

        Maneuver m = null;

        // These parse buffers are reused for each maneuver. The lists gain one value per finished
        // step, and the cur variables hold the step currently being read.
        float recover = 0;
        List<float> interval = new List<float>();
        List<SpecialEnum> special = new List<SpecialEnum>();
        List<float> thrust = new List<float>();
        List<float> strafe = new List<float>();
        List<bool> boost = new List<bool>();
        List<float> brakes = new List<float>();
        List<float> rotate = new List<float>();
        List<float> roll = new List<float>();
        List<float> pivot = new List<float>();
        List<int> dirIndex = new List<int>();
        List<int> ability = new List<int>();

        // -1 means no interval line has been read yet for the current maneuver. Step options are
        // rejected until one arrives.
        float curInterval = -1;

        SpecialEnum curSpecial = SpecialEnum.none;
        float curThrust = 0;
        float curStrafe = 0;
        bool curBoost = false;
        float curBrakes = 0;
        float curRotate = 0;
        float curRoll = 0;
        float curPivot = 0;
        int curDirIndex = 0;
        // The int.MaxValue default means a step without an ability line leaves abilities
        // unchanged.
        int curAbility = int.MaxValue;

        int intervalStep = 0;


        while (cyr.Next())
        {
            if (cyr.Token0 == "maneuver")
            {
                // Pushes the step in progress and finishes the previous maneuver before the
                // buffers are reset. Clearing them afterwards is safe because FinishManeuver
                // copies the lists into new arrays.
                if (m != null)
                {
                    interval.Add(curInterval); special.Add(curSpecial); thrust.Add(curThrust); strafe.Add(curStrafe); boost.Add(curBoost);
                    brakes.Add(curBrakes); rotate.Add(curRotate); roll.Add(curRoll); pivot.Add(curPivot); dirIndex.Add(curDirIndex); ability.Add(curAbility);

                    m.FinishManeuver(recover, interval, special, thrust, strafe, boost, brakes, rotate, roll, pivot, dirIndex, ability);
                }

                if (cyr.NumTokens < 2)		// missing value
                {
                    string tmp = "Maneuver.Setup: maneuver has no name";
                    CYTraceManager.ErrorLine(tmp);
                    Debug.LogError(tmp);
                    return;
                }

                // A new ManeuverCommon is created, so Timing, StrafeDir and DirIndexed start at
                // their defaults for this maneuver.
                m = new Maneuver(cyr.Token1);

                interval.Clear();
                curInterval = -1;
                recover = 0;
                intervalStep = 0;

                special.Clear();
                curSpecial = SpecialEnum.none;

                thrust.Clear();
                curThrust = 0;

                strafe.Clear();
                curStrafe = 0;

                boost.Clear();
                curBoost = false;

                brakes.Clear();
                curBrakes = 0;

                rotate.Clear();
                curRotate = 0;

                roll.Clear();
                curRoll = 0;

                pivot.Clear();
                curPivot = 0;

                dirIndex.Clear();
                curDirIndex = 0;

                ability.Clear();
                curAbility = int.MaxValue;
            }
            else		// other options
            {
                if (m == null)				// maneuver must be defined
                {
                    string tmp = $"Maneuver.Setup: no maneuver for option '{cyr.Token0}'";
                    CYTraceManager.ErrorLine(tmp);
                    Debug.LogError(tmp);
                    return;
                }

                switch (cyr.Token0)
                {
                    // Accepted and ignored.
                    case "interruptible":
                        break;

                    case "timing":
                        if (cyr.NumTokens < 2)		// missing value
                        {
                            string tmp = $"Maneuver.Setup: missing timing option for '{m.Name}'";
                            CYTraceManager.ErrorLine(tmp);
                            Debug.LogError(tmp);
                            return;
                        }
                        // The value must match a TimingEnum member name exactly, because
                        // Enum.IsDefined on a string is case-sensitive.
                        if (!System.Enum.IsDefined(typeof(TimingEnum), cyr.Token1))		// invalid value
                        {
                            string tmp = $"Maneuver.Setup: invalid timing option '{cyr.Token1}' for '{m.Name}'";
                            CYTraceManager.ErrorLine(tmp);
                            Debug.LogError(tmp);
                            return;
                        }
                        m.Timing = (TimingEnum)System.Enum.Parse(typeof(TimingEnum), cyr.Token1);
                        break;

                    case "recover":
                        if (cyr.NumTokens < 2)		// missing value
                        {
                            string tmp = $"Maneuver.Setup: missing recover option for '{m.Name}'";
                            CYTraceManager.ErrorLine(tmp);
                            Debug.LogError(tmp);
                            return;
                        }
                        // Recover must be positive. FinishManeuver appends it to Interval as the
                        // extra recovery entry.
                        if (!float.TryParse(cyr.Token1, out recover) || recover <= 0)
                        {
                            string tmp = $"Maneuver.Setup: invalid recover option '{cyr.Token1}' for '{m.Name}'";
                            CYTraceManager.ErrorLine(tmp);
                            Debug.LogError(tmp);
                            return;
                        }
                        break;

                    case "strafedir":
                        m.StrafeDir = true;
                        break;

                    case "dirindexed":
                        if (cyr.NumTokens < 2)		// missing value
                        {
                            string tmp = $"Maneuver.Setup: missing dirindexed option for '{m.Name}'";
                            CYTraceManager.ErrorLine(tmp);
                            Debug.LogError(tmp);
                            return;
                        }
                        int v = 0;
                        // Only positive values are accepted. Run treats every positive DirIndexed
                        // the same way, by looking up each step's DirIndex.
                        if (!int.TryParse(cyr.Token1, out v) || v <= 0)
                        {
                            string tmp = $"Maneuver.Setup: invalid dirindexed option '{cyr.Token1}' for '{m.Name}'";
                            CYTraceManager.ErrorLine(tmp);
                            Debug.LogError(tmp);
                            return;
                        }
                        m.DirIndexed = v;
                        break;

                    case "interval":
                        // A new interval closes the step read so far by pushing one value into
                        // every list. It then resets the step values to their defaults, so options
                        // left out of the next step mean off.
                        if (curInterval >= 0)
                        {
                            interval.Add(curInterval); special.Add(curSpecial); thrust.Add(curThrust); strafe.Add(curStrafe); boost.Add(curBoost);
                            brakes.Add(curBrakes); rotate.Add(curRotate); roll.Add(curRoll); pivot.Add(curPivot); dirIndex.Add(curDirIndex); ability.Add(curAbility);

                            curSpecial = SpecialEnum.none;
                            curThrust = 0;
                            curStrafe = 0;
                            curBoost = false;
                            curBrakes = 0;
                            curRotate = 0;
                            curRoll = 0;
                            curPivot = 0;
                            curDirIndex = 0;
                            curAbility = int.MaxValue;
                        }
                        // The interval must not be negative. A value of 0 makes the step wait on
                        // its ability instead of on a count.
                        if (!GetFloatValue(cyr, intervalStep, ref curInterval, true, m.Name))
                            return;
                        intervalStep++;
                        break;

                    default:
                        // curInterval is still -1 here when no interval line has been read for
                        // this maneuver.
                        if (curInterval < 0)		// interval must be defined
                        {
                            string tmp = $"Maneuver.Setup: negative interval for option '{cyr.Token0}'";
                            CYTraceManager.ErrorLine(tmp);
                            Debug.LogError(tmp);
                            return;
                        }
                        switch (cyr.Token0)
                        {
                            case "special":
                                // Within a step, special and engine settings exclude each other in
                                // either order: special rejects engine values already set, and
                                // each engine option rejects a special already set. pivotshift is
                                // allowed with special because Run applies it to special steps.
                                if (curThrust != 0 || curStrafe != 0 || curBoost || 
                                    curBrakes != 0 || curRotate != 0 || curRoll != 0)
                                {
                                    string tmp = $"Maneuver.Setup: cannot use engine settings with special in '{m.Name}'";
                                    CYTraceManager.ErrorLine(tmp);
                                    Debug.LogError(tmp);
                                    return;
                                }
                                if (cyr.NumTokens < 2)		// missing value
                                {
                                    string tmp = $"Maneuver.Setup: missing type for special in '{m.Name}'";
                                    CYTraceManager.ErrorLine(tmp);
                                    Debug.LogError(tmp);
                                    return;
                                }
                                if (!System.Enum.IsDefined(typeof(SpecialEnum), cyr.Token1))		// invalid value
                                {
                                    string tmp = $"Maneuver.Setup: invalid type '{cyr.Token1}' for special in '{m.Name}'";
                                    CYTraceManager.ErrorLine(tmp);
                                    Debug.LogError(tmp);
                                    return;
                                }
                                curSpecial = (SpecialEnum)System.Enum.Parse(typeof(SpecialEnum), cyr.Token1);
                                break;

                            case "thrust":
                                if (curSpecial != SpecialEnum.none)
                                {
                                    string tmp = $"Maneuver.Setup: cannot use thrust with special in '{m.Name}'";
                                    CYTraceManager.ErrorLine(tmp);
                                    Debug.LogError(tmp);
                                    return;
                                }
                                // Thrust, strafe and pivotshift may be negative. Brakes, rotate,
                                // roll, dirindex and ability may not.
                                if (!GetFloatValue(cyr, intervalStep, ref curThrust, false, m.Name))
                                    return;
                                break;

                            case "strafe":
                                if (curSpecial != SpecialEnum.none)
                                {
                                    string tmp = $"Maneuver.Setup: cannot use strafe with special in '{m.Name}'";
                                    CYTraceManager.ErrorLine(tmp);
                                    Debug.LogError(tmp);
                                    return;
                                }
                                if (!GetFloatValue(cyr, intervalStep, ref curStrafe, false, m.Name))
                                    return;
                                break;

                            case "boost":
                                if (curSpecial != SpecialEnum.none)
                                {
                                    string tmp = $"Maneuver.Setup: cannot use boost with special in '{m.Name}'";
                                    CYTraceManager.ErrorLine(tmp);
                                    Debug.LogError(tmp);
                                    return;
                                }
                                // "boost" on its own, or with any value other than "off", turns
                                // boost on.
                                curBoost = (cyr.NumTokens <=1 || cyr.Token1 != "off") ? true : false;
                                break;

                            case "brakes":
                                if (curSpecial != SpecialEnum.none)
                                {
                                    string tmp = $"Maneuver.Setup: cannot use brakes with special in '{m.Name}'";
                                    CYTraceManager.ErrorLine(tmp);
                                    Debug.LogError(tmp);
                                    return;
                                }
                                if (!GetFloatValue(cyr, intervalStep, ref curBrakes, true, m.Name))
                                    return;
                                break;

                            case "rotate":
                                if (curSpecial != SpecialEnum.none)
                                {
                                    string tmp = $"Maneuver.Setup: cannot use rotate with special in '{m.Name}'";
                                    CYTraceManager.ErrorLine(tmp);
                                    Debug.LogError(tmp);
                                    return;
                                }
                                if (!GetFloatValue(cyr, intervalStep, ref curRotate, true, m.Name))
                                    return;
                                break;

                            case "roll":
                                if (curSpecial != SpecialEnum.none)
                                {
                                    string tmp = $"Maneuver.Setup: cannot use roll with special in '{m.Name}'";
                                    CYTraceManager.ErrorLine(tmp);
                                    Debug.LogError(tmp);
                                    return;
                                }
                                if (!GetFloatValue(cyr, intervalStep, ref curRoll, true, m.Name))
                                    return;
                                break;

                            case "pivotshift":
                                if (!GetFloatValue(cyr, intervalStep, ref curPivot, false, m.Name))
                                    return;
                                break;

                            case "dirindex":
                                if (curSpecial != SpecialEnum.none)
                                {
                                    string tmp = $"Maneuver.Setup: cannot use dirindex with special in '{m.Name}'";
                                    CYTraceManager.ErrorLine(tmp);
                                    Debug.LogError(tmp);
                                    return;
                                }
                                if (!GetIntValue(cyr, intervalStep, ref curDirIndex, true, m.Name))
                                    return;
                                break;

                            case "ability":
                                if (curSpecial != SpecialEnum.none)
                                {
                                    string tmp = $"Maneuver.Setup: cannot use ability with special in '{m.Name}'";
                                    CYTraceManager.ErrorLine(tmp);
                                    Debug.LogError(tmp);
                                    return;
                                }
                                if (!GetIntValue(cyr, intervalStep, ref curAbility, true, m.Name))
                                    return;
                                // "ability N off" stores -N, and stores int.MinValue for ability
                                // 0, since -0 equals 0.
                                if (cyr.NumTokens > 2 && cyr.Token2 == "off")
                                    curAbility = curAbility == 0 ? int.MinValue : -curAbility;
                                break;
                        }
                        break;
                }
            }
        }


        // At end of input, the last step is flushed and the last maneuver is finished, as a new
        // maneuver line would have done.
        if (m != null)
        {
            interval.Add(curInterval); special.Add(curSpecial); thrust.Add(curThrust); strafe.Add(curStrafe); boost.Add(curBoost);
            brakes.Add(curBrakes); rotate.Add(curRotate); roll.Add(curRoll); pivot.Add(curPivot); dirIndex.Add(curDirIndex); ability.Add(curAbility);

            m.FinishManeuver(recover, interval, special, thrust, strafe, boost, brakes, rotate, roll, pivot, dirIndex, ability);
        }
    }

    /// <summary>
    /// Parses token 1 into val and rejects negatives when noNeg is set. On failure it logs the
    /// option, maneuver and step and returns false, and Setup then aborts.
    /// </summary>
    static bool GetFloatValue(CYReader cyr, int step, ref float val, bool noNeg, string name) 
    {
        if (cyr.NumTokens < 2)		// missing value
        {
            string tmp = $"Maneuver.ParseManeuvers: Missing {cyr.Token0} value for Maneuver '{name}'";
            if (step >= 0)
                tmp += $", step {step}";
            CYTraceManager.ErrorLine(tmp);
            Debug.LogError(tmp);
            return false;
        }
        if (!float.TryParse(cyr.Token1, out val) || (noNeg && val < 0))		// invalid value
        {
            string tmp = $"Maneuver.ParseManeuvers: Invalid {cyr.Token0} value '{cyr.Token1}' for Maneuver '{name}'";
            if (step >= 0)
                tmp += $", step {step}";
            CYTraceManager.ErrorLine(tmp);
            Debug.LogError(tmp);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Integer counterpart of GetFloatValue, with the same messages and the same noNeg rule.
    /// </summary>
    static bool GetIntValue(CYReader cyr, int step, ref int val, bool noNeg, string name)
    {
        if (cyr.NumTokens < 2)		// missing value
        {
            string tmp = $"Maneuver.ParseManeuvers: Missing {cyr.Token0} value for Maneuver '{name}'";
            if (step >= 0)
                tmp += $", step {step}";
            CYTraceManager.ErrorLine(tmp);
            Debug.LogError(tmp);
            return false;
        }
        if (!int.TryParse(cyr.Token1, out val) || (noNeg && val < 0))		// invalid value
        {
            string tmp = $"Maneuver.ParseManeuvers: Invalid {cyr.Token0} value '{cyr.Token1}' for Maneuver '{name}'";
            if (step >= 0)
                tmp += $", step {step}";
            CYTraceManager.ErrorLine(tmp);
            Debug.LogError(tmp);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Validates the step lists, packs them into arrays on the shared data and registers the
    /// maneuver. Any error returns false without registering it. Setup always passes lists with one
    /// entry per step, so the empty and count checks only reject lists built elsewhere.
    /// </summary>
    public bool FinishManeuver(float recover, List<float> interval, List<SpecialEnum> special, List<float> thrust, 
                                List<float> strafe, List<bool> boost, List<float> brakes, List<float> rotate, 
                                List<float> roll, List<float> pivot, List<int> dirindex, List<int> ability)		// convert lists to fixed size arrays
	{
        if (interval == null || interval.Count == 0)		// empty maneuver
        {
            string tmp = $"Maneuver.FinishManeuver: no steps specified for maneuver '{Name}'";
            CYTraceManager.ErrorLine(tmp);
            Debug.LogError(tmp);
            return false;
        }
        if (thrust.Count == 0 && strafe.Count == 0 && rotate.Count == 0 && ability.Count == 0)		// empty maneuver
        {
            string tmp = brakes.Count == 0 ? $"Maneuver.FinishManeuver: maneuver '{Name}' does nothing" : $"Maneuver.FinishManeuver: maneuver '{Name}' does nothing but stop";
            CYTraceManager.ErrorLine(tmp);
            Debug.LogError(tmp);
            return false;
        }

        // Set before ErrorCheck, which compares each list's count against it.
        Steps = interval.Count;

		if (!ErrorCheck(special.Count, "special"))
			return false;

		if (!ErrorCheck(thrust.Count, "thrust"))
			return false;

        if (!ErrorCheck(strafe.Count, "strafe"))
            return false;

        if (!ErrorCheck(boost.Count, "boost"))
            return false;

        if (!ErrorCheck(brakes.Count, "brakes"))
            return false;
		
        if (!ErrorCheck(rotate.Count, "rotate"))
            return false;

        if (!ErrorCheck(roll.Count, "roll"))
            return false;

        if (!ErrorCheck(pivot.Count, "pivotshift"))
            return false;

        if (!ErrorCheck(dirindex.Count, "dirindex"))
            return false;

        if (!ErrorCheck(ability.Count, "ability"))
            return false;

        // Appended after the checks so that Steps excludes the recover entry. WaitInterval reads
        // it back as Interval[Steps].
        if (recover != 0)
            interval.Add(recover);

        // Interval and Ability keep all-zero lists, because 0 is meaningful for them. The other
        // lists become null when every value is the default, and Run then treats them as absent.
        Interval = CopyValues(interval, true);
        Special = CopyValues(special);
        Thrust = CopyValues(thrust);
        Strafe = CopyValues(strafe);
        Boost = CopyValues(boost);
        Brakes = CopyValues(brakes);
        Rotate = CopyValues(rotate);
        Roll = CopyValues(roll);
        PivotShift = CopyValues(pivot);
        DirIndex = CopyValues(dirindex);
        Ability = CopyValues(ability, true);


        // A boosted step with neither thrust nor strafe is given thrust 1. For example, a
        // boost-only step 2 in a maneuver with no thrust allocates Thrust with 1 at index 2 and 0
        // at every other index.
        if (Boost != null)		// add thrust 1 if necessary
        {
            for (int i = 0; i < Steps; i++)
            {
                if (Boost[i])
                {
                    if (Thrust == null || Thrust[i] == 0)
                    {
                        if (Strafe == null || Strafe[i] == 0)
                        {
                            if (Thrust == null)
                                Thrust = new float[Steps];
                            Thrust[i] = 1;
                        }
                    }
                }
            }
        }

        Library.Add(Name, this);

        return true;
	}

	/// <summary>
	/// A zero count means the option was never used and passes. Any other count must equal Steps.
	/// </summary>
	protected bool ErrorCheck(int count, string type)
	{
        if (count == 0)
			return true;

        if (count != Steps)
        {
            string tmp = $"Maneuver.ErrorCheck: Maneuver '{Name}' has incorrect number of values for {type}";
            CYTraceManager.ErrorLine(tmp);
            Debug.LogError(tmp);
            return false;
        }
		return true;
	}
	
    /// <summary>
    /// Returns null for an empty list or when every entry is none.
    /// </summary>
    protected SpecialEnum[] CopyValues(List<SpecialEnum> values)
    {
        SpecialEnum[] arr = null;
        if (values.Count > 0)
        {
            if (values.Exists(v => v != SpecialEnum.none))
            {
                arr = new SpecialEnum[values.Count];
                values.CopyTo(arr);
            }
        }
        return arr;
    }

    /// <summary>
    /// Returns null for an empty list, and also for an all-zero list unless allowZero is set.
    /// </summary>
    protected float[] CopyValues(List<float> values, bool allowZero = false)
    {
        float[] arr = null;
        if (values.Count > 0)
        {
            if (allowZero || values.Exists(v => v != 0))
            {
                arr = new float[values.Count];
                values.CopyTo(arr);
            }
        }
        return arr;
    }

    protected int[] CopyValues(List<int> values, bool allowZero = false)
    {
        int[] arr = null;
        if (values.Count > 0)
        {
            if (allowZero || values.Exists(v => v != 0))
            {
                arr = new int[values.Count];
                values.CopyTo(arr);
            }
        }
        return arr;
    }

    /// <summary>
    /// Returns null when no step boosts.
    /// </summary>
    protected bool[] CopyValues(List<bool> values)
    {
        bool[] arr = null;
        if (values.Count > 0)
        {
            if (values.Exists(v => v == true))
            {
                arr = new bool[values.Count];
                values.CopyTo(arr);
            }
        }
        return arr;
    }

}		// Maneuver
