using System;
using UnityEngine;

public class CameraBoundary : MonoBehaviour
{
    public CameraTransitionBoundary transitionBoundary = new CameraTransitionBoundary();
    public CameraClampingBoundary clampingBoundary = new CameraClampingBoundary();

    // Update is called once per frame
    void Update()
    {
        // Debug.DrawLine with no duration lasts a single frame, so both outlines must be redrawn
        // in every Update to stay visible. They show in the Scene view, and in the Game view only
        // when Gizmos are on.
        DrawClampingBoundary();
        DrawTransitionBoundary();
    }

    /// <summary>
    /// Draws the outer rectangle first, then the inner one, each from the same four edge values.
    /// </summary>
    void DrawClampingBoundary()
    {
        // Left and right map to world X, and top and bottom to world Z. For example, left -10 and
        // top 5 put this outer corner at (-10.35, 20, 5.35).
        Vector3 topLeft = new Vector3(clampingBoundary.left - 0.35f, 0, clampingBoundary.top + 0.35f) + new Vector3(0, 20, 0);
        Vector3 topRight = new Vector3(clampingBoundary.right + 0.35f, 0, clampingBoundary.top + 0.35f) + new Vector3(0, 20, 0);
        Vector3 bottomRight = new Vector3(clampingBoundary.right + 0.35f, 0, clampingBoundary.bottom - 0.35f) + new Vector3(0, 20, 0);
        Vector3 bottomLeft = new Vector3(clampingBoundary.left - 0.35f, 0, clampingBoundary.bottom - 0.35f) + new Vector3(0, 20, 0);

        // An active side is drawn in full red. An inactive side is multiplied by (.5, .5, .5,
        // .25), which gives half-bright red at quarter alpha.
        Debug.DrawLine(topLeft, topRight, clampingBoundary.topActive ? Color.red : Color.red * new Color(.5f, .5f, .5f, .25f));
        Debug.DrawLine(topRight, bottomRight, clampingBoundary.rightActive ? Color.red : Color.red * new Color(.5f, .5f, .5f, .25f));
        Debug.DrawLine(bottomRight, bottomLeft, clampingBoundary.bottomActive ? Color.red : Color.red * new Color(.5f, .5f, .5f, .25f));
        Debug.DrawLine(bottomLeft, topLeft, clampingBoundary.leftActive ? Color.red : Color.red * new Color(.5f, .5f, .5f, .25f));

        // The inner rectangle moves each edge 0.35 toward the centre, so with left -10 and top 5
        // this corner sits at (-9.65, 20, 4.65). On a boundary narrower than 0.7, the inner edges
        // cross over.
        topLeft = new Vector3(clampingBoundary.left + 0.35f, 0, clampingBoundary.top - 0.35f) + new Vector3(0, 20, 0);
        topRight = new Vector3(clampingBoundary.right - 0.35f, 0, clampingBoundary.top - 0.35f) + new Vector3(0, 20, 0);
        bottomRight = new Vector3(clampingBoundary.right - 0.35f, 0, clampingBoundary.bottom + 0.35f) + new Vector3(0, 20, 0);
        bottomLeft = new Vector3(clampingBoundary.left + 0.35f, 0, clampingBoundary.bottom + 0.35f) + new Vector3(0, 20, 0);

        Debug.DrawLine(topLeft, topRight, clampingBoundary.topActive ? Color.red : Color.red * new Color(.5f, .5f, .5f, .25f));
        Debug.DrawLine(topRight, bottomRight, clampingBoundary.rightActive ? Color.red : Color.red * new Color(.5f, .5f, .5f, .25f));
        Debug.DrawLine(bottomRight, bottomLeft, clampingBoundary.bottomActive ? Color.red : Color.red * new Color(.5f, .5f, .5f, .25f));
        Debug.DrawLine(bottomLeft, topLeft, clampingBoundary.leftActive ? Color.red : Color.red * new Color(.5f, .5f, .5f, .25f));
    }

