// Stands in for the Unity engine: Transform, the hierarchy with local and world space.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;
		[NonSerialized] internal Transform _parent;
		[NonSerialized] internal readonly List<Transform> _children = new List<Transform>();

		/// <summary>
		/// Set only when this transform's own local values or parent change; moving a parent leaves
		/// the children's flag untouched, unlike Unity, which flags the moved transform's children
		/// too.
		/// </summary>
		public bool hasChanged { get; set; } = true;

		//	Local space
		public Vector3 localPosition
		{
			get { return _localPosition; }
			set { _localPosition = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return _localRotation; }
			set { _localRotation = value; hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; hasChanged = true; }
		}

		public Vector3 localEulerAngles
		{
			get { return _localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		//	World space
		public Vector3 position
		{
			get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			// Multiplies the scales axis by axis and ignores rotation, so under a rotated,
			// non-uniformly scaled parent this gives a different value from Unity's lossyScale,
			// which is read from the world matrix.
			get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
				return _parent == null ? local : _parent.localToWorldMatrix * local;
			}
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = _localPosition + _localRotation * Vector3.Scale(_localScale, position);
			return _parent == null ? p : _parent.TransformPoint(p);
		}

		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = _parent == null ? position : _parent.InverseTransformPoint(position);
			return DivideScale(Quaternion.Inverse(_localRotation) * (p - _localPosition));
		}

		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }

		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

		public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }

		public Vector3 TransformVector(Vector3 vector)
		{
			Vector3 v = _localRotation * Vector3.Scale(_localScale, vector);
			return _parent == null ? v : _parent.TransformVector(v);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 v = _parent == null ? vector : _parent.InverseTransformVector(vector);
			return DivideScale(Quaternion.Inverse(_localRotation) * v);
		}

		Vector3 DivideScale(Vector3 v)
		{
			return new Vector3(_localScale.x == 0f ? 0f : v.x / _localScale.x, _localScale.y == 0f ? 0f : v.y / _localScale.y, _localScale.z == 0f ? 0f : v.z / _localScale.z);
		}

		//	Moving
		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}

		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }

		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

		public void Translate(Vector3 translation, Transform relativeTo)
		{
			position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
		}

		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
			{
				localRotation = _localRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }

		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Vector3 worldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
			rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }

		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir != Vector3.zero)
			{
				rotation = Quaternion.LookRotation(dir, worldUp);
			}
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		//	Hierarchy
		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p != null && p.IsChildOf(this))
			{
				Debug.LogError("Cannot parent " + name + " to one of its own children.");
				return;
			}
			GameObject go = gameObject;
			bool wasActive = go.activeInHierarchy;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (_parent != null)
			{
				_parent._children.Remove(this);
			}
			else
			{
				GameObject._roots.Remove(go);
			}
			_parent = p;
			if (p != null)
			{
				p._children.Add(this);
			}
			else if (!go._destroyed)
			{
				GameObject._roots.Add(go);
			}
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(ps.x == 0f ? scale.x : scale.x / ps.x, ps.y == 0f ? scale.y : scale.y / ps.y, ps.z == 0f ? scale.z : scale.z / ps.z);
			}
			hasChanged = true;
			if (wasActive != go.activeInHierarchy)
			{
				go.PropagateActive(!wasActive);
			}
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t._parent != null)
				{
					t = t._parent;
				}
				return t;
			}
		}

		public int childCount { get { return _children.Count; } }

		/// <summary>
		/// An index out of range throws List's ArgumentOutOfRangeException here; Unity throws a
		/// UnityException for a child out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return _children[index]; }

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				t = part == ".." ? t._parent : t._children.Find(c => c.name == part);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t._parent)
			{
				if (t == parent)
				{
					return true;
				}
			}
			return false;
		}

		public void DetachChildren()
		{
			foreach (Transform child in _children.ToArray())
			{
				child.SetParent(null, true);
			}
		}

		public int GetSiblingIndex() { return _parent != null ? _parent._children.IndexOf(this) : GameObject._roots.IndexOf(gameObject); }

		public void SetSiblingIndex(int index)
		{
			if (_parent != null)
			{
				_parent._children.Remove(this);
				_parent._children.Insert(Math.Max(0, Math.Min(index, _parent._children.Count)), this);
			}
			else if (GameObject._roots.Remove(gameObject))
			{
				GameObject._roots.Insert(Math.Max(0, Math.Min(index, GameObject._roots.Count)), gameObject);
			}
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }
	}

	public enum Space
	{
		World,
		Self
	}
}
