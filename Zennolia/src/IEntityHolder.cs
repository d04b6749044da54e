using UnityEngine;

/// <summary>
/// Something that carries entities (a grapple, a claw): it owns their movement until it lets go.
/// </summary>
public interface IEntityHolder
{
	Rigidbody rigidbodyOverride { get; }
	GameObject rigidbodyRoot { get; }
	bool Releaseable();
	bool RequestRelease(Entity heldEntity, bool resetRigidbody = true);
	void ForceRelease(Entity heldEntity);
}