    /// <summary>
    /// Uses the same double-rectangle layout as the clamping outline, but reads its edges from the
    /// transition boundary and draws in yellow.
    /// </summary>
    public void DrawTransitionBoundary()
    {
        Vector3 topLeft = new Vector3(transitionBoundary.left - 0.35f, 0, transitionBoundary.top + 0.35f) + new Vector3(0, 20, 0);
        Vector3 topRight = new Vector3(transitionBoundary.right + 0.35f, 0, transitionBoundary.top + 0.35f) + new Vector3(0, 20, 0);
        Vector3 bottomRight = new Vector3(transitionBoundary.right + 0.35f, 0, transitionBoundary.bottom - 0.35f) + new Vector3(0, 20, 0);
        Vector3 bottomLeft = new Vector3(transitionBoundary.left - 0.35f, 0, transitionBoundary.bottom - 0.35f) + new Vector3(0, 20, 0);

        Debug.DrawLine(topLeft, topRight, clampingBoundary.topActive ? Color.yellow : Color.yellow * new Color(.5f, .5f, .5f, .25f));
        Debug.DrawLine(topRight, bottomRight, clampingBoundary.rightActive ? Color.yellow : Color.yellow * new Color(.5f, .5f, .5f, .25f));
        Debug.DrawLine(bottomRight, bottomLeft, clampingBoundary.bottomActive ? Color.yellow : Color.yellow * new Color(.5f, .5f, .5f, .25f));
        Debug.DrawLine(bottomLeft, topLeft, clampingBoundary.leftActive ? Color.yellow : Color.yellow * new Color(.5f, .5f, .5f, .25f));

        topLeft = new Vector3(transitionBoundary.left + 0.35f, 0, transitionBoundary.top - 0.35f) + new Vector3(0, 20, 0);
        topRight = new Vector3(transitionBoundary.right - 0.35f, 0, transitionBoundary.top - 0.35f) + new Vector3(0, 20, 0);
        bottomRight = new Vector3(transitionBoundary.right - 0.35f, 0, transitionBoundary.bottom + 0.35f) + new Vector3(0, 20, 0);
        bottomLeft = new Vector3(transitionBoundary.left + 0.35f, 0, transitionBoundary.bottom + 0.35f) + new Vector3(0, 20, 0);

        Debug.DrawLine(topLeft, topRight, clampingBoundary.topActive ? Color.yellow : Color.yellow * new Color(.5f, .5f, .5f, .25f));
        Debug.DrawLine(topRight, bottomRight, clampingBoundary.rightActive ? Color.yellow : Color.yellow * new Color(.5f, .5f, .5f, .25f));
        Debug.DrawLine(bottomRight, bottomLeft, clampingBoundary.bottomActive ? Color.yellow : Color.yellow * new Color(.5f, .5f, .5f, .25f));
        Debug.DrawLine(bottomLeft, topLeft, clampingBoundary.leftActive ? Color.yellow : Color.yellow * new Color(.5f, .5f, .5f, .25f));
    }
}

[Serializable]
public class CameraTransitionBoundary: RegionBoundary
{
    /// <summary>
    /// Each curve defaults to a straight line from (0,0) to (1,1), so it returns any input between
    /// 0 and 1 unchanged.
    /// </summary>
    public AnimationCurve leftTransitionCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public AnimationCurve rightTransitionCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public AnimationCurve bottomTransitionCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public AnimationCurve topTransitionCurve = AnimationCurve.Linear(0, 0, 1, 1);
}

[Serializable]
public class CameraClampingBoundary : RegionBoundary
{
    /// <summary>
    /// All four sides start active, so a new clamping boundary is drawn at full brightness on every
    /// side.
    /// </summary>
    public bool leftActive = true;
    public bool rightActive = true;
    public bool bottomActive = true;
    public bool topActive = true;
}
