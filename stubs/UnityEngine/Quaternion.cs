// Stand-in for Unity's Quaternion: real rotation math, with Unity's Euler order (Z, then X, then Y).
namespace UnityEngine
{
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float _x, float _y, float _z, float _w)
		{
			x = _x;
			y = _y;
			z = _z;
			w = _w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion AngleAxis(float _angle, Vector3 _axis)
		{
			Vector3 axis = _axis.normalized;
			float half = _angle * Mathf.Deg2Rad * 0.5f;
			float sin = Mathf.Sin(half);
			return new Quaternion(axis.x * sin, axis.y * sin, axis.z * sin, Mathf.Cos(half));
		}

		public static Quaternion Euler(float _x, float _y, float _z)
		{
			return AngleAxis(_y, Vector3.up) * AngleAxis(_x, Vector3.right) * AngleAxis(_z, Vector3.forward);
		}

		public Vector3 eulerAngles
		{
			get
			{
				Vector3 forward = this * Vector3.forward;
				Vector3 right = this * Vector3.right;
				Vector3 up = this * Vector3.up;
				float x = Mathf.Asin(Mathf.Clamp(-forward.y, -1f, 1f));
				float y;
				float z;
				if (Mathf.Cos(x) > 1e-4f)
				{
					y = Mathf.Atan2(forward.x, forward.z);
					z = Mathf.Atan2(right.y, up.y);
				}
				else
				{
					y = Mathf.Atan2(-right.z, right.x);
					z = 0f;
				}
				return new Vector3(Mathf.Repeat(x * Mathf.Rad2Deg, 360f), Mathf.Repeat(y * Mathf.Rad2Deg, 360f), Mathf.Repeat(z * Mathf.Rad2Deg, 360f));
			}
		}

		/// <summary>
		/// The rotation whose forward is the given direction and whose up leans toward the given up.
		/// </summary>
		public static Quaternion LookRotation(Vector3 _forward, Vector3 _upwards)
		{
			Vector3 forward = _forward.normalized;
			// A zero direction gives identity without any message here, while Unity also logs that
			// the look rotation viewing vector is zero.
			if (forward == Vector3.zero)
			{
				return identity;
			}
			Vector3 right = Vector3.Cross(_upwards, forward).normalized;
			if (right == Vector3.zero)
			{
				right = Vector3.Cross(Mathf.Abs(forward.z) < 0.9f ? Vector3.forward : Vector3.right, forward).normalized;
			}
			Vector3 up = Vector3.Cross(forward, right);
			return FromAxes(right, up, forward);
		}

		public static Quaternion LookRotation(Vector3 _forward)
		{
			return LookRotation(_forward, Vector3.up);
		}

		private static Quaternion FromAxes(Vector3 _right, Vector3 _up, Vector3 _forward)
		{
			float trace = _right.x + _up.y + _forward.z;
			Quaternion q;
			if (trace > 0f)
			{
				float s = Mathf.Sqrt(trace + 1f) * 2f;
				q = new Quaternion((_up.z - _forward.y) / s, (_forward.x - _right.z) / s, (_right.y - _up.x) / s, 0.25f * s);
			}
			else if (_right.x > _up.y && _right.x > _forward.z)
			{
				float s = Mathf.Sqrt(1f + _right.x - _up.y - _forward.z) * 2f;
				q = new Quaternion(0.25f * s, (_up.x + _right.y) / s, (_forward.x + _right.z) / s, (_up.z - _forward.y) / s);
			}
			else if (_up.y > _forward.z)
			{
				float s = Mathf.Sqrt(1f + _up.y - _right.x - _forward.z) * 2f;
				q = new Quaternion((_up.x + _right.y) / s, 0.25f * s, (_forward.y + _up.z) / s, (_forward.x - _right.z) / s);
			}
			else
			{
				float s = Mathf.Sqrt(1f + _forward.z - _right.x - _up.y) * 2f;
				q = new Quaternion((_forward.x + _right.z) / s, (_forward.y + _up.z) / s, 0.25f * s, (_right.y - _up.x) / s);
			}
			return q;
		}

		public static Quaternion Inverse(Quaternion _rotation)
		{
			float norm = _rotation.x * _rotation.x + _rotation.y * _rotation.y + _rotation.z * _rotation.z + _rotation.w * _rotation.w;
			return new Quaternion(-_rotation.x / norm, -_rotation.y / norm, -_rotation.z / norm, _rotation.w / norm);
		}

		public static Quaternion operator *(Quaternion _a, Quaternion _b)
		{
			return new Quaternion(
				_a.w * _b.x + _a.x * _b.w + _a.y * _b.z - _a.z * _b.y,
				_a.w * _b.y + _a.y * _b.w + _a.z * _b.x - _a.x * _b.z,
				_a.w * _b.z + _a.z * _b.w + _a.x * _b.y - _a.y * _b.x,
				_a.w * _b.w - _a.x * _b.x - _a.y * _b.y - _a.z * _b.z);
		}

		public static Vector3 operator *(Quaternion _rotation, Vector3 _point)
		{
			Vector3 u = new Vector3(_rotation.x, _rotation.y, _rotation.z);
			Vector3 t = 2f * Vector3.Cross(u, _point);
			return _point + _rotation.w * t + Vector3.Cross(u, t);
		}

		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
	}
}
