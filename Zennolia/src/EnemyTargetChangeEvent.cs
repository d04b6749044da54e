/*
 * Pooled event for a change of an enemy's target; Init overwrites every field and returns the
 * instance, so a reused object is set and passed in one expression.
 */
using UnityEngine;

public class EnemyTargetChangeEvent : ReusableObjectBase<EnemyTargetChangeEvent>
{
	public enum TargetType
	{
		SelfTarget
	}

	public TargetType targetType;
	public Entity entity;
	public GameObject sensedTarget;
	public GameObject aiTarget;

	public EnemyTargetChangeEvent Init(TargetType targetType, Entity entity, GameObject sensedTarget, GameObject aiTarget)
	{
		this.targetType = targetType;
		this.entity = entity;
		this.sensedTarget = sensedTarget;
		this.aiTarget = aiTarget;
		return this;
	}
}
