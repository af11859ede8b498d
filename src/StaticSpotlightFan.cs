/*
 * Merges every enabled spotlight fan in the scene into one static mesh, built once by whichever
 * fan starts last. It uses the same start-and-scan scheme as StaticLightFlare. Each fan becomes
 * nine vertices at the light's position: a transparent centre and eight rim vertices spread across
 * the spot angle. All of them sit at one point, so the shape lives in other vertex data: direction
 * in the tangent, rim direction in the normal, reach in alpha and halo values in the UV sets.
 * Indices join them into seven triangles per fan.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Static Spotlight Fan")]
public class StaticSpotlightFan : MonoBehaviour
{
	public static bool s_staticSpotlightFansEnabled = true;

	private bool m_init;

	public bool m_horizontal;
	public float m_horizontalLerp;
	public float m_intensityScale = 1f;
	public float m_radiusScale = 1f;
	public float m_angleScale = 1f;

	// Use this for initialization
	void Start()
	{
		// When disabled globally m_init stays false everywhere, so no fan builds the batch.
		if (!s_staticSpotlightFansEnabled)
		{
			return;
		}

		m_init = true;

		bool _allInit = true;
		StaticSpotlightFan[] _lightFanArray = FindObjectsOfType(typeof(StaticSpotlightFan)) as StaticSpotlightFan[];

		int _numEnabledLightFans = 0;
		foreach (StaticSpotlightFan _lightFan in _lightFanArray)
		{
			if (_lightFan.enabled)
			{
				_numEnabledLightFans++;
				// The scan stops at the first enabled fan that hasn't started; that fan's own
				// Start builds the batch later.
				if (_lightFan.m_init == false)
				{
					_allInit = false;
					break;
				}
			}
		}

		if (_allInit && (_numEnabledLightFans > 0))
		{
			//===

			// CREATE BATCH MESH GAMEOBJECT
			GameObject _batchMeshRendererObject = new GameObject("StaticSpotlightFan Batch Object");
			_batchMeshRendererObject.transform.position = Vector3.zero;
			_batchMeshRendererObject.transform.rotation = Quaternion.identity;

			MeshFilter _meshFilter = _batchMeshRendererObject.AddComponent<MeshFilter>();

			MeshRenderer _meshRenderer = _batchMeshRendererObject.AddComponent<MeshRenderer>();
			// The material comes from the first fan returned, whether enabled or not.
			_meshRenderer.material = _lightFanArray[0].GetComponent<MeshRenderer>().material;
			_meshRenderer.castShadows = false;
			_meshRenderer.receiveShadows = false;

			//===

			Mesh _mesh = new Mesh();

			const int _fanRes = 8;

			int _numMeshVertices = _numEnabledLightFans * (_fanRes + 1);
			int _numMeshIndices = _numEnabledLightFans * ((_fanRes - 1) * 3);

			Vector3[] _vertices = new Vector3[_numMeshVertices];
			Color[] _colours = new Color[_numMeshVertices];
			Vector2[] _uvs = new Vector2[_numMeshVertices];
			Vector2[] _uvs2 = new Vector2[_numMeshVertices];
			Vector3[] _normals = new Vector3[_numMeshVertices];
			Vector4[] _tangents = new Vector4[_numMeshVertices];

			{
				int _currentVertexIndex = 0;

				for (int _lightFanIndex = 0; _lightFanIndex < _lightFanArray.Length; _lightFanIndex++)
				{
					if (_lightFanArray[_lightFanIndex].enabled)
					{
						Vector3 _position = _lightFanArray[_lightFanIndex].transform.position;
						Color _colour = Color.white;
						// A fan with no Light stays white, reaches 8 units with a 45-degree angle
						// and points along world X.
						float _distance = 8f;
						float _angle = 45f;
						Vector3 _direction = Vector3.right;

						Light _light = _lightFanArray[_lightFanIndex].GetComponent<Light>();
						if (_light == null && _lightFanArray[_lightFanIndex].transform.parent != null)
						{
							// Falls back to the parent's Light when the fan has none of its own.
							_light = _lightFanArray[_lightFanIndex].transform.parent.GetComponent<Light>();
						}
						if (_light != null)
						{
							const float _intensityScale = 0.075f;
							// e.g. a white light with intensity 2, range 10 and scales of 1 gives
							// 0.15 per channel and a distance of 2.
							_colour = _light.color * _light.intensity * _intensityScale * _lightFanArray[_lightFanIndex].m_intensityScale;
							_distance = _light.range * 0.2f * _lightFanArray[_lightFanIndex].m_radiusScale;
							_angle = _light.spotAngle * _lightFanArray[_lightFanIndex].m_angleScale;
							_direction = _light.transform.forward.normalized;
							// An m_horizontalLerp of 1 removes the vertical part of the direction,
							// 0 keeps it, and the result is renormalised.
							_direction.y = Mathf.Lerp(_direction.y, 0f, _lightFanArray[_lightFanIndex].m_horizontalLerp);
							_direction.Normalize();
						}

						//===

						float _maxChannel = Mathf.Max(_colour.r, Mathf.Max(_colour.g, _colour.b));
						// Moves each channel 40% toward the brightest channel.
						const float _saturationScale = 0.6f;
						_colour.r = _maxChannel - (_maxChannel - _colour.r) * _saturationScale;
						_colour.g = _maxChannel - (_maxChannel - _colour.g) * _saturationScale;
						_colour.b = _maxChannel - (_maxChannel - _colour.b) * _saturationScale;

						// The direction goes into the tangent's xyz, shared by all nine vertices
						// of this fan.
						Vector4 _tangent = new Vector4(_direction.x, _direction.y, _direction.z, -1f);

						// The centre vertex is transparent, with zero UVs and a normal of
						// Vector3.right.
						_colour.a = 0f;

						_vertices[_currentVertexIndex] = _position;
						_colours[_currentVertexIndex] = _colour;
						_uvs[_currentVertexIndex].x = 0f;
						_uvs[_currentVertexIndex].y = 0f;
						_uvs2[_currentVertexIndex].x = 0f;
						_uvs2[_currentVertexIndex].y = 0f;
						_normals[_currentVertexIndex] = Vector3.right;
						_tangents[_currentVertexIndex] = _tangent;
						_currentVertexIndex++;

						//===

						float _halfAngleRad = _angle * 0.5f * Mathf.Deg2Rad;

						float _cosHalfAngle = Mathf.Cos(_halfAngleRad);
						float _sinHalfAngle = Mathf.Sin(_halfAngleRad);
						float _sinHalfAngleSqr = _sinHalfAngle * _sinHalfAngle;
						// Divides by the cosine of the half angle; e.g. a 45-degree spot has cos
						// 22.5 degrees of about 0.924, so a distance of 2 becomes about 2.16.
						_distance *= 1f / _cosHalfAngle;

						for (int _fanIndex = 0; _fanIndex < _fanRes; _fanIndex++)
						{
							// The fan coordinate runs 0, 1/7, ... 1 across the eight rim vertices,
							// giving angles from -angle/2 to +angle/2, e.g. -22.5 to 22.5 degrees.
							float _fanCoord = (float)_fanIndex / (_fanRes - 1);
							float _fanAngle = (_fanCoord - 0.5f) * _angle;

							float _fanAngleRad = _fanAngle * Mathf.Deg2Rad;
							// A unit direction in the XZ plane, stored as the normal; its z is the
							// sine of the rim angle.
							Vector3 _circlePoint = new Vector3(Mathf.Cos(_fanAngleRad), 0f, Mathf.Sin(_fanAngleRad));

							// Equals sqrt(sin^2(half angle) - z^2), clamped to 1e-6 before the
							// root so the outer rim gives 0.001 rather than NaN; horizontal fans
							// use -1 instead.
							float _haloColourBlend = Mathf.Sqrt(Mathf.Max(_sinHalfAngleSqr - (_circlePoint.z * _circlePoint.z), 1e-6f));
							if (_lightFanArray[_lightFanIndex].m_horizontal)
							{
								_haloColourBlend = -1f;
							}

							// The first UV set traces a quarter circle from (1,0) to (0,1) across
							// the rim.
							float _haloAngleRad = _fanCoord * Mathf.PI * 0.5f;

							// Rim vertices carry the scaled distance over 32 in alpha.
							_colour.a = _distance / 32f;

							_vertices[_currentVertexIndex] = _position;
							_colours[_currentVertexIndex] = _colour;
							_uvs[_currentVertexIndex].x = Mathf.Cos(_haloAngleRad);
							_uvs[_currentVertexIndex].y = Mathf.Sin(_haloAngleRad);
							_uvs2[_currentVertexIndex].x = _haloColourBlend;
							_uvs2[_currentVertexIndex].y = _circlePoint.z;
							_normals[_currentVertexIndex] = _circlePoint;
							_tangents[_currentVertexIndex] = _tangent;
							_currentVertexIndex++;
						}
					}
				}
			}

			_mesh.vertices = _vertices;
			_mesh.colors = _colours;
			_mesh.uv = _uvs;
			_mesh.uv2 = _uvs2;
			_mesh.normals = _normals;
			_mesh.tangents = _tangents;

			//===

			int[] _indices = new int[_numMeshIndices];

			int currentFirstVertexIndex = 0;
			int currentIndex = 0;

			for (int _meshInstanceIndex = 0; _meshInstanceIndex < _numEnabledLightFans; _meshInstanceIndex++)
			{
				for (int _fanIndex = 0; _fanIndex < _fanRes - 1; _fanIndex++)
				{
					// Each triangle joins the centre with two neighbouring rim vertices: 7
					// triangles and 21 indices per fan.
					_indices[currentIndex++] = currentFirstVertexIndex;
					_indices[currentIndex++] = currentFirstVertexIndex + (_fanIndex + 1);
					_indices[currentIndex++] = currentFirstVertexIndex + (_fanIndex + 2);
				}
				
				// Moves to the next fan's centre vertex, nine vertices on.
				currentFirstVertexIndex += _fanRes + 1;
			}

			_mesh.triangles = _indices;

			//===

			Bounds _bounds = new Bounds();
			_bounds.center = Vector3.zero;
			// Very large bounds keep the batch from being culled wherever the fans are.
			_bounds.extents = new Vector3(1e+08f, 1e+08f, 1e+08f);
			_mesh.bounds = _bounds;

			//===

			_meshFilter.mesh = _mesh;
				
			//===
		}
	}
}
