/*
 * Describes one flat collision area on a GameObject's XZ plane: either a circle of one radius or a
 * rectangle with half-widths along local x and z, centered at an offset from the transform.
 * SetRadius or SetExtent picks the shape and caches the corner angle and lengths that
 * GetPointOnBounds uses. PointIsInside sorts a point into inside, the buffer ring, or outside.
 * MyPosition, CenterOffset and both queries read the transform that Awake caches. Buffer feeds
 * both queries, but the base class returns zero for it, so its ring has no width here.
 */
using System;
using UnityEngine;

public class CYCollisionInfo : MonoBehaviour
{
	/// <summary>
	/// Picks the branch every switch takes; Surface falls to the defaults, where RadiusMax and
	/// RadiusMin return 0, PointIsInside reports outside and GetPointOnBounds returns Vector3.zero.
	/// </summary>
	public CYCollisionInfo.AreaEnum _areaType;

	protected float _radius;

	/// <summary>
	/// These 1.5 half-widths hold only until SetExtent or SetRadius overwrites them.
	/// </summary>
	protected float _extentX = 1.5f;

	protected float _extentZ = 1.5f;

	protected float _scaleFactor = 1f;

	/// <summary>
	/// Only x and z are written by the setters; PointIsInside subtracts the whole vector in local
	/// space.
	/// </summary>
	protected Vector3 _offset = Vector3.zero;

	/// <summary>
	/// Degrees from local forward to a corner, set only by SetExtent; extents of 2 and 2 give 45.
	/// </summary>
	private float _angleToCorner;

	/// <summary>
	/// Center-to-corner distance; extents 3 and 4 give 5.
	/// </summary>
	private float _lengthToCorner;

	/// <summary>
	/// The same distance with each extent grown by Buffer at the time SetExtent ran.
	/// </summary>
	private float _lengthToCornerBuffer;

	private Transform _transform;

	private Rigidbody _rigid;

	/// <summary>
	/// Local-space point that OnDrawGizmosSelected converts with TransformPoint and marks with a
	/// green wire sphere.
	/// </summary>
	private Vector3 PII;

	/// <summary>
	/// A positive value turns on the random inside/outside sampling in OnDrawGizmosSelected and
	/// sets the sample disc's radius.
	/// </summary>
	public float TestPointInside;

	/// <summary>
	/// A positive value turns on the random bounds-projection sampling in OnDrawGizmosSelected and
	/// sets the ray length.
	/// </summary>
	public float TestPointOnBounds;

	public Transform MyTransform
	{
		get
		{
			return this._transform;
		}
	}

	public Vector3 MyPosition
	{
		get
		{
			// World-space center of the area: the pivot plus the offset rotated into world space.
			return this._transform.position + this.CenterOffset;
		}
	}

	public Rigidbody MyRigid
	{
		get
		{
			return this._rigid;
		}
	}

	public float Radius
	{
		get
		{
			return this._radius;
		}
	}

	public float ExtentX
	{
		get
		{
			return this._extentX;
		}
	}

	public float ExtentZ
	{
		get
		{
			return this._extentZ;
		}
	}

	public float OffsetX
	{
		get
		{
			return this._offset.x;
		}
	}

	public float OffsetZ
	{
		get
		{
			return this._offset.z;
		}
	}

	public Vector3 CenterOffset
	{
		get
		{
			// Rotates the local offset by the forward and right axes and ignores offset.y; offset
			// (2,0,3) on an unrotated object gives (2,0,3).
			return this._transform.forward * this._offset.z + (this._transform.right * this._offset.x);
		}
	}

	public float ScaleFactor
	{
		get
		{
			return this._scaleFactor;
		}
		set
		{
			this._scaleFactor = value;
		}
	}

	public float AngleToCorner
	{
		get
		{
			return this._angleToCorner;
		}
	}

	public float Hypotenuse
	{
		get
		{
			return this._lengthToCorner;
		}
	}

