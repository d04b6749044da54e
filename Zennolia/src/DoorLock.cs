/*
 * Switches a door between two states by toggling sets of colliders, objects and animations. Lock
 * enables the onLocked colliders, activates its objects and plays its animations. Unlock disables
 * the onUnlocked colliders and deactivates its objects, and is skipped once the lock is destroyed.
 * Each call returns early when the door is already in that state.
 */
using System;
using UnityEngine;

public class DoorLock : MonoBehaviour
{
    [Serializable]
    public class ToggledItemsCollection
    {
        public Collider[] colliders;
        public GameObject[] gameObjects;
        public Animation[] animations;
    }

    public ToggledItemsCollection onUnlocked;
    public ToggledItemsCollection onLocked;

    public bool beginLocked = true;

    protected bool _isLocked;
    protected bool _isDestroyed = false;

    public bool isLocked { get { return _isLocked; } }

    void Awake()
    {
        // Starting with the opposite value keeps the early return in Lock or Unlock from skipping
        // the initial setup.
        _isLocked = !beginLocked;

        if (beginLocked)
        {
            Lock();
        }
        else
        {
            Unlock();
        }
    }

    private void OnDestroy()
    {
        // Lets Unlock skip work during teardown, for example when a Destroy key's OnDestroy runs
        // after the lock's.
        _isDestroyed = true;
    }

    public void Lock()
    {
        if (_isLocked) { return; }

        foreach (Collider collider in onLocked.colliders)
        {
            collider.enabled = true;
        }
        foreach (GameObject go in onLocked.gameObjects)
        {
            go.SetActive(true);
        }
        foreach (Animation anim in onLocked.animations)
        {
            anim.Play();
        }

        _isLocked = true;
    }

    public void Unlock()
    {
        if (!_isLocked || _isDestroyed) { return; }

        foreach (Collider collider in onUnlocked.colliders)
        {
            collider.enabled = false;
        }
        foreach (GameObject go in onUnlocked.gameObjects)
        {
            go.SetActive(false);
        }
        foreach (Animation anim in onUnlocked.animations)
        {
            anim.Play();
        }

        _isLocked = false;
    }
}
