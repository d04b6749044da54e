/*
 * Deactivates its GameObject in Awake and again on each later scene load, each behind its own
 * flag; the sceneLoaded subscription lasts until OnDestroy, so it keeps firing while the object is
 * inactive.
 */
using UnityEngine;

public class DisableOnStartScript : MonoBehaviour
{
    public bool _disableOnLevelLoad = true;
    public bool _disableOnAwake = true;

    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
    {
        if (_disableOnLevelLoad)
            this.gameObject.SetActive(false);
    }

    private void Awake()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;

        if (_disableOnAwake)
            this.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
