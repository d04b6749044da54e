using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Port driven by the engine states added to it. It stays active while at least one qualifying
/// state is active.
/// </summary>
public class EngineEffectPort : EffectPort {
	public List<EngineStates> statesUsedBy = new List<EngineStates>();

	List<ShipEngineEffects.EngineEffectState> _engineStates = new List<ShipEngineEffects.EngineEffectState>();
	public void AddEngineStateToPort(ShipEngineEffects.EngineEffectState state) { _engineStates.Add(state); }

	public override void PortUpdate()
	{
		bool activeBuiltState = false;
		for (int i = 0; i < _engineStates.Count; i++) {
			var state = _engineStates [i];
			if (state.stateActive) {
				// An exclusive port only answers states that list it among their active ports.
				if (!exclusivePort || state.activePorts.Contains (this)) {
					// a state is active - we need to track that since we will
					// deactivate the port if no states are active
					activeBuiltState = true;

					// activate the port, if it wasn't already
					if (!portActive) {
						ActivatePort ();
					}

					// run the port if we're marked as "lerpable", to possibly allow for a smoothe
					// transition between multiple states that want to power the same port
					if (portActive && lerpable) {
						state.SetTValues (this);
						InterpolateParticleEffect ();
					}
				}
			}
		}

		// if no builtin states left us active, deactivate the port
		if (portActive && !activeBuiltState) {
			DeactivatePort ();
		}
	}
}
