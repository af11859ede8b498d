using UnityEngine;

public static class CameraUtils
{
	/// <summary>
	/// How far along the direction from the bounds' centre the camera must stand, looking back at
	/// the centre, to have the whole bounds in view, clamped to the range. The view's up is world
	/// forward (or up, looking along forward), as LookAt gives it.
	/// </summary>
	public static float CalculateDistanceToBounds(Bounds _bounds, Vector3 _direction, Camera _camera, float _min, float _max)
	{
		Vector3 viewUp = (Mathf.Abs(_direction.normalized.y) > 0.5f) ? Vector3.forward : Vector3.up;
		Quaternion toView = Quaternion.Inverse(Quaternion.LookRotation(-_direction, viewUp));
		float tanHalfHeight = Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
		float tanHalfWidth = tanHalfHeight * _camera.aspect;
		Vector3 extents = _bounds.extents;

		float distance = _min;
		for (int corner = 0; corner < 8; corner++)
		{
			Vector3 offset = new Vector3(((corner & 1) != 0) ? extents.x : -extents.x, ((corner & 2) != 0) ? extents.y : -extents.y, ((corner & 4) != 0) ? extents.z : -extents.z);
			// The corner in view space: its depth from the camera is the distance plus z.
			Vector3 inView = toView * offset;
			float needed = Mathf.Max(Mathf.Abs(inView.x) / tanHalfWidth, Mathf.Abs(inView.y) / tanHalfHeight) - inView.z;
			distance = Mathf.Max(distance, needed);
		}
		return Mathf.Clamp(distance, _min, _max);
	}
}
