/*
 * Keeps, for each difficulty index, inner and outer start and end parameters along the track
 * spline for the GrapplePoint on the same object, in both forward and reversed track directions.
 * GenerateBasicData moves the m_minT to m_maxT range onto the spline near the grapple point, then
 * pulls its ends in by curvature and difficulty. GenerateBasicReversedData mirrors that result
 * around the spline's MaxT, and OnReverseTrack swaps the two sets. Awake fills in any set that is
 * missing or does not have four entries.
 */
using UnityEngine;

[AddComponentMenu("AI/AI Grapple Point")]
[RequireComponent(typeof(GrapplePoint))]
public class AIGrapplePoint : MonoBehaviour
{
	/// <summary>
	/// Both tables are indexed by the integer value of AIDifficulty. At index 0 the curve-driven
	/// offset is scaled by 0.25 and 0.75 of the base offset is added, which narrows both ends. At
	/// index 3 only the full curve offset is applied.
	/// </summary>
	private static readonly float[] s_difficultyOffset = new float[] { 0.75f, 0.5f, 0.25f, 0f };
	private static readonly float[] s_difficultyScale = new float[] { 0.25f, 0.5f, 0.75f, 1.0f };

	/// <summary>
	/// Four spline parameters for one difficulty. The inner and outer pairs differ only when the
	/// sampled range curves.
	/// </summary>
	[System.Serializable]
	public class Data
	{
		public float m_innerStartT;
		public float m_outerStartT;
		public float m_innerEndT;
		public float m_outerEndT;

		public Data Clone()
		{
			return new Data()
			{
				m_innerStartT = this.m_innerStartT,
				m_outerStartT = this.m_outerStartT,
				m_innerEndT = this.m_innerEndT,
				m_outerEndT = this.m_outerEndT,

			};
		}
	}

	/// <summary>
	/// Hidden but serialized, so a generated set persists with the object. Once it has four
	/// entries, EnsurePerDifficultyData keeps it and does not regenerate it.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private Data[] m_perDifficultyData;

	[SerializeField]
	[HideInInspector]
	private Data[] m_perDifficultyDataReversed;

	/// <summary>
	/// Starting guesses for GetDefaultRange. OnReverseTrack mirrors them together with the core
	/// zone.
	/// </summary>
	public float m_minT;
	public float m_maxT;
	public float m_coreZoneStartT;
	public float m_coreZoneEndT;

	private GrapplePoint m_cachedGrapplePoint;

	public void EnsurePerDifficultyData()
	{
		// Filling the forward data calls back here and builds the reversed data before the forward
		// data is made, so the reversed data is built again after it.
		bool reversedMissing = m_perDifficultyDataReversed == null || m_perDifficultyDataReversed.Length != 4;
		if (m_perDifficultyData == null ||
			m_perDifficultyData.Length != 4)
		{
			m_perDifficultyData = new Data[4];
			for (int i = 0; i < 4; ++i)
			{
				m_perDifficultyData[i] = new Data();
				GenerateBasicData((AIDifficulty)i);
			}
		}

		if (reversedMissing)
		{
			m_perDifficultyDataReversed = new Data[4];
			for (int i = 0; i < 4; ++i)
			{
				m_perDifficultyDataReversed[i] = new Data();
				GenerateBasicReversedData((AIDifficulty)i);
			}
		}
	}

	void Awake()
	{
		EnsurePerDifficultyData();
	}

	void Start()
	{

	}

	/// <summary>
	/// With no spline, the outputs are m_minT and m_maxT unchanged. Otherwise each of the four
	/// passes does the same thing for each end: take the spline point and unit tangent at the
	/// current t, and slide the point along that tangent to the foot of the perpendicular from the
	/// grapple point's position. It then takes the spline t closest to that point and clamps it to
	/// startProp..endProp. Repeating the step brings both ends closer to the spline location beside
	/// the grapple point.
	/// </summary>
	public void GetDefaultRange(out float o_startT, out float o_endT)
	{
		o_startT = m_minT;
		o_endT = m_maxT;

		TrackSpline trackSpline = TargetGrapplePoint.TargetTrackSpline;
		if (trackSpline != null)
		{
			for (int i = 0; i < 4; ++i)
			{

				// Project the grapple points onto the trackspline
				Vector3 startScreenPos = trackSpline.PointAtT(o_startT);
				Vector3 startScreenTangent = trackSpline.TangentAtT(o_startT).normalized;

				float startDist = Vector3.Dot(TargetGrapplePoint.Position - startScreenPos, startScreenTangent);
				startScreenPos += startScreenTangent * startDist;

				o_startT = trackSpline.ClosestTTo(startScreenPos);
				o_startT = Mathf.Clamp(o_startT, TargetGrapplePoint.startProp, TargetGrapplePoint.endProp);

				Vector3 endScreenPos = trackSpline.PointAtT(o_endT);
				Vector3 endScreenTangent = trackSpline.TangentAtT(o_endT).normalized;

				float endDist = Vector3.Dot(TargetGrapplePoint.Position - endScreenPos, endScreenTangent);
				endScreenPos += endScreenTangent * endDist;

				o_endT = trackSpline.ClosestTTo(endScreenPos);
				o_endT = Mathf.Clamp(o_endT, TargetGrapplePoint.startProp, TargetGrapplePoint.endProp);
			}
		}
	}


