/*
 * Turns a projectile's collider off after a set time and stops its effect particles. Time is
 * counted in managed fixed updates that run only while the component is enabled. Every pool
 * checkout re-enables the collider and restarts the count.
 */
using UnityEngine;
using System.Collections.Generic;
using CustomExtensions;

public class ProjectileEffectDisableColliderAfterTime : ProjectileEffect, MonoBehaviourUpdateManager.IFixedUpdateReceiver
{
    public float colliderLifetime;

    private float _lifetime;
    private bool _colliderActive;

    private Collider _collider;

    public void Awake()
    {
        // Only the first collider found in the hierarchy is toggled.
        _collider = GetComponentInChildren<Collider>();
    }

    public override void OnPoolEnable(ProjectileScript parent)
    {
        base.OnPoolEnable(parent);

        if(_collider)
        {
            _collider.enabled = true;
        }
        _colliderActive = true;
        _lifetime = 0f;
    }

    public void FixedUpdateManaged()
    {
        _lifetime += Time.fixedDeltaTime;

        // The flag makes this happen once per pool cycle, on the first step whose accumulated time
        // exceeds colliderLifetime.
        if (_colliderActive &&
            _lifetime > colliderLifetime)
        {
            if (_collider)
            {
                _collider.enabled = false;
            }
            _colliderActive = false;
            DisableParticleSystems();
        }
    }

    private void DisableParticleSystems()
    {
        ReusableContainer<List<ParticleSystem>, ParticleSystem> particleSystems = ReusableContainer<List<ParticleSystem>, ParticleSystem>.NewObject();

        for (int i = 0; i < _parentProjectile._instantiatedEffectParticles.Count; ++i)
        {
            _parentProjectile._instantiatedEffectParticles[i].GetComponentsInChildren<ParticleSystem>(particleSystems.container);

            for (int j = 0; j < particleSystems.Count; ++j)
            {
                particleSystems.container[j].Stop();
            }

            // The shared container is cleared between particle objects so that systems already
            // stopped aren't collected again, and it is recycled at the end.
            particleSystems.Clear();
        }

        particleSystems.Recycle();
    }

    public void OnEnable()
    {
        MonoBehaviourUpdateManager.AddMonoUpdateReceiver(this);
    }

    public void OnDisable()
    {
        MonoBehaviourUpdateManager.RemoveMonoUpdateReceiver(this);
    }

    public MonoBehaviour receiver
    {
        get { return this; }
    }
}
