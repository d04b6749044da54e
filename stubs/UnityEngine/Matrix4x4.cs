// Stands in for the Unity engine's Matrix4x4: a transform matrix for column vectors (Unity's convention).
using Num = System.Numerics;

namespace UnityEngine
{
	public struct Matrix4x4
	{
		// Held transposed, as System.Numerics works on row vectors.
		Num.Matrix4x4 _t;

		Matrix4x4(Num.Matrix4x4 transposed) { _t = transposed; }

		public static Matrix4x4 identity => new Matrix4x4(Num.Matrix4x4.Identity);

		/// <summary>Translation, rotation and scale: scales first, then rotates, then moves.</summary>
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			return new Matrix4x4(Num.Matrix4x4.CreateScale(s.x, s.y, s.z)
				* Num.Matrix4x4.CreateFromQuaternion(new Num.Quaternion(q.x, q.y, q.z, q.w))
				* Num.Matrix4x4.CreateTranslation(pos.x, pos.y, pos.z));
		}

		public Matrix4x4 inverse
		{
			get
			{
				Num.Matrix4x4 result;
				return Num.Matrix4x4.Invert(_t, out result) ? new Matrix4x4(result) : new Matrix4x4(default(Num.Matrix4x4));
			}
		}

		public Vector3 MultiplyPoint(Vector3 point)
		{
			Num.Vector4 v = Num.Vector4.Transform(new Num.Vector3(point.x, point.y, point.z), _t);
			return new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W);
		}

		public Vector3 MultiplyPoint3x4(Vector3 point) => From(Num.Vector3.Transform(new Num.Vector3(point.x, point.y, point.z), _t));
		public Vector3 MultiplyVector(Vector3 vector) => From(Num.Vector3.TransformNormal(new Num.Vector3(vector.x, vector.y, vector.z), _t));

		static Vector3 From(Num.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs) => new Matrix4x4(rhs._t * lhs._t);

		public override string ToString() => Num.Matrix4x4.Transpose(_t).ToString();
	}
}
