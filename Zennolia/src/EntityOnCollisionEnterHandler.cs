using UnityEngine;

/// <summary>
/// Added by Entity while a module listens for collision enter events; hands them to the entity.
/// </summary>
public class EntityOnCollisionEnterHandler : MonoBehaviour
{
	private Entity _entity;

	private void Awake()
	{
		_entity = GetComponent<Entity>();
	}

	private void OnCollisionEnter(Collision collision)
	{
		_entity.OnSocketCollisionEnter(collision);
	}
}
