using UnityEngine;

/// <summary>
/// A strip of vertex pairs in a mesh of its own; derived classes write the buffers and mark what
/// changed, and the changes reach the mesh before the frame renders.
/// </summary>
public class LineMeshBase : MonoBehaviour
{
	[System.Flags]
	protected enum DirtyFlags
	{
		None = 0,
		Colours = 1,
		// All geometry, the colours among it.
		Mesh = 3
	}

	/// <summary>
	/// Unity works a mesh's bounds out again when its vertices are set, so the bounds to give it
	/// are kept here and set after them.
	/// </summary>
	protected class LineMesh
	{
		public Mesh m_mesh = new Mesh();

		public Bounds Bounds { get; set; }
	}

	protected Vector3[] m_vertices;
	protected Color32[] m_colours;
	protected Vector2[] m_uvs;
	protected LineMesh m_mesh;

	private DirtyFlags m_dirty;

	public void Initialise(Vector3 _start, Vector3 _end, Vector3 _halfWidth, Rect _uvRect, Color32 _colour, int _pointCount)
	{
		m_vertices = new Vector3[_pointCount * 2];
		m_colours = new Color32[_pointCount * 2];
		m_uvs = new Vector2[_pointCount * 2];
		m_mesh = new LineMesh();

		Bounds bounds = new Bounds(_start - _halfWidth, Vector3.zero);
		for (int index = 0; index < _pointCount; index++)
		{
			float t = (_pointCount > 1) ? (float)index / (_pointCount - 1) : 0f;
			Vector3 point = Vector3.Lerp(_start, _end, t);
			float v = _uvRect.y + _uvRect.height * t;
			for (int side = 0; side < 2; side++)
			{
				int vertex = index * 2 + side;
				m_vertices[vertex] = (side == 0) ? (point - _halfWidth) : (point + _halfWidth);
				m_uvs[vertex] = new Vector2(_uvRect.x + _uvRect.width * side, v);
				m_colours[vertex] = _colour;
				bounds.Encapsulate(m_vertices[vertex]);
			}
		}
		m_mesh.Bounds = bounds;

		gameObject.AddComponent<MeshFilter>().mesh = m_mesh.m_mesh;
		gameObject.AddComponent<MeshRenderer>();
		MarkDirty(DirtyFlags.Mesh);
		ApplyChanges();

		// Two triangles join each pair to the next, wound as (0, 2, 1) and (1, 2, 3).
		int[] triangles = new int[(_pointCount - 1) * 6];
		for (int index = 0; index < _pointCount - 1; index++)
		{
			int first = index * 2;
			int[] quad = { first, first + 2, first + 1, first + 1, first + 2, first + 3 };
			quad.CopyTo(triangles, index * 6);
		}
		m_mesh.m_mesh.triangles = triangles;
	}

	protected void MarkDirty(DirtyFlags _flags)
	{
		m_dirty |= _flags;
	}

	private void LateUpdate()
	{
		if (m_dirty != DirtyFlags.None)
		{
			ApplyChanges();
		}
	}

	private void ApplyChanges()
	{
		Mesh mesh = m_mesh.m_mesh;
		if ((m_dirty & DirtyFlags.Mesh) == DirtyFlags.Mesh)
		{
			mesh.vertices = m_vertices;
			mesh.uv = m_uvs;
			mesh.bounds = m_mesh.Bounds;
		}
		mesh.colors32 = m_colours;
		m_dirty = DirtyFlags.None;
	}
}
