using CustomExtensions;
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour
{
	public float lifetime;
	public bool destroyAsPooled;

	/// <summary>
	/// The timer restarts on every pool enable.
	/// </summary>
	void OnPoolEnable()
	{
		CancelInvoke("DestroyObjectAfterTime");
		Invoke("DestroyObjectAfterTime", lifetime);
	}

	//as a work around to an early death spiral (until a loading tween is attached)
	//if the object is disabled during the death sequence, the projectile script never initates a kill
	//delay the life loss until activation, and destroy all connected scripts the next frame

	bool _killOnAwake = false;

	void Update()
	{
		if(_killOnAwake)
		{
			_killOnAwake = false;
			DestroyThisObject(false);
		}
	}

	void DestroyObjectAfterTime()
	{
		// Update doesn't run while the object is inactive, so the kill happens on the first frame
		// after reactivation and skips death effects.
		if(!gameObject.activeInHierarchy)
		{
			_killOnAwake = true;
		}
		else
		{
			DestroyThisObject();
		}
	}

	void DestroyThisObject(bool playDeathEffects = true)
	{
		transform.parent = null;

		if(playDeathEffects)
		{
			ProjectileScript projScript = GetComponent<ProjectileScript>();

			if(projScript != null)
			{
				projScript.PlayDeathEffects();
			}
		}

		if(destroyAsPooled)
		{
			gameObject.DestroyPooled(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
