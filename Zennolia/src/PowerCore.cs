/*
 * Drives a core's particle and animation effects from PoweredObjectManager events. Each conduit
 * claims the nearest registered powered object within 35 units of its mount point and follows that
 * object's power-level changes. While the level is positive it plays its root particle system and
 * scales the emission of its sub-systems. The core speeds up its particles and animation on each
 * object removal, and stops its effects on a main power cut. OnDestroy undoes the Awake
 * subscriptions unless the application has quit or the manager no longer exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PowerCore : MonoBehaviour
{
	[Serializable]
	public class PowerConduit
	{
		public Transform mountPoint;

		public Transform focusPoint;

		public ParticleSystem conduitRootSystem;

		public List<ParticleSystem> conduitSubSystems;

		public float baseEmissionRate;

		private static readonly float k_emissionRateScalar = 2.5f;

		/// <summary>
		/// Stored squared so it can be compared with sqrMagnitude without a square root; the range
		/// is 35 units.
		/// </summary>
		private static readonly float k_maxDistance = 35f * 35f;

		public IPoweredObject poweredObj { get; private set; }

		public void OnPoweredObjectAdded(IPoweredObject newPoweredObj)
		{
			if (mountPoint)
			{
				float distanceSqr = (newPoweredObj.ObjectPos - mountPoint.position).sqrMagnitude;
				if (distanceSqr <= k_maxDistance)
				{
					// A new object replaces the current one only if it is strictly closer. The old
					// object's level event is unsubscribed first, so a conduit listens to at most
					// one object.
					if (poweredObj == null || distanceSqr < (poweredObj.ObjectPos - mountPoint.position).sqrMagnitude)
					{
						if (poweredObj != null)
						{
							poweredObj.OnPowerLevelChanged -= OnPowerLevelChanged;
						}
						poweredObj = newPoweredObj;
						poweredObj.OnPowerLevelChanged += OnPowerLevelChanged;
					}
				}
			}
		}

		public void OnPoweredObjectRemoved(IPoweredObject removedPoweredObj)
		{
			if (poweredObj == removedPoweredObj)
			{
				if (conduitRootSystem)
				{
					conduitRootSystem.Stop();
				}
				removedPoweredObj.OnPowerLevelChanged -= OnPowerLevelChanged;
				poweredObj = null;
			}
		}

		private void OnPowerLevelChanged(int newLevel)
		{
			if (newLevel > 0)
			{
				if (conduitRootSystem)
				{
					conduitRootSystem.Play();
				}
				foreach (ParticleSystem conduitSubSystem in conduitSubSystems)
				{
					ParticleSystem.EmissionModule emission = conduitSubSystem.emission;
					// Example: a base rate of 4 at level 2 gives 4 * 2 * 2.5 = 20 particles per
					// second.
					emission.rateOverTime = new ParticleSystem.MinMaxCurve(baseEmissionRate * newLevel * k_emissionRateScalar);
				}
			}
			else if (conduitRootSystem)
			{
				conduitRootSystem.Stop();
			}
		}
	}

	public ParticleSystem coreParticles;

	public float powerUpSpeedScalar;

	public List<PowerConduit> conduits = new List<PowerConduit>();

	private void Awake()
	{
		foreach (PowerConduit conduit in conduits)
		{
			PoweredObjectManager.Instance.OnPoweredObjectAdded += conduit.OnPoweredObjectAdded;
			PoweredObjectManager.Instance.OnPoweredObjectRemoved += conduit.OnPoweredObjectRemoved;
		}
		PoweredObjectManager.Instance.OnPoweredObjectsEnabled += OnPoweredObjectsEnabled;
		PoweredObjectManager.Instance.OnPoweredObjectRemoved += OnPoweredObjectRemoved;
		PoweredObjectManager.Instance.OnMainPowerCut += OnMainPowerCut;
	}

	private void OnDestroy()
	{
		if (!ApplicationStatusManager.ApplicationHasQuit && PoweredObjectManager.Exists)
		{
			foreach (PowerConduit conduit in conduits)
			{
				PoweredObjectManager.Instance.OnPoweredObjectAdded -= conduit.OnPoweredObjectAdded;
				PoweredObjectManager.Instance.OnPoweredObjectRemoved -= conduit.OnPoweredObjectRemoved;
			}
			PoweredObjectManager.Instance.OnPoweredObjectsEnabled -= OnPoweredObjectsEnabled;
			PoweredObjectManager.Instance.OnPoweredObjectRemoved -= OnPoweredObjectRemoved;
			PoweredObjectManager.Instance.OnMainPowerCut -= OnMainPowerCut;
		}
	}

	public void OnPoweredObjectsEnabled()
	{
	}

	/// <summary>
	/// Ignores which object was removed. Each removal multiplies the simulation speed of every
	/// particle system on coreParticles and its children, and the speed of the default animation
	/// clip, by powerUpSpeedScalar, so the effect compounds. Example: a scalar of 1.5 after two
	/// removals gives 2.25 times the starting speed.
	/// </summary>
	public void OnPoweredObjectRemoved(IPoweredObject poweredObj)
	{
		foreach (ParticleSystem particleSystem in coreParticles.GetComponentsInChildren<ParticleSystem>())
		{
			ParticleSystem.MainModule main = particleSystem.main;
			main.simulationSpeed *= powerUpSpeedScalar;
		}
		GetComponent<Animation>()[GetComponent<Animation>().clip.GetCachedName()].speed *= powerUpSpeedScalar;
	}

	public void OnMainPowerCut()
	{
		GetComponent<Animation>().Stop();
		coreParticles.Stop();
		// Conduits keep their claimed object and level subscription here, because the manager
		// clears its list without raising OnPoweredObjectRemoved.
		for (int i = 0; i < conduits.Count; i++)
		{
			if (conduits[i].conduitRootSystem != null)
			{
				conduits[i].conduitRootSystem.Stop();
			}
		}
	}
}
