using UnityEngine;

/// <summary>
/// A brain driven by the CY ship AI on the same GameObject. While enabled it gets UpdateManaged
/// each frame.
/// </summary>
public class AIBrain : Brain, MonoBehaviourUpdateManager.IUpdateReceiver
{
	protected ShipAIBase _shipAIBase;

	protected Entity _player;

	private CYGameInterface _aiGameInterface;

	/// <summary>
	/// The AI's game interface on the entity, through which the brain holds the AI's engine and
	/// abilities.
	/// </summary>
	public CYGameInterface aiGameInterface
	{
		get
		{
			if (!_aiGameInterface) _aiGameInterface = entity.GetComponentInChildren<CYGameInterface>();
			return _aiGameInterface;
		}
	}

	public ShipAIBase shipAiBase
	{
		get
		{
			if (!_shipAIBase) _shipAIBase = GetComponent<ShipAIBase>();
			return _shipAIBase;
		}
	}

	public override object aiBase
	{
		get { return shipAiBase; }
	}

	/// <summary>
	/// True while the AI's target is the player.
	/// </summary>
	public override bool IsPlayerTarget()
	{
		return shipAiBase && shipAiBase.Target && CYTagsManager.CheckTag(shipAiBase.Target.gameObject, "player");
	}

	public virtual void UpdateManaged()
	{
	}

	public virtual void OnEnable()
	{
		MonoBehaviourUpdateManager.AddMonoUpdateReceiver(this);
	}

	public virtual void OnDisable()
	{
		MonoBehaviourUpdateManager.RemoveMonoUpdateReceiver(this);
	}
}
