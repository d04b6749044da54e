// Stands in for the Unity engine's Rect: an axis-aligned 2D rectangle (x, y is the min corner).
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		float _xMin, _yMin, _width, _height;

		public Rect(float x, float y, float width, float height) { _xMin = x; _yMin = y; _width = width; _height = height; }
		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

		public float x { get { return _xMin; } set { _xMin = value; } }
		public float y { get { return _yMin; } set { _yMin = value; } }
		public float width { get { return _width; } set { _width = value; } }
		public float height { get { return _height; } set { _height = value; } }
		public Vector2 position { get { return new Vector2(_xMin, _yMin); } set { _xMin = value.x; _yMin = value.y; } }
		public Vector2 size { get { return new Vector2(_width, _height); } set { _width = value.x; _height = value.y; } }
		public Vector2 center
		{
			get { return new Vector2(_xMin + _width / 2f, _yMin + _height / 2f); }
			set { _xMin = value.x - _width / 2f; _yMin = value.y - _height / 2f; }
		}
		public Vector2 min => new Vector2(xMin, yMin);
		public Vector2 max => new Vector2(xMax, yMax);

		/// <summary>Setting a side moves that side only; the opposite side stays.</summary>
		public float xMin { get { return _xMin; } set { float oldMax = xMax; _xMin = value; _width = oldMax - _xMin; } }
		public float yMin { get { return _yMin; } set { float oldMax = yMax; _yMin = value; _height = oldMax - _yMin; } }
		public float xMax { get { return _width + _xMin; } set { _width = value - _xMin; } }
		public float yMax { get { return _height + _yMin; } set { _height = value - _yMin; } }

		public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		public bool Contains(Vector3 point) => Contains((Vector2)point);
		public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;

		public static bool operator ==(Rect lhs, Rect rhs) => lhs.Equals(rhs);
		public static bool operator !=(Rect lhs, Rect rhs) => !lhs.Equals(rhs);
		public bool Equals(Rect other) => _xMin == other._xMin && _yMin == other._yMin && _width == other._width && _height == other._height;
		public override bool Equals(object other) => other is Rect r && Equals(r);
		public override int GetHashCode() => HashCode.Combine(_xMin, _yMin, _width, _height);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
	}
}
