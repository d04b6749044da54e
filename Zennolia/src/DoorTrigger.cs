using UnityEngine;

/// <summary>
/// A door's trigger volume (beside a TriggerCollisionRootHandler): the player entering or leaving
/// it activates the door.
/// </summary>
public class DoorTrigger : MonoBehaviour, IEntityTriggerCollisionListener
{
	public void OnEntityTriggerEnter(Entity triggerEntity)
	{
		if (triggerEntity is PlayerEntity)
		{
			TriggerActivate(true);
		}
	}

	public void OnEntityTriggerExit(Entity triggerEntity)
	{
		if (triggerEntity is PlayerEntity)
		{
			TriggerActivate(false);
		}
	}

	protected virtual void TriggerActivate(bool entering)
	{
	}
}
