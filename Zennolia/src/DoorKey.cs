/*
 * Unlocks a DoorLock according to the key's type: a Destroy key unlocks when its object is
 * destroyed, and a Return key unlocks when something enters its trigger and then destroys itself.
 */
using UnityEngine;

public class DoorKey : MonoBehaviour
{
    public DoorLock matchingLock;
    public KeyType keyType;

    public enum KeyType
    {
        Destroy,
        Toggle,
        Return,
    }

    private void OnDestroy()
    {
        if (keyType != KeyType.Destroy) { return; }

        UnlockDoor();
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (keyType != KeyType.Return) { return; }

        UnlockDoor();
        Destroy(gameObject);
    }

    protected void UnlockDoor()
    {
        // A key without a lock does nothing.
        if (matchingLock == null) { return; }

        matchingLock.Unlock();
    }

    protected void ToggleDoor()
    {
        if (matchingLock == null) { return; }

        if (matchingLock.isLocked)
        {
            matchingLock.Unlock();
        }
        else
        {
            matchingLock.Lock();
        }
    }
}
