using UnityEngine;

/// <summary>
/// A brain driven by the CY ship AI on the same GameObject.
/// </summary>
public class AIBrain : Brain
{
	protected ShipAIBase _shipAIBase;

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
}
