// Stand-in for Unity's Mathf, Random, Color, Color32, Rect and Bounds: plain real math.
namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)System.Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Sin(float _f) { return (float)System.Math.Sin(_f); }
		public static float Cos(float _f) { return (float)System.Math.Cos(_f); }
		public static float Tan(float _f) { return (float)System.Math.Tan(_f); }
		public static float Asin(float _f) { return (float)System.Math.Asin(_f); }
		public static float Atan2(float _y, float _x) { return (float)System.Math.Atan2(_y, _x); }
		public static float Sqrt(float _f) { return (float)System.Math.Sqrt(_f); }
		public static float Abs(float _f) { return System.Math.Abs(_f); }
		public static float Min(float _a, float _b) { return (_a < _b) ? _a : _b; }
		public static int Min(int _a, int _b) { return (_a < _b) ? _a : _b; }
		public static float Max(float _a, float _b) { return (_a > _b) ? _a : _b; }
		public static float Round(float _f) { return (float)System.Math.Round(_f); }
		public static float Floor(float _f) { return (float)System.Math.Floor(_f); }
		public static int FloorToInt(float _f) { return (int)System.Math.Floor(_f); }
		public static int RoundToInt(float _f) { return (int)System.Math.Round(_f); }

		public static float Clamp(float _value, float _min, float _max)
		{
			return (_value < _min) ? _min : ((_value > _max) ? _max : _value);
		}

		public static int Clamp(int _value, int _min, int _max)
		{
			return (_value < _min) ? _min : ((_value > _max) ? _max : _value);
		}

		public static float Clamp01(float _value)
		{
			return Clamp(_value, 0f, 1f);
		}

		public static float Lerp(float _from, float _to, float _t)
		{
			return _from + (_to - _from) * Clamp01(_t);
		}

		public static float Repeat(float _t, float _length)
		{
			// Unity also clamps this result to between 0 and _length. This stub does not, so float
			// rounding can leave the result just outside that range.
			return _t - Floor(_t / _length) * _length;
		}

		/// <summary>
		/// The shortest signed difference between two angles in degrees, in [-180, 180].
		/// </summary>
		public static float DeltaAngle(float _current, float _target)
		{
			float delta = Repeat(_target - _current, 360f);
			return (delta > 180f) ? delta - 360f : delta;
		}
	}

	public static class Random
	{
		private static readonly System.Random s_random = new System.Random();

		public static float Range(float _min, float _max)
		{
			// Values come from System.Random's NextDouble, which is below 1, so this stub never
			// returns _max itself, while Unity's float Range can return _max. The numbers also
			// differ from Unity's own generator.
			return _min + (float)s_random.NextDouble() * (_max - _min);
		}

		/// <summary>
		/// A point picked evenly inside the sphere of radius 1.
		/// </summary>
		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 point;
				do
				{
					point = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				}
				while (point.sqrMagnitude > 1f);
				return point;
			}
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float _r, float _g, float _b, float _a)
		{
			r = _r;
			g = _g;
			b = _b;
			a = _a;
		}

		public Color(float _r, float _g, float _b) : this(_r, _g, _b, 1f)
		{
		}

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

		public static Color operator *(Color _a, float _b) { return new Color(_a.r * _b, _a.g * _b, _a.b * _b, _a.a * _b); }
		public static Color operator +(Color _a, Color _b) { return new Color(_a.r + _b.r, _a.g + _b.g, _a.b + _b.b, _a.a + _b.a); }

		public static implicit operator Color(Color32 _c)
		{
			return new Color(_c.r / 255f, _c.g / 255f, _c.b / 255f, _c.a / 255f);
		}

		public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte _r, byte _g, byte _b, byte _a)
		{
			r = _r;
			g = _g;
			b = _b;
			a = _a;
		}

		public static implicit operator Color32(Color _c)
		{
			return new Color32(ToByte(_c.r), ToByte(_c.g), ToByte(_c.b), ToByte(_c.a));
		}

		private static byte ToByte(float _f)
		{
			return (byte)Mathf.Clamp(Mathf.RoundToInt(_f * 255f), 0, 255);
		}

		public override string ToString() { return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a); }
	}

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float _left, float _top, float _width, float _height)
		{
			x = _left;
			y = _top;
			width = _width;
			height = _height;
		}

		public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
	}

	public struct Bounds
	{
		private Vector3 m_center;
		private Vector3 m_extents;

		public Bounds(Vector3 _center, Vector3 _size)
		{
			m_center = _center;
			m_extents = _size * 0.5f;
		}

		public Vector3 center { get { return m_center; } set { m_center = value; } }
		public Vector3 extents { get { return m_extents; } set { m_extents = value; } }
		public Vector3 size { get { return m_extents * 2f; } set { m_extents = value * 0.5f; } }
		public Vector3 min { get { return m_center - m_extents; } }
		public Vector3 max { get { return m_center + m_extents; } }

		public void SetMinMax(Vector3 _min, Vector3 _max)
		{
			m_extents = (_max - _min) * 0.5f;
			m_center = _min + m_extents;
		}

		public void Encapsulate(Vector3 _point)
		{
			SetMinMax(Vector3.Min(min, _point), Vector3.Max(max, _point));
		}

		public override string ToString() { return string.Format("Center: {0}, Extents: {1}", m_center, m_extents); }
	}
}
