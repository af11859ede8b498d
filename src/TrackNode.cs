using UnityEngine;

/// <summary>
/// A point of a TrackSpline, in the spline's space; shared by reference with the hubs that move it.
/// It faces along the direction of travel.
/// </summary>
[System.Serializable]
public class TrackNode
{
	public Vector3 position;
	public Quaternion rotation = Quaternion.identity;
	public float width = 5f;			// Half the road's width: the edges lie at +-width * right
	public float m_roofHeight = 4f;	// Height of the surround's roof above the road
	public TrackCrossSection crossSection;

	public Vector3 right { get { return rotation * Vector3.right; } }
}

/// <summary>
/// The road's profile, the same either side of the centre line: a camber falling from the centre to
/// the gutters' inner points, then gutters rising to the edges.
/// </summary>
[System.Serializable]
public class TrackCrossSection
{
	public float m_camber;			// Height of the centre above the gutters' inner points
	public float m_gutterHeight;	// Height of the edges above the gutters' inner points
	public float m_gutterWidthProp = TrackUtils.C_gutterWidthProp;	// Share of each half a gutter takes

	/// <summary>
	/// The height at widthProp, 0 on the centre line to 1 at the edge.
	/// </summary>
	public float Evaluate(float _widthProp)
	{
		float inner = 1f - m_gutterWidthProp;
		if (_widthProp <= inner)
		{
			float prop = _widthProp / inner;
			return m_camber * (1f - prop * prop);
		}
		return m_gutterHeight * (_widthProp - inner) / m_gutterWidthProp;
	}

	/// <summary>
	/// count widthProps from -1 to 1: the edges, the gutters' inner points, and the rest evenly
	/// between those.
	/// </summary>
	public float[] GetDistribution(int _count)
	{
		float inner = 1f - m_gutterWidthProp;
		float[] distribution = new float[_count];
		distribution[0] = -1f;
		distribution[_count - 1] = 1f;
		for (int i = 1; i < _count - 1; ++i)
		{
			distribution[i] = Mathf.Lerp(-inner, inner, (i - 1f) / (_count - 3f));
		}
		return distribution;
	}
}

public static class TrackUtils
{
	public const int C_subdivisionsWidth = 10;		// Quads across the road
	public const float C_gutterWidthProp = 0.1f;	// Share of each half of the road a gutter takes

	public static float[] DefaultCrossSectionDistribution()
	{
		return new TrackCrossSection().GetDistribution(C_subdivisionsWidth + 1);
	}
}

/// <summary>
/// The baked lightmap a track piece's renderer uses.
/// </summary>
[AddComponentMenu("Track/Track Lighting")]
public class TrackLighting : MonoBehaviour
{
	public int lightmapIndex = -1;
	public Vector4 lightmapTilingOffset = new Vector4(1f, 1f, 0f, 0f);
}
