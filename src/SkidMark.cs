/*
 * Draws a skid trail as a strip of vertex pairs on LineMeshBase's vertex, colour and UV arrays.
 * Initialise sizes the strip and hides the object. Begin places the first pair and collapses the
 * rest onto the start point. NextPoint adds a pair each time the path moves more than a segment
 * length and reports when the strip is full. End fades every alpha in steps, then hides the object
 * and notifies its parent so the mark can be reused.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Skid Mark")]
public class SkidMark : LineMeshBase
{
	private const int c_numFadeOutSteps = 20;
	private const int c_fadeOutStepAmount = 12;

	private Vector3 m_position;
	private float m_vCoord;
	private int m_currentPointIndex;
	private int m_pointCount;
	private float m_fadeOutStepTime;
	private int m_fadeOutStep;

	public void Initialise(int _pointCount)
	{
		Initialise(Vector3.zero, Vector3.zero, Vector3.zero, new Rect(0f, 0f, 1f, 1f), Color.black, _pointCount);

		gameObject.active = false;
		m_pointCount = _pointCount;
	}

	public bool IsActive
	{
		get
		{
			return gameObject.active;
		}
	}

	public void Begin(Vector3 _point, Vector3 _halfWidth, Color32 _colour)
	{
		gameObject.active = true;

		// SET COLOUR ALPHA TO ZERO
		_colour.a = 0;

		// SETUP FIRST TWO POINTS
		Vector3 _pointA = _point - _halfWidth;
		Vector3 _pointB = _point + _halfWidth;
		m_vertices[0] = _pointA;
		m_vertices[1] = _pointB;
		m_colours[0] = _colour;
		m_colours[1] = _colour;
		m_uvs[0].y = 0f;
		m_uvs[1].y = 0f;

		// SETUP POINTS AT OTHER END TO MATCH START
		Color32 invisibleColour = new Color32(255, 255, 255, 0);
		// Unused vertices collapse onto the start point and are transparent, so they draw nothing.
		for (int index = 2; index < m_vertices.Length; index++)
		{
			m_vertices[index] = _point;
			m_colours[index] = invisibleColour;
		}

		// INDICATE ALL CHANGES
		MarkDirty(DirtyFlags.Mesh);

		// SETUP BOUNDING BOX
		Vector3 _boundsMin = Vector3.Min(_pointA, _pointB);
		Vector3 _boundsMax = Vector3.Max(_pointA, _pointB);
		m_mesh.Bounds = BoundsUtils.BoundsFromMinMax(_boundsMin, _boundsMax);

		// INITIAL TIME TO 0
		m_position = _point;
		m_vCoord = 0f;
		m_currentPointIndex = 0;
	}

	public bool NextPoint(Vector3 _point, Vector3 _halfWidth, float _segmentSize, Color32 _colour)
	{
		int _maxNumPairs = (m_pointCount - 1);
		// Once the last pair index is reached (31 for 32 points) further points are ignored and
		// true is returned.
		if (m_currentPointIndex == _maxNumPairs)
		{
			return true;
		}

		Vector3 _displacement = (_point - m_position);
		// A pair is added only after the path moves farther than _segmentSize, and V advances by
		// the segment size, not the distance moved.
		if (_displacement.sqrMagnitude > (_segmentSize * _segmentSize))
		{
			m_currentPointIndex++;
			m_position = _point;
			m_vCoord += _segmentSize;

			int _bindex = m_currentPointIndex * 2;
			Vector3 _pointA = _point - _halfWidth;
			Vector3 _pointB = _point + _halfWidth;
			m_vertices[_bindex] = _pointA;
			m_vertices[_bindex + 1] = _pointB;

			// The following pair is collapsed onto this point until the path extends; the final
			// pair is instead made transparent so the mark fades out at its end.
			if (m_currentPointIndex < _maxNumPairs)
			{
				m_vertices[_bindex + 2] = _point;
				m_vertices[_bindex + 3] = _point;
			}
			else
			{
				_colour.a = 0;
			}

			m_colours[_bindex] = _colour;
			m_colours[_bindex + 1] = _colour;
			m_uvs[_bindex].y = m_vCoord;
			m_uvs[_bindex + 1].y = m_vCoord;

			MarkDirty(DirtyFlags.Mesh);

			Bounds _bounds = m_mesh.Bounds;
			_bounds.Encapsulate(_pointA);
			_bounds.Encapsulate(_pointB);
			m_mesh.Bounds = _bounds;
		}

		return (m_currentPointIndex == _maxNumPairs);
	}

	public void End(float _fadeOutTime)
	{
		// e.g. a 2-second fade gives steps 0.1 s apart; each step lowers alpha by 12, and after 20
		// steps the object is deactivated.
		m_fadeOutStepTime = _fadeOutTime / c_numFadeOutSteps;
		m_fadeOutStep = 0;
		FadeOutStep();
	}

	private void FadeOutStep()
	{
		if (m_fadeOutStep < c_numFadeOutSteps)
		{
			for (int index = 0; index < m_colours.Length; ++index)
			{
				// Clamping at zero keeps the byte from wrapping around.
				m_colours[index].a = (byte)((m_colours[index].a > c_fadeOutStepAmount) ? (m_colours[index].a - c_fadeOutStepAmount) : 0);
			}

			MarkDirty(DirtyFlags.Colours);

			m_fadeOutStep++;
			Invoke("FadeOutStep", m_fadeOutStepTime);
		}
		else
		{
			gameObject.active = false;

			if (transform.parent != null)
			{
				// The parent, normally SkidMarkManager, uses this to put the mark back on its free
				// list.
				transform.parent.SendMessage("SkidMark_FadedOut", this, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