	public float RadiusMax
	{
		get
		{
			// For a rectangle this is the larger half-width and RadiusMin the smaller; extents 2
			// and 5 give 5 and 2.
			switch (this._areaType)
			{
				case CYCollisionInfo.AreaEnum.radius:
				{
					return this._radius;
				}
				case CYCollisionInfo.AreaEnum.extents:
				{
					return Mathf.Max(this._extentX, this._extentZ);
				}
				default:
				{
					return 0f;
				}
			}
		}
	}

	public float RadiusMin
	{
		get
		{
			switch (this._areaType)
			{
				case CYCollisionInfo.AreaEnum.radius:
				{
					return this._radius;
				}
				case CYCollisionInfo.AreaEnum.extents:
				{
					return Mathf.Min(this._extentX, this._extentZ);
				}
				default:
				{
					return 0f;
				}
			}
		}
	}

	/// <summary>
	/// These base properties return a constant and their setters discard the value.
	/// </summary>
	public virtual float Priority
	{
		get
		{
			return 0f;
		}
		set
		{
		}
	}

	public virtual float Buffer
	{
		get
		{
			return 0f;
		}
		set
		{
		}
	}

	public virtual float ThreatLevel
	{
		get
		{
			return 0f;
		}
		set
		{
		}
	}

	public virtual bool Fixed
	{
		get
		{
			return false;
		}
		set
		{
		}
	}

	public virtual bool ActiveThreat
	{
		get
		{
			return false;
		}
		set
		{
		}
	}

	public virtual bool VerticalAvoidance
	{
		get
		{
			return false;
		}
		set
		{
		}
	}

	public CYCollisionInfo()
	{
	}

	public void SetRadius(float radius, float offsetx, float offsetz)
	{
		// Both extents are also set to the radius, but the corner angle and lengths are left at
		// their previous values.
		this._areaType = CYCollisionInfo.AreaEnum.radius;
		this._radius = radius;
		this._extentX = radius;
		this._extentZ = radius;
		this._offset.x = offsetx;
		this._offset.z = offsetz;
		this.SetCorners(radius, radius, offsetx, offsetz);
	}

	public void SetExtent(float extentx, float extentz, float offsetx, float offsetz)
	{
		this._areaType = CYCollisionInfo.AreaEnum.extents;
		this._radius = 0f;
		this._extentX = extentx;
		this._extentZ = extentz;
		this._offset.x = offsetx;
		this._offset.z = offsetz;
		// Atan(x/z) gives the corner's angle from forward; extents 1 and 3 give about 18.4
		// degrees, and a zero z with positive x gives 90.
		this._angleToCorner = Mathf.Atan(extentx / extentz) * Mathf.Rad2Deg;
		this._lengthToCorner = Mathf.Sqrt((this._extentX * this._extentX) + (this._extentZ * this._extentZ));
		// Buffer is read once here, so a later change to it does not reach this length until
		// SetExtent runs again.
		this._lengthToCornerBuffer = Mathf.Sqrt(((this._extentX + this.Buffer) * (this._extentX + this.Buffer)) + ((this._extentZ + this.Buffer) * (this._extentZ + this.Buffer)));
		// Called after every field is set, so an override sees the final values.
		this.SetCorners(extentx, extentz, offsetx, offsetz);
	}

	protected virtual void SetCorners(float extentx, float extentz, float offsetx, float offsetz)
	{
	}

	public virtual void SetBumpers(float projection)
	{
	}

