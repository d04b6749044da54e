using UnityEngine;

/// <summary>
/// The older stun state of a ship: while stunned, and when set to, it takes extra damage from
/// hitting walls.
/// </summary>
public class StunScript : MonoBehaviour
{
	public bool stunned;

	public bool extraDamageAgainstWalls;

	public float damageAgainstWallsMultiplier = 2f;
}
