/*
 * A stalk that keeps a spore head on each attach point. Awake spawns one head per point.
 * SporeHeadDestroyed clears a point and respawns it after _spawnDelay once the stalk is active,
 * and ToggleTrackableObjectActive passes activation on to every live head. The dictionary maps
 * each point to its current head, or to null while it waits for a respawn.
 */
using System.Collections;
using System.Collections.Generic;
using CustomExtensions;
using UnityEngine;

public class SporeStalk : SwayStalk
{
	public float _spawnDelay;
	[System.NonSerialized]
	public bool _initialHeadsPreGrown;
	public GameObject _sporeHeadPrefab;
	public Transform[] _sporeHeadAttachPoints;
	public float _sporeHeadDepthOffset;
	
	private Dictionary<Transform, SporeBobble> _currSporeHeads = new Dictionary<Transform, SporeBobble>();
	/// <summary>
	/// Attach points in inspector order, used to walk the dictionary's entries.
	/// </summary>
	private List<Transform> _sporeHeadKeys = new List<Transform>();
	
	private bool _initialized;

	protected override void Awake()
	{
		base.Awake();
		foreach (var sporeHeadPoint in _sporeHeadAttachPoints)
		{
			// Dictionary.Add throws on a repeated attach point.
			_currSporeHeads.Add(sporeHeadPoint, CreateNewSporeHead(sporeHeadPoint, _initialHeadsPreGrown));
			_sporeHeadKeys.Add(sporeHeadPoint);
		}
	}

	protected override void Update()
	{
		base.Update();
		
		// Runs on the first Update rather than in Awake, and removes any collider on each attach
		// point.
		if(!_initialized)
		{
			_initialized = true;
			
			//Make sure there are no spore head colliders inside the stalk
			foreach(Transform head in _sporeHeadAttachPoints)
			{
				Destroy(head.GetComponent<Collider>());
			}
		}
	}

	public void SporeHeadDestroyed(Transform sporeHeadPoint)
	{
		// Null marks the point as empty until the delayed spawn fills it.
		_currSporeHeads[sporeHeadPoint] = null;
		StartCoroutine(SpawnSporeHeadDelayed(sporeHeadPoint));
	}
	
	private IEnumerator SpawnSporeHeadDelayed(Transform sporeHeadPoint)
	{
		yield return new WaitForSeconds(_spawnDelay);

		// After the delay, waits frame by frame until the stalk is active before spawning.
		while(!_stalkActive)
		{
			yield return null;
		}

		// Respawned heads always start ungrown.
		_currSporeHeads[sporeHeadPoint] = CreateNewSporeHead(sporeHeadPoint, false);
	}

	private SporeBobble CreateNewSporeHead(Transform spawnPoint, bool preGrown)
	{
		var sporeRootRot = Quaternion.identity;
		sporeRootRot.eulerAngles = new Vector3(0, UnityEngine.Random.Range(0f, 360f), 0);
		
		// Random yaw, placed _sporeHeadDepthOffset along world Y from the point.
		var sporeRoot = gameObject.InstantiatePooled(_sporeHeadPrefab, spawnPoint.position + new Vector3(0, _sporeHeadDepthOffset, 0), sporeRootRot);
		sporeRoot.transform.parent = spawnPoint;
		sporeRoot.transform.localScale = Vector3.one;
		
		SporeBobble sporeBobble = sporeRoot.GetComponent<SporeBobble>();
		sporeBobble._sporeHeadPoint = spawnPoint;
		sporeBobble._parentStalk = this;
		sporeBobble._fullyGrown = preGrown;
		sporeBobble.InitializeSporeHead();

		if (!_stalkActive)
		{
			sporeBobble.ToggleActive(false);
		}
		
		return sporeBobble;
	}
	
	public override void ToggleTrackableObjectActive(bool active)
	{
		base.ToggleTrackableObjectActive(active);
		
		foreach (var sporeHead in _sporeHeadKeys)
		{
			SporeBobble bobble = _currSporeHeads[sporeHead];
			// Skips points waiting for a respawn and heads that Unity reports as destroyed.
			if (!bobble) {
				continue;
			}
			bobble.ToggleActive(active);
		}
	}

	void OnDrawGizmos()
	{
		var oldColor = Gizmos.color;
		// White shifted 60% toward red at 75% alpha; the radius follows the point's X scale.
		Gizmos.color = Color.Lerp(Color.white, Color.red, 0.6f) * new Color(1,1,1,0.75f);

		foreach (var sporeHeadPoint in _sporeHeadAttachPoints)
		{
			Gizmos.DrawWireSphere(sporeHeadPoint.position, 0.7f * sporeHeadPoint.lossyScale.x);
		}

		Gizmos.color = oldColor;
	}
}
