/*
 * Exposes stun and weakened state, the stunning object, and stun release.
 */
using UnityEngine;

public interface IStunnedProperties
{
	bool IsStunned();
	bool IsWeakened();
	GameObject stunInflicter { get; }
	void ReleaseStun();
}
