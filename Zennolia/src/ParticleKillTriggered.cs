using UnityEngine;

/// <summary>
/// An effect that, when triggered, stops emitting and destroys itself once its particles are gone.
/// </summary>
public class ParticleKillTriggered : MonoBehaviour
{
	public float lingerTime = 1f;

	public void Trigger()
	{
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>()) particles.Stop();
		Destroy(gameObject, lingerTime);
	}
}
