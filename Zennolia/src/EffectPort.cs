/*
 * Drives a visual and audio effect in phases. ActivatePort starts the start and constant
 * particles, sprites and audio together, then runs three coroutines on the CoroutineManager
 * singleton. Each coroutine waits for its start group to finish before it launches the matching
 * delayed group. DeactivatePort lets particle systems fade out, while sprites, audio and the light
 * stop at once; ImmediateDeactivatePort clears everything in the same call. The shared portActive
 * flag is what the coroutines poll to give up or change course, and attached EffectPortSpecial
 * components are told of every enable and disable. Awake builds the particle caches the other
 * methods loop over, so it must run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EffectPort : MonoBehaviour
{
	/// <summary>
	/// Read by EffectPortSpecial components as the effect's origin for positions and directions;
	/// Awake defaults it to this object's own transform.
	/// </summary>
	public Transform referencePoint;
	public bool	lerpable;

	public ParticleSystem[]					startParticles;
	public GameObject[]						startSprites;
	public AudioSourceClipReference[]		startAudio;

	public ParticleSystem[]					constantParticles;
	public GameObject[]						constantSprites;
	public AudioSourceClipReference[]		constantAudio;

	/// <summary>
	/// Started by TrackStartParticles only once every start particle system has stopped playing;
	/// the delay sprites and delayed audio likewise wait on their own start groups.
	/// </summary>
	public ParticleSystem[]					delayParticles;
	public GameObject[]						delaySprites;
	public AudioSourceClipReference[]		delayedAudio;

	public AudioSourceClipReference[]		stopAudio;

	/// <summary>
	/// Begun on activation and ended on DeactivatePort; SetAudioPitch expects each entry to have at
	/// least three clips.
	/// </summary>
	public Audio17Foley[]					foleyAudio;

	public bool	exclusivePort = true;

	public Light	effectLight;

	/// <summary>
	/// Gathered in Awake from this GameObject only; each gets PortEnabled on activation and
	/// PortDisabled on both kinds of deactivation.
	/// </summary>
	private EffectPortSpecial[]	_specialEffects;
	/// <summary>
	/// Set true at the start of ActivatePort and false at the start of both deactivation paths; the
	/// coroutines read it to decide whether to keep waiting, stop early or restart.
	/// </summary>
	[HideInInspector]
	public bool	portActive;

	/// <summary>
	/// Built once in Awake from the public particle arrays, so later edits to those arrays do not
	/// reach activation, deactivation or interpolation, whereas the sprite and audio arrays are
	/// read directly on each call.
	/// </summary>
	private ParticleSystemCache[]	_startParticleCache;
	private ParticleSystemCache[]	_constantParticleCache;
	private ParticleSystemCache[]	_delayParticleCache;

	/// <summary>
	/// Pairs a particle system with the ParticleSystemInterpolater on the same GameObject, if there
	/// is one; every forwarding method is a no-op when none was found, so plain systems can share
	/// arrays with interpolated ones.
	/// </summary>
	public struct ParticleSystemCache
	{
		public ParticleSystem				particle;
		public ParticleSystemInterpolater	interpolater;

		public ParticleSystemCache(ParticleSystem particle)
		{
			this.particle = particle;

			ParticleSystemInterpolater interpolater = particle.GetComponent<ParticleSystemInterpolater>();
			if (interpolater != null)
			{
				this.interpolater = interpolater;
			}
			else
			{
				this.interpolater = null;
			}
		}

		public void SetInterpolationAxisTValue(ParticleInterpolationAxes interpolationAxis, float t)
		{
			if (interpolater == null)
			{
				return;
			}

			interpolater.SetInterpolationAxisTValue(interpolationAxis, t);
		}

		public void InterpolateParticleSystems()
		{
			if (interpolater == null)
			{
				return;
			}

			interpolater.InterpolateParticleSystems();
		}

		public void SetTValueForAllAxes(float t)
		{
			if (interpolater == null)
			{
				return;
			}

			interpolater.SetTValueForAllAxes(t);
		}
	}

	public void Awake()
	{
		if (referencePoint == null)
		{
			referencePoint = transform;
		}

		_specialEffects = gameObject.GetComponents<EffectPortSpecial>();

		_startParticleCache = new ParticleSystemCache[startParticles.Length];
		for (int i = 0; i < startParticles.Length; ++i)
		{
			_startParticleCache[i] = new ParticleSystemCache(startParticles[i]);
		}

		_constantParticleCache = new ParticleSystemCache[constantParticles.Length];
		for (int i = 0; i < constantParticles.Length; ++i)
		{
			_constantParticleCache[i] = new ParticleSystemCache(constantParticles[i]);
		}

		_delayParticleCache = new ParticleSystemCache[delayParticles.Length];
		for (int i = 0; i < delayParticles.Length; ++i)
		{
			_delayParticleCache[i] = new ParticleSystemCache(delayParticles[i]);
		}
	}

	/// <summary>
	/// Coroutines are started on the CoroutineManager with this component as owner, so they are
	/// stopped here explicitly; the Exists check keeps this from touching a singleton that is
	/// already gone.
	/// </summary>
	public void OnDestroy()
	{
		if (Singleton<CoroutineManager>.Exists)
		{
			Singleton<CoroutineManager>.Instance.StopAllCoroutines(this);
		}
	}

	/// <summary>
	/// Empty hook for subclasses; nothing in this class calls it.
	/// </summary>
	public virtual void PortUpdate()
	{
	}

	/// <summary>
	/// Hard stop with no fade: each particle system is stopped, cleared and its GameObject set to
	/// setActive, so true leaves them active but empty and false hides them. Sprites stop and hide
	/// and the three audio groups stop, but stopAudio and foley are not touched.
	/// </summary>
	public void ImmediateDeactivatePort(bool setActive = false)
	{
		// Clearing the flag first makes the start-tracking coroutines exit at their next check
		// without launching the delayed groups.
		portActive = false;

		StopAllCoroutines();

		for (int i = 0; i < _startParticleCache.Length; ++i)
		{
			ParticleSystem particle = _startParticleCache[i].particle;
			if (particle == null)
			{
				continue;
			}
			particle.Stop();
			particle.Clear();
			particle.gameObject.SetActive(setActive);
		}

		for (int i = 0; i < startAudio.Length; ++i)
		{
			startAudio[i].Stop();
		}

		for (int i = 0; i < startSprites.Length; ++i)
		{
			GameObject go = startSprites[i];
			go.GetComponent<tk2dSpriteAnimator>().Stop();
			go.GetComponent<Renderer>().enabled = false;
		}

		for (int i = 0; i < _constantParticleCache.Length; ++i)
		{
			ParticleSystem particle = _constantParticleCache[i].particle;
			if (particle == null)
			{
				continue;
			}
			particle.Stop();
			particle.Clear();
			particle.gameObject.SetActive(setActive);
		}

		for (int i = 0; i < constantAudio.Length; ++i)
		{
			constantAudio[i].Stop();
		}

		for (int i = 0; i < constantSprites.Length; ++i)
		{
			GameObject go = constantSprites[i];
			go.GetComponent<tk2dSpriteAnimator>().Stop();
			go.GetComponent<Renderer>().enabled = false;
		}

		for (int i = 0; i < _delayParticleCache.Length; ++i)
		{
			ParticleSystem particle = _delayParticleCache[i].particle;
			if (particle == null)
			{
				continue;
			}
			particle.Stop();
			particle.Clear();
			particle.gameObject.SetActive(setActive);
		}

		for (int i = 0; i < delaySprites.Length; ++i)
		{
			GameObject go = delaySprites[i];
			tk2dSpriteAnimator animator = go.GetComponent<tk2dSpriteAnimator>();
			animator.Stop();
			go.GetComponent<Renderer>().enabled = false;
		}
		for (int i = 0; i < delayedAudio.Length; ++i)
		{
			delayedAudio[i].Stop();
		}

		if (effectLight != null)
		{
			effectLight.enabled = false;
		}

		for (int i = 0; i < _specialEffects.Length; ++i)
		{
			_specialEffects[i].PortDisabled();
		}
	}

	/// <summary>
	/// Restarts every group from scratch instead of resuming: each cached particle system has its
	/// interpolation reset and reapplied, emission re-enabled on itself and all children, and is
	/// played again.
	/// </summary>
	public void ActivatePort()
	{
		// Must be set before the tracking coroutines start below, since each loops only while
		// portActive is true and would otherwise quit at once without launching its delayed group.
		portActive = true;

		gameObject.SetActive(true);

		if (effectLight)
		{
			effectLight.enabled = true;
		}

		// Specials are enabled before any effect starts, so they receive this port while it is
		// already marked active.
		for (int i = 0; i < _specialEffects.Length; ++i)
		{
			_specialEffects[i].PortEnabled(this);
		}

		// start effects
		for (int i = 0; i < _startParticleCache.Length; ++i)
		{
			ParticleSystem particle = _startParticleCache[i].particle;
			if (particle == null)
			{
				continue;
			}
			particle.gameObject.SetActive(true);

			// Resetting all axes to 1 overrides any values set earlier through
			// SetParticleEffectTValue.
			_startParticleCache[i].SetTValueForAllAxes(1.0f);
			_startParticleCache[i].InterpolateParticleSystems();

			// DelayedParticleStop turns emission off on every child system, so it has to be turned
			// back on here, or a port reactivated during its fade-out would play without emitting.
			var recycledSystemContainer = ReusablePrioritizedObjectBase<ReusableContainer<List<ParticleSystem>, ParticleSystem>>.NewObject();
			CustomExtensions.ComponentListExtensions.GetComponentsInAllChildren<ParticleSystem>(particle.gameObject, recycledSystemContainer.container, true);
			for (int j = 0; j < recycledSystemContainer.Count; ++j)
			{
				ParticleSystem.EmissionModule em = recycledSystemContainer.container[j].emission;
				em.enabled = true;
			}
			recycledSystemContainer.Recycle();
			particle.Simulate(0.005f);
			particle.Clear();
			particle.Play();
		}

		// Started once per activation; with no start particles the delayed particles launch one
		// frame later, because the loop yields once before it is checked again.
		Singleton<CoroutineManager>.Instance.StartCoroutine(TrackStartParticles(), this);

		for (int i = 0; i < startSprites.Length; ++i)
		{
			GameObject go = startSprites[i];
			tk2dSpriteAnimator animator = go.GetComponent<tk2dSpriteAnimator>();
			animator.Play();
			go.GetComponent<Renderer>().enabled = true;
		}

		Singleton<CoroutineManager>.Instance.StartCoroutine(TrackStartAnimations(), this);

		for (int i = 0; i < startAudio.Length; ++i)
		{
			startAudio[i].Play();
		}

		Singleton<CoroutineManager>.Instance.StartCoroutine(TrackStartAudio(), this);

		// constant effects
		for (int i = 0; i < _constantParticleCache.Length; ++i)
		{
			ParticleSystem particle = _constantParticleCache[i].particle;
			if (particle == null)
			{
				continue;
			}
			particle.gameObject.SetActive(true);

			_constantParticleCache[i].SetTValueForAllAxes(1.0f);
			_constantParticleCache[i].InterpolateParticleSystems();

			var recycledSystemContainer = ReusablePrioritizedObjectBase<ReusableContainer<List<ParticleSystem>, ParticleSystem>>.NewObject();
			CustomExtensions.ComponentListExtensions.GetComponentsInAllChildren<ParticleSystem>(particle.gameObject, recycledSystemContainer.container, true);
			for (int j = 0; j < recycledSystemContainer.Count; ++j)
			{
				ParticleSystem.EmissionModule em = recycledSystemContainer.container[j].emission;
				em.enabled = true;
			}
			recycledSystemContainer.Recycle();
			particle.Simulate(0.005f);
			particle.Clear();
			particle.Play();
		}
		for (int i = 0; i < constantSprites.Length; ++i)
		{
			GameObject go = constantSprites[i];
			tk2dSpriteAnimator animator = go.GetComponent<tk2dSpriteAnimator>();
			animator.Play();
			go.GetComponent<Renderer>().enabled = true;
		}
		for (int i = 0; i < constantAudio.Length; ++i)
		{
			constantAudio[i].Play();
		}

		for (int i = 0; i < foleyAudio.Length; ++i)
		{
			if (foleyAudio[i] != null)
			{
				foleyAudio[i].Begin();
			}
		}
	}

	/// <summary>
	/// Graceful stop: particle systems are handed to DelayedParticleStop to fade out, while
	/// sprites, the three audio groups and the light stop at once; stopAudio clips then play and
	/// foley entries get End.
	/// </summary>
	public void DeactivatePort()
	{
		portActive = false;

		if (effectLight)
		{
			effectLight.enabled = false;
		}
		
		for (int i = 0; i < _specialEffects.Length; ++i)
		{
			_specialEffects[i].PortDisabled();
		}

		// stop start effects
		for (int i = 0; i < _startParticleCache.Length; ++i)
		{
			ParticleSystem particle = _startParticleCache[i].particle;

			// Systems already inactive in the hierarchy are skipped, which also avoids a second
			// fade for one that has finished fading or was hidden by
			// ImmediateDeactivatePort(false).
			if (particle && particle.gameObject.activeInHierarchy)
			{
				Singleton<CoroutineManager>.Instance.StartCoroutine(DelayedParticleStop(particle), this);
			}
		}
		for (int i = 0; i < startSprites.Length; ++i)
		{
			GameObject go = startSprites[i];
			tk2dSpriteAnimator animator = go.GetComponent<tk2dSpriteAnimator>();
			animator.Stop();
			go.GetComponent<Renderer>().enabled = false;
		}
		for (int i = 0; i < startAudio.Length; ++i)
		{
			if (startAudio[i])
			{
				startAudio[i].Stop();
			}
		}

		// stop constant effects
		for (int i = 0; i < _constantParticleCache.Length; ++i)
		{
			ParticleSystem particle = _constantParticleCache[i].particle;

			if (particle && particle.gameObject.activeInHierarchy)
			{
				Singleton<CoroutineManager>.Instance.StartCoroutine(DelayedParticleStop(particle), this);
			}
		}
		for (int i = 0; i < constantSprites.Length; ++i)
		{
			GameObject go = constantSprites[i];
			tk2dSpriteAnimator animator = go.GetComponent<tk2dSpriteAnimator>();
			animator.Stop();
			go.GetComponent<Renderer>().enabled = false;
		}
		for (int i = 0; i < constantAudio.Length; ++i)
		{
			if (constantAudio[i])
			{
				constantAudio[i].Stop();
			}
		}

		// stop delayed effects
		for (int i = 0; i < _delayParticleCache.Length; ++i)
		{
			ParticleSystem particle = _delayParticleCache[i].particle;

			if (particle && particle.gameObject.activeInHierarchy)
			{
				Singleton<CoroutineManager>.Instance.StartCoroutine(DelayedParticleStop(particle), this);
			}
		}
		for (int i = 0; i < delaySprites.Length; ++i)
		{
			GameObject go = delaySprites[i];
			tk2dSpriteAnimator animator = go.GetComponent<tk2dSpriteAnimator>();
			animator.Stop();
			go.GetComponent<Renderer>().enabled = false;
		}
		for (int i = 0; i < delayedAudio.Length; ++i)
		{
			if (delayedAudio[i])
			{
				delayedAudio[i].Stop();
			}
		}

		//end effects
		for (int i = 0; i < stopAudio.Length; ++i)
		{
			AudioSourceClipReference audio = stopAudio[i];
			if (audio)
			{
				audio.Play();
				DelayedAudioStop(audio);
			}
		}

		for (int i = 0; i < foleyAudio.Length; ++i)
		{
			if (foleyAudio[i])
			{
				foleyAudio[i].End();
			}
		}
	}

	/// <summary>
	/// Polls once a frame while the clip plays; if the port becomes active again it restarts the
	/// clip from the beginning and ends, otherwise it ends when playback finishes.
	/// </summary>
	private IEnumerator DelayedAudioStop(AudioSourceClipReference audio)
	{
		while (audio.isPlaying)
		{
			if (portActive)
			{
				audio.Stop();
				audio.Play();
				yield break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// Fades a system out: emission is switched off on it and all children so live particles can
	/// finish their lifetime, then once none remain it is stopped, cleared and its GameObject
	/// deactivated. Reactivating the port ends the coroutine early and leaves the system as
	/// ActivatePort restarted it.
	/// </summary>
	private IEnumerator DelayedParticleStop(ParticleSystem particleSys)
	{
		// enabled is this component's own flag; while it is off the system is left as it is.
		if (enabled != false && particleSys != null)
		{
			// disable emissions of all child systems
			var childSystems = ReusablePrioritizedObjectBase<ReusableContainer<List<ParticleSystem>, ParticleSystem>>.NewObject();
			CustomExtensions.ComponentListExtensions.GetComponentsInAllChildren<ParticleSystem>(particleSys.gameObject, childSystems.container, true);

			for (int i = 0; i < childSystems.Count; ++i)
			{
				ParticleSystem.EmissionModule em = childSystems.container[i].emission;
				em.enabled = false;
			}
			childSystems.Recycle();

			// wait for all particles to die off
			while (ParticleSystemAliveRecursive(particleSys) || portActive)	// this is interrupted if the port is activated
			{
				if (portActive)
				{
					yield break;
				}

				yield return null;

				// Checked after the yield because the system may have been destroyed during the
				// frame, which ends the fade without touching it.
				if (particleSys == null)
				{
					yield break;
				}
			}
			particleSys.Stop();
			particleSys.Clear();
			particleSys.gameObject.SetActive(false);
		}
	}

	private IEnumerator TrackStartParticles()
	{
		bool allStartEffectsComplete = false;

		// wait for start particles to complete
		while (allStartEffectsComplete == false && portActive == true)
		{
			allStartEffectsComplete = true;
			for (int i = 0; i < _startParticleCache.Length; ++i)
			{
				ParticleSystem particle = _startParticleCache[i].particle;
				// Null start entries count as finished, so they never hold back the delayed group.
				if (particle && particle.isPlaying)
				{
					allStartEffectsComplete = false;
				}
			}
			yield return null;
		}
		// Deactivation during the wait skips the delayed group entirely; a later activation starts
		// a fresh tracker.
		if (portActive == false)
		{
			yield break;
		}

		// start delayed particles
		for (int i = 0; i < _delayParticleCache.Length; ++i)
		{
			ParticleSystem particle = _delayParticleCache[i].particle;
			particle.gameObject.SetActive(true);

			_delayParticleCache[i].SetTValueForAllAxes(1.0f);
			_delayParticleCache[i].InterpolateParticleSystems();

			var recycledSystemContainer = ReusablePrioritizedObjectBase<ReusableContainer<List<ParticleSystem>, ParticleSystem>>.NewObject();
			CustomExtensions.ComponentListExtensions.GetComponentsInAllChildren<ParticleSystem>(particle.gameObject, recycledSystemContainer.container, true);
			for (int j = 0; j < recycledSystemContainer.Count; ++j)
			{
				ParticleSystem.EmissionModule em = recycledSystemContainer.container[j].emission;
				em.enabled = true;
			}
			recycledSystemContainer.Recycle();
			particle.Simulate(0.005f);
			particle.Clear();
			particle.Play();
		}
	}

	private IEnumerator TrackStartAnimations()
	{
		bool allStartEffectsComplete = false;

		// wait for start animations to complete
		while (allStartEffectsComplete == false && portActive == true)
		{
			allStartEffectsComplete = true;
			for (int i = 0; i < startSprites.Length; ++i)
			{
				GameObject go = startSprites[i];
				tk2dSpriteAnimator animator = go.GetComponent<tk2dSpriteAnimator>();
				// Each start sprite is hidden as soon as its own clip stops while the others keep
				// playing; the delayed sprites start only once all have stopped.
				if (animator.IsPlaying(animator.CurrentClip))
				{
					allStartEffectsComplete = false;
				}
				else
				{
					go.GetComponent<Renderer>().enabled = false;
				}
			}
			yield return null;
		}
		if (portActive == false)
		{
			yield break;
		}

		// start delayed animations
		for (int i = 0; i < delaySprites.Length; ++i)
		{
			GameObject go = delaySprites[i];
			tk2dSpriteAnimator animator = go.GetComponent<tk2dSpriteAnimator>();
			animator.Play();
			go.GetComponent<Renderer>().enabled = true;
		}
	}

	private IEnumerator TrackStartAudio()
	{
		bool allStartEffectsComplete = false;

		// wait for start audio to complete
		while (allStartEffectsComplete == false && portActive == true)
		{
			allStartEffectsComplete = true;
			for (int i = 0; i < startAudio.Length; ++i)
			{
				if (startAudio[i].isPlaying)
				{
					allStartEffectsComplete = false;
				}
			}

			yield return null;
		}
		if (portActive == false)
		{
			yield break;
		}

		// start delayed audio
		for (int i = 0; i < delayedAudio.Length; ++i)
		{
			// Delayed audio plays once, after every start clip has stopped; with an empty
			// startAudio array that is one frame after activation.
			delayedAudio[i].Play();
		}
	}

	/// <summary>
	/// Only hides sprite renderers, leaving particles and audio alone, and does nothing while the
	/// port is active; DisableRenderers below hides them regardless of state.
	/// </summary>
	public void DisableInactiveRenderers()
	{
		if (portActive)
		{
			return;
		}

		DisableRenderers();
	}

	public void DisableRenderers()
	{
		for (int i = 0; i < startSprites.Length; ++i)
		{
			GameObject go = startSprites[i];
			go.GetComponent<Renderer>().enabled = false;
		}
		for (int i = 0; i < constantSprites.Length; ++i)
		{
			GameObject go = constantSprites[i];
			go.GetComponent<Renderer>().enabled = false;
		}
		for (int i = 0; i < delaySprites.Length; ++i)
		{
			GameObject go = delaySprites[i];
			go.GetComponent<Renderer>().enabled = false;
		}
	}

	/// <summary>
	/// True as soon as any system in the hierarchy, gathered with the last argument false, holds at
	/// least one particle; a null or destroyed system counts as dead, which lets
	/// DelayedParticleStop finish.
	/// </summary>
	private bool ParticleSystemAliveRecursive(ParticleSystem particleSys)
	{
		if (particleSys == null || particleSys.gameObject == null)
		{
			return false;
		}

		var recycledSystemContainer = ReusablePrioritizedObjectBase<ReusableContainer<List<ParticleSystem>, ParticleSystem>>.NewObject();
		CustomExtensions.ComponentListExtensions.GetComponentsInAllChildren<ParticleSystem>(particleSys.gameObject, recycledSystemContainer.container, false);
		for (int i = 0; i < recycledSystemContainer.Count; ++i)
		{
			if (recycledSystemContainer.container[i].particleCount > 0)
			{
				// Recycled before the early return too, so the pooled list goes back on both
				// paths.
				recycledSystemContainer.Recycle();
				return true;
			}
		}
		recycledSystemContainer.Recycle();
		return false;
	}

	/// <summary>
	/// Only stores t for one axis in every cache; nothing changes on screen until
	/// InterpolateParticleEffect runs, and the next ActivatePort resets every axis to 1.
	/// </summary>
	public void SetParticleEffectTValue(ParticleInterpolationAxes interpolationAxis, float t)
	{
		for (int i = 0; i < _startParticleCache.Length; ++i)
		{
			_startParticleCache[i].SetInterpolationAxisTValue(interpolationAxis, t);
		}
		for (int i = 0; i < _delayParticleCache.Length; ++i)
		{
			_delayParticleCache[i].SetInterpolationAxisTValue(interpolationAxis, t);
		}
		for (int i = 0; i < _constantParticleCache.Length; ++i)
		{
			_constantParticleCache[i].SetInterpolationAxisTValue(interpolationAxis, t);
		}
	}

	/// <summary>
	/// Applies the stored axis values to every interpolated system in all three caches; protected
	/// so subclasses can drive it.
	/// </summary>
	protected void InterpolateParticleEffect()
	{
		for (int i = 0; i < _startParticleCache.Length; ++i)
		{
			_startParticleCache[i].InterpolateParticleSystems();
		}
		for (int i = 0; i < _delayParticleCache.Length; ++i)
		{
			_delayParticleCache[i].InterpolateParticleSystems();
		}
		for (int i = 0; i < _constantParticleCache.Length; ++i)
		{
			_constantParticleCache[i].InterpolateParticleSystems();
		}
	}

	/// <summary>
	/// Sets the pitch of the first three clips' audio sources on each non-null foley entry; the
	/// other audio arrays are not affected.
	/// </summary>
	public void SetAudioPitch(float pitch)
	{
		for (int i = 0; i < foleyAudio.Length; ++i)
		{
			if (foleyAudio[i] != null)
			{
				foleyAudio[i].clips[0]._audioSource.pitch = pitch;
				foleyAudio[i].clips[1]._audioSource.pitch = pitch;
				foleyAudio[i].clips[2]._audioSource.pitch = pitch;
			}
		}
	}
}
