/*
 * Stores the geometry of this GameObject's MeshFilter mesh in a serialized SavedMeshData, so the
 * geometry is saved with the component. It rebuilds a Mesh from that data on Awake and OnEnable,
 * and because of ExecuteInEditMode this also happens in the editor. SaveMesh and ApplySavedMesh
 * are bound to inspector buttons. The Mesh that ApplySavedMesh creates belongs to this component,
 * and OnDestroy destroys it.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class CustomMeshSaver : MonoBehaviour
{
    [InspectorButton("SaveMesh")] public bool saveMesh;

    [InspectorButton("ApplySavedMesh")] public bool applySavedMesh;

    /// <summary>
    /// Serialized but hidden, so the geometry survives scene and prefab saves. It stays null until
    /// SaveMesh runs on an object that has a MeshFilter.
    /// </summary>
    [SerializeField] [HideInInspector] private SavedMeshData _savedMesh;

    /// <summary>
    /// Not serialized, so it is null again after a reload, and ApplySavedMesh builds a new Mesh the
    /// next time it runs.
    /// </summary>
    private Mesh _savedSharedMesh;
    private MeshFilter _meshFilter;

    public void SaveMesh()
    {
        // SaveMesh does nothing at all if the object has no MeshFilter.
        if (!_meshFilter)
        {
            _meshFilter = GetComponent<MeshFilter>();
        }

        if (_meshFilter)
        {
            if (_savedMesh == null)
            {
                _savedMesh = new SavedMeshData();
            }

            // Unity's Mesh array getters return copies, so later edits to the source mesh do not
            // change the saved arrays.
            Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
            _savedMesh.vertices = mesh.vertices;
            _savedMesh.normals = mesh.normals;
            _savedMesh.uv = mesh.uv;
            _savedMesh.uv1 = mesh.uv2;
            _savedMesh.uv2 = mesh.uv2;
            _savedMesh.triangles = mesh.triangles;
            _savedMesh.tangents = mesh.tangents;
            _savedMesh.bounds = mesh.bounds;
            _savedMesh.colors = mesh.colors;
            _savedMesh.colors32 = mesh.colors32;
        }
    }

    /// <summary>
    /// Returns early when nothing was ever saved. Otherwise it adds a MeshFilter if missing and creates
    /// a Mesh of its own unless the filter already holds the one it created.
    /// </summary>
    public void ApplySavedMesh()
    {
        if (_savedMesh == null)
        {
            return;
        }

        if (!_meshFilter)
        {
            _meshFilter = gameObject.EnsureComponent<MeshFilter>();
        }

        // Reuses the Mesh from an earlier call while the filter still holds it. Without this
        // check, every Awake and OnEnable would allocate another Mesh. A new one is made only when
        // none exists or the filter now holds a different mesh.
        if (!_savedSharedMesh || _meshFilter.sharedMesh != _savedSharedMesh)
        {
            _savedSharedMesh = new Mesh();
            _meshFilter.sharedMesh = _savedSharedMesh;
        }

        // Vertices are written first because Unity checks triangle indices, and the per-vertex
        // channels, against the current vertex count.
        _savedSharedMesh.vertices = _savedMesh.vertices;
        _savedSharedMesh.normals = _savedMesh.normals;
        _savedSharedMesh.uv = _savedMesh.uv;
        _savedSharedMesh.uv2 = _savedMesh.uv1;
        _savedSharedMesh.uv2 = _savedMesh.uv2;
        _savedSharedMesh.triangles = _savedMesh.triangles;
        _savedSharedMesh.tangents = _savedMesh.tangents;
        // Assigning triangles makes Unity recalculate bounds, so the saved bounds are written
        // afterwards to restore them exactly.
        _savedSharedMesh.bounds = _savedMesh.bounds;
        _savedSharedMesh.colors = _savedMesh.colors;
        _savedSharedMesh.colors32 = _savedMesh.colors32;
    }

    public void Awake()
    {
        // ApplySavedMesh also runs here. Repeated calls through Awake and OnEnable rewrite the
        // same Mesh instead of creating new ones.
        ApplySavedMesh();
    }

    public void OnEnable()
    {
        ApplySavedMesh();
    }

    /// <summary>
    /// Destroys the mesh that ApplySavedMesh created and last wrote into.
    /// </summary>
    public void OnDestroy()
    {
        if (!_savedSharedMesh)
        {
            return;
        }

        // Destroy is not allowed outside play mode, so edit-mode teardown uses DestroyImmediate.
        if (!Application.isPlaying)
        {
            DestroyImmediate(_savedSharedMesh);
            return;
        }

        // Once ApplicationStatusManager reports that the application has quit, the deferred
        // Destroy is skipped.
        if (!ApplicationStatusManager.ApplicationHasQuit)
        {
            Destroy(_savedSharedMesh);
        }
    }

    /// <summary>
    /// Plain serializable copy of the Mesh channels, stored as arrays that Unity's serializer can
    /// save.
    /// </summary>
    [Serializable]
    public class SavedMeshData
    {
        public Bounds bounds;
        public Color[] colors;
        public Color32[] colors32;
        public Vector3[] normals;
        public Vector4[] tangents;
        public int[] triangles;
        public Vector2[] uv;
        public Vector2[] uv1;
        public Vector2[] uv2;
        public Vector3[] vertices;
    }
}