	/// <summary>
	/// Returns true inside the area or its buffer ring and reports which through status; the circle
	/// edges are strict, so with radius 5 and buffer 2 a distance of 6 gives buffer and 7 gives
	/// outside.
	/// </summary>
	public bool PointIsInside(Vector3 p, out CYCollisionInfo.ContainEnum status)
	{
		status = CYCollisionInfo.ContainEnum.outside;
		bool contained = false;
		switch (this._areaType)
		{
			case CYCollisionInfo.AreaEnum.radius:
			{
				float distance = Vector3Extensions.Distance(p, this.MyPosition);
				if (distance < this._radius)
				{
					contained = true;
					status = CYCollisionInfo.ContainEnum.inside;
				}
				// Runs even after an inside hit, but status only changes while still outside, so
				// inside is kept.
				if (distance < this._radius + this.Buffer)
				{
					contained = true;
					if (status == CYCollisionInfo.ContainEnum.outside)
					{
						status = CYCollisionInfo.ContainEnum.buffer;
					}
				}
				break;
			}
			case CYCollisionInfo.AreaEnum.extents:
			{
				// Moving into local space and removing the offset lets the point be compared with
				// axis-aligned extents; y is ignored, and with extents 2 and 3 plus buffer 1 a
				// local (2.5,0,0) lands in buffer.
				p = this._transform.InverseTransformPoint(p) - this._offset;
				if (p.x > -this._extentX && p.x < this._extentX && p.z > -this._extentZ && p.z < this._extentZ)
				{
					contained = true;
					status = CYCollisionInfo.ContainEnum.inside;
				}
				float bufferedX = this._extentX + this.Buffer;
				float bufferedZ = this._extentZ + this.Buffer;
				if (p.x > -bufferedX && p.x < bufferedX && p.z > -bufferedZ && p.z < bufferedZ)
				{
					contained = true;
					if (status == CYCollisionInfo.ContainEnum.outside)
					{
						status = CYCollisionInfo.ContainEnum.buffer;
					}
				}
				break;
			}
		}
		return contained;
	}

	internal virtual bool VectorIntersects(Vector3 origin, Vector3 direction)
	{
		return false;
	}

	/// <summary>
	/// Projects direction v from the center onto the edge, optionally grown by Buffer; a zero v
	/// normalizes to zero and yields the center for both shapes.
	/// </summary>
	internal Vector3 GetPointOnBounds(Vector3 v, bool useBuffer = false)
	{
		float buffer = (!useBuffer ? 0f : this.Buffer);
		switch (this._areaType)
		{
			case CYCollisionInfo.AreaEnum.radius:
			{
				return this.MyPosition + (v.normalized * (this._radius + buffer));
			}
			case CYCollisionInfo.AreaEnum.extents:
			{
				// The ray is first stretched to the corner length, so it reaches at least as far
				// as any edge. It is then scaled back along itself onto the side it crosses.
				v = v.normalized * (!useBuffer ? this._lengthToCorner : this._lengthToCornerBuffer);
				// In local space the extents line up with the axes; the direction conversion keeps
				// the stretched length.
				v = this.MyTransform.InverseTransformDirection(v);
				float angle = Vector3Extensions.Angle(v, Vector3.forward);
				// Rays within the corner angle of forward or back cross a front or rear side, so
				// it is scaled by z. Any other ray crosses a left or right side, so it is scaled by x.
				if (angle <= this._angleToCorner || angle >= 180f - this._angleToCorner)
				{
					// Extents x 2 and z 4 give a corner angle near 26.6 and length near 4.47: a
					// forward ray (0,0,4.47) is scaled by 4/4.47 to (0,0,4), and a rightward ray
					// falls to the else branch and becomes (2,0,0).
					if (Mathf.Abs(v.z) > this._extentZ + buffer)
					{
						v = v * ((this._extentZ + buffer) / Mathf.Abs(v.z));
					}
				}
				else if (Mathf.Abs(v.x) > this._extentX + buffer)
				{
					v = v * ((this._extentX + buffer) / Mathf.Abs(v.x));
				}
				// The local edge vector is turned back into world space and placed at the center.
				return this.MyPosition + this.MyTransform.TransformDirection(v);
			}
			default:
			{
				return Vector3.zero;
			}
		}
	}

	private void Awake()
	{
		this._transform = base.transform;
		// GetComponent returns null when there is no Rigidbody, and MyRigid then reports null.
		this._rigid = base.GetComponent<Rigidbody>();
	}

	protected void OnDrawGizmos()
	{
		this.DoDrawGizmos();
	}

