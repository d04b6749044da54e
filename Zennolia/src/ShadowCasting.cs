using UnityEngine;
using System.Collections.Generic;

// This is for objects that cast shadows ON BACKGROUND (tilemap) ONLY.
public class ShadowCasting : MonoBehaviour 
{
	/// <summary>
	/// Multiplying EffectiveRadius by LightID has no effect; the index only has to match the slot
	/// the shader reads.
	/// </summary>
	public int LightID;					// Corresponds to the lightPosArray/colorArray indices in the PR shader
	public float EffectiveRadius;		// What distance will be used for searching for rocks and casting their shadows
	public float RenderHeight;			// Used to set the Y value of the shadow geometry. Should be "above" the background, but still beneath the obstacles' height
	public List<string> _shadowableLayers = new List<string>();	// Layers in this list will cast shadows
	public GameObject _shadowParent;

	private List<GameObject> _rocks = new List<GameObject>();
	private int _layerMask;
	private GeometryManager m_GeometryManager;
	private VisionConeTracker _trackerScript;
	private List<Vector3> rockVertices;

	// Reuse lists and arrays for optimization purposes
	private List<Vector3> poly = new List<Vector3>();
	private List<Vector3> triStrip = new List<Vector3>(6);

	void Start()
	{
		m_GeometryManager = GameObject.Find("GeometryManager").GetComponent<GeometryManager>();
		RegisterWithVisionConeManager(GetComponent<VisionConeTracker>());

		foreach (string layerName in _shadowableLayers)
		{
			// An unknown layer name gives -1 here, and C# reduces the shift count to 5 bits, so 1
			// << -1 sets bit 31.
			_layerMask = _layerMask | (1<<LayerMask.NameToLayer(layerName));
		}
	}

	public void RegisterWithVisionConeManager(VisionConeTracker tracker)
	{
		_trackerScript = tracker;
		
		if (_trackerScript != null)
		{
			VisionConeManager.RegisterShadowCaster(this);
			UpdateRocksArray();
		}
	}

	public void DeregisterWithVisionConeManager()
	{
		_trackerScript = null;
	}

	void UpdateRocksArray()
	{
		if (_trackerScript == null)
		{
			return;
		}

		_rocks.Clear();

		foreach (Collider rock in Physics.OverlapSphere(transform.position, EffectiveRadius, _layerMask))
		{
			_rocks.Add(rock.gameObject);
		}
	}

