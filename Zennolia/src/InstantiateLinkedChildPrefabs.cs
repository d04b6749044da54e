/*
 * Creates child objects from a prefab list under targetTransform, or under this transform when
 * none is set. Each child gets a name, the layer named Skybox, a local position and rotation, and
 * an optional scale. This runs from Awake when the component is enabled and instantiateOnAwake is
 * set; InstantiatePrefabs can also be called directly.
 */
using UnityEngine;
using CustomExtensions;

public class InstantiateLinkedChildPrefabs : MonoBehaviour
{
    public Transform targetTransform;
    public ChildToInstantiate[] _childrenToInstantiate;
    public bool instantiateOnAwake = true;

    void Awake()
    {
        // Setup the prefabs based on the ChildToInstantiate array
        if (enabled && instantiateOnAwake)
            InstantiatePrefabs();
    }

    public void InstantiatePrefabs()
    {
        Transform instantiateTransform = targetTransform != null ? targetTransform : transform;

        for (int counter = 0; counter < _childrenToInstantiate.Length; ++counter)
        {
            // Entries with no prefab are skipped, so a partly filled array is allowed.
            if (_childrenToInstantiate[counter]._childPrefab != null)
            {
                GameObject childPrefab = GameObject.Instantiate(_childrenToInstantiate[counter]._childPrefab, new Vector3(), instantiateTransform.rotation) as GameObject;
                childPrefab.SetLayerRecursively(LayerMask.NameToLayer("Skybox"));
                childPrefab.name = _childrenToInstantiate[counter]._childName;
                childPrefab.transform.parent = instantiateTransform;
                // The local pose is set after parenting, so it is relative to
                // instantiateTransform. Rotation is given as Euler angles in degrees, and scale
                // falls back to (1, 1, 1) when its toggle is off.
                childPrefab.transform.localPosition = _childrenToInstantiate[counter]._localPosition;
                childPrefab.transform.localRotation = Quaternion.Euler(_childrenToInstantiate[counter]._localRotation);
                childPrefab.transform.localScale = _childrenToInstantiate[counter]._localScale._active ? _childrenToInstantiate[counter]._localScale._data : Vector3.one;
            }
        }
    }

    public virtual void Start()
    {
    }

    [System.Serializable]
    public class ChildToInstantiate
    {
        public GameObject _childPrefab;
        public string _childName;
        public ToggleableVector3 _localScale;
        public Vector3 _localPosition = Vector3.zero;
        public Vector3 _localRotation = Vector3.zero;
    }
}
