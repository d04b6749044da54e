/*
 * Spawns a pooled copy of a prefab at this position on a timer, optionally only while the spawner
 * is outside the camera view. Start calls the virtual Setup, which schedules Spawn once or
 * repeatedly; subclasses can replace either method, and Invoke reaches Spawn by name. Each spawn
 * is parented, rescaled and optionally given an initial velocity.
 */
using UnityEngine;
using CustomExtensions;

public class PrefabSpawnOverTime : MonoBehaviour
{
    public GameObject _prefabToSpawn;
    public float _adjustedScale = 0f;
    public float _timeBetweenSpawns = 5f;
    public float _firstSpawnDelay = 0f;
    public bool _onlySpawnIfOffscreen = false;
    public float _offscreenPercentBuffer = 0.2f;
    public Transform _parentObj = null;
    public ToggleableVector3 _addObjectForce;

    protected float _timeBetweenSpawnOnscreenCheck = 1f;
    protected Camera _mainCamReference;

    // Use this for initialization
    void Start()
    {
        Setup();
    }

    protected virtual void Setup()
    {
        // A positive interval repeats spawning; zero or less spawns once after the first delay.
        if (_timeBetweenSpawns > 0f)
            InvokeRepeating("Spawn", _firstSpawnDelay, _timeBetweenSpawns);
        else
            Invoke("Spawn", _firstSpawnDelay);
    }

    protected virtual GameObject Spawn()
    {
        // Only spawn if we don't need to, or if we're currently offscreen
        if (!_onlySpawnIfOffscreen || !IsOnscreen())
        {
            GameObject newSpawn = this.gameObject.InstantiatePooled(_prefabToSpawn, this.transform.position, Quaternion.identity);
            newSpawn.transform.parent = _parentObj;
            // Multiplies the spawned object's current scale; for example, 2 turns (1, 1, 1) into
            // (2, 2, 2).
            newSpawn.transform.localScale *= _adjustedScale;

            if (_addObjectForce._active && newSpawn.GetComponent<Rigidbody>())
                newSpawn.GetComponent<Rigidbody>().AddForce(_addObjectForce._data, ForceMode.VelocityChange);

            return newSpawn;
        }
        // Otherwise check again after another specified amount of time
        else
        {
            // While the spawner is onscreen, the spawn is retried after
            // _timeBetweenSpawnOnscreenCheck seconds and this call returns null.
            Invoke("Spawn", _timeBetweenSpawnOnscreenCheck);
        }

        return null;
    }

    protected bool IsOnscreen()
    {
        // Cache the camera
        if (_mainCamReference == null)
            _mainCamReference = MainCameraManager.Instance.mainCamera;

        // Convert World Space to Viewport Point
        Vector3 pos = _mainCamReference.WorldToViewportPoint(this.transform.position);

        // Viewport coordinates run from 0 to 1 across the screen. With a buffer of 0.2, a point
        // counts as onscreen while both x and y stay between -0.2 and 1.2.
        if (pos.x < (0f - _offscreenPercentBuffer) || pos.x > (1f + _offscreenPercentBuffer) || pos.y < (0f - _offscreenPercentBuffer) || pos.y > (1f + _offscreenPercentBuffer))
            return false;
        else
            return true;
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
        Gizmos.color = Color.cyan;
        Gizmos.DrawCube(transform.position, new Vector3(3, 3, 3));
    }
}
