using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The particle systems of a damage stream (spray, flame) and their start values, saved on Awake
/// so the stream can scale them with its length.
/// </summary>
public class ParticleStream : MonoBehaviour
{
	public struct SavedParticleSettings
	{
		public Vector3 startingPosition;
		public float startingStartSpeed;
	}

	public List<ParticleSystem> particlesToAdjust = new List<ParticleSystem>();

	public List<SavedParticleSettings> savedParticlesToAdjust = new List<SavedParticleSettings>();

	private void Awake()
	{
		savedParticlesToAdjust.Clear();
		foreach (ParticleSystem particles in particlesToAdjust)
		{
			savedParticlesToAdjust.Add(new SavedParticleSettings { startingPosition = particles.transform.localPosition, startingStartSpeed = particles.main.startSpeed.constant });
		}
	}
}
