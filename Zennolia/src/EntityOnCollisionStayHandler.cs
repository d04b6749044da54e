using UnityEngine;

/// <summary>
/// Added by Entity while a module listens for collision stay events; hands them to the entity.
/// </summary>
public class EntityOnCollisionStayHandler : MonoBehaviour
{
	private Entity _entity;

	private void Awake()
	{
		_entity = GetComponent<Entity>();
	}

	private void OnCollisionStay(Collision collision)
	{
		_entity.OnSocketCollisionStay(collision);
	}
}
