/*
 * Subscribes to each bomb explosion it is given. When the stat table enables sticky spores, it
 * starts a coroutine on the controller that spawns six pooled spores at the explosion point, one
 * per frame. Each spore gets a random yaw, an outward offset of 0–2 units along that yaw, a scale
 * multiplier of 3.5–5 and a launch along its facing with a force of 1–15.
 */
using System.Collections;
using CustomExtensions;
using UnityEngine;

public class PassiveAbilitySporeGrappleBomb : PassiveAbilityBase
{
    public GameObject _bombSporeObject;

    bool _canSpawnSpores;

    int _kSporeSpawnCount = 6;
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

    public override void AddBombOnExplodeCallback(ProjectileEffectExplodeOnDeath explosionProperties)
    {
        // The handler is only ever added, and the spore flag is checked when the explosion fires,
        // not at subscription time.
        explosionProperties.OnExplode += OnBombExplode;
    }

    void OnBombExplode(ProjectileEffectExplodeOnDeath explosionProperties)
    {
        if (_canSpawnSpores)
        {
            // Because the coroutine is started on the controller, it is stopped when the
            // controller's object is disabled or destroyed, not when this component is.
            _controller.StartCoroutine(CreateSporesOverTime(explosionProperties));
        }
    }

    IEnumerator CreateSporesOverTime(ProjectileEffectExplodeOnDeath explosionProperties)
    {
        // The center is captured once before the first yield, so every spore starts from the
        // explosion point even if the bomb moves afterwards.
        Vector3 spawnPointCenter = explosionProperties.transform.position;
        for (int i = 0; i < _kSporeSpawnCount; i++)
        {
            GameObject newSpore = ObjectPoolExtensions.InstantiatePooled(_controller.gameObject, _bombSporeObject, spawnPointCenter, Quaternion.identity);
            newSpore.transform.Rotate(new Vector3(0f, Random.Range(0f, 360f), 0f));
            newSpore.transform.position += newSpore.transform.forward * Random.Range(_kSporePosOffsetMin, _kSporePosOffsetMax);
            newSpore.transform.localScale *= Random.Range(_kSporeScalarMin, _kSporeScalarMax);

            Vector3 launchVector = newSpore.transform.forward * Random.Range(_kSporeLaunchForceMin, _kSporeLaunchForceMax);
            newSpore.GetComponent<LaunchedObjectScript>().Launch(launchVector, 0f, _controller._entity, gameObject);
            // Yielding null spreads the six spawns over six consecutive frames.
            yield return null;
        }
    }
}
