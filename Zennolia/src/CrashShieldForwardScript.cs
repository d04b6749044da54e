/*
 * A forward-target object that clears its input action before the base Start runs, and gives each
 * spawned child's directional shield no parent and this per-second energy cost.
 */
using UnityEngine;

public class CrashShieldForwardScript : ForwardTargetObj
{
	public float _shieldEnergyCostPerSecond;
	
	protected override void Start()
	{
		_inputAction = InputActions.NullAction;
		base.Start();
	}

	protected override void CreateChildObj ()
	{
		base.CreateChildObj();

		_curChildObj.GetComponentInChildren<DirectionalShieldProperties>().SetParent(null);
		_curChildObj.GetComponentInChildren<DirectionalShieldProperties>().shieldEnergyCost = _shieldEnergyCostPerSecond;
	}
}
