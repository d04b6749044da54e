/*
 * Raises OnDestroyNotify with its GameObject when destroyed, except during application shutdown,
 * when the destruction goes unreported.
 */
using UnityEngine;
using System;

public class OnDeathNotify : MonoBehaviour
{
    private bool _quitting;

    public event Action<GameObject> OnDestroyNotify;

    private void OnApplicationQuit()
    {
        _quitting = true;
    }

    void OnDestroy()
    {
        if (_quitting)
            return;

        if (OnDestroyNotify != null)
        {
            OnDestroyNotify(this.gameObject);
        }
    }
}
