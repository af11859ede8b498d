/*
 * Keeps the scene camera and its transform in statics. A MainCamera sets them in Awake and clears
 * them on destroy, and the getters otherwise fall back to Camera.main.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
public class MainCamera : MonoBehaviour
{
	static public Camera Get
	{
		get
		{
			if (s_camera == null)
			{
				s_camera = Camera.main;
				if (s_camera != null)
				{
					s_transform = s_camera.transform;
				}
			}
			return s_camera;
		}
	}

	static public Transform Transform
	{
		get
		{
			if (s_camera == null)
			{
				s_camera = Camera.main;
				if (s_camera != null)
				{
					s_transform = s_camera.transform;
				}
			}
			return s_transform;
		}
	}

	protected void Awake()
	{
		s_camera = camera;
		s_transform = s_camera.transform;
	}

	protected void OnDestroy()
	{
		// Only the component whose camera is cached clears it, so destroying another instance
		// keeps the cache.
		if (s_camera == camera)
		{
			s_camera = null;
			s_transform = null;
		}
	}

	protected void Refresh()
	{
		s_camera = null;
		s_transform = null;
	}

	private static Camera s_camera = null;
	private static Transform s_transform = null;
}
