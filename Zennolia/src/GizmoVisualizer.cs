/*
 * Draws a unit cube or sphere gizmo, solid or wireframe, in this object's local space, then
 * restores the previous Gizmos color and matrix so other gizmo code is unaffected.
 */
using UnityEngine;

public class GizmoVisualizer : MonoBehaviour
{
    public Shape _drawShape;
    public Color _drawColor = new Color(.1f, .5f, .1f, 0.5f);

    public enum Shape
    {
        Cube,
        Sphere,
        WireCube,
        WireSphere
    }

    private void OnDrawGizmos()
    {
        GizmoDraw();
    }

    private void OnDrawGizmosSelected()
    {
        GizmoDraw();
    }

    private void GizmoDraw()
    {
        var tempColor = Gizmos.color;
        var tempMatrix = Gizmos.matrix;

        Gizmos.color = _drawColor;
        Gizmos.matrix = transform.localToWorldMatrix;

        switch (_drawShape)
        {
            case Shape.Cube:
                // The cube has size 1 and spans -0.5 to 0.5 per axis, while the sphere has radius
                // 1, so the sphere is twice as wide.
                Gizmos.DrawCube(Vector3.zero, Vector3.one);
                break;
            case Shape.Sphere:
                Gizmos.DrawSphere(Vector3.zero, 1f);
                break;
            case Shape.WireCube:
                Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
                break;
            case Shape.WireSphere:
                Gizmos.DrawWireSphere(Vector3.zero, 1f);
                break;
            default:
                break;
        }

        Gizmos.matrix = tempMatrix;
        Gizmos.color = tempColor;
    }
}
