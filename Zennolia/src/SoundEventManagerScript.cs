using UnityEngine;

/// <summary>
/// Sounds the AI can hear: an event of a radius around a point, sent to the CY AI as "Sound".
/// </summary>
public static class SoundEventManagerScript
{
	public static void CreateSoundEvent(GameObject source, float radius, bool major)
	{
		CreateSoundEvent(source.transform.position, source, radius, major);
	}

	public static void CreateSoundEvent(Vector3 position, GameObject source, float radius, bool major = false)
	{
		CYEventManager.Send(new CYEvent(major ? "MajorSound" : "Sound", position, source, null, null, 0f, radius), null);
	}
}
