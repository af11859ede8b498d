using UnityEngine;

public static class MathUtils
{
	/// <summary>
	/// The unit direction on XZ at the angle (degrees) from +Z toward +X, the way Unity's yaw turns
	/// (clockwise seen from above): Quaternion.Euler(0, angle, 0) * Vector3.forward.
	/// </summary>
	public static Vector3 DirectionOnXZ(float _degrees)
	{
		float radians = _degrees * Mathf.Deg2Rad;
		return new Vector3(Mathf.Sin(radians), 0f, Mathf.Cos(radians));
	}

	/// <summary>
	/// The angle of the vector on XZ, the inverse of DirectionOnXZ, in [0, 360).
	/// </summary>
	public static float AngleOnXZ(Vector3 _v)
	{
		float angle = Mathf.Repeat(Mathf.Atan2(_v.x, _v.z) * Mathf.Rad2Deg, 360f);
		return (angle < 360f) ? angle : 0f;
	}

	/// <summary>
	/// Whether the angle lies from start (included) to end (excluded), going the way angles rise;
	/// the range may cross 360.
	/// </summary>
	public static bool AngleInRange(float _angle, float _start, float _end)
	{
		return Mathf.Repeat(_angle - _start, 360f) < Mathf.Repeat(_end - _start, 360f);
	}

	/// <summary>
	/// The index wrapped into [0, length): -1 becomes length - 1.
	/// </summary>
	public static int Repeat(int _index, int _length)
	{
		int index = _index % _length;
		return (index < 0) ? index + _length : index;
	}
}
