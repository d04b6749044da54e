using UnityEngine;

/// <summary>
/// The state of one rank's barracuda attack passes: the phase, the approach, attack and retreat
/// radials and positions (-1 and zero when unset), and the pending turn point of the retreat.
/// </summary>
public class BarracudaTactics
{
	public float TurnPositionTimer;
	public ShipAIBase.AttackEnum CurrentPhase, NextPhase;
	public int ApproachRadial = -1, RetreatRadial = -1, AttackRadial = -1;
	public Vector3 ApproachPosition, RetreatPosition, AttackPosition, TurnPosition, TurnPositionTemp;
	public bool TurnRequested;

	public BarracudaTactics()
	{
	}

	public BarracudaTactics(BarracudaTactics b)
	{
		TurnPositionTimer = b.TurnPositionTimer;
		CurrentPhase = b.CurrentPhase;
		NextPhase = b.NextPhase;
		ApproachRadial = b.ApproachRadial;
		RetreatRadial = b.RetreatRadial;
		AttackRadial = b.AttackRadial;
		ApproachPosition = b.ApproachPosition;
		RetreatPosition = b.RetreatPosition;
		AttackPosition = b.AttackPosition;
		TurnPosition = b.TurnPosition;
		TurnPositionTemp = b.TurnPositionTemp;
		TurnRequested = b.TurnRequested;
	}

	public void Reset()
	{
		TurnPositionTimer = 0f;
		CurrentPhase = NextPhase = ShipAIBase.AttackEnum.none;
		ApproachRadial = RetreatRadial = AttackRadial = -1;
		ApproachPosition = RetreatPosition = AttackPosition = TurnPosition = TurnPositionTemp = Vector3.zero;
		TurnRequested = false;
	}
}
