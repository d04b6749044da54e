/*
 * Editor button handler. It stops this object's particle system and sets every particle system
 * here and in children to a constant emission rate equal to the local Z scale, then plays it
 * again.
 */
using UnityEngine;

public class TestScaleEmission : MonoBehaviour
{

    [InspectorButton("ScaleEmission", ButtonWidth = 150)]
    public bool UpdateEmissionRate;

	public void ScaleEmission()
    {
        GetComponent<ParticleSystem>().Stop();

        ParticleSystem[] child = GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < child.Length; ++i)
        {
            ParticleSystem.EmissionModule em = child[i].emission;
            // For example, a local scale z of 20 gives 20 particles per second.
            em.rateOverTime = new ParticleSystem.MinMaxCurve(transform.localScale.z);
        }

        GetComponent<ParticleSystem>().Play();
    }
}
