using UnityEngine;

/// <summary>
/// Added by Entity while a module listens for collision exit events; hands them to the entity.
/// </summary>
public class EntityOnCollisionExitHandler : MonoBehaviour
{
	private Entity _entity;

	private void Awake()
	{
		_entity = GetComponent<Entity>();
	}

	private void OnCollisionExit(Collision collision)
	{
		_entity.OnSocketCollisionExit(collision);
	}
}
