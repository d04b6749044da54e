using UnityEngine;

/// <summary>
/// A melee punch about to land on a damage receiver.
/// </summary>
public class MeleeAttackEvent : ReusableObjectBase<MeleeAttackEvent>
{
	public PunchPlaneProperties punchPlane;
	public GameObject attacker;
	public int attackID;
	public IDamageCollider target;

	public MeleeAttackEvent Init(PunchPlaneProperties punchPlane, GameObject attacker, int attackID, IDamageCollider target)
	{
		this.punchPlane = punchPlane;
		this.attacker = attacker;
		this.attackID = attackID;
		this.target = target;
		return this;
	}
}