	/// <summary>
	/// Samples 25 random points in a disc around the pivot, not the offset center, and colors them
	/// blue outside, yellow in the buffer and red inside.
	/// </summary>
	protected virtual void OnDrawGizmosSelected()
	{
		this.DoDrawGizmos();
		if (this.TestPointInside > 0f)
		{
			for (int i = 0; i < 25; i++)
			{
				// insideUnitCircle lies in XY, so y is moved to z to lay the sample on the XZ
				// plane.
				Vector3 point = UnityEngine.Random.insideUnitCircle;
				point.z = point.y;
				point.y = 0f;
				point = point * this.TestPointInside;
				point = point + base.transform.position;
				CYCollisionInfo.ContainEnum status = CYCollisionInfo.ContainEnum.outside;
				this.PointIsInside(point, out status);
				switch (status)
				{
					case CYCollisionInfo.ContainEnum.outside:
					{
						Gizmos.color = Color.blue;
						break;
					}
					case CYCollisionInfo.ContainEnum.buffer:
					{
						Gizmos.color = Color.yellow;
						break;
					}
					case CYCollisionInfo.ContainEnum.inside:
					{
						Gizmos.color = Color.red;
						break;
					}
				}
				Gizmos.DrawSphere(point, 0.25f);
			}
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(base.transform.TransformPoint(this.PII), 0.35f);
		}
		if (this.TestPointOnBounds > 0f)
		{
			// Each of 10 random rays draws a green sample, a red point on the bounds and a yellow
			// point on the buffered bounds.
			for (int j = 0; j < 10; j++)
			{
				Vector3 direction = UnityEngine.Random.insideUnitCircle;
				direction.z = direction.y;
				direction.y = 0f;
				direction = direction * this.TestPointOnBounds;
				Gizmos.color = Color.green;
				Gizmos.DrawLine(this.MyPosition, this.MyPosition + direction);
				Gizmos.DrawSphere(this.MyPosition + direction, 0.25f);
				Vector3 pointOnBounds = this.GetPointOnBounds(direction, false);
				Gizmos.color = Color.red;
				Gizmos.DrawSphere(pointOnBounds, 0.25f);
				Vector3 pointOnBuffer = this.GetPointOnBounds(direction, true);
				Gizmos.color = Color.yellow;
				Gizmos.DrawSphere(pointOnBuffer, 0.25f);
			}
		}
	}

	/// <summary>
	/// Reads base.transform directly rather than the cached field, then draws the grey outline and,
	/// when there is an offset, a line from pivot to center.
	/// </summary>
	protected virtual void DoDrawGizmos()
	{
		Vector3 position = base.transform.position + this.CenterOffset;
		Gizmos.color = Color.grey;
		switch (this._areaType)
		{
			case CYCollisionInfo.AreaEnum.radius:
			{
				Gizmos.DrawWireSphere(position, this._radius);
				break;
			}
			case CYCollisionInfo.AreaEnum.extents:
			{
				this.DrawRectangle(position, base.transform.forward * this._extentZ, base.transform.right * this._extentX);
				break;
			}
		}
		if (this.CenterOffset != Vector3.zero)
		{
			Gizmos.DrawLine(base.transform.position, position);
		}
	}

	/// <summary>
	/// length and width are half-vectors, so each corner is center plus or minus both; a fifth line
	/// runs from the center to the front-left corner.
	/// </summary>
	protected virtual void DrawRectangle(Vector3 center, Vector3 length, Vector3 width)
	{
		Vector3 frontLeft = center + length - width;
		Vector3 frontRight = center + length + width;
		Vector3 backLeft = center - length - width;
		Vector3 backRight = center - length + width;
		Gizmos.DrawLine(frontLeft, frontRight);
		Gizmos.DrawLine(frontRight, backRight);
		Gizmos.DrawLine(backRight, backLeft);
		Gizmos.DrawLine(backLeft, frontLeft);
		Gizmos.DrawLine(center, frontLeft);
	}

	/// <summary>
	/// Circle and Ellipse share values with radius and extents, so every switch treats them
	/// identically.
	/// </summary>
	public enum AreaEnum : byte
	{
		radius,
		extents,
		Surface,
		Circle = radius,
		Ellipse = extents
	}

	public enum ContainEnum : byte
	{
		outside,
		buffer,
		inside
	}
}
