using UnityEngine;

/// <summary>
/// The alertness a unit shows, following what its AI is doing: calm, curious, having spotted a
/// target, searching for it, rallying or retreating.
/// </summary>
public class AlertnessStateEffects : MonoBehaviour
{
	public enum AlertnessState
	{
		Neutral,
		Curious,
		Spotted,
		Searching,
		Rallying,
		Retreating
	}

	public AlertnessState _currentState;

	private ShipAIBase.ActionEnum _currentAction = ShipAIBase.ActionEnum.none;

	public void ModuleReset()
	{
		_currentState = AlertnessState.Neutral;
		_currentAction = ShipAIBase.ActionEnum.none;
	}

	public bool IsEntityAttacking()
	{
		return _currentAction == ShipAIBase.ActionEnum.attack;
	}

	/// <summary>
	/// Names of the AI's action and target status; an unknown action leaves the state as it was.
	/// </summary>
	public void AIChangeState(string newState, string newTargetStatus)
	{
		ShipAIBase.ActionEnum action;
		ShipAIBase.TargetStatusEnum status;
		if (System.Enum.TryParse(newState, true, out action))
		{
			System.Enum.TryParse(newTargetStatus, true, out status);
			AIChangeState(action, status);
		}
	}

	public void AIChangeState(ShipAIBase.ActionEnum newState, ShipAIBase.TargetStatusEnum newTargetStatus)
	{
		_currentAction = newState;
		switch (newState)
		{
			case ShipAIBase.ActionEnum.curious:
			case ShipAIBase.ActionEnum.inspect:
				_currentState = AlertnessState.Curious;
				break;
			case ShipAIBase.ActionEnum.attack:
			case ShipAIBase.ActionEnum.pursue:
			case ShipAIBase.ActionEnum.aware:
				_currentState = AlertnessState.Spotted;
				break;
			case ShipAIBase.ActionEnum.search:
				_currentState = AlertnessState.Searching;
				break;
			case ShipAIBase.ActionEnum.rally:
			case ShipAIBase.ActionEnum.report:
				_currentState = AlertnessState.Rallying;
				break;
			case ShipAIBase.ActionEnum.flee:
			case ShipAIBase.ActionEnum.disengage:
				_currentState = AlertnessState.Retreating;
				break;
			default:
				_currentState = newTargetStatus >= ShipAIBase.TargetStatusEnum.visible && newTargetStatus != ShipAIBase.TargetStatusEnum.destroyed ? AlertnessState.Spotted : AlertnessState.Neutral;
				break;
		}
	}
}
