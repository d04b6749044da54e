using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A zone (beside a TriggerCollisionRootHandler) that an entity inside it activates through its
/// brain, once every IContextTriggerCondition on this object passes for that entity.
/// </summary>
public class ContextTrigger : MonoBehaviour, IEntityTriggerCollisionListener
{
	public event Action<ContextTrigger> OnTriggered;

	protected HashSet<Entity> _activeEntities = new HashSet<Entity>();

	public virtual void OnEntityTriggerEnter(Entity triggerEntity)
	{
		triggerEntity.brain.RegisterContextTrigger(this);
	}

	public virtual void OnEntityTriggerExit(Entity triggerEntity)
	{
		triggerEntity.brain.DeRegisterContextTrigger(this);
		ReleaseContextTrigger(triggerEntity);
	}

	/// <summary>
	/// Activates for the entity when every condition passes. True when the trigger is active for
	/// the entity afterwards.
	/// </summary>
	public bool ActivateContextTrigger(Entity triggerEntity)
	{
		foreach (Component condition in GetComponents(typeof(IContextTriggerCondition)))
		{
			if (!((IContextTriggerCondition)condition).TriggerIsSatisfiedForEntity(triggerEntity))
			{
				return false;
			}
		}
		if (!_activeEntities.Add(triggerEntity))
		{
			return true;
		}
		ActivateTriggerInternal(triggerEntity);
		return true;
	}

	public void ReleaseContextTrigger(Entity triggerEntity)
	{
		if (_activeEntities.Remove(triggerEntity))
		{
			ReleaseTriggerInternal(triggerEntity);
		}
	}

	protected void RaiseTriggeredEvent()
	{
		OnTriggered?.Invoke(this);
	}

	protected virtual void ActivateTriggerInternal(Entity triggerEntity)
	{
	}

	protected virtual void ReleaseTriggerInternal(Entity triggerEntity)
	{
	}
}