	public void GenerateBasicData(AIDifficulty _difficulty)
	{
		EnsurePerDifficultyData();

		Data data = m_perDifficultyData[(int)_difficulty];
		TrackSpline trackSpline = TargetGrapplePoint.TargetTrackSpline;
		if (trackSpline != null)
		{
			float startT;
			float endT;
			GetDefaultRange(out startT, out endT);

			float DT = endT - startT;

			float totalCurve = 0.0f;
			// Samples curvature at four interior points, at fractions 0.2, 0.4, 0.6 and 0.8 of the
			// range, and sums them. A sum within ±0.5 counts as straight and leaves both offsets
			// at zero.
			for( int i=1; i<5; ++i )
			{
				float t = i / 5.0f;

				float curT = startT + (t * DT);
				totalCurve += trackSpline.CurveAtT( curT );
			}

			float offsetAmt = DT * 0.1f;
			float innerOffset = 0.0f;
			float outerOffset = 0.0f;
			if( totalCurve < -0.5f )	// Right
			{
				innerOffset = offsetAmt;
				outerOffset = -offsetAmt;
			}
			if( totalCurve > 0.5f )	// Left
			{
				innerOffset = -offsetAmt;
				outerOffset = offsetAmt;
			}

			float scale = s_difficultyScale[(int)_difficulty];
			float add = s_difficultyOffset[(int)_difficulty];
			// Worked example: start 10, end 20 gives offsetAmt 1. A right curve at index 0 gives
			// inner 1·0.25+0.75 = 1 and outer −0.25+0.75 = 0.5, so innerStart 11, outerStart 10.5,
			// innerEnd 19, outerEnd 19.5. At index 3 it gives outerStart 9 and outerEnd 21 before
			// clamping.
			innerOffset = innerOffset * scale + add * offsetAmt;
			outerOffset = outerOffset * scale + add * offsetAmt;

			float minProp = TargetGrapplePoint.startProp;
			float maxProp = TargetGrapplePoint.endProp;
			// The offset is added at the start and subtracted at the end, so a positive offset
			// narrows the range from both sides.
			data.m_innerStartT = Mathf.Clamp(startT + innerOffset, minProp, maxProp);
			data.m_outerStartT = Mathf.Clamp(startT + outerOffset, minProp, maxProp);
			data.m_innerEndT = Mathf.Clamp(endT - innerOffset, minProp, maxProp);
			data.m_outerEndT = Mathf.Clamp(endT - outerOffset, minProp, maxProp);
		}
		else
		{
			data.m_innerStartT = 0.0f;
			data.m_outerStartT = 0.0f;
			data.m_innerEndT = 0.0f;
			data.m_outerEndT = 0.0f;
		}
	}

	/// <summary>
	/// Mirrors the forward set around MaxT and swaps start with end. With MaxT 100, a forward
	/// innerStart of 11 and innerEnd of 19 become a reversed innerStart of 81 and innerEnd of 89.
	/// Without a spline, maxT is 0, so the results are the negated forward values.
	/// </summary>
	public void GenerateBasicReversedData(AIDifficulty _difficulty)
	{
		EnsurePerDifficultyData();

		Data revData = m_perDifficultyDataReversed[(int)_difficulty];
		Data fwdData = m_perDifficultyData[(int)_difficulty];

		if (revData != null &&
			fwdData != null)
		{
			float maxT = (TargetGrapplePoint.TargetTrackSpline != null) ? TargetGrapplePoint.TargetTrackSpline.MaxT : 0.0f;

			revData.m_innerStartT = maxT - fwdData.m_innerEndT;
			revData.m_outerStartT = maxT - fwdData.m_outerEndT;
			revData.m_innerEndT = maxT - fwdData.m_innerStartT;
			revData.m_outerEndT = maxT - fwdData.m_outerStartT;
		}
	}

	public Data GetData(AIDifficulty _difficulty)
	{
		return m_perDifficultyData[(int)_difficulty];
	}

	/// <summary>
	/// Stores the given object itself, not a copy, so later edits to it show through. Data.Clone
	/// gives an independent copy.
	/// </summary>
	public void SetData(AIDifficulty _difficulty, Data _data)
	{
		m_perDifficultyData[(int)_difficulty] = _data;
	}

	public Data GetReversedData(AIDifficulty _difficulty)
	{
		return m_perDifficultyDataReversed[(int)_difficulty];
	}

	public void SetReversedData(AIDifficulty _difficulty, Data _data)
	{
		m_perDifficultyDataReversed[(int)_difficulty] = _data;
	}

	public GrapplePoint TargetGrapplePoint
	{
		get
		{
			// Fetched on first use and cached. RequireComponent keeps a GrapplePoint on the same
			// object.
			if (m_cachedGrapplePoint == null)
			{
				m_cachedGrapplePoint = GetComponent<GrapplePoint>();
			}

			return m_cachedGrapplePoint;
		}
	}

	/// <summary>
	/// Besides swapping the two data sets, it mirrors the ranges around MaxT. With MaxT 100, a
	/// range of 10..20 becomes 80..90. Calling it twice with the same MaxT restores the original
	/// values.
	/// </summary>
	public void OnReverseTrack()
	{
		{
			// Swap the data
			Data[] temp = m_perDifficultyData;
			m_perDifficultyData = m_perDifficultyDataReversed;
			m_perDifficultyDataReversed = temp;


			float maxT = (TargetGrapplePoint.TargetTrackSpline != null) ? TargetGrapplePoint.TargetTrackSpline.MaxT : 0.0f;

			// Modify the min/max
			float minTTemp = m_minT;
			float maxTTemp = m_maxT;
			m_minT = maxT - maxTTemp;
			m_maxT = maxT - minTTemp;

			float minCoreTTemp = m_coreZoneStartT;
			float maxCoreTTemp = m_coreZoneEndT;
			m_coreZoneStartT = maxT - maxCoreTTemp;
			m_coreZoneEndT = maxT - minCoreTTemp;
		}
	}

}
