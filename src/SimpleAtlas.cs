/*
 * Describes a grid of equal tiles in a square atlas and turns a frame index into its pixel or UV
 * rectangle; animations are frame ranges with a rate.
 */
using UnityEngine;

public class SimpleAtlas : ScriptableObject
{
	[System.Serializable]
	public class Animation
	{
		public int m_beginFrame;
		public int m_endFrame;
		public int m_frameRate;
	}

	public Animation[] m_animations;

	public int m_atlasResolution;
	public int m_tileWidth;
	public int m_tileHeight;
	public int m_tilesX;
	public int m_tilesY;
	public bool m_flipY;

	public Rect GetFrameRect(int _frameIndex)
	{
		// Frames run row by row; e.g. with 4 tiles across, frame 6 is column 2, row 1, and with
		// m_flipY and 4 rows it becomes row 2.
		int x = _frameIndex % m_tilesX;
		int y = _frameIndex / m_tilesX;

		if (m_flipY)
		{
			y = (m_tilesY - 1) - y;
		}

		return new Rect(x * m_tileWidth, y * m_tileHeight, m_tileWidth, m_tileHeight);
	}

	public Rect GetFrameUVRect(int _frameIndex)
	{
		int x = _frameIndex % m_tilesX;
		int y = _frameIndex / m_tilesX;

		if (m_flipY)
		{
			y = (m_tilesY - 1) - y;
		}

		// The same resolution scales both axes, e.g. a 64-pixel tile in a 512 atlas spans 0.125 in
		// U and V.
		float texel = 1f / m_atlasResolution;
		float uvWidth = m_tileWidth * texel;
		float uvHeight = m_tileHeight * texel;
		return new Rect(x * uvWidth, y * uvHeight, uvWidth, uvHeight);
	}
}
