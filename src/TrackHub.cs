/*
 * TrackHub joins the ends of several track splines into one flat junction and builds its meshes.
 * BuildSectors runs from Awake. It turns each usable spline end into a sector, sorts the sectors
 * by angle around the hub's local XZ plane and splits the space between neighbours with division
 * lines. It then moves and turns each spline's end node onto the hub's edge. Start then builds the
 * render mesh and the track collision mesh from these sectors, and feeds the lowest collision
 * height into a surround collider on a child object. Vehicles and splines use a per-sector
 * parameter t, measured from the hub centre along the direction of travel, to ask for points,
 * tangents and widths. Geometry and queries read the sector list, so BuildSectors must have run
 * first; with fewer than two usable splines that list is empty.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// TrackHub is the junction that makes many <see cref="TrackSpline"/>s connected. It holds a list of incoming 
/// and a list of outgoing <see cref="TrackSpline"/>s. It also provides a common way for its neighbors to form a
/// connection, including geometry generation.
/// </summary>
[AddComponentMenu("Track/Track Hub")]
public class TrackHub : IndexedMonoBehaviour<TrackHub>
{
	// Property
	public float Radius { get; private set; }
	public TrackLighting Lighting { get { return m_lighting; } }
	/// <summary>
	/// Both collider properties are set only by Start, when it creates the colliders. They stay
	/// null before Start runs, or when the hub already carried a MeshCollider.
	/// </summary>
	public Collider SurroundCollider { get { return m_surroundCollider; } }
	public Collider TrackCollider { get { return m_trackCollider; } }


	#region Private data

	/// <summary>
	/// One spline end that touches the hub. Its angles are in degrees on the hub's local XZ plane,
	/// and BuildSectors fills every field.
	/// </summary>
	private class Sector
	{
		public TrackSpline spline;
		public float angleToSpline;		// The angle from the hub center to the first node of the spline
		public float connectorDistance;	// The distance from hub center to the end of the sector
		public float divisionAngle;		// The angle from hub to the neighboring sector.
		public float divisionSize;			// The distance from hub center to the division line.
		/// <summary>
		/// True when the spline's tail meets the hub, false when its head does. This flag flips the
		/// direction of Tangent, Normal and the t range.
		/// </summary>
		public bool isIncoming;

		/// <summary>
		/// The spline end node at the hub. BuildSectors overwrites its position, rotation and cross
		/// section so that the spline meets the hub's edge.
		/// </summary>
		public TrackNode Node { get { return isIncoming ? spline.NodeAtTail : spline.NodeAtHead; } }
		public Vector3 ConnectorDir { get { return MathUtils.DirectionOnXZ(angleToSpline); } }
		public Vector3 DivisionDir { get { return MathUtils.DirectionOnXZ(divisionAngle); } }
		public Vector3 ConnectorNormal { get { return MathUtils.DirectionOnXZ(angleToSpline + 90f); } }
		/// <summary>
		/// For incoming sectors this points inward, and for outgoing sectors it points outward. In
		/// both cases t grows along the direction of travel.
		/// </summary>
		public Vector3 Tangent { get { return isIncoming ? -ConnectorDir : ConnectorDir; } }	// Direction from border to hub center
		public Vector3 Normal { get { return isIncoming ? -ConnectorNormal : ConnectorNormal; } }	// Direction from right to left

		/// <summary>
		/// Orders sectors by the raw angle alone. Equal angles compare as 0, so their
		/// relative order after sorting is not fixed.
		/// </summary>
		public static int CompareByAngle(Sector lhs, Sector rhs)
		{
			if (lhs.angleToSpline < rhs.angleToSpline) {
				return -1;
			} else if (lhs.angleToSpline > rhs.angleToSpline) {
				return 1;
			} else {
				return 0;
			}
		}
	}

	// Children components of a TrackHub. Populated in "Awake()" and "Start()".
	private TrackLighting m_lighting;
	private Collider m_surroundCollider;
	private Collider m_trackCollider;

	/// <summary>
	/// Rebuilt by BuildSectors and kept sorted by angleToSpline. A position in this list is the
	/// sector index taken by every public query, and it is passed to ConnectHubToTail and
	/// ConnectHubToHead.
	/// </summary>
	private List<Sector> sectors;

	#endregion


	/// <summary>
	/// Used in hub-local units in two places. It pushes the extra lightmap row outward along the
	/// connector, and it grows the XZ bounds that uv2 is mapped over.
	/// </summary>
	public const float c_defaultLightmapPadding = 6.0f;


	#region Public settings

	// Travere stamp is used for propagation events, and to avoid cyclic traversal
	public int TraverseStamp;
	/// <summary>
	/// These lists may hold null entries, because the Disconnect methods clear slots instead of
	/// removing them. BuildSectors skips nulls, so positions here are not sector indices.
	/// </summary>
	public List<TrackSpline> incomingSplines;
	public List<TrackSpline> outgoingSplines;
	public TrackCrossSection crossSection;
	public Material material;
	/// <summary>
	/// Added to each node width when placing division lines, then subtracted again from the
	/// division distances.
	/// </summary>
	public float m_bevel = 0.0f;
	public bool m_grappleContinuity;
	/// <summary>
	/// Turns off only the render mesh. Start still builds both colliders.
	/// </summary>
	public bool disableRendering = false;
	public GrapplePoint m_allowGrapplePointStart;
	#endregion


	#region Initialization

	/// <summary>
	/// The lists are made non-null before BuildSectors because it iterates both of them. The
	/// splines' end nodes are repositioned here, before Start builds any mesh from the sectors.
	/// </summary>
	void Awake()
	{
		base.Awake();
		if (incomingSplines == null) {
			incomingSplines = new List<TrackSpline>();
		}
		if (outgoingSplines == null) {
			outgoingSplines = new List<TrackSpline>();
		}
		m_lighting = GetComponent<TrackLighting>();
		BuildSectors();
		TraverseStamp = 0;
	}

	/// <summary>
	/// Runs after Awake, so the sector list that every generator reads already exists.
	/// </summary>
	void Start()
	{
		base.Start();
		if (!disableRendering) {
			MeshFilter mf = gameObject.AddComponent<MeshFilter>();
			GenerateTrackGeometry(mf.mesh);
			MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();
			if (material != null) {
				mr.sharedMaterial = material;
			}
			TrackLighting lighting = GetComponent<TrackLighting>();
			// The stored lightmap index is applied only when the scene currently has that many
			// lightmaps, so the renderer is never given an index beyond the array.
			if (lighting != null && lighting.lightmapIndex < LightmapSettings.lightmaps.Length) {
				mr.lightmapIndex = lighting.lightmapIndex;
				mr.lightmapTilingOffset = lighting.lightmapTilingOffset;
			}
		}
		// Generate standard physics collider
		MeshCollider mc = gameObject.GetComponent<MeshCollider>();
		// Both colliders are built only when the hub has no MeshCollider yet. If one is already
		// there, no surround child is made and neither collider property is set.
		if (mc == null) {
			Mesh mesh = new Mesh();
			// The lowest height of the track collision surface becomes the floor of the surround
			// walls built below.
			float surroundCollisionMinHeight = GenerateTrackCollisionGeometry(mesh);
			mc = gameObject.AddComponent<MeshCollider>();
			mc.sharedMesh = mesh;
			mc.sharedMaterial = (PhysicMaterial)Resources.Load("PhysicsMaterials/Track");
			m_trackCollider = mc;

			// Standard physics geometry is done, now move on to the surround collider
			GameObject surroundGo = new GameObject("Surround");
			surroundGo.layer = LayerMask.NameToLayer("TrackSurround");
			surroundGo.transform.parent = transform;
			// The child gets an identity local transform because its mesh is built in hub-local
			// space. Any other offset would shift the surround away from the track.
			surroundGo.transform.localPosition = Vector3.zero;
			surroundGo.transform.localRotation = Quaternion.identity;
			surroundGo.transform.localScale = Vector3.one;
			Mesh surroundMesh = new Mesh();
			GenerateTrackSurroundCollisionGeometry(surroundCollisionMinHeight, surroundMesh);
			mc = surroundGo.AddComponent<MeshCollider>();
			mc.sharedMesh = surroundMesh;
			mc.sharedMaterial = (PhysicMaterial)Resources.Load("PhysicsMaterials/Surround");
			mc.smoothSphereCollisions = true;
			m_surroundCollider = mc;

			// Enable this to see the debug geometry.
			if (PhysicsVehicle.DebugSurroundColliders) {
				MeshFilter surroundMesh_mf = surroundGo.AddComponent<MeshFilter>();
				surroundMesh_mf.sharedMesh = surroundMesh;
				MeshRenderer surroundMesh_mr = surroundGo.AddComponent<MeshRenderer>();
				surroundMesh_mr.sharedMaterial = (Material)Resources.Load("Materials/DebugCollider");
			}
		}
	}

	#endregion


	#region Public services for splines and vehicles


	/// <summary>
	/// Converts the point to hub-local space and takes its angle on the XZ plane. Sector i (for i
	/// of 1 or more) is chosen when AngleInRange accepts the angle between division i-1 and
	/// division i. If no wedge accepts it, sector 0 is the result, because its wedge runs from the
	/// last division back round to the first. The y of the point plays no part in choosing the
	/// sector.
	/// </summary>
	public void ClosestInfoTo(Vector3 point, out float o_t, out int o_sectorIndex)
	{
		Vector3 localPoint = transform.InverseTransformPoint(point);
		float angle = MathUtils.AngleOnXZ(localPoint);
		int sectorIndex = 0;
		float startAngle = sectors[0].divisionAngle;
		for (int i = 1; i < sectors.Count; ++i) {
			float endAngle = sectors[i].divisionAngle;
			if (MathUtils.AngleInRange(angle, startAngle, endAngle)) {
				sectorIndex = i;
				break;
			}
			startAngle = endAngle;
		}
		o_sectorIndex = sectorIndex;
		o_t = ClosestTTo(localPoint, sectorIndex);
	}

	/// <summary>
	/// Gives the signed distance of the point along the sector's Tangent from the hub centre. For
	/// example, take a connector 8 units out. A point on an incoming sector's connector gives -8,
	/// which is MinSectorT, and the same point on an outgoing sector gives 8, which is MaxSectorT.
	/// </summary>
	float ClosestTTo(Vector3 localPoint, int sectorIndex)
	{
		Sector sector = sectors[sectorIndex];
		return Vector3.Dot(sector.Tangent, localPoint);
	}

	/// <summary>
	/// Incoming sectors span t from -connectorDistance to 0 and outgoing ones span 0 to
	/// connectorDistance. Both ranges therefore run from the start of travel to its end.
	/// </summary>
	public float MinSectorT(int sectorIndex) 
	{
		Sector sector = sectors[sectorIndex];
		return sector.isIncoming ? -sector.connectorDistance : 0;
	}

	public float MaxSectorT(int sectorIndex) 
	{
		Sector sector = sectors[sectorIndex];
		return sector.isIncoming ? 0 : sector.connectorDistance;
	}

	/// <summary>
	/// The length of the t range from MinSectorT to MaxSectorT.
	/// </summary>
	public float SectorLength(int sectorIndex)
	{
		return sectors[sectorIndex].connectorDistance;
	}
	
	/// <summary>
	/// Returns 0 until BuildSectors has created the list.
	/// </summary>
	public int NumSectors { get { return sectors == null ? 0 : sectors.Count; } }

	public TrackSpline SplineAtSector(int sectorIndex)
	{
		return sectors[sectorIndex].spline;
	}
	
	public bool IsSectorOutgoing(int sectorIndex)
	{
		return !sectors[sectorIndex].isIncoming;
	}

	/// <summary>
	/// Walks t along the sector's straight Tangent from the hub origin, with no clamping. For
	/// either direction, the end of the t range that lies away from the centre lands on the
	/// connector point. For example, PointAt(MinSectorT(i), i) does this for an incoming sector.
	/// </summary>
	public Vector3 PointAt(float t, int sectorIndex)
	{
		Sector sector = sectors[sectorIndex];
		return transform.TransformPoint(sector.Tangent * t);
	}

	public Vector3 TangentAt(int sectorIndex)
	{
		Sector sector = sectors[sectorIndex];
		return transform.TransformDirection(sector.Tangent);
	}

	/// <summary>
	/// The hub's local up axis in world space. It is the same for every sector and every t.
	/// </summary>
	public Vector3 UpAt()
	{
		return transform.TransformDirection(Vector3.up);
	}

	/// <summary>
	/// Takes an absolute width proportion from 0 to 1, since every caller passes the absolute value
	/// of the distribution. Without a cross section the surface is flat at height 0.
	/// </summary>
	public float HeightAt(float widthProp)
	{
		return crossSection == null ? 0 : crossSection.Evaluate(widthProp);
	}

	/// <summary>
	/// Every fill loop reads this array at indices 0 through C_subdivisionsWidth, with proportions
	/// running from -1 to 1 across the width.
	/// </summary>
	public float[] CrossSectionDistribution()
	{
		return crossSection != null ? 
			// Get the distribution from the cross section, with from -1 to 1 and having the inner points for the gutters.
			crossSection.GetDistribution(TrackUtils.C_subdivisionsWidth + 1) :
			/// Otherwise use the default cross section.
			TrackUtils.DefaultCrossSectionDistribution();
	}

	/// <summary>
	/// Point and tangent match PointAt and TangentAt. The width is the end node's width, so it is
	/// the same for every t.
	/// </summary>
	public void InfoAt(float t, int sectorIndex, out Vector3 o_point, out Vector3 o_tangent, out Vector3 o_normal, out float o_width)
	{
		Sector sector = sectors[sectorIndex];
		Vector3 localTangent = sector.Tangent;
		Transform tf = transform;
		o_point = tf.TransformPoint(localTangent * t);
		o_tangent = tf.TransformDirection(localTangent);
		o_normal = tf.TransformDirection(sector.Normal);
		o_width = sector.Node.width;
	}

	/// <summary>
	/// Two rows of C_subdivisionsWidth+1 vertices, an inner row at the node and an outer row at the
	/// division lines. One band of cells sits between them, with two triangles per cell. If
	/// C_subdivisionsWidth were 4, this gives 10 vertices and 24 indices.
	/// </summary>
	private static void SectorGeometryRequirements(out int o_numVertices, out int o_numIndices)
	{
		o_numVertices = 2 * (TrackUtils.C_subdivisionsWidth + 1);
		int numRows = 1;
		o_numIndices = 3 * 2 * (TrackUtils.C_subdivisionsWidth + 0) * (numRows + 0);
	}

	/// <summary>
	/// Three rows (padded, inner and outer) give two bands of cells.
	/// </summary>
	private static void SectorLightmapGeometryRequirements(out int o_numVertices, out int o_numIndices)
	{
		int numRows = 2;
		o_numVertices = 3 * (TrackUtils.C_subdivisionsWidth + 1);
		o_numIndices = 3 * 2 * (TrackUtils.C_subdivisionsWidth + 0) * (numRows + 0);
	}



	private static void SectorCollisionGeometryRequirements(out int o_numVertices, out int o_numIndices)
	{
		o_numVertices = 2 * (TrackUtils.C_subdivisionsWidth + 1);
		int numRows = 1;
		o_numIndices = 3 * 2 * (TrackUtils.C_subdivisionsWidth + 0) * (numRows + 0);
	}

	/// <summary>
	/// Nine vertices: four around the node edge, four at the division points and one apex above the
	/// hub centre. The 21 indices make seven triangles: two walls and a roof strip of two triangles
	/// each, plus one roof triangle to the apex.
	/// </summary>
	private static void SectorSurroundCollisionGeometryRequirements(out int o_numVertices, out int o_numIndices)
	{
		o_numVertices = 2 * 4 + 1;
		o_numIndices = 3 * (2 * (2 + 1) + 1);
	}


	

	/// <summary>
	/// The same layout as the triangle version, but each cell is one four-index quad.
	/// </summary>
	private static void SectorGeometryRequirementsQuad(out int o_numVertices, out int o_numIndices)
	{
		o_numVertices = 2 * (TrackUtils.C_subdivisionsWidth + 1);
		int numRows = 1;
		o_numIndices = 4 * (TrackUtils.C_subdivisionsWidth + 0) * (numRows + 0);
	}



	private void AppendSectorGeometry(
		bool _applyTransform,
		Sector sector, 
		Sector prevSector, 
		int vertexOffset, 
		int indexOffset, 
		Vector3[] o_vertices, 
		Vector2[] o_uv,
		int[] o_triangles,
		out Vector2 o_minXZ,
		out Vector2 o_maxXZ)
	{
		// Vertices and indices are written from the same vertexOffset, so the indices refer to the
		// vertices just written.
		FillVertexData(_applyTransform, sector, prevSector, vertexOffset, o_vertices, o_uv, out o_minXZ, out o_maxXZ);
		FillTris(1, vertexOffset, indexOffset, o_triangles);
	}

	private void AppendSectorLightmapGeometry(
		bool _applyTransform,
		Sector sector, 
		Sector prevSector, 
		int vertexOffset, 
		int indexOffset, 
		Vector3[] o_vertices, 
		int[] o_triangles,
		out Vector2 o_minXZ,
		out Vector2 o_maxXZ)
	{
		// FillTris is given two rows here because the lightmap layout has a padded row before the
		// inner row.
		FillLightmapVertexData(_applyTransform, sector, prevSector, vertexOffset, o_vertices, out o_minXZ, out o_maxXZ);
		FillTris(2, vertexOffset, indexOffset, o_triangles);
	}

	private void AppendSectorGeometryQuad(
		bool _applyTransform,
		Sector sector, 
		Sector prevSector, 
		int vertexOffset, 
		int indexOffset, 
		Vector3[] o_vertices,
		Vector2[] o_uv,
		int[] o_quads,
		out Vector2 o_minXZ,
		out Vector2 o_maxXZ)
	{
		FillVertexData(_applyTransform, sector, prevSector, vertexOffset, o_vertices, o_uv, out o_minXZ, out o_maxXZ);
		FillQuads(vertexOffset, indexOffset, o_quads);
	}

	/// <summary>
	/// Writes this sector's inner row across the node's width, then its outer row, which fans from
	/// the division lines to the hub centre. Outgoing sectors negate the width proportion for the
	/// inner row. This matches their node facing the opposite way along ConnectorDir, so inner
	/// vertex j and outer vertex j pair up as edges of the same cell. The returned XZ bounds are in
	/// hub-local space, even when the vertices are written in world space.
	/// </summary>
	private void FillVertexData(
		bool _applyTransform,
		Sector sector, 
		Sector prevSector, 
		int vertexOffset,
		Vector3[] o_vertices, 
		Vector2[] o_uv,
		out Vector2 o_minXZ,
		out Vector2 o_maxXZ)
	{
		int numVertices = 2 * (TrackUtils.C_subdivisionsWidth + 1);
		
		TrackNode node = sector.Node;

		// Transform parameters into the hub's local space
		Vector3 nodePos = transform.InverseTransformPoint(sector.spline.transform.TransformPoint(node.position));
		Vector3 nodeRight = transform.InverseTransformDirection(sector.spline.transform.TransformDirection(node.right));
		float width = node.width;
		Vector3 sectorDivDir = sector.DivisionDir;
		Vector3 prevSectorDivDir = prevSector.DivisionDir;

		// Fill vertex data
		int i = vertexOffset;
		// The bounds start at opposite extremes so that the first vertex sets them.
		Vector2 minXZ = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 maxXZ = new Vector2(float.MinValue, float.MinValue);

		float[] distribution = CrossSectionDistribution();
		Vector3[] innerVertices = new Vector3[TrackUtils.C_subdivisionsWidth + 1];
		for (int j = 0; j < TrackUtils.C_subdivisionsWidth + 1; ++j) {

			#region Inner vertex

			float widthProp = distribution[j];
			float widthPropUv = widthProp * 0.5f + 0.5f;
			// Maps proportions -1..1 onto U from C_gutterWidthProp to 1 - C_gutterWidthProp. So -1
			// gives the gutter width, 0 gives 0.5 and 1 gives one minus the gutter width.
			float uvWidthProp = widthPropUv * (1.0f - 2.0f * TrackUtils.C_gutterWidthProp) + TrackUtils.C_gutterWidthProp;
			if (!sector.isIncoming) {
				widthProp = -widthProp;
			}
			float widthPropAbs = Mathf.Abs(widthProp);
			float height = HeightAt(widthPropAbs);

			if (!sector.isIncoming) {
				// Mirrors U for outgoing sectors, in step with the negated width proportion, so
				// the texture keeps to the same side of the road.
				uvWidthProp = 1.0f - uvWidthProp;
			}

			Vector3 innerVertex = nodePos + widthProp * width * nodeRight + Vector3.up * height;
			innerVertices[j] = innerVertex;
			minXZ = Vector2.Min(minXZ, new Vector2(innerVertex.x, innerVertex.z));
			maxXZ = Vector2.Max(maxXZ, new Vector2(innerVertex.x, innerVertex.z));
			// A null array is allowed, in which case only the bounds are computed.
			if (o_vertices != null)
				o_vertices[i] = _applyTransform ? transform.TransformPoint(innerVertex) : innerVertex;
			if (o_uv != null)
				o_uv[i] = new Vector2(uvWidthProp, 0f);
			i++;

			#endregion
		}
		for (int j = 0; j < TrackUtils.C_subdivisionsWidth + 1; ++j) {

			#region Outer vertex

			float widthProp = distribution[j];
			float widthPropUv = widthProp * 0.5f + 0.5f;
			float uvWidthProp = widthPropUv * (1.0f - 2.0f * TrackUtils.C_gutterWidthProp) + TrackUtils.C_gutterWidthProp;
			float widthPropAbs = Mathf.Abs(widthProp);
			float height = HeightAt(widthPropAbs);

			if (!sector.isIncoming) {
				uvWidthProp = 1.0f - uvWidthProp;
			}

			Vector3 outerVertex;
			// A positive proportion runs along the previous sector's division line and a negative
			// one along this sector's own line. For example, 0.5 with a divisionSize of 12 sits 6
			// units out. At proportion 0 both lines reach the hub centre, so neighbouring sectors
			// share their seams.
			if (widthProp >= 0) {
				outerVertex = prevSectorDivDir * widthPropAbs * prevSector.divisionSize + Vector3.up * height;
			} else {
				outerVertex = sectorDivDir * widthPropAbs * sector.divisionSize + Vector3.up * height;
			}
			minXZ = Vector2.Min(minXZ, new Vector2(outerVertex.x, outerVertex.z));
			maxXZ = Vector2.Max(maxXZ, new Vector2(outerVertex.x, outerVertex.z));

			// V is the distance from the matching inner vertex divided by 5, rounded so the
			// texture ends on a whole repeat. For example, 12 units gives 2.4, which rounds to V
			// 2. Both vertices are in local space, whether or not the output is transformed.
			float v = Mathf.Round(((outerVertex - innerVertices[j]).magnitude) * 0.2f);

			if (o_vertices != null)
				o_vertices[i] = _applyTransform ? transform.TransformPoint(outerVertex) : outerVertex;
			if (o_uv != null)
				o_uv[i] = new Vector2(uvWidthProp, v);
			i++;

			#endregion
		}
		o_minXZ = minXZ;
		o_maxXZ = maxXZ;
	}

	/// <summary>
	/// The same inner and outer rows as FillVertexData, without UVs, preceded by a row pushed
	/// outward past the node. That first row is left out of the returned bounds.
	/// </summary>
	private void FillLightmapVertexData(
		bool _applyTransform,
		Sector sector, 
		Sector prevSector, 
		int vertexOffset,
		Vector3[] o_vertices, 
		out Vector2 o_minXZ,
		out Vector2 o_maxXZ)
	{
		int numVertices = 3 * (TrackUtils.C_subdivisionsWidth + 1);

		TrackNode node = sector.Node;

		// Transform parameters into the hub's local space
		Vector3 nodePos = transform.InverseTransformPoint(sector.spline.transform.TransformPoint(node.position));
		Vector3 nodeRight = transform.InverseTransformDirection(sector.spline.transform.TransformDirection(node.right));
		float width = node.width;
		Vector3 sectorDivDir = sector.DivisionDir;
		Vector3 prevSectorDivDir = prevSector.DivisionDir;

		// Fill vertex data
		int i = vertexOffset;

		float[] distribution = CrossSectionDistribution();
		for (int j = 0; j < TrackUtils.C_subdivisionsWidth + 1; ++j) {

			#region Inner vertex

			float widthProp = distribution[j];
			if (!sector.isIncoming) {
				widthProp = -widthProp;
			}
			float widthPropAbs = Mathf.Abs(widthProp);
			float height = HeightAt(widthPropAbs);

			Vector3 vertex = nodePos + widthProp * width * nodeRight + Vector3.up * height;

			// Moves the row c_defaultLightmapPadding units further from the hub centre along the
			// connector, whatever the sector's direction.
			vertex = vertex + sector.ConnectorDir * TrackHub.c_defaultLightmapPadding;

			if (o_vertices != null)
				o_vertices[i] = _applyTransform ? transform.TransformPoint(vertex) : vertex;
			i++;

			#endregion
		}


		Vector2 minXZ = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 maxXZ = new Vector2(float.MinValue, float.MinValue);

		for (int j = 0; j < TrackUtils.C_subdivisionsWidth + 1; ++j) {

			#region Inner vertex

			float widthProp = distribution[j];
			if (!sector.isIncoming) {
				widthProp = -widthProp;
			}
			float widthPropAbs = Mathf.Abs(widthProp);
			float height = HeightAt(widthPropAbs);

			Vector3 innerVertex = nodePos + widthProp * width * nodeRight + Vector3.up * height;
			minXZ = Vector2.Min(minXZ, new Vector2(innerVertex.x, innerVertex.z));
			maxXZ = Vector2.Max(maxXZ, new Vector2(innerVertex.x, innerVertex.z));
			if (o_vertices != null)
				o_vertices[i] = _applyTransform ? transform.TransformPoint(innerVertex) : innerVertex;
			i++;

			#endregion
		}
		for (int j = 0; j < TrackUtils.C_subdivisionsWidth + 1; ++j) {

			#region Outer vertex

			float widthProp = distribution[j];
			float widthPropAbs = Mathf.Abs(widthProp);
			float height = HeightAt(widthPropAbs);

			Vector3 outerVertex;
			if (widthProp >= 0) {
				outerVertex = prevSectorDivDir * widthPropAbs * prevSector.divisionSize + Vector3.up * height;
			} else {
				outerVertex = sectorDivDir * widthPropAbs * sector.divisionSize + Vector3.up * height;
			}
			minXZ = Vector2.Min(minXZ, new Vector2(outerVertex.x, outerVertex.z));
			maxXZ = Vector2.Max(maxXZ, new Vector2(outerVertex.x, outerVertex.z));

			if (o_vertices != null)
				o_vertices[i] = _applyTransform ? transform.TransformPoint(outerVertex) : outerVertex;
			i++;

			#endregion
		}
		o_minXZ = minXZ;
		o_maxXZ = maxXZ;
	}

	/// <summary>
	/// Each cell joins column x of one row to column x of the next row, which sits
	/// C_subdivisionsWidth+1 vertices later. For example, with a width of 4 and offset 0, the first
	/// cell is the triangles (0,5,1) and (1,5,6). After each band the vertex offset moves down one
	/// row, so the next band uses the next pair of rows.
	/// </summary>
	private void FillTris(int numRows, int vertexOffset, int indexOffset, int[] o_triangles)
	{
		int numIndices = 3 * 2 * TrackUtils.C_subdivisionsWidth * numRows;

		int j = indexOffset;

		for (int y = 0; y < numRows; ++y) {
			for (int x = 0; x < TrackUtils.C_subdivisionsWidth; ++x) {
				o_triangles[j++] = vertexOffset + x;
				o_triangles[j++] = vertexOffset + x + 1 + TrackUtils.C_subdivisionsWidth;
				o_triangles[j++] = vertexOffset + x + 1;


				o_triangles[j++] = vertexOffset + x + 1;
				o_triangles[j++] = vertexOffset + x + 1 + TrackUtils.C_subdivisionsWidth;
				o_triangles[j++] = vertexOffset + x + 1 + TrackUtils.C_subdivisionsWidth + 1;
			}
			vertexOffset += TrackUtils.C_subdivisionsWidth + 1;
		}
	}

	/// <summary>
	/// Writes one quad per cell of a single band, going round the corners x, x+W+1, x+W+2, x+1.
	/// These are the same corners FillTris splits into two triangles.
	/// </summary>
	private void FillQuads(int vertexOffset, int indexOffset, int[] o_quads)
	{
		int numIndices = 4 * TrackUtils.C_subdivisionsWidth;

		int j = indexOffset;

		for (int x = 0; x < TrackUtils.C_subdivisionsWidth; ++x) {
			o_quads[j++] = vertexOffset + x;
			o_quads[j++] = vertexOffset + x + 1 + TrackUtils.C_subdivisionsWidth;
			o_quads[j++] = vertexOffset + x + 1 + TrackUtils.C_subdivisionsWidth + 1;
			o_quads[j++] = vertexOffset + x + 1;
		}
	}

	/// <summary>
	/// Uses the same vertex layout as FillVertexData, but always in hub-local space and without
	/// UVs. It returns the lowest cross-section height among this sector's vertices, which becomes
	/// the floor for the surround walls.
	/// </summary>
	private float AppendSectorCollisionGeometry(
		Sector sector, 
		Sector prevSector, 
		int vertexOffset,
		int indexOffset, 
		Vector3[] o_vertices,
		int[] o_triangles)
	{
		int numVertices = 2 * (TrackUtils.C_subdivisionsWidth + 1);
		int numIndices = 3 * 2 * TrackUtils.C_subdivisionsWidth;
		float minHeight = float.MaxValue;

		// Transform parameters into the hub's local space
		TrackNode node = sector.Node;
		Vector3 nodePos = transform.InverseTransformPoint(sector.spline.transform.TransformPoint(node.position));
		Vector3 nodeRight = transform.InverseTransformDirection(sector.spline.transform.TransformDirection(node.right));
		float width = node.width;
		Vector3 sectorDivDir = sector.DivisionDir;
		Vector3 prevSectorDivDir = prevSector.DivisionDir;

		// Fill vertex data
		int i = vertexOffset;

		float[] distribution = CrossSectionDistribution();
		for (int j = 0; j < TrackUtils.C_subdivisionsWidth + 1; ++j) {

			#region Inner vertex

			float widthProp = distribution[j];
			if (!sector.isIncoming) {
				widthProp = -widthProp;
			}
			float widthPropAbs = Mathf.Abs(widthProp);
			float height = HeightAt(widthPropAbs);
			minHeight = Mathf.Min(minHeight, height);

			Vector3 innerVertex = nodePos + widthProp * width * nodeRight + Vector3.up * height;
			o_vertices[i] = innerVertex;
			i++;

			#endregion
		}
		for (int j = 0; j < TrackUtils.C_subdivisionsWidth + 1; ++j) {

			#region Outer vertex
			
			float widthProp = distribution[j];
			float widthPropAbs = Mathf.Abs(widthProp);
			float height = HeightAt(widthPropAbs);
			minHeight = Mathf.Min(minHeight, height);

			Vector3 outerVertex;
			if (widthProp >= 0) {
				outerVertex = prevSectorDivDir * widthPropAbs * prevSector.divisionSize + Vector3.up * height;
			} else {
				outerVertex = sectorDivDir * widthPropAbs * sector.divisionSize + Vector3.up * height;
			}
			o_vertices[i] = outerVertex;
			i++;
			
			#endregion
		}

		// The same single-band triangle pattern as FillTris.
		int k = indexOffset;
		int offset = vertexOffset;
		for (int x = 0; x < TrackUtils.C_subdivisionsWidth; ++x) {
			o_triangles[k++] = offset + x;
			o_triangles[k++] = offset + x + 1 + TrackUtils.C_subdivisionsWidth;
			o_triangles[k++] = offset + x + 1;


			o_triangles[k++] = offset + x + 1;
			o_triangles[k++] = offset + x + 1 + TrackUtils.C_subdivisionsWidth;
			o_triangles[k++] = offset + x + 1 + TrackUtils.C_subdivisionsWidth + 1;
		}
		offset += TrackUtils.C_subdivisionsWidth + 1;

		return minHeight;
	}

	/// <summary>
	/// Builds a tent over one sector. The vertices are base0, top0, top1, base1 across the node,
	/// then base and top at this sector's division, then top and base at the previous sector's
	/// division, then the apex. The triangles form a wall along each edge, a roof strip from the
	/// node to the division points, and a roof triangle from those division tops to the apex. No
	/// floor is built.
	/// </summary>
	private void AppendSectorSurroundCollisionGeometry(
		float minHeight,
		Sector sector, 
		Sector prevSector, 
		int vertexOffset,
		int indexOffset, 
		Vector3[] o_vertices, 
		int[] o_triangles)
	{
		int numVertices = 2 * 4 + 1;
		int numIndices = 3 * (2 * 3 + 1);

		// Transform parameters into the hub's local space
		TrackNode node = sector.Node;
		Vector3 nodePos = transform.InverseTransformPoint(sector.spline.transform.TransformPoint(node.position));
		Vector3 nodeRight = transform.InverseTransformDirection(sector.spline.transform.TransformDirection(node.right));
		float width = node.width;
		float roofHeight = node.m_roofHeight;
		bool roofFromMinHeight = sector.spline.roofFromMinHeight;
		Vector3 sectorDivDir = sector.DivisionDir;
		Vector3 prevSectorDivDir = prevSector.DivisionDir;

		// Fill vertex data
		int i = vertexOffset;
		float maxHeight = 0f;

		// Inner and outter widths
		for (int side = 0; side < 2; ++side) {
			float widthPropModified = side * 2f - 1f;
			if (!sector.isIncoming) {
				widthPropModified = -widthPropModified;
			}
			float widthPropAbs = Mathf.Abs(widthPropModified);
			float height = HeightAt(widthPropAbs);

			Vector3 baseVertex = nodePos + widthPropModified * width * nodeRight + Vector3.up * minHeight;
			// For example, with minHeight 0, a cross-section height of 0.5 and roofHeight 4, the
			// top sits at 4.5. With roofFromMinHeight set it sits at 4, flat above the floor.
			Vector3 topVertex = new Vector3(baseVertex.x, baseVertex.y + (roofFromMinHeight ? 0f : (height - minHeight)) + roofHeight, baseVertex.z);
			maxHeight = Mathf.Max(maxHeight, topVertex.y);
			if (side == 1) {
				o_vertices[i] = topVertex;
				i++;
			}
			o_vertices[i] = baseVertex;
			i++;
			if (side == 0) {
				o_vertices[i] = topVertex;
				i++;
			}
		}


		// Inner and outter divisions
		for (int side = 0; side < 2; ++side) {

			#region Outer vertex

			float widthPropModified = side * 2f - 1f;
			float widthPropAbs = Mathf.Abs(widthPropModified);
			float height = HeightAt(widthPropAbs);

			Vector3 baseVertex;
			if (widthPropModified >= 0) {
				baseVertex = prevSectorDivDir * prevSector.divisionSize;
			} else {
				baseVertex = sectorDivDir * sector.divisionSize;
			}
			baseVertex = baseVertex * widthPropAbs + Vector3.up * minHeight;
			Vector3 topVertex = new Vector3(baseVertex.x, baseVertex.y + (roofFromMinHeight ? 0f : (height - minHeight)) + roofHeight, baseVertex.z);
			maxHeight = Mathf.Max(maxHeight, topVertex.y);
			if (side == 1) {
				o_vertices[i] = topVertex;
				i++;
			}
			o_vertices[i] = baseVertex;
			i++;
			if (side == 0) {
				o_vertices[i] = topVertex;
				i++;
			}

			#endregion
		}
		// The apex sits above the hub centre at the highest top of this sector. Because maxHeight
		// starts at 0, the apex is never below 0.
		o_vertices[i] = new Vector3(0f, maxHeight, 0f);
		i++;

		// Triangles
		int k = indexOffset;
		int offset = vertexOffset;
		for (int x = 0; x < 3; ++x) {
			o_triangles[k++] = offset + x;
			o_triangles[k++] = offset + x + 1;
			o_triangles[k++] = offset + x + 4;

			o_triangles[k++] = offset + x + 1;
			o_triangles[k++] = offset + x + 5;
			o_triangles[k++] = offset + x + 4;
		}
		offset += 4;
		o_triangles[k++] = offset + 1;
		o_triangles[k++] = offset + 2;
		o_triangles[k++] = offset + 4;
	}

	#endregion


	#region Geometry generation

	/// <summary>
	/// Sizes the arrays for all sectors and fills them in hub-local space, because the mesh sits on
	/// the hub's own MeshFilter. Vertices are assigned before triangles so that Unity checks the
	/// indices against the new vertex count.
	/// </summary>
	public void GenerateTrackGeometry(Mesh mesh)
	{
		int numVertices, numIndices;
		SectorGeometryRequirements(out numVertices, out numIndices);
		numVertices *= NumSectors;
		numIndices *= NumSectors;

		Vector3[] vertices = new Vector3[numVertices];
		Vector2[] uv = new Vector2[numVertices];
		Vector2[] uv2 = new Vector2[numVertices];
		int[] triangles = new int[numIndices];

		AppendGeometry(_applyTransform: false, vertexOffset: 0, indexOffset: 0, o_vertices: vertices, o_uv: uv, o_uv2: uv2, o_triangles: triangles);

		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.uv2 = uv2;
		mesh.triangles = triangles;
		
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		mesh.Optimize();
	}

	/// <summary>
	/// The first pass sizes the arrays and the second fills them at running offsets. The returned
	/// height is the lowest over all sectors, and it is float.MaxValue when there are no sectors.
	/// </summary>
	public float GenerateTrackCollisionGeometry(Mesh mesh)
	{
		int numVertices = 0;
		int numIndices = 0;
		for (int i = 0; i < sectors.Count; ++i)
		{
			int sectorVertices, sectorIndices;
			SectorCollisionGeometryRequirements(out sectorVertices, out sectorIndices);
			numVertices += sectorVertices;
			numIndices += sectorIndices;
		}

		Vector3[] vertices = new Vector3[numVertices];
		int[] triangles = new int[numIndices];

		int usedVertices = 0;
		int usedIndices = 0;
		float minHeight = float.MaxValue;
		for (int i = 0; i < sectors.Count; ++i)
		{
			int sectorVertices, sectorIndices;
			SectorCollisionGeometryRequirements(out sectorVertices, out sectorIndices);
			// The previous index wraps, so sector 0 pairs with the last sector and the outer rows
			// close the ring round the hub.
			int prevSectorIndex = MathUtils.Repeat(i - 1, sectors.Count);
			float curMinHeight = AppendSectorCollisionGeometry(sectors[i], sectors[prevSectorIndex], usedVertices, usedIndices, vertices, triangles);
			minHeight = Mathf.Min(minHeight, curMinHeight);
			usedVertices += sectorVertices;
			usedIndices += sectorIndices;
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;

		mesh.RecalculateNormals();
		
		mesh.RecalculateBounds();
		mesh.Optimize();

		return minHeight;
	}

	/// <summary>
	/// The floor of the walls is the minHeight passed in, normally the value returned by
	/// GenerateTrackCollisionGeometry.
	/// </summary>
	public void GenerateTrackSurroundCollisionGeometry(float minHeight, Mesh mesh)
	{
		int numVertices = 0;
		int numIndices = 0;
		for (int i = 0; i < sectors.Count; ++i)
		{
			int sectorVertices, sectorIndices;
			SectorSurroundCollisionGeometryRequirements(out sectorVertices, out sectorIndices);
			numVertices += sectorVertices;
			numIndices += sectorIndices;
		}

		Vector3[] vertices = new Vector3[numVertices];
		int[] triangles = new int[numIndices];

		int usedVertices = 0;
		int usedIndices = 0;
		for (int i = 0; i < sectors.Count; ++i)
		{
			int sectorVertices, sectorIndices;
			SectorSurroundCollisionGeometryRequirements(out sectorVertices, out sectorIndices);
			int prevSectorIndex = MathUtils.Repeat(i - 1, sectors.Count);
			AppendSectorSurroundCollisionGeometry(minHeight, sectors[i], sectors[prevSectorIndex], usedVertices, usedIndices, vertices, triangles);
			usedVertices += sectorVertices;
			usedIndices += sectorIndices;
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;

		mesh.RecalculateNormals();

		mesh.RecalculateBounds();
		mesh.Optimize();
	}

	/// <summary>
	/// Gives the sizes AppendGeometry will fill for this hub, so a caller can allocate shared
	/// arrays or work out offsets into them.
	/// </summary>
	public void GeometryRequirements(out int o_numVertices, out int o_numIndices)
	{
		int numVertices, numIndices;
		SectorGeometryRequirements(out numVertices, out numIndices);
		o_numVertices = numVertices * NumSectors;
		o_numIndices = numIndices * NumSectors;
	}

	public void GeometryLightmapRequirements(out int o_numVertices, out int o_numIndices)
	{
		int numVertices, numIndices;
		SectorLightmapGeometryRequirements(out numVertices, out numIndices);
		o_numVertices = numVertices * NumSectors;
		o_numIndices = numIndices * NumSectors;
	}

	public void GeometryRequirementsQuad(out int o_numVertices, out int o_numIndices)
	{
		int numVertices, numIndices;
		SectorGeometryRequirementsQuad(out numVertices, out numIndices);
		o_numVertices = numVertices * NumSectors;
		o_numIndices = numIndices * NumSectors;
	}

	/// <summary>
	/// Writes every sector from the given offsets, with indices that are absolute within the shared
	/// arrays. After all sectors are written, it maps each vertex's local XZ into uv2 over the
	/// hub's combined bounds, grown by the padding. For example, bounds of -10..10 grow to -16..16,
	/// so x=0 maps to 0/32 + 16/32 = 0.5.
	/// </summary>
	public void AppendGeometry(
		bool _applyTransform,
		int vertexOffset, 
		int indexOffset, 
		Vector3[] o_vertices, 
		Vector2[] o_uv, 
		Vector2[] o_uv2,
		int[] o_triangles)
	{
		int numVertices, numIndices;
		SectorGeometryRequirements(out numVertices, out numIndices);

		Vector2 minXZ = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 maxXZ = new Vector2(float.MinValue, float.MinValue);

		int initialVertexOffset = vertexOffset;
		for (int i = 0; i < sectors.Count; ++i)
		{
			int prevSectorIndex = MathUtils.Repeat(i - 1, sectors.Count);
			Vector2 curMinXZ;
			Vector2 curMaxXZ;
			AppendSectorGeometry(_applyTransform, sectors[i], sectors[prevSectorIndex], vertexOffset, indexOffset, o_vertices, o_uv, o_triangles, out curMinXZ, out curMaxXZ);
			minXZ = Vector2.Min(minXZ, curMinXZ);
			maxXZ = Vector2.Max(maxXZ, curMaxXZ);
			vertexOffset += numVertices;
			indexOffset += numIndices;
		}
		
		minXZ -= new Vector2(TrackHub.c_defaultLightmapPadding, TrackHub.c_defaultLightmapPadding);
		maxXZ += new Vector2(TrackHub.c_defaultLightmapPadding, TrackHub.c_defaultLightmapPadding);

		// This is the number of vertices this hub wrote, not an offset, so the uv2 loop covers
		// only this hub's vertices.
		int finalVertexOffset = numVertices * sectors.Count;
		Vector2 rangeXZ = maxXZ - minXZ;
		Vector2 invRangeXZ = new Vector2(1.0f / rangeXZ.x, 1.0f / rangeXZ.y);
		Vector2 offsetUV = Vector2.Scale(-minXZ, invRangeXZ);

		if (o_uv2 != null)
		for (int i = initialVertexOffset; i < initialVertexOffset + finalVertexOffset; ++i) {
			// Vertices written in world space are taken back to hub-local space, so uv2 is the
			// same whichever way the geometry was written.
			Vector3 localVertex = _applyTransform ? transform.InverseTransformPoint(o_vertices[i]) : o_vertices[i];
			Vector2 uv2 = new Vector2(localVertex.x, localVertex.z);
			o_uv2[i] = Vector2.Scale(uv2, invRangeXZ) + offsetUV;
			// Clamped so that no vertex falls outside the 0..1 lightmap square.
			o_uv2[i].x = Mathf.Clamp01(o_uv2[i].x);
			o_uv2[i].y = Mathf.Clamp01(o_uv2[i].y);
		}
	}

	/// <summary>
	/// Gives the same sector positions and UVs as AppendGeometry, but with quad indices and no uv2.
	/// Each sector's bounds are dropped.
	/// </summary>
	public void AppendGeometryQuad(
		bool _applyTransform,
		int vertexOffset, 
		int indexOffset, 
		Vector3[] o_vertices,
		Vector2[] o_uv,
		int[] o_quads
		)
	{
		int numVertices, numIndices;
		SectorGeometryRequirementsQuad(out numVertices, out numIndices);

		for (int i = 0; i < sectors.Count; ++i) {
			Vector2 curMinXZ;
			Vector2 curMaxXZ;
			int prevSectorIndex = MathUtils.Repeat(i - 1, sectors.Count);
			AppendSectorGeometryQuad(_applyTransform, sectors[i], sectors[prevSectorIndex], vertexOffset, indexOffset, o_vertices, o_uv, o_quads, out curMinXZ, out curMaxXZ);
			vertexOffset += numVertices;
			indexOffset += numIndices;
		}
	}

	#endregion


	#region Computed geometry information

	/// <summary>
	/// Returns false, with an empty list and a Radius of 0, when fewer than two usable splines
	/// remain. In that case no spline node is touched.
	/// </summary>
	public bool BuildSectors()
	{
		if (sectors == null) {
			sectors = new List<Sector>();
		}
		sectors.Clear();
		Radius = 0f;

		// Convert incoming splines to sectors
		for (int i = 0; i < incomingSplines.Count; ++i) {
			if (incomingSplines[i] != null) {
				Sector sector = new Sector();

				// Calculate closestPoint on the splines to the TrackHub origin.
				Vector3 localPoint = transform.InverseTransformPoint(incomingSplines[i].PointAtTail);
				// A spline end that sits on the hub origin in XZ has no direction from the centre,
				// so it is dropped. A vertical offset alone does not save it.
				if (Mathf.Abs(localPoint.x) < float.Epsilon && Mathf.Abs(localPoint.z) < float.Epsilon) {
					// Skip erroneous splines, which have undefined directions
					continue;
				}

				float angleToSpline = MathUtils.AngleOnXZ(localPoint);

				sector.spline = incomingSplines[i];
				// Half the node width is the starting floor. The division pass below can only
				// raise it.
				sector.connectorDistance = sector.Node.width * 0.5f;
				sector.angleToSpline = angleToSpline;
				sector.isIncoming = true;
				sectors.Add(sector);
			}
		}

		// Convert outgoing splines to sectors
		for (int i = 0; i < outgoingSplines.Count; ++i) {
			if (outgoingSplines[i] != null) {
				Sector sector = new Sector();

				// Calculate closestPoint on the splines to the TrackHub origin.
				Vector3 localPoint = transform.InverseTransformPoint(outgoingSplines[i].PointAtHead);
				if (Mathf.Abs(localPoint.x) < float.Epsilon && Mathf.Abs(localPoint.z) < float.Epsilon) {
					// Skip erroneous splines, which have undefined directions
					continue;
				}

				float angleToSpline = MathUtils.AngleOnXZ(localPoint);
				
				sector.spline = outgoingSplines[i];
				sector.connectorDistance = sector.Node.width * 0.5f;
				sector.angleToSpline = angleToSpline;
				sector.isIncoming = false;
				sectors.Add(sector);
			}
		}

		// Reject invalid list of sectors
		if (sectors.Count < 2) {
			sectors.Clear();
			return false;
		}

		// Sort sectors so they are ordered by angle
		sectors.Sort(Sector.CompareByAngle);

		// Determine division angle between sectors.
		for (int i = 0; i < sectors.Count; ++i) {
			int nextI = MathUtils.Repeat(i + 1, sectors.Count);
			float angle = sectors[i].angleToSpline;
			float nextAngle = sectors[nextI].angleToSpline;
			// For the last sector the next sector is the first one. For example, angles 350 and 10
			// become 350 and 370, so the division falls between them.
			if (nextAngle < angle) {
				nextAngle += 360.0f;
			}

			// Add bevel offset to each spline.
			float size = sectors[i].Node.width + m_bevel;
			float nextSize = sectors[nextI].Node.width + m_bevel;

			// And interpolate the base angle using the relative sizes
			float t = size / (size + nextSize);
			float divisionAngle = Mathf.Lerp(angle, nextAngle, t);
			sectors[i].divisionAngle = divisionAngle;

			// Calculate the minimum distance to the middle of each sector
			float theta = Mathf.DeltaAngle(angle, divisionAngle) * Mathf.Deg2Rad;
			// This is how far out the connector must sit so the road edge clears the division
			// line. For example, size 10 and a theta of 45 degrees give 10 / tan(45) = 10. Equal
			// angles would make tan 0 here.
			float dist = size / Mathf.Tan(theta);
			// Each sector is pushed out by its own division here and by the previous division as
			// the next sector below. Because both updates take the maximum, loop order does not
			// change the result.
			sectors[i].connectorDistance = Mathf.Max(dist, sectors[i].connectorDistance);
			// The distance from the centre to where the road edge meets the division line, minus
			// the bevel. For example, size 10 and dist 10 give sqrt(200), about 14.14.
			float prevHypotenuse = Mathf.Sqrt(size * size + dist * dist) - m_bevel;

			// Calculate the minimum distance to the middle of the next sector
			float nextTheta = Mathf.DeltaAngle(divisionAngle, nextAngle) * Mathf.Deg2Rad;
			float nextDist = nextSize / Mathf.Tan(nextTheta);
			sectors[nextI].connectorDistance = Mathf.Max(nextDist, sectors[nextI].connectorDistance);
			float nextHypotenuse = Mathf.Sqrt(nextSize * nextSize + nextDist * nextDist) - m_bevel;

			// Find the maximum distance to each division center
			sectors[i].divisionSize = Mathf.Max(prevHypotenuse, nextHypotenuse);
		}


		// Now configure each sector's node and connectors
		for (int i = 0; i < sectors.Count; ++i) {
			Sector sector = sectors[i];
			// Used to turn a rotation built in hub space into the spline's local space.
			Quaternion invWP = Quaternion.Inverse(sector.spline.transform.rotation);
			if (sector.isIncoming) {
				// Passes the sorted sector index, the same index the hub's own queries use.
				sector.spline.ConnectHubToTail(this, i);

				// Set the position of the relevant node to be the connector for this sector
				// of the hub, transformed as expected for the relevant spline
				// Rotate the spline at its connection based on the sector direction.
				Vector3 nodePos = sector.ConnectorDir * sector.connectorDistance;

				// The node faces along the sector's Tangent, which points into the hub for
				// incoming splines.
				Quaternion nodeRot = Quaternion.LookRotation(sector.Tangent);
				TrackNode node = sector.Node;
				// The node takes the hub's cross section so that the spline's end profile matches
				// the hub's surface.
				node.crossSection = crossSection;
				node.position = sector.spline.transform.InverseTransformPoint(
					transform.TransformPoint(nodePos));
				// The rotation goes from hub-local to world through the hub's rotation, then into
				// spline-local through the inverse spline rotation.
				node.rotation = invWP * transform.rotation * nodeRot;
			} else {
				// Mirrors the incoming branch. The only differences are that the head is connected
				// and the Tangent points outward.
				sector.spline.ConnectHubToHead(this, i);

				// Set the position of the relevant node to be the connector for this sector
				// of the hub, transformed as expected for the relevant spline
				// Rotate the spline at its connection based on the sector direction.
				Vector3 nodePos = sector.ConnectorDir * sector.connectorDistance;

				Quaternion nodeRot = Quaternion.LookRotation(sector.Tangent);
				TrackNode node = sector.Node;
				node.crossSection = crossSection;
				node.position = sector.spline.transform.InverseTransformPoint(
					transform.TransformPoint(nodePos));
				node.rotation = invWP * transform.rotation * nodeRot;
			}
		}

		// Calculate the max radius of all connectors
		for (int i = 0; i < sectors.Count; ++i) {
			// Radius is the largest connector distance, meaning the farthest any spline end sits
			// from the hub centre.
			Radius = Mathf.Max(Radius, sectors[i].connectorDistance);
		}
		return true;
	}


	#endregion


	#region External editing support

	public void OnReverseTrack()
	{ 
		// Only the lists are swapped. Sector directions, nodes and meshes change only when
		// BuildSectors and the generators run again.
		CoreUtils.Swap<List<TrackSpline>>(ref incomingSplines, ref outgoingSplines);
	}

	public void DisconnectIncomingSpline(TrackSpline spline)
	{
		// Clears every entry that matches, not just the first, and keeps the list length so the
		// other entries keep their positions. The sectors stay as they are until BuildSectors runs
		// again.
		for (int i = 0; i < incomingSplines.Count; ++i)
		{
			if (incomingSplines[i] == spline) 
			{
				incomingSplines[i] = null;
			}
		}
	}

	public void DisconnectOutgoingSpline(TrackSpline spline)
	{
		// Same behaviour as DisconnectIncomingSpline, applied to the outgoing list.
		for (int i = 0; i < outgoingSplines.Count; ++i)
		{
			if (outgoingSplines[i] == spline) 
			{
				outgoingSplines[i] = null;
			}
		}
	}

	#endregion
}
