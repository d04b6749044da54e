using UnityEngine;

/// <summary>
/// Moves a ship's rigidbody; DisableComponentsScript treats it as a movement component.
/// </summary>
public class RigidShipController : MonoBehaviour
{
}
