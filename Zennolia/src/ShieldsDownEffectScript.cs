/*
 * Stops this object's ParticleSystem when one is attached, then releases the object through
 * DestroyPooled.
 */
using UnityEngine;
using CustomExtensions;

public class ShieldsDownEffectScript : MonoBehaviour {

    private void KillShieldsDownEffects() {
		ParticleSystem _curParticle = GetComponent<ParticleSystem>();

		if (_curParticle != null) {
			_curParticle.Stop ();
		}

        gameObject.DestroyPooled(gameObject);
    }
}
