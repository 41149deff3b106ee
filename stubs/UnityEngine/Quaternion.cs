// Stand-in for Unity's Quaternion: a unit rotation, with Euler angles in degrees applied z, then x,
// then y, computed for real.
namespace UnityEngine
{
	public struct Quaternion
	{
		public float x, y, z, w;
		Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion Euler(float x, float y, float z)
		{
			return FromRadians(x * Mathf.Deg2Rad, y * Mathf.Deg2Rad, z * Mathf.Deg2Rad);
		}
		public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }
		// The older form: the same rotation, its angles given in radians.
		public static Quaternion EulerAngles(float x, float y, float z) { return FromRadians(x, y, z); }

		static Quaternion FromRadians(float x, float y, float z)
		{
			Quaternion qx = Axis(1f, 0f, 0f, x), qy = Axis(0f, 1f, 0f, y), qz = Axis(0f, 0f, 1f, z);
			return qy * qx * qz;
		}
		static Quaternion Axis(float ax, float ay, float az, float angle)
		{
			float s = (float)System.Math.Sin(angle * 0.5f);
			return new Quaternion(ax * s, ay * s, az * s, (float)System.Math.Cos(angle * 0.5f));
		}

		// Angles in degrees, each in [0, 360), that Euler turns back into this rotation.
		public Vector3 eulerAngles
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, this, Vector3.one);
				float sx = Mathf.Clamp(-m.m12, -1f, 1f);
				float ax = (float)System.Math.Asin(sx), ay, az;
				if (System.Math.Abs(sx) < 0.99999f)
				{
					ay = (float)System.Math.Atan2(m.m02, m.m22);
					az = (float)System.Math.Atan2(m.m10, m.m11);
				}
				else
				{
					ay = (float)System.Math.Atan2(-m.m20, m.m00);
					az = 0f;
				}
				return new Vector3(Wrap(ax * Mathf.Rad2Deg), Wrap(ay * Mathf.Rad2Deg), Wrap(az * Mathf.Rad2Deg));
			}
			set { this = Euler(value); }
		}
		static float Wrap(float deg)
		{
			deg %= 360f;
			if (deg < 0f) deg += 360f;
			return deg == 0f ? 0f : deg;
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			// v + 2w(u x v) + 2u x (u x v), u = (x, y, z)
			float cx = q.y * v.z - q.z * v.y, cy = q.z * v.x - q.x * v.z, cz = q.x * v.y - q.y * v.x;
			float dx = q.y * cz - q.z * cy, dy = q.z * cx - q.x * cz, dz = q.x * cy - q.y * cx;
			return new Vector3(v.x + 2f * (q.w * cx + dx), v.y + 2f * (q.w * cy + dy), v.z + 2f * (q.w * cz + dz));
		}

		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
	}
}