	// This is what VisionConeManager calls
	public void CastShadows()
	{
		if (_trackerScript == null)
		{
			return;
		}

		int bufferIndex = _trackerScript._currIndex;

		if (_trackerScript == null || bufferIndex < 0)
		{
			return;
		}

		// If it's time to update the array, do so.
		if (_trackerScript._updateFrame == Time.frameCount % VisionConeManager._updateInterval) 
		{
			UpdateRocksArray();
		}

		Vector3 sceneOffset = VisionConeManager.GetSceneOffset(bufferIndex);
		float sqrEffectiveRadius = EffectiveRadius * EffectiveRadius;

		foreach (GameObject rock in _rocks)
		{
			if (rock == null)
			{
				continue;
			}

			rockVertices = m_GeometryManager.GetShape(rock);
			if (rockVertices == null)
			{
				continue;
			}

			Vector3 origin = transform.position;
			Vector3 enemyPosition = rock.transform.position;
			// Height is dropped here because the shadow is placed at RenderHeight instead.
			enemyPosition.y = 0;

			poly.Clear();

			// The capacity is grown once before the fill so the Add calls below do not reallocate.
			if (poly.Capacity < rockVertices.Count)
			{
				poly.Capacity = rockVertices.Count;
			}

			for (int i = 0; i < rockVertices.Count; i++)
			{
				poly.Add(rock.transform.TransformPoint(rockVertices[i]));
			}


			int start = -1;
			int end = -1;
			int sign = 0;

			// The loop runs Count + 1 times so the closing edge from the last vertex back to the
			// first is tested again. Without it a sign change across that edge would be missed.
			for (int i = 0; i < poly.Count + 1; i++)
			{

				Vector3 CurPoint = poly[i % poly.Count];
				Vector3 PrePoint = poly[(i + 1) % poly.Count];
				Vector3 edge = PrePoint - CurPoint;
				// This is the edge turned 90 degrees in the XZ plane. The dot's sign tells which
				// side of the edge's line the origin lies on; start and end are the vertices where
				// that sign flips.
				Vector3 normal = new Vector3(edge.z, 0, -edge.x);
				Vector3 fragment = CurPoint - origin;

				float dot = Vector3.Dot(fragment, normal);

				if (dot <= 0)
				{
					if (sign == 1)
					{
						end = i % poly.Count;
					}
					sign = -1;
				}
				else
				{
					if (sign == -1)
					{
						start = i % poly.Count;
					}
					sign = 1;
				}
			}

			// There is no shadow when the sign never flips both ways, for example when the origin
			// is inside the shape.
			if (start == -1 || end == -1) { continue; }


			// The last phase is to add these points to a tri-strip to get our final shadow polygon.
			
			Vector3 start_to_origin = poly[start] - origin;
			start_to_origin.Normalize();

			start_to_origin *= EffectiveRadius;

			Vector3 end_to_origin = poly[end] - origin;
			end_to_origin.Normalize();
			end_to_origin *= EffectiveRadius;

			Vector3 edge_start_to_end	= poly[end] - poly[start];
			Vector3 mid_point			= poly[start] + edge_start_to_end * 0.5f;

			float dist2 = (mid_point - origin).sqrMagnitude;
			// The shadow is skipped when the silhouette midpoint lies beyond EffectiveRadius.
			if (dist2 > sqrEffectiveRadius)
			{
				continue;
			}

			Vector3 origin_to_mid		= (mid_point - origin).normalized * EffectiveRadius;
			Vector3 midFarPosition		= start_to_origin + origin_to_mid;
			Vector3 midNearPosition		= end_to_origin + origin_to_mid;

			triStrip.Clear();

			triStrip.Add(origin + midFarPosition);
			triStrip.Add(origin + midNearPosition);    //for occlusion shadows. 
			triStrip.Add(origin + start_to_origin);
			triStrip.Add(origin + end_to_origin);

			triStrip.Add(poly[start]);
			triStrip.Add(poly[end]);

			GameObject shape = VisionConeManager.GetShadowObject();
			Mesh mesh = shape.GetComponent<MeshFilter>().sharedMesh;


			Vector3 r_position = enemyPosition;
			r_position.y = RenderHeight;
			shape.transform.position = r_position + sceneOffset;

			// Vertices are relative to the rock's XZ position, because the shadow object is placed
			// there.
			Vector3[] vertices = new Vector3[triStrip.Count];

			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] = triStrip[i] - enemyPosition;
				vertices[i].y = 0; // because we'll be extending these shadows "to infinity", or at least to effective radius.We want to get rid of the height offset now as the only thing we need height for is sorting.
			}

			mesh.vertices = vertices;

			// The strip holds six points in pairs: far mids, radius points and silhouette ends.
			// That gives triangleCount 2 and four triangles: (2,1,0), (1,2,3), (4,3,2), (3,4,5).
			int triangleCount = (triStrip.Count / 2 - 1);
			int[] triangles = new int[(triangleCount * 2) * 3];

			for (int t = 0; t < triangleCount; t++)
			{
				triangles[t * 2 * 3 + 0] = t * 2 + 2;
				triangles[t * 2 * 3 + 1] = t * 2 + 1;
				triangles[t * 2 * 3 + 2] = t * 2 + 0;

				triangles[t * 2 * 3 + 3] = t * 2 + 1;
				triangles[t * 2 * 3 + 4] = t * 2 + 2;
				triangles[t * 2 * 3 + 5] = t * 2 + 3;
			}

			mesh.triangles = triangles;

		}
	}
}
