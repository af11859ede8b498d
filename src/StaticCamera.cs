/*
 * Places the camera above the tagged playable area, looking down at its centre from a distance
 * CameraUtils computes from the area's bounds, and turned to match the area's yaw. The placement
 * is redone whenever the aspect ratio changes.
 */
using UnityEngine;

[AddComponentMenu("Camera/Static Camera")]
public class StaticCamera : MainCamera
{
	private void Start()
	{
		GameObject go = GameObject.FindGameObjectWithTag("PlayableArea");
		if (go != null)
		{
			m_playableArea = go.GetComponent<PlayableArea>();
		}
	}

	private void Update()
	{
		if (m_playableArea != null)
		{
			Camera camera = base.camera;
			// m_lastAspect starts at 0, so the first Update after the area is found always places
			// the camera.
			if (m_lastAspect != camera.aspect)
			{
				Transform transform = base.transform;
				Bounds bounds = new Bounds(m_playableArea.transform.position, m_playableArea.transform.localScale);
				float d = CameraUtils.CalculateDistanceToBounds(bounds, Vector3.up, camera, 1.0f, 1000.0f);
				transform.position = bounds.center + (Vector3.up * d);
				transform.LookAt(bounds.center, Vector3.forward);
				transform.RotateAround(Vector3.up, m_playableArea.transform.eulerAngles.y * Mathf.Deg2Rad);

				m_lastAspect = camera.aspect;
			}
		}
	}

	private PlayableArea m_playableArea = null;
	private float m_lastAspect = 0.0f;
}
