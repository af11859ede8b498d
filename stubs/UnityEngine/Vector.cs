// Stand-in for Unity's vector types: Vector2, Vector3 and Vector4, with Unity's operators and helpers.
namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float _x, float _y)
		{
			x = _x;
			y = _y;
		}

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }

		public float magnitude { get { return Mathf.Sqrt(x * x + y * y); } }

		public static Vector2 Min(Vector2 _lhs, Vector2 _rhs)
		{
			return new Vector2(Mathf.Min(_lhs.x, _rhs.x), Mathf.Min(_lhs.y, _rhs.y));
		}

		public static Vector2 Max(Vector2 _lhs, Vector2 _rhs)
		{
			return new Vector2(Mathf.Max(_lhs.x, _rhs.x), Mathf.Max(_lhs.y, _rhs.y));
		}

		public static Vector2 Scale(Vector2 _a, Vector2 _b)
		{
			return new Vector2(_a.x * _b.x, _a.y * _b.y);
		}

		public static Vector2 operator +(Vector2 _a, Vector2 _b) { return new Vector2(_a.x + _b.x, _a.y + _b.y); }
		public static Vector2 operator -(Vector2 _a, Vector2 _b) { return new Vector2(_a.x - _b.x, _a.y - _b.y); }
		public static Vector2 operator -(Vector2 _a) { return new Vector2(-_a.x, -_a.y); }
		public static Vector2 operator *(Vector2 _a, float _d) { return new Vector2(_a.x * _d, _a.y * _d); }
		public static Vector2 operator *(float _d, Vector2 _a) { return new Vector2(_a.x * _d, _a.y * _d); }
		public static Vector2 operator /(Vector2 _a, float _d) { return new Vector2(_a.x / _d, _a.y / _d); }
		public static bool operator ==(Vector2 _a, Vector2 _b) { return (_a - _b).magnitude < 1e-5f; }
		public static bool operator !=(Vector2 _a, Vector2 _b) { return !(_a == _b); }
		public static implicit operator Vector3(Vector2 _v) { return new Vector3(_v.x, _v.y, 0f); }
		public static implicit operator Vector2(Vector3 _v) { return new Vector2(_v.x, _v.y); }

		public override bool Equals(object _other) { return (_other is Vector2) && x == ((Vector2)_other).x && y == ((Vector2)_other).y; }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
		public override string ToString() { return string.Format("({0:F1}, {1:F1})", x, y); }
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float _x, float _y, float _z)
		{
			x = _x;
			y = _y;
			z = _z;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return Mathf.Sqrt(sqrMagnitude); } }

		/// <summary>
		/// As in Unity, a vector too short to normalise gives zero.
		/// </summary>
		public Vector3 normalized
		{
			get
			{
				float length = magnitude;
				return (length > 1e-5f) ? this / length : zero;
			}
		}

		public void Normalize()
		{
			this = normalized;
		}

		public static float Dot(Vector3 _a, Vector3 _b)
		{
			return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z;
		}

		public static Vector3 Cross(Vector3 _a, Vector3 _b)
		{
			return new Vector3(_a.y * _b.z - _a.z * _b.y, _a.z * _b.x - _a.x * _b.z, _a.x * _b.y - _a.y * _b.x);
		}

		public static float Distance(Vector3 _a, Vector3 _b)
		{
			return (_a - _b).magnitude;
		}

		public static Vector3 Lerp(Vector3 _from, Vector3 _to, float _t)
		{
			_t = Mathf.Clamp01(_t);
			return _from + (_to - _from) * _t;
		}

		public static Vector3 Scale(Vector3 _a, Vector3 _b)
		{
			return new Vector3(_a.x * _b.x, _a.y * _b.y, _a.z * _b.z);
		}

		public static Vector3 Min(Vector3 _a, Vector3 _b)
		{
			return new Vector3(Mathf.Min(_a.x, _b.x), Mathf.Min(_a.y, _b.y), Mathf.Min(_a.z, _b.z));
		}

		public static Vector3 Max(Vector3 _a, Vector3 _b)
		{
			return new Vector3(Mathf.Max(_a.x, _b.x), Mathf.Max(_a.y, _b.y), Mathf.Max(_a.z, _b.z));
		}

		public static Vector3 operator +(Vector3 _a, Vector3 _b) { return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z); }
		public static Vector3 operator -(Vector3 _a, Vector3 _b) { return new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z); }
		public static Vector3 operator -(Vector3 _a) { return new Vector3(-_a.x, -_a.y, -_a.z); }
		public static Vector3 operator *(Vector3 _a, float _d) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
		public static Vector3 operator *(float _d, Vector3 _a) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
		public static Vector3 operator /(Vector3 _a, float _d) { return new Vector3(_a.x / _d, _a.y / _d, _a.z / _d); }

		/// <summary>
		/// Unity's approximate equality.
		/// </summary>
		public static bool operator ==(Vector3 _a, Vector3 _b) { return (_a - _b).sqrMagnitude < 9.99999944e-11f; }
		public static bool operator !=(Vector3 _a, Vector3 _b) { return !(_a == _b); }

		public override bool Equals(object _other) { return (_other is Vector3) && x == ((Vector3)_other).x && y == ((Vector3)_other).y && z == ((Vector3)_other).z; }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
	}

	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float _x, float _y, float _z, float _w)
		{
			x = _x;
			y = _y;
			z = _z;
			w = _w;
		}

		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
	}
}
