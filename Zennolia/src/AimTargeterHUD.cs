/*
 * Places the HUD aiming markers in front of an owner: a center dot, two angled side markers that
 * show a spread angle, a melee marker and a practice marker, all built as children of this object.
 * Initialize must run first: it takes an input manager, builds the markers and applies the stored
 * state. SetTargeterState picks which markers are active and how far ahead they sit.
 * UpdateTargeters is then called with the owner's position, forward direction and spread to move
 * them. Update hides the markers while the last device used is a touchscreen and restores them
 * otherwise; Practice ignores this.
 */
using Gamelogic.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class AimTargeterHUD : MonoBehaviour
{
    /// <summary>
    /// DotAndSidesNoSpread and Spread switch on the same markers and differ only in how
    /// UpdateTargeters picks the side angle.
    /// </summary>
    public enum AimTargeterStates
    {
        Disabled,
        DotOnly,
        DotAndSidesNoSpread,
        Spread,
        DotOnlyClose,
        Melee,
        Practice
    }

    /// <summary>
    /// Distance along the owner's forward direction for the dot states; the side markers always use
    /// this distance too.
    /// </summary>
    public float _distanceFromOwner = 40.0f;
    public float _closeDistanceFromOwner = 30.0f;
    public float _practiceDistanceFromOwner = 30.0f;

    /// <summary>
    /// Smallest half-angle, in degrees, between forward and each side marker; in
    /// DotAndSidesNoSpread it is the fixed angle.
    /// </summary>
    public float minSpreadAngle = 5.0f;

    /// <summary>
    /// Side marker scale is blended from the start scale at 0 degrees to the max scale at 90
    /// degrees.
    /// </summary>
    public Vector3 _startSideScale = Vector3.one;
    public Vector3 _maxSideScale = new Vector3(2.0f, 2.0f, 2.0f);

    public GameObject _targeterPrefab;
    public GameObject _spreadIndicatorPrefab;
    public GameObject _meleeTargeterPrefab;
    public GameObject _targeterPracticePrefab;

    private GameObject _targeterCenter;
    private GameObject _targeterLeft;
    private GameObject _targeterRight;
    private GameObject _targeterMelee;
    private GameObject _targeterPractice;

    private AimTargeterStates _aimTargeterState;
    /// <summary>
    /// Set by SetTargeterState and used by UpdateTargeters for the center, melee and practice
    /// markers.
    /// </summary>
    private float _currentDistance;

    private PlayerInputManager _inputManager;

    /// <summary>
    /// While false, every state except Practice is shown as Disabled; Update keeps it matched to
    /// the input device.
    /// </summary>
    public bool targeterEnabled = true;
    public bool setupDebug;

    public AimTargeterStates targeterState { get {return _aimTargeterState; } }

    public void Initialize()
    {
        // Update reads lastDeviceUsed from this manager, so Initialize has to run before Update
        // does.
        _inputManager = InputManager.Instance._PlayerInputManagers[1];
        CreateTargeters();
        // Markers must exist first because SetTargeterState calls SetActive on them; with no
        // earlier state, this is Disabled, the enum's first member.
        SetTargeterState(_aimTargeterState);

        if (setupDebug && SpecialBuildRulesManager.Instance.GetBuildSettings()._enableDebugControls)
        {
            SetupDebugMenu();
        }
    }

    private void SetupDebugMenu()
    {
        // The toggle calls ToggleReticle and is registered with this as owner, which lets
        // OnDestroy remove it by owner.
        DebugMenuManager.Instance.AddMenuItem("Player Options/HUD", new DebugMenuManager.ExternalDebugMenuToggle(ToggleReticle, "Ship Targeter: ", targeterEnabled), this, false);
    }

    public void OnDestroy()
    {
        DebugMenuManager.RemoveMenuItems(this);
    }

    private void ToggleReticle()
    {
        targeterEnabled = !targeterEnabled;
        // Reapplies the stored state so the flipped flag shows at once.
        SetTargeterState(_aimTargeterState);
    }

    public void Update()
    {
        // Toggles only when the flag disagrees with the device (touchscreen means off, anything
        // else means on), so ToggleReticle runs once per device change, not every frame.
        if ((_inputManager.lastDeviceUsed == InputDeviceType.Touchscreen && targeterEnabled) || (_inputManager.lastDeviceUsed != InputDeviceType.Touchscreen && !targeterEnabled))
        {
            ToggleReticle();
        }
    }

    public void SetTargeterState(AimTargeterStates state)
    {
        _aimTargeterState = state;

        // The requested state is stored unchanged so it returns when the targeter is re-enabled;
        // for example, a stored Spread with targeterEnabled false hides everything until the flag
        // is set again.
        AimTargeterStates targeterState = targeterEnabled || _aimTargeterState == AimTargeterStates.Practice ? _aimTargeterState : AimTargeterStates.Disabled;

        switch (targeterState)
        {
            // Leaves _currentDistance as it was.
            case AimTargeterStates.Disabled:
                _targeterCenter.SetActive(false);
                _targeterLeft.SetActive(false);
                _targeterRight.SetActive(false);
                _targeterMelee.SetActive(false);
                _targeterPractice.SetActive(false);
                break;
            case AimTargeterStates.DotOnly:
                _currentDistance = _distanceFromOwner;
                _targeterCenter.SetActive(true);
                _targeterLeft.SetActive(false);
                _targeterRight.SetActive(false);
                _targeterMelee.SetActive(false);
                _targeterPractice.SetActive(false);
                break;
            case AimTargeterStates.DotAndSidesNoSpread:
                _currentDistance = _distanceFromOwner;
                _targeterCenter.SetActive(true);
                _targeterLeft.SetActive(true);
                _targeterRight.SetActive(true);
                _targeterMelee.SetActive(false);
                _targeterPractice.SetActive(false);
                break;
            case AimTargeterStates.Spread:
                _currentDistance = _distanceFromOwner;
                _targeterCenter.SetActive(true);
                _targeterLeft.SetActive(true);
                _targeterRight.SetActive(true);
                _targeterMelee.SetActive(false);
                _targeterPractice.SetActive(false);
                break;
            // The close states place their marker at the shorter _closeDistanceFromOwner.
            case AimTargeterStates.DotOnlyClose:
                _currentDistance = _closeDistanceFromOwner;
                _targeterCenter.SetActive(true);
                _targeterLeft.SetActive(false);
                _targeterRight.SetActive(false);
                _targeterMelee.SetActive(false);
                _targeterPractice.SetActive(false);
                break;
            case AimTargeterStates.Melee:
                _currentDistance = _closeDistanceFromOwner;
                _targeterCenter.SetActive(false);
                _targeterLeft.SetActive(false);
                _targeterRight.SetActive(false);
                _targeterMelee.SetActive(true);
                _targeterPractice.SetActive(false);
                break;
            case AimTargeterStates.Practice:
                _currentDistance = _practiceDistanceFromOwner;
                _targeterCenter.SetActive(false);
                _targeterLeft.SetActive(false);
                _targeterRight.SetActive(false);
                _targeterMelee.SetActive(false);
                _targeterPractice.SetActive(true);
                break;

        }
    }

    private void CreateTargeters()
    {
        // Each marker gets a -90 degree turn about X as its local rotation.
        Quaternion fixOrientation = Quaternion.Euler(new Vector3(-90, 0, 0));
        _targeterCenter = Instantiate(_targeterPrefab, Vector3.zero, Quaternion.identity);
        _targeterCenter.transform.parent = gameObject.transform;
        _targeterCenter.transform.localRotation = fixOrientation;

        _targeterMelee = Instantiate(_meleeTargeterPrefab, Vector3.zero, Quaternion.identity);
        _targeterMelee.transform.parent = gameObject.transform;
        _targeterMelee.transform.localRotation = fixOrientation;

        _targeterPractice = Instantiate(_targeterPracticePrefab, Vector3.zero, Quaternion.identity);
        _targeterPractice.transform.parent = gameObject.transform;
        _targeterPractice.transform.localRotation = fixOrientation;

        // The side markers start at yaws of 45 and -135; UpdateTargeters shifts these by the
        // spread angle.
        fixOrientation = Quaternion.Euler(new Vector3(-90, 45, 0));
        _targeterLeft = Instantiate(_spreadIndicatorPrefab, Vector3.zero, Quaternion.identity);
        _targeterLeft.transform.parent = gameObject.transform;
        _targeterLeft.transform.localRotation = fixOrientation;
        _targeterLeft.transform.localScale = _startSideScale;

        fixOrientation = Quaternion.Euler(new Vector3(-90, -135, 0));
        _targeterRight = Instantiate(_spreadIndicatorPrefab, Vector3.zero, Quaternion.identity);
        _targeterRight.transform.parent = gameObject.transform;
        _targeterRight.transform.localRotation = fixOrientation;
        _targeterRight.transform.localScale = _startSideScale;
    }

    public void UpdateTargeters(Vector3 ownerCenter, Vector3 ownerForwardNormalized, float spreadDegrees)
    {
        // Tests the stored state, not the effective one, so markers hidden by targeterEnabled are
        // still moved.
        if (_aimTargeterState == AimTargeterStates.Disabled)
        {
            return;
        }

        if (_aimTargeterState == AimTargeterStates.Practice)
        {
            // In Practice the else branch below also places the center marker, which is inactive
            // in that state.
            _targeterPractice.transform.position = ownerCenter + ownerForwardNormalized * _currentDistance;
        }

        if (_aimTargeterState == AimTargeterStates.Melee)
        {
            _targeterMelee.transform.position = ownerCenter + ownerForwardNormalized * _currentDistance;
        }
        else
        {
            _targeterCenter.transform.position = ownerCenter + ownerForwardNormalized * _currentDistance;
        }

        if (_aimTargeterState == AimTargeterStates.DotAndSidesNoSpread || _aimTargeterState == AimTargeterStates.Spread)
        {
            float angle = minSpreadAngle;
            if (_aimTargeterState == AimTargeterStates.Spread)
            {
                // Half the spread, floored at minSpreadAngle: spreadDegrees 30 gives 15, while 6
                // gives 3 and is raised to 5.
                angle = Mathf.Max(spreadDegrees / 2f, minSpreadAngle);
            }


            // Left Side
            Quaternion rotation = Quaternion.Euler(0, -angle, 0);
            // Both markers share one angle, so they sit symmetrically, turned by -angle and +angle
            // about the world Y axis.
            _targeterLeft.transform.localRotation = Quaternion.Euler(new Vector3(-90, 45 + -angle, 0));
            // The forward direction is rotated about world Y and placed at _distanceFromOwner,
            // whatever the state's _currentDistance is.
            _targeterLeft.transform.position = ownerCenter + rotation * ownerForwardNormalized * _distanceFromOwner;

            //Right Side
            Quaternion rotation2 = Quaternion.Euler(0, angle, 0);
            _targeterRight.transform.localRotation = Quaternion.Euler(new Vector3(-90, -135 + angle, 0));
            _targeterRight.transform.position = ownerCenter + rotation2 * ownerForwardNormalized * _distanceFromOwner;

            // Vector3.Lerp clamps the factor to 0 to 1, so angles past 90 keep the max scale; with
            // the default scales, an angle of 15 gives t = 1/6 and a scale of about 1.17.
            _targeterLeft.transform.localScale = Vector3.Lerp(_startSideScale, _maxSideScale, angle / 90.0f);
            _targeterRight.transform.localScale = Vector3.Lerp(_startSideScale, _maxSideScale, angle / 90.0f);
        }
    }
}
