using UnityEngine;

/// <summary>
/// Sits beside a brain and tells the passive abilities on its child objects what happened to the
/// entity; each passive reacts through the hook of the same name.
/// </summary>
public class PassivesController : MonoBehaviour
{
	public Entity _entity;

	public void OnTakeDamage(DamageInfo damage)
	{
		Send("OnTakeDamage", damage);
	}

	public void OnReachLowHealth()
	{
		Send("OnReachLowHealth", null);
	}

	public void OnKillEntity()
	{
		Send("OnKillEntity", null);
	}

	public void OnShieldsDown()
	{
		Send("OnShieldsDown", null);
	}

	private void Send(string hook, object value)
	{
		foreach (Transform passive in transform)
		{
			passive.SendMessage(hook, value, SendMessageOptions.DontRequireReceiver);
		}
	}
}
