/*
 * Answers the KillShieldPopEffects message by stopping the first particle system found on itself
 * or its children, then returning itself to the pool.
 */
using UnityEngine;
using CustomExtensions;

public class ShieldPopEffectScript : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }

    public void KillShieldPopEffects()
    {
        ParticleSystem parentPS = GetComponentInChildren<ParticleSystem>();
        if (parentPS)
            parentPS.Stop();

        gameObject.DestroyPooled(gameObject);
    }
}
