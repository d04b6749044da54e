/*
 * Copies an avoidance shape from this object onto the CYCollisionInfo of its body's entity, adding
 * that component when it is absent. Initialize needs the BodyModule cached in Awake; it finds or
 * creates the component and then calls SetProperties. SetProperties writes the priority and either
 * an ellipse extent or a circle radius with an x/z offset, optionally scaled by the transform's
 * lossy scale. Uninitialize destroys the component, and the gizmo methods draw the shape in the
 * editor.
 */
using UnityEngine;
using Pathfinding;

public class EntityAvoidableObject : MonoBehaviour
{
	public CYCollisionInfo.AreaEnum areaType;
	public float radius;
	public float radiusLength; //if avoidable volume is an ellipse, length = major diameter
	public float radiusWidth; //if avoidable volume is an ellipse, width = minor diameter
	public float lengthOffset;
	public float widthOffset;
	public float priority;
	public float threatLevel;
	public bool useTransformScale;

	private BodyModule _bodyModule;
	private CYCollisionInfo _collisionInfoRef;
	public CYCollisionInfo collisionInfo { get { return _collisionInfoRef; } }

	private Vector3 center;

	private void Awake()
	{
		_bodyModule = GetComponent<BodyModule>();
	}
	public void Initialize()
	{
		// Edit-mode calls do nothing, so no component is added outside play mode.
		if (!Application.isPlaying) return;

		_collisionInfoRef = _bodyModule.entity.GetComponent<CYCollisionInfo>();

		if (!_collisionInfoRef)
		{
			_collisionInfoRef = _bodyModule.entity.gameObject.AddComponent<CYCollisionInfo>();
		}

		SetProperties();
	}

	public void SetProperties()
	{
		float lossyScaleX = useTransformScale ? transform.lossyScale.x : 1;
		float lossyScaleZ = useTransformScale ? transform.lossyScale.z : 1;

		// Offsets follow the transform's axes; for example, a lengthOffset of 2 with a z scale of
		// 3 puts the center 6 units along forward.
		Vector3 center = transform.position + transform.forward * lengthOffset * lossyScaleZ + transform.right * widthOffset * lossyScaleX;
		// The offset is in world x and z and reflects the rotation at call time, so SetProperties
		// has to run again after the object turns.
		Vector3 offSet = center - transform.position;

		_collisionInfoRef.Priority = priority;
		
		if (areaType == CYCollisionInfo.AreaEnum.Ellipse)
		{	
			// Both branches pass width, then length, then the x and z offset; movers receive the
			// call through the CYMoverInfo type.
			if (_collisionInfoRef is CYMoverInfo)
			{
				(_collisionInfoRef as CYMoverInfo).SetExtent(radiusWidth * lossyScaleX, radiusLength * lossyScaleZ, offSet.x, offSet.z);
			}
			else
			{
				_collisionInfoRef.SetExtent(radiusWidth * lossyScaleX, radiusLength * lossyScaleZ, offSet.x, offSet.z);
			}
		}	
		else if (areaType == CYCollisionInfo.AreaEnum.Circle)
		{
			if (_collisionInfoRef is CYMoverInfo)
			{
				(_collisionInfoRef as CYMoverInfo).SetRadius(radius * lossyScaleX, offSet.x, offSet.z);
			}
			else
			{
				// A circle uses only the x scale.
				_collisionInfoRef.SetRadius(radius * lossyScaleX, offSet.x, offSet.z);
			}
		}	
	}

	public void Uninitialize()
	{
		if(_collisionInfoRef)
		{
			Destroy(_collisionInfoRef);
		}
		_collisionInfoRef = null;
	}

	private void OnDrawGizmos()
	{
		GizmoDraw();
	}

	private void OnDrawGizmosSelected()
	{
		GizmoDraw();
	}

	private void GizmoDraw()
	{
		float lossyScaleX = useTransformScale ? transform.lossyScale.x : 1;
		float lossyScaleZ = useTransformScale ? transform.lossyScale.z : 1;

		Color col = Gizmos.color;
		Gizmos.color = Color.grey;

		if (areaType == CYCollisionInfo.AreaEnum.Ellipse)
		{                            
			Vector3 length = transform.forward * radiusLength * lossyScaleZ;
			Vector3 width = transform.right * radiusWidth * lossyScaleX;
			// The ellipse is drawn as a rectangle spanning the center plus or minus length and
			// width.
			Vector3 center = transform.position + transform.forward * lengthOffset + transform.right * widthOffset;

			Vector3 p1 = center + length - width;
			Vector3 p2 = center + length + width;
			Vector3 p3 = center - length - width;
			Vector3 p4 = center - length + width;

			Gizmos.DrawLine(p1, p2);
			Gizmos.DrawLine(p2, p4);
			Gizmos.DrawLine(p4, p3);
			Gizmos.DrawLine(p3, p1);
		}
		else if (areaType == CYCollisionInfo.AreaEnum.Circle)
		{                                    
			float radius_ = radius * lossyScaleX;                  

			Vector3 center = transform.position + transform.forward * lengthOffset + transform.right * widthOffset;
			Gizmos.DrawWireSphere(center, radius_);
		}

		Gizmos.color = col;
	}
}
