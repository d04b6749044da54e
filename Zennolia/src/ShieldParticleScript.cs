/*
 * Applies one rotation to a tree of particle systems: the start rotation and every live particle
 * get it, then each direct child system repeats the step.
 */
using UnityEngine;

public class ShieldParticleScript : MonoBehaviour 
{
	
	private void SetRotationRecursive(ParticleSystem parent, float rotation) 
	{
        var main = parent.main;
        // Degrees plus 45, converted to radians: 45 gives 90 degrees, about 1.571.
        main.startRotation = (rotation + 45.0f) * Mathf.Deg2Rad;

		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[parent.particleCount];
		int numParticles = parent.GetParticles(particles);
		for (int i = 0; i < numParticles; i++) 
			particles[i].rotation = (rotation + 45.0f) * Mathf.Deg2Rad;
		parent.SetParticles(particles, numParticles);

		foreach (Transform child in parent.gameObject.transform) 
		{
			ParticleSystem newParent = child.GetComponent<ParticleSystem>();
			if (newParent != null)
				SetRotationRecursive(newParent, rotation);
		}
	}
}
