/*
 * Runs a boss death sequence through a timed coroutine in place of the default death handling.
 * HandleUnitDeath starts SuperDeath only once. SuperDeath plays explosions at marker points in
 * random order, then moves breakable colliders into the broken-pieces container before calling the
 * base death handling. Post-death damage and collisions are ignored.
 */
using CustomExtensions;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class PirateKingDeath : EnemyDeathScript
{
    public GameObject[] explosions;

    /// <summary>
    /// Keeps the sequence from restarting; base.HandleUnitDeath is reached only at the end of the
    /// coroutine.
    /// </summary>
    private bool _superDeathStarted = false;

    public override void HandleUnitDeath()
    {
        if (!_superDeathStarted)
        {
            _deathAnimationActive = true;
            _superDeathStarted = true;
            _maxDebrisLife = 15f;

            StartCoroutine(SuperDeath());
        }
    }

    // Do nothing.
    public override void DealPostDeathDamage(float damage)
    {
    }

    // Do nothing.
    public override void OnCollision(Collision collisionInfo)
    {
    }

    #region Die Animation Trigger

    /// <summary>
    /// Uses the reference transforms of the first TransformPositionMarker socket only. Explosion
    /// prefabs go from the last array entry toward the first as points run out. With 4 prefabs and
    /// 8 points, the first pick leaves 7, giving floor(4×7/8×0.99)=3; the last pick leaves 0,
    /// giving 0. The 0.99 keeps the index below the array length.
    /// </summary>
    private System.Collections.IEnumerator SuperDeath()
    {
        Singleton<MusicManager>.Instance.SendProgramChange(MusicManager.MusicTrigger.BossFightComplete, false);
        Socket explosionPoints = null;
        List<Transform> pointsList = new List<Transform>();
        // Simplest way to get the first transform marker.
        foreach (Socket socket in _damageModule.entity.body.GetSockets(Socket.InputType.TransformPositionMarker))
        {
            explosionPoints = socket;

            foreach (Transform reference in explosionPoints.referenceTransforms)
                pointsList.Add(reference);

            break;
        }
        int maxCount = pointsList.Count;
        // Each wait is drawn between 0.15 seconds and five seconds divided by the point count.
        // With zero points the loop never runs.
        float maxExplosionInterval = 5f / pointsList.Count;

        // Random explosions over the core.
        while (pointsList.Count > 0)
        {
            int randomPoint = Random.Range(0, pointsList.Count);
            Transform randomTransform = pointsList[randomPoint];
            pointsList.RemoveAt(randomPoint);

            int explosionIndex = Mathf.FloorToInt(explosions.Length * ((float)pointsList.Count / (float)maxCount) * 0.99f);
            gameObject.InstantiatePooled(explosions[explosionIndex], randomTransform.position, Quaternion.identity);

            float waitInterval = Random.Range(0.15f, maxExplosionInterval);
            yield return new WaitForSeconds(waitInterval);
        }

        // Detonate bombs embedded in boss.
        // Subexplosions for each breakoff prefab, when "animation ends" and object breaksoff pieces at the end
        List<Socket> damageColliders = _damageModule.entity.body.GetSockets(Socket.InputType.DamageCollider);
        var destructibleList = ReusableContainer<List<DestructibleDamageCollider>, DestructibleDamageCollider>.NewObject();
        for (int curDamageColliderIndex = 0; curDamageColliderIndex < damageColliders.Count; ++curDamageColliderIndex)
        {
            DamageCollider currCollider = damageColliders[curDamageColliderIndex].GetComponent<DamageCollider>();

            DestructibleDamageCollider destructibleCollider = currCollider as DestructibleDamageCollider;

            // Non-destructible colliders get a sub-explosion effect and are removed. Invincible
            // destructibles are removed without an effect. All other destructibles are kept.
            if (destructibleCollider == null || destructibleCollider.invincible)
            {
                if (destructibleCollider == null)
                    gameObject.InstantiatePooled(_subExplosionEffect, currCollider.transform.position, Quaternion.identity);

                Destroy(currCollider);
            }
            else
                destructibleList.Add(destructibleCollider);
        }

        // Each kept piece kills its child entities and unregisters, then is reparented under
        // _brokenPieces.
        for (int destructibleIndex = 0; destructibleIndex < destructibleList.Count; ++destructibleIndex)
        {
            destructibleList.container[destructibleIndex].PrepareForEnemyShipDeath();
            destructibleList.container[destructibleIndex].transform.parent = _brokenPieces.transform;
        }

        destructibleList.Recycle();

        // Finally, blow up some stuff and finish death.
        base.HandleUnitDeath();
    }
    #endregion
}
