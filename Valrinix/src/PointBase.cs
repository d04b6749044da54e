/// <summary>
/// Base for placed points: Awake caches the Transform that MyPosition and MyForward read
/// afterwards, and static gizmo toggles are shared by every point.
/// </summary>
public class PointBase : UnityEngine.MonoBehaviour
{
	public float Range;

    public static bool DrawPointsOption;
    public static bool DrawForwardOption;

    private UnityEngine.Transform _myTransform;

    internal UnityEngine.Vector3 MyPosition
    {
        get { return _myTransform.position; }
    }

    internal UnityEngine.Vector3 MyForward
    {
        get { return _myTransform.forward; }
    }

	//==============================================
	//---protected-/-private------------------------

	private void Awake()
	{
		_myTransform = transform;
	}
}
