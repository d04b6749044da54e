/*
 * On each pool enable, schedules a detach after timeToDetach seconds and a pooled destroy after
 * lifetime seconds. Detach moves the object under a new GameObject that copies its parent's scale,
 * position and rotation, so it stays where it was while no longer following that parent.
 */
using UnityEngine;
using CustomExtensions;

public class ShieldBreakSpriteEffect : MonoBehaviour
{
    public float timeToDetach;
    public float lifetime;
    protected Transform _detachedParent;

    void OnPoolEnable()
    {
        Invoke("Detach", timeToDetach);
        Invoke("DestroyObject", lifetime);
    }

    void Detach()
    {
        _detachedParent = new GameObject("ShieldBreak").transform;
        _detachedParent.localScale = transform.parent.localScale;
        _detachedParent.position = transform.parent.position;
        _detachedParent.rotation = transform.parent.rotation;
        transform.parent = _detachedParent;
    }

    void DestroyObject()
    {
        gameObject.DestroyPooled(gameObject);
        if (_detachedParent != null)
        {
            // Also destroys the holder that Detach created, if there is one.
            Destroy(_detachedParent.gameObject);
        }
    }
}
