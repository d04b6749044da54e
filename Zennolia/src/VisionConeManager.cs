using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Renders the vision cones: each tracker gets a render buffer, a copy of the scene placed at its
/// own offset, and each frame every registered shadow caster draws its shadows into shadow
/// objects handed out from a reused set.
/// </summary>
public class VisionConeManager : MonoBehaviour
{
	public static int _updateInterval = 10;
	public static float kBufferSpacing = 1000f;

	static readonly List<VisionConeTracker> _trackers = new List<VisionConeTracker>();
	static readonly List<ShadowCasting> _shadowCasters = new List<ShadowCasting>();
	static readonly List<GameObject> _shadowObjects = new List<GameObject>();
	static int _shadowsUsed;

	public static void RegisterTracker(VisionConeTracker tracker)
	{
		int index = _trackers.IndexOf(null);
		if (index < 0)
		{
			index = _trackers.Count;
			_trackers.Add(tracker);
		}
		else
		{
			_trackers[index] = tracker;
		}
		tracker._currIndex = index;
		tracker._updateFrame = index % _updateInterval;
	}

	public static void DeregisterTracker(VisionConeTracker tracker)
	{
		int index = _trackers.IndexOf(tracker);
		if (index >= 0)
		{
			_trackers[index] = null;
		}
		tracker._currIndex = -1;
	}

	public static void RegisterShadowCaster(ShadowCasting caster)
	{
		if (!_shadowCasters.Contains(caster))
		{
			_shadowCasters.Add(caster);
		}
	}

	/// <summary>Where a buffer's copy of the scene sits.</summary>
	public static Vector3 GetSceneOffset(int bufferIndex)
	{
		return new Vector3(bufferIndex * kBufferSpacing, 0f, 0f);
	}

	/// <summary>The next unused shadow object of this frame, with a mesh of its own.</summary>
	public static GameObject GetShadowObject()
	{
		_shadowObjects.RemoveAll(s => s == null);
		if (_shadowsUsed == _shadowObjects.Count)
		{
			GameObject shadow = new GameObject("Shadow");
			shadow.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			shadow.AddComponent<MeshRenderer>();
			_shadowObjects.Add(shadow);
		}
		GameObject next = _shadowObjects[_shadowsUsed++];
		next.SetActive(true);
		return next;
	}

	/// <summary>Shadows not drawn again this frame are hidden.</summary>
	void LateUpdate()
	{
		_shadowsUsed = 0;
		_shadowCasters.RemoveAll(c => c == null);
		foreach (ShadowCasting caster in _shadowCasters)
		{
			caster.CastShadows();
		}
		for (int i = _shadowsUsed; i < _shadowObjects.Count; i++)
		{
			if (_shadowObjects[i] != null)
			{
				_shadowObjects[i].SetActive(false);
			}
		}
	}
}
