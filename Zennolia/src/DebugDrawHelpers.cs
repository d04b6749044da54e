/*
 * Static helpers that draw debug shapes made of straight segments: lines, flat boxes, boxes on
 * arbitrary axes, circles and bounds. Every shape sends each segment through DrawLine. DrawLine
 * either uses Gizmos, which only shows inside a gizmo drawing callback, or Debug.DrawLine with a
 * duration and depth testing. Box and bounds shapes build four corners in order and join corner i
 * to corner i+1, wrapping the last back to the first so the outline closes.
 */
using UnityEngine;

public static class DebugDrawHelpers
{
    /// <summary>
    /// With gizmos set, duration is ignored because Gizmos lines last only for the current gizmo
    /// pass. Otherwise the line stays for duration seconds and is hidden behind scene geometry
    /// (depthTest true).
    /// </summary>
    public static void DrawLine(Vector3 startPoint, Vector3 endPoint, Color color, float duration = 0f,
        bool gizmos = false)
    {
        if (gizmos)
        {
            GizmosDrawLine(startPoint, endPoint, color);
        }
        else
        {
            Debug.DrawLine(startPoint, endPoint, color, duration, true);
        }
    }

    /// <summary>
    /// Draws a flat rectangle in the XZ plane at centerPoint's height. scale holds half-extents, so
    /// scale (2, 1) gives a box 4 wide in X and 2 deep in Z.
    /// </summary>
    public static void DebugDrawBox(Vector3 centerPoint, Vector2 scale, Color debugColor, float duration = 0f,
        bool gizmos = false)
    {
        var corners = new[]
        {
            new Vector3(-scale.x, 0f, scale.y) + centerPoint, new Vector3(scale.x, 0f, scale.y) + centerPoint,
            new Vector3(scale.x, 0f, -scale.y) + centerPoint, new Vector3(-scale.x, 0f, -scale.y) + centerPoint
        };

        for (int i = 0; i < 4; i++)
        {
            int next = i + 1;
            // Sends the fourth edge back to corner 0, so exactly four edges close the rectangle.
            if (i == 3)
            {
                next = 0;
            }

            DrawLine(corners[i], corners[next], debugColor, duration, gizmos);
        }
    }

    /// <summary>
    /// Like DebugDrawBox, but in the plane spanned by xAxis and yAxis. The axes are not normalized
    /// here, so their lengths multiply the scale.
    /// </summary>
    public static void DebugDrawBoxAroundAxis(Vector3 centerPoint, Vector3 xAxis, Vector3 yAxis, Vector2 scale,
        Color debugColor, float duration = 0f, bool gizmos = false)
    {
        var corners = new[]
        {
            centerPoint - xAxis * scale.x + yAxis * scale.y, centerPoint + xAxis * scale.x + yAxis * scale.y,
            centerPoint + xAxis * scale.x - yAxis * scale.y, centerPoint - xAxis * scale.x - yAxis * scale.y
        };

        for (int i = 0; i < 4; i++)
        {
            int next = i + 1;
            if (i == 3)
            {
                next = 0;
            }

            DrawLine(corners[i], corners[next], debugColor, duration, gizmos);
        }
    }

    public static void DebugDrawCircle(Vector3 centerPoint, VectorAxis axis, float radius, Color debugColor,
        float duration = 0f, bool gizmos = false)
    {
        // Uses a default step of 3 degrees, which gives 120 segments.
        DebugDrawCircle(centerPoint, axis, radius, 3, debugColor, duration, gizmos);
    }

