using UnityEngine;

/// <summary>
/// A bubble drifting over an acid pool at its velocity until its lifetime ends.
/// </summary>
public class AcidBubbleScript : MonoBehaviour
{
	public Vector3 _velocity;
	public float lifetime = 3f;

	private float _age;

	public void Initialize()
	{
		_age = 0f;
	}

	private void Update()
	{
		transform.position += _velocity * Time.deltaTime;
		_age += Time.deltaTime;
		if (_age >= lifetime) Destroy(gameObject);
	}
}
