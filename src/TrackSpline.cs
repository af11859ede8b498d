using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A road's centre line through its nodes (kept in this object's space). Each pair of nodes is
/// joined by a cubic Hermite segment that leaves and reaches each node along its forward, so the
/// nodes a hub rewrites steer the curve. t is the distance along the curve: 0 at the head (the
/// first node), MaxT at the tail (the last).
/// </summary>
[AddComponentMenu("Track/Track Spline")]
public class TrackSpline : MonoBehaviour
{
	private const int c_samplesPerSegment = 16;
	private const float c_curveStep = 1f;

	public List<TrackNode> nodes = new List<TrackNode>();
	public bool roofFromMinHeight;

	// The hubs at the ends, and this spline's sector in each
	public TrackHub m_headHub;
	public int m_headSector;
	public TrackHub m_tailHub;
	public int m_tailSector;

	public TrackNode NodeAtHead { get { return nodes[0]; } }
	public TrackNode NodeAtTail { get { return nodes[nodes.Count - 1]; } }
	public Vector3 PointAtHead { get { return transform.TransformPoint(NodeAtHead.position); } }
	public Vector3 PointAtTail { get { return transform.TransformPoint(NodeAtTail.position); } }

	public float MaxT
	{
		get
		{
			Vector3[] points;
			float[] lengths;
			Sample(out points, out lengths);
			return lengths[lengths.Length - 1];
		}
	}

	public void ConnectHubToHead(TrackHub _hub, int _sectorIndex)
	{
		m_headHub = _hub;
		m_headSector = _sectorIndex;
	}

	public void ConnectHubToTail(TrackHub _hub, int _sectorIndex)
	{
		m_tailHub = _hub;
		m_tailSector = _sectorIndex;
	}

	public Vector3 PointAtT(float _t)
	{
		Vector3 point, tangent;
		EvaluateAtT(_t, out point, out tangent);
		return transform.TransformPoint(point);
	}

	/// <summary>
	/// The unit direction of travel at t, in world space.
	/// </summary>
	public Vector3 TangentAtT(float _t)
	{
		Vector3 point, tangent;
		EvaluateAtT(_t, out point, out tangent);
		return transform.TransformDirection(tangent).normalized;
	}

	/// <summary>
	/// The t of the curve's point nearest the world point, found on the sampled curve's chords.
	/// </summary>
	public float ClosestTTo(Vector3 _worldPoint)
	{
		Vector3[] points;
		float[] lengths;
		Sample(out points, out lengths);
		float bestT = 0f;
		float bestSqrDistance = float.MaxValue;
		for (int i = 1; i < points.Length; ++i)
		{
			Vector3 chord = points[i] - points[i - 1];
			float prop = Mathf.Clamp01(Vector3.Dot(_worldPoint - points[i - 1], chord) / Mathf.Max(chord.sqrMagnitude, 1e-8f));
			float sqrDistance = (points[i - 1] + chord * prop - _worldPoint).sqrMagnitude;
			if (sqrDistance < bestSqrDistance)
			{
				bestSqrDistance = sqrDistance;
				bestT = Mathf.Lerp(lengths[i - 1], lengths[i], prop);
			}
		}
		return bestT;
	}

	/// <summary>
	/// The turn rate on XZ at t, in degrees per unit of t: positive where the road bends left (its
	/// heading, as MathUtils.AngleOnXZ measures it, falling), negative to the right.
	/// </summary>
	public float CurveAtT(float _t)
	{
		float maxT = MaxT;
		float startT = Mathf.Clamp(_t - c_curveStep, 0f, maxT);
		float endT = Mathf.Clamp(_t + c_curveStep, 0f, maxT);
		if (endT <= startT)
		{
			return 0f;
		}
		float turn = Mathf.DeltaAngle(MathUtils.AngleOnXZ(TangentAtT(endT)), MathUtils.AngleOnXZ(TangentAtT(startT)));
		return turn / (endT - startT);
	}

	/// <summary>
	/// The point and derivative, in this object's space, at u (0 to 1) along a segment. The
	/// tangents are the nodes' forwards scaled by the segment's chord length.
	/// </summary>
	private void Evaluate(int _segment, float _u, out Vector3 o_point, out Vector3 o_tangent)
	{
		TrackNode from = nodes[_segment];
		TrackNode to = nodes[_segment + 1];
		float chord = (to.position - from.position).magnitude;
		Vector3 fromTangent = from.rotation * Vector3.forward * chord;
		Vector3 toTangent = to.rotation * Vector3.forward * chord;
		float u2 = _u * _u;
		float u3 = u2 * _u;
		o_point = (2f * u3 - 3f * u2 + 1f) * from.position + (u3 - 2f * u2 + _u) * fromTangent +
			(3f * u2 - 2f * u3) * to.position + (u3 - u2) * toTangent;
		o_tangent = (6f * u2 - 6f * _u) * from.position + (3f * u2 - 4f * _u + 1f) * fromTangent +
			(6f * _u - 6f * u2) * to.position + (3f * u2 - 2f * _u) * toTangent;
	}

	/// <summary>
	/// World points at even steps of u along every segment, and the distance along the curve to each.
	/// </summary>
	private void Sample(out Vector3[] o_points, out float[] o_lengths)
	{
		int numSegments = nodes.Count - 1;
		o_points = new Vector3[numSegments * c_samplesPerSegment + 1];
		o_lengths = new float[o_points.Length];
		for (int i = 0; i < o_points.Length; ++i)
		{
			int segment = Mathf.Min(i / c_samplesPerSegment, numSegments - 1);
			Vector3 point, tangent;
			Evaluate(segment, (float)(i - segment * c_samplesPerSegment) / c_samplesPerSegment, out point, out tangent);
			o_points[i] = transform.TransformPoint(point);
			o_lengths[i] = (i == 0) ? 0f : o_lengths[i - 1] + (o_points[i] - o_points[i - 1]).magnitude;
		}
	}

	/// <summary>
	/// The local point and derivative at t, clamped to [0, MaxT].
	/// </summary>
	private void EvaluateAtT(float _t, out Vector3 o_point, out Vector3 o_tangent)
	{
		Vector3[] points;
		float[] lengths;
		Sample(out points, out lengths);
		int i = 1;
		while (i < lengths.Length - 1 && lengths[i] < _t)
		{
			++i;
		}
		float prop = Mathf.Clamp01((_t - lengths[i - 1]) / Mathf.Max(lengths[i] - lengths[i - 1], 1e-6f));
		float sample = (i - 1 + prop) / c_samplesPerSegment;
		int segment = Mathf.Min((int)sample, nodes.Count - 2);
		Evaluate(segment, sample - segment, out o_point, out o_tangent);
	}
}
