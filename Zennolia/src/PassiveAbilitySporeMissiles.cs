/*
 * Subscribes to each missile explosion it is given. When the stat table enables sticky spores, it
 * starts a coroutine on the controller that spawns three pooled spores at the explosion point, one
 * per frame. Each spore gets a random yaw, an outward offset of 0–2 units, a scale multiplier of
 * 3.5–5 and a launch force of 1–15 along its facing.
 */
using System.Collections;
using CustomExtensions;
using UnityEngine;

public class PassiveAbilitySporeMissiles : PassiveAbilityBase
{
    public GameObject _missileSporeObject;

    bool _canSpawnSpores;

    int _kSporeSpawnCount = 3;
    float _kSporePosOffsetMin = 0f;
    float _kSporePosOffsetMax = 2f;
    float _kSporeLaunchForceMin = 1f;
    float _kSporeLaunchForceMax = 15f;
    float _kSporeScalarMin = 3.5f;
    float _kSporeScalarMax = 5f;

    public override void ApplyStatTable()
    {
        base.ApplyStatTable();
        _canSpawnSpores = _controller._entity.statTable.GetBool(EntityStatKeys.SecondaryMakesStickySpores);
    }

    public override void AddMissileOnExplodeCallback(MissileProperties missileScript)
    {
        // The handler is only ever added, and the spore flag is read when the missile explodes.
        missileScript.OnMissileExplode += OnMissileExplode;
    }

    void OnMissileExplode(MissileProperties missileScript)
    {
        if (_canSpawnSpores)
        {
            // The coroutine lives on the controller, so its lifetime follows the controller's
            // object rather than this component.
            _controller.StartCoroutine(CreateSporesOverTime(missileScript));
        }
    }

    IEnumerator CreateSporesOverTime(MissileProperties missileScript)
    {
        // The position is captured before any yield, so later frames still spawn at the explosion
        // point.
        Vector3 spawnPointCenter = missileScript.transform.position;
        for (int i = 0; i < _kSporeSpawnCount; i++)
        {
            GameObject newSpore = ObjectPoolExtensions.InstantiatePooled(_controller.gameObject, _missileSporeObject, spawnPointCenter, Quaternion.identity);
            newSpore.transform.Rotate(new Vector3(0f, Random.Range(0f, 360f), 0f));
            newSpore.transform.position += newSpore.transform.forward * Random.Range(_kSporePosOffsetMin, _kSporePosOffsetMax);
            newSpore.transform.localScale *= Random.Range(_kSporeScalarMin, _kSporeScalarMax);

            Vector3 launchVector = newSpore.transform.forward * Random.Range(_kSporeLaunchForceMin, _kSporeLaunchForceMax);
            newSpore.GetComponent<LaunchedObjectScript>().Launch(launchVector, 0f, _controller._entity, gameObject);

            // With a count of three, the spawns finish on the third frame after the explosion.
            yield return null;
        }
    }
}
