/*
 * In play mode, activates a list of GameObjects spread over several frames after an initial delay.
 * Each object is either activated directly or passed to AsteroidManager.BuildAsteroidRegion, and
 * the pathfinding graph can optionally be rescanned at the end. In edit mode, Update treats the
 * bool fields as inspector actions. It handles at most one action per update, and when no action
 * is set it removes destroyed entries from the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class DistributedObjectEnable : MonoBehaviour
{
    public enum DistributedEnableMode
    {
        TotalFrames,
        ObjectsPerFrame
    }

    public float initialDelay;

    public List<GameObject> objects = new List<GameObject>();
    public DistributedEnableMode enableMode = DistributedEnableMode.ObjectsPerFrame;
    /// <summary>
    /// In ObjectsPerFrame mode this is the number of objects per frame, truncated to an int. In
    /// TotalFrames mode it is the number of frames to spread the list over.
    /// </summary>
    public float interval = 1f;
    public bool enableObjects;
    public bool disableObjects;
    public bool removeDisabledObjects;
    public bool rescanPathGridOnFinish;
    public bool enableAsteroidRegions = true;
    public bool debugStatements;

    private void Awake()
    {
        // The coroutine starts only in play mode, and only if the component is enabled at Awake.
        if (!Application.isPlaying || !enabled)
        {
            return;
        }
        StartCoroutine(DistributedEnable());
    }

    private void Update()
    {
        if (Application.isPlaying)
        {
            return;
        }

        if (enableObjects)
        {
            // Each flag acts as a one-shot button and is cleared before acting. If several are
            // set, enable wins and the others wait for later updates.
            enableObjects = false;
            foreach (GameObject objectIt in objects)
            {
                objectIt.SetActive(true);
            }
        }
        else if (disableObjects)
        {
            disableObjects = false;
            foreach (GameObject objectIt in objects)
            {
                objectIt.SetActive(false);
            }
        }
        else if (removeDisabledObjects)
        {
            removeDisabledObjects = false;
            var disabledObjects = new HashSet<GameObject>();
            foreach (GameObject objectIt in objects)
            {
                if (!objectIt.activeSelf)
                {
                    disabledObjects.Add(objectIt);
                }
            }

            if (disabledObjects.Count > 0)
            {
                // Rebuilds the list from a copy, keeping the remaining entries in their original
                // order.
                var oldObjects = new List<GameObject>(objects);
                objects.Clear();
                foreach (var objectIt in oldObjects)
                {
                    if (!disabledObjects.Contains(objectIt))
                    {
                        objects.Add(objectIt);
                    }
                }
            }
        }
        else
        {
            // Runs when no action flag is set. Unity's overloaded == reports destroyed objects as
            // null, so entries for deleted objects are dropped here.
            var nullObjects = new HashSet<GameObject>();
            foreach (GameObject objectIt in objects)
            {
                if (objectIt == null)
                {
                    nullObjects.Add(objectIt);
                }
            }

            if (nullObjects.Count > 0)
            {
                var oldObjects = new List<GameObject>(objects);
                objects.Clear();
                foreach (var objectIt in oldObjects)
                {
                    if (!nullObjects.Contains(objectIt))
                    {
                        objects.Add(objectIt);
                    }
                }
            }
        }
    }

    private IEnumerator DistributedEnable()
    {
        // Example: TotalFrames with 100 objects and interval 4 gives 25 per frame, so 4 frames.
        // With 10 objects and interval 30 the result is 0, which is clamped to 1. The list count
        // is read before the initial delay.
        var objectsPerFrame = Mathf.Max(1,
            (enableMode == DistributedEnableMode.ObjectsPerFrame) ? (int) interval : (int) (objects.Count / interval));

        yield return new WaitForSeconds(initialDelay);

        int currentObj = 0;
        while (currentObj < objects.Count)
        {
            for (int i = 0; i < objectsPerFrame; i++)
            {
                // Stops partway through a batch when the list runs out before objectsPerFrame is
                // reached.
                if (currentObj == objects.Count)
                {
                    break;
                }

                if (enableAsteroidRegions)
                {
                    // When enableAsteroidRegions is set, the object is passed to
                    // BuildAsteroidRegion instead of being activated here.
                    AsteroidManager.BuildAsteroidRegion(objects[currentObj]);
                }
                else
                {
                    objects[currentObj].SetActive(true);
                }

                currentObj++;
            }

            // Waits one frame between batches.
            yield return null;
        }

        if (rescanPathGridOnFinish)
        {
            // The rescan runs once, one frame after the last batch is activated.
            AstarPath.active.Scan();
        }
    }
}