    public static void DebugDrawCircle(Vector3 centerPoint, VectorAxis axis, float radius, float angleIncrement,
        Color debugColor, float duration = 0f, bool gizmos = false)
    {
        // Every point is computed as a 2D (x, y) offset and placed in 3D by ToVector3(axis). The
        // first point is at angle 0.
        Vector3 firstPoint = centerPoint + new Vector2(radius, 0f).ToVector3(axis);

        Vector3 prevPoint = firstPoint;
        // The segment count is floor(360 / angleIncrement). With 3 that is 120: the loop places
        // points 1 to 119, and the segment after the loop closes the circle. With 7 it is 51, so
        // the last point sits at 350 degrees and the closing segment spans 10 degrees.
        float totalSegments = Mathf.FloorToInt(360f / angleIncrement);
        for (int ii = 1; ii < totalSegments; ++ii)
        {
            float circumferenceProgress = ii * angleIncrement * Mathf.Deg2Rad;

            var x = radius * Mathf.Cos(circumferenceProgress);
            var y = radius * Mathf.Sin(circumferenceProgress);

            var pos = centerPoint + new Vector2(x, y).ToVector3(axis);

            DrawLine(prevPoint, pos, debugColor, duration, gizmos);
            prevPoint = pos;
        }

        DrawLine(prevPoint, firstPoint, debugColor, duration, gizmos);
    }

    /// <summary>
    /// The default colour is default(Color), which is fully transparent black. Bounds are always
    /// drawn with zero duration.
    /// </summary>
    public static void DebugDrawBounds(Bounds targetBounds, Color debugColor = default(Color), bool gizmos = false,
        bool drawVolume = false)
    {
        // Bottom face corners (minimum y), listed in loop order.
        var corners = new[]
        {
            targetBounds.center +
            new Vector3(-targetBounds.extents.x, -targetBounds.extents.y, targetBounds.extents.z),
            targetBounds.center +
            new Vector3(targetBounds.extents.x, -targetBounds.extents.y, targetBounds.extents.z),
            targetBounds.center +
            new Vector3(targetBounds.extents.x, -targetBounds.extents.y, -targetBounds.extents.z),
            targetBounds.center + new Vector3(-targetBounds.extents.x, -targetBounds.extents.y,
                -targetBounds.extents.z)
        };

        for (int i = 0; i < 4; i++)
        {
            int next = i + 1;
            if (i == 3)
            {
                next = 0;
            }

            DrawLine(corners[i], corners[next], debugColor, 0f, gizmos);
        }

        // Without drawVolume only the bottom rectangle is drawn. With it, the top rectangle and
        // four vertical edges are added to complete the box.
        if (drawVolume)
        {
            var topCorners = new[]
            {
                targetBounds.center +
                new Vector3(-targetBounds.extents.x, targetBounds.extents.y, targetBounds.extents.z),
                targetBounds.center +
                new Vector3(targetBounds.extents.x, targetBounds.extents.y, targetBounds.extents.z),
                targetBounds.center +
                new Vector3(targetBounds.extents.x, targetBounds.extents.y, -targetBounds.extents.z),
                targetBounds.center + new Vector3(-targetBounds.extents.x, targetBounds.extents.y,
                    -targetBounds.extents.z)
            };

            for (int i = 0; i < 4; i++)
            {
                int next = i + 1;
                if (i == 3)
                {
                    next = 0;
                }

                DrawLine(topCorners[i], topCorners[next], debugColor, 0f, gizmos);
            }

            // Joins each bottom corner to the top corner above it, which works because both arrays
            // list corners in the same order.
            for (int i = 0; i < 4; i++)
            {
                DrawLine(corners[i], topCorners[i], debugColor, 0f, gizmos);
            }
        }
    }

    public static void DebugDrawBounds(LocalSpaceBounds targetBounds, Color debugColor, bool gizmos = false,
        bool drawVolume = false)
    {
        Bounds bounds = targetBounds.worldBounds;

        // Draws one rectangle through worldCenter, in the plane of localSpaceRoot's right and up
        // vectors, sized by the x and y extents of worldBounds.
        DebugDrawBoxAroundAxis(targetBounds.worldCenter, targetBounds.localSpaceRoot.right,
            targetBounds.localSpaceRoot.up,
            new Vector2(bounds.extents.x, bounds.extents.y), debugColor, 0f, gizmos);
    }

    private static void GizmosDrawLine(Vector3 start, Vector3 end, Color color)
    {
        // Restores the previous Gizmos.color afterwards, so callers' gizmo colour state is left
        // unchanged.
        Color originalColor = Gizmos.color;
        Gizmos.color = color;
        Gizmos.DrawLine(start, end);
        Gizmos.color = originalColor;
    }
}
