// Stands in for the Unity engine's particle system. Draws nothing; holds the module values set and counts
// the particles that emission and Emit would make.
using System;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constantMin, constantMax;
			public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
			public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct Particle
		{
			public float rotation;
		}

		/// <summary>The main module: a view on the system's values, as in the engine.</summary>
		public struct MainModule
		{
			readonly ParticleSystem _system;
			internal MainModule(ParticleSystem system) { _system = system; }
			public MinMaxCurve startSpeed { get { return _system._startSpeed; } set { _system._startSpeed = value; } }
			public MinMaxCurve startSize { get { return _system._startSize; } set { _system._startSize = value; } }
			public MinMaxCurve startRotation { get { return _system._startRotation; } set { _system._startRotation = value; } }
			public Color startColor { get { return _system._startColor; } set { _system._startColor = value; } }
			public float startSizeMultiplier { get { return _system._startSize.constant; } set { _system._startSize.constant = value; } }
			public float startLifetimeMultiplier { get { return _system._startLifetime.constant; } set { _system._startLifetime.constant = value; } }
			public float simulationSpeed { get { return _system.playbackSpeed; } set { _system.playbackSpeed = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem _system;
			internal EmissionModule(ParticleSystem system) { _system = system; }
			public bool enabled { get { return _system._emissionEnabled; } set { _system._emissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return _system._rateOverTime; } set { _system._rateOverTime = value; } }
		}

		MinMaxCurve _startSpeed = 5f, _startSize = 1f, _startRotation = 0f, _startLifetime = 5f, _rateOverTime = 10f;
		Color _startColor = new Color(1f, 1f, 1f, 1f);
		bool _emissionEnabled = true;
		[NonSerialized] float _emitted;
		[NonSerialized] Particle[] _particles = new Particle[0];

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public float duration { get; set; } = 5f;
		public float playbackSpeed { get; set; } = 1f;
		public float emissionRate { get { return _rateOverTime.constant; } set { _rateOverTime.constant = value; } }
		public uint randomSeed { get; set; }
		[field: NonSerialized] public bool isPlaying { get; private set; }
		[field: NonSerialized] public float time { get; set; }
		public int particleCount { get { return (int)_emitted; } }

		public void Play(bool withChildren = true)
		{
			isPlaying = true;
			ForChildren(withChildren, p => p.Play(false));
		}

		public void Stop(bool withChildren = true)
		{
			isPlaying = false;
			ForChildren(withChildren, p => p.Stop(false));
		}

		public void Clear(bool withChildren = true)
		{
			_emitted = 0f;
			ForChildren(withChildren, p => p.Clear(false));
		}

		public void Emit(int count)
		{
			_emitted += count;
		}

		/// <summary>Advances the system by t seconds (from the start when restart is set), emitting at its rate.</summary>
		public void Simulate(float t, bool withChildren = true, bool restart = true)
		{
			if (restart)
			{
				time = 0f;
				_emitted = 0f;
			}
			time += t;
			if (_emissionEnabled)
			{
				// Emitted particles never expire in this stub, so particleCount only grows until
				// Clear, SetParticles or a restarting Simulate. In Unity, particles die after
				// their start lifetime.
				_emitted += _rateOverTime.constant * t * playbackSpeed;
			}
			isPlaying = false;
			ForChildren(withChildren, p => p.Simulate(t, false, restart));
		}

		public int GetParticles(Particle[] particles)
		{
			// The count follows the emitted total, but only the particles given to SetParticles
			// are copied. Past those, the caller's array keeps its old entries, whereas Unity
			// fills every slot it reports with a live particle.
			int count = Math.Min(particles.Length, particleCount);
			Array.Copy(_particles, particles, Math.Min(count, _particles.Length));
			return count;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			_particles = new Particle[size];
			Array.Copy(particles, _particles, size);
			_emitted = size;
		}

		void ForChildren(bool withChildren, Action<ParticleSystem> action)
		{
			if (!withChildren)
			{
				return;
			}
			foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
			{
				if (child != this)
				{
					action(child);
				}
			}
		}
	}
}
