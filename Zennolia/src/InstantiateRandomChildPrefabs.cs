/*
 * In Awake, instantiates _numChildrenToInstantiate distinct prefabs picked at random from
 * _childPrefabsList. Each goes under this transform with the entry's local position and rotation,
 * and with either the entry's scale or the prefab's own scale.
 */
using System.Collections.Generic;
using UnityEngine;

public class InstantiateRandomChildPrefabs : MonoBehaviour
{
    public ChildToInstantiate[] _childPrefabsList;
    public int _numChildrenToInstantiate = 1;

    void Awake()
    {
        List<int> randomNumberList = new List<int>();

        // Create a list of integers that correlate to the prefabs to instantiate, shuffle them, then pick from the 0-index
        for (int counter = 0; counter < _childPrefabsList.Length; ++counter)
        {
            randomNumberList.Add(counter);
        }

        randomNumberList.Shuffle();

        // Taking the first entries of the shuffled index list picks without repeats. For example,
        // four prefabs shuffled to 2, 0, 3, 1 with a count of 2 give prefabs 2 and 0. The count
        // must not exceed the list length.
        for (int counter = 0; counter < _numChildrenToInstantiate; ++counter)
        {
            GameObject childPrefab = GameObject.Instantiate(_childPrefabsList[randomNumberList[counter]]._childPrefab, new Vector3(), transform.rotation) as GameObject;
            childPrefab.transform.parent = transform;
            childPrefab.transform.localPosition = _childPrefabsList[randomNumberList[counter]]._localPosition;
            childPrefab.transform.localRotation = Quaternion.Euler(_childPrefabsList[randomNumberList[counter]]._localRotation);
            childPrefab.transform.localScale = _childPrefabsList[randomNumberList[counter]]._modifyLocalScale ? _childPrefabsList[randomNumberList[counter]]._localScale : _childPrefabsList[randomNumberList[counter]]._childPrefab.transform.localScale;
        }
    }

    [System.Serializable]
    public class ChildToInstantiate
    {
        public GameObject _childPrefab;
        public bool _modifyLocalScale;
        public Vector3 _localPosition = Vector3.zero;
        public Vector3 _localRotation = Vector3.zero;
        public Vector3 _localScale = Vector3.one;
    }
}
