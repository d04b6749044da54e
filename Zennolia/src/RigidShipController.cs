using UnityEngine;

/// <summary>
/// The older ship controller: a rigidbody ship whose speed tops out at the thrust terminal
/// velocity, or at the boost terminal velocity while boosting.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class RigidShipController : MonoBehaviour
{
	public float thrustTerminalVelocity = 20f;

	public float boostTerminalVelocity = 40f;
}
