/*
 * Holds a dot at a fixed offset from its parent. When told to die, it blinks the dot and then
 * returns it to the pool.
 */
using UnityEngine;
using System.Collections;
using CustomExtensions;

public class HackingDotScript : MonoBehaviour 
{
	private float deathCount;
	private float flashTime = 0.75f;			// seconds
	private float flashRate = 0.075f;			// seconds

	[HideInInspector]
	public Vector3 offsetVector;

	void Update () 
	{
		transform.position = transform.parent.position + offsetVector;
	}

	public void DelayedKill()						//Externally called when a hack is finished/cancelled. 
	{
		StartCoroutine(FlashThenKill());
	}

	private IEnumerator FlashThenKill()
	{
		float numFlashes = 0;
		deathCount = 0;

		while (deathCount < flashTime)
		{
			deathCount += Time.deltaTime;

			// Toggles at most once per frame, roughly every 0.075 s, for 0.75 s.
			if (deathCount > (numFlashes * flashRate))
			{
				numFlashes++;
				GetComponent<Renderer>().enabled = !GetComponent<Renderer>().enabled;
			}

			yield return null;
		}

		// Re-enabled so a reused pooled dot starts visible.
		GetComponent<Renderer>().enabled = true;
		gameObject.DestroyPooled(gameObject);
	}
}
