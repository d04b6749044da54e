/*
 * Asks the active A* pathfinding instance to update its graphs inside _pathBounds when this object
 * is created, enabled, disabled or destroyed, so paths follow runtime scenery changes. Each
 * trigger has its own flag. Enable and disable are ignored on static objects, and destruction is
 * ignored during application quit. GenerateBoundsFromChildren can fit _pathBounds to child
 * colliders, and the gizmo shows that volume in the editor.
 */
using UnityEngine;

public class EnvironmentChangeAtRuntimeScript : MonoBehaviour
{
    public LayerMask _colliderLayersToEncapsulate;
    public bool _runOnAwake = true;
    public bool _runOnEnable = true;
    public bool _runOnDisable = true;
    public bool _runOnDestroy = true;
    public Bounds _pathBounds;
    public Color _drawColor = new Color(0.1f, 0.63f, 1f, 0.3f);

    private bool _isQuitting;

    private void Awake()
    {
        if (_runOnAwake)
        {
            UpdatePath();
        }
    }

    private void OnApplicationQuit()
    {
        // Unity calls OnApplicationQuit before destroying objects at shutdown, so OnDestroy can
        // tell a quit apart from a normal destroy.
        _isQuitting = true;
    }

    private void OnDestroy()
    {
        if (_runOnDestroy && !_isQuitting)
        {
            UpdatePath();
        }
    }

    private void OnEnable()
    {
        if (_runOnEnable && !this.gameObject.isStatic)
        {
            UpdatePath();
        }
    }

    private void OnDisable()
    {
        if (_runOnDisable && !this.gameObject.isStatic)
        {
            UpdatePath();
        }
    }

    public void UpdatePath()
    {
        AstarPath curPath = AstarPath.active;

        if (curPath != null)
        {
            curPath.UpdateGraphs(_pathBounds);
        }
    }

    public void GenerateBoundsFromChildren()
    {
        Bounds newBounds = new Bounds();
        bool foundBounds = false;
        Collider[] cols = GetComponentsInChildren<Collider>();

        for (int counter = 0; counter < cols.Length; ++counter)
        {
            // Bit test on the layer mask: a collider on layer 8 passes only when bit 8 (value 256)
            // of the mask is set.
            if (((_colliderLayersToEncapsulate >> cols[counter].gameObject.layer) & 1) == 1)
            {
                // The first match seeds the bounds, because encapsulating into the default
                // zero-size bounds at the origin would stretch them to include the origin.
                if (!foundBounds)
                {
                    newBounds = cols[counter].bounds;
                    foundBounds = true;
                }
                else
                {
                    newBounds.Encapsulate(cols[counter].bounds);
                }
            }
        }

        if (foundBounds)
        {
            _pathBounds = newBounds;
        }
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
        Gizmos.color = _drawColor;
        Gizmos.DrawCube(_pathBounds.center, _pathBounds.size);
    }
}
