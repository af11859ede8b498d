/*
 * Captures one rendered frame into a Texture2D of a requested size and hands it to a callback.
 * PerformCapture checks the request, stores it and enables the component. Being enabled is what
 * lets OnRenderImage run. OnRenderImage downsamples or copies the source into a temporary render
 * texture, reads its pixels back and invokes the callback. It then passes the frame through
 * unchanged and disables itself. Only one capture can be pending, because m_callback stays set
 * until the texture is delivered.
 */
using UnityEngine;

public class ScreenCapture : MonoBehaviour
{
	private static ScreenCapture s_screenCapture = null;

	private Material m_downsampleMaterial;
	private System.Action<Texture2D> m_callback;
	private int m_width;
	private int m_height;
	private bool m_includeAlpha;

	public Shader m_downsampleShader;

	private void Awake()
	{
		// The first instance becomes the one returned by Get; later instances leave it unchanged.
		if (s_screenCapture == null)
		{
			s_screenCapture = this;
		}

		if (m_downsampleShader == null)
		{
			m_downsampleShader = Shader.Find("Hidden/BlurEffectConeTap");
		}
		// Starts disabled so OnRenderImage does no work until a capture is requested.
		enabled = false;
	}

	private void OnDestroy()
	{
		if (s_screenCapture == this)
		{
			s_screenCapture = null;
		}

		if (m_downsampleMaterial != null)
		{
			Destroy(m_downsampleMaterial);
		}
	}

	private Material DownsampleMaterial
	{
		get
		{
			// Created on first use from m_downsampleShader; DontSave keeps it out of saved scenes,
			// and OnDestroy destroys it.
			if (m_downsampleMaterial == null)
			{
				m_downsampleMaterial = new Material(m_downsampleShader);
				m_downsampleMaterial.hideFlags = HideFlags.DontSave;
			}
			return m_downsampleMaterial;
		}
	}

	public static ScreenCapture Get
	{
		get
		{
			return s_screenCapture;
		}
	}

	public bool PerformCapture(int _width, int _height, bool _includeAlpha, System.Action<Texture2D> _callback)
	{
		if (SystemInfo.supportsImageEffects == false)
		{
			return false;
		}

		if (m_downsampleShader == null)
		{
			return false;
		}

		if (DownsampleMaterial.shader.isSupported == false)
		{
			return false;
		}

		if (_width < 1)
		{
			return false;
		}

		if (_height < 1)
		{
			return false;
		}

		if (_callback == null)
		{
			return false;
		}

		// A request made while another is pending is rejected.
		if (m_callback != null)
		{
			return false;
		}

		m_callback = _callback;
		m_width = _width;
		m_height = _height;
		m_includeAlpha = _includeAlpha;

		enabled = true;
		return true;
	}

	private void OnRenderImage(RenderTexture _source, RenderTexture _destination)
	{
		if (m_callback != null)
		{
			RenderTexture capture = RenderTexture.GetTemporary(m_width, m_height);
			// Example: from a 1920x1080 source, a 640x360 request fits within half size (960x540)
			// and gets the four-tap downsample, while 1280x720 falls back to a plain Blit.
			if (m_width <= _source.width / 2 && m_height <= _source.height / 2)
			{
				Graphics.BlitMultiTap(_source, capture, DownsampleMaterial, new Vector2(-1f, -1f), new Vector2(-1f, 1f), new Vector2(1f, 1f), new Vector2(1f, -1f));
			}
			else
			{
				Graphics.Blit(_source, capture);
			}

			TextureFormat format = m_includeAlpha ? TextureFormat.ARGB32 : TextureFormat.RGB24;
			Texture2D texture = new Texture2D(m_width, m_height, format, false);
			RenderTexture.active = capture;
			texture.ReadPixels(new Rect(0f, 0f, m_width, m_height), 0, 0);
			texture.Apply();

			// Restores the destination as the active target before the temporary texture is
			// released.
			RenderTexture.active = _destination;
			RenderTexture.ReleaseTemporary(capture);

			m_callback(texture);
			m_callback = null;
		}

		Graphics.Blit(_source, _destination);
		enabled = false;
	}
}
