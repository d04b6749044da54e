/*
 * Keeps the owner's shield ability (ability slot 2) raised whenever the entity is otherwise idle.
 * It drops the shield as soon as any module becomes locked. Idle means no locked modules, no
 * attack from slot 0 in progress, slot 1 not activated, and the owner not stunned.
 */
using UnityEngine;

public class AutoDefenseScript : MonoBehaviour 
{
	private Entity _ownerEntity;
	private DirectionalShieldModule _defenseModule;
	private CrashSwordModule _attackModule;
	private AbilityModule _secondaryModule;
	private bool _willDeactivate;

	void Start () 
	{
		_ownerEntity = GetComponentInParent<Entity>();
		// The slots are fixed by index; a slot whose module is not of the cast type becomes null.
		_attackModule = _ownerEntity.abilities[0] as CrashSwordModule;
		_secondaryModule = _ownerEntity.abilities[1] as AbilityModule;
		_defenseModule = _ownerEntity.abilities[2] as DirectionalShieldModule;
	}

	void Update () 
	{	
		if (_defenseModule != null) 
		{
			if (!_defenseModule.abilityActive) {
				if (_ownerEntity.GetModulesWithState(ModuleStates.Locked).Count == 0) {
					// A null attack or secondary module blocks activation entirely.
					if (_attackModule != null && !_attackModule.IsAttackActive) {
						if (_secondaryModule != null && !_secondaryModule.IsActivated) {
							if (!_ownerEntity.damage.IsStunned()) {
								_defenseModule.ActivateAbility();
							}
						}
					}
				}
			} else 
			{
				if (_ownerEntity.GetModulesWithState(ModuleStates.Locked).Count > 0) 
				{
					_defenseModule.ManualDeactivateAbility();
				}
			}
		}
	}
}
