using UnityEngine;

/// <summary>
/// A point a vehicle can grapple to while it is on the part of its spline from startProp to endProp
/// (t values on that spline).
/// </summary>
[AddComponentMenu("Track/Grapple Point")]
public class GrapplePoint : MonoBehaviour
{
	public TrackSpline m_targetTrackSpline;
	public float startProp;
	public float endProp;

	public TrackSpline TargetTrackSpline { get { return m_targetTrackSpline; } }
	public Vector3 Position { get { return transform.position; } }
}

/// <summary>
/// The AI's skill levels, easiest first.
/// </summary>
public enum AIDifficulty
{
	Easy,
	Medium,
	Hard,
	Expert
}
