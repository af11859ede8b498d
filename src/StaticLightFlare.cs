/*
 * Merges every enabled flare in the scene into one static mesh of quads, built once by whichever
 * flare starts last. Each Start marks its own flare as started, then scans all flares. Only when
 * every enabled flare has started does it create the batch object, taking colour and size from a
 * Light on the flare or its parent. Each flare becomes four vertices at its world position, with
 * corner UVs and its size in vertex alpha for the material to use. Clearing
 * s_staticLightFlaresEnabled before Start skips all of this.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Static Light Flare")]
public class StaticLightFlare : MonoBehaviour
{
	public static bool s_staticLightFlaresEnabled = true;

	private bool m_init;

	public float m_intensityScale = 1f;
	public float m_radiusScale = 1f;

	// Use this for initialization
	void Start()
	{
		// When disabled globally m_init stays false everywhere, so no flare builds the batch.
		if (!s_staticLightFlaresEnabled)
		{
			return;
		}

		m_init = true;

		bool _allInit = true;
		StaticLightFlare[] _lightFlareArray = FindObjectsOfType(typeof(StaticLightFlare)) as StaticLightFlare[];

		int _numEnabledLightFlares = 0;
		// The scan stops at the first enabled flare that hasn't started; that flare's own Start
		// builds the batch later.
		foreach (StaticLightFlare _lightFlare in _lightFlareArray)
		{
			if (_lightFlare.enabled)
			{
				_numEnabledLightFlares++;
				if (_lightFlare.m_init == false)
				{
					_allInit = false;
					break;
				}
			}
		}

		if (_allInit && (_numEnabledLightFlares > 0))
		{
			//===

			// CREATE BATCH MESH GAMEOBJECT
			GameObject _batchMeshRendererObject = new GameObject("StaticLightFlare Batch Object");
			_batchMeshRendererObject.transform.position = Vector3.zero;
			_batchMeshRendererObject.transform.rotation = Quaternion.identity;

			MeshFilter _meshFilter = _batchMeshRendererObject.AddComponent<MeshFilter>();

			MeshRenderer _meshRenderer = _batchMeshRendererObject.AddComponent<MeshRenderer>();
			// The material comes from the first flare returned, whether enabled or not.
			_meshRenderer.material = _lightFlareArray[0].GetComponent<MeshRenderer>().material;
			_meshRenderer.castShadows = false;
			_meshRenderer.receiveShadows = false;

			//===

			Mesh _mesh = new Mesh();

			int _numMeshVertices = _numEnabledLightFlares * 4;
			int _numMeshIndices = _numEnabledLightFlares * 6;

			Vector3[] _vertices = new Vector3[_numMeshVertices];
			Color[] _colours = new Color[_numMeshVertices];
			Vector2[] _uvs = new Vector2[_numMeshVertices];
			
			int _currentVertexIndex = 0;

			for (int _lightFlareIndex = 0; _lightFlareIndex < _lightFlareArray.Length; _lightFlareIndex++)
			{
				if (_lightFlareArray[_lightFlareIndex].enabled)
				{
					Vector3 _position = _lightFlareArray[_lightFlareIndex].transform.position;
					Color _colour = Color.white;
					// A flare with no Light on it or its parent stays white with size 8.
					float _size = 8f;

					Light _light = _lightFlareArray[_lightFlareIndex].GetComponent<Light>();
					if (_light == null && _lightFlareArray[_lightFlareIndex].transform.parent != null)
					{
						// Falls back to the parent's Light when the flare has none of its own.
						_light = _lightFlareArray[_lightFlareIndex].transform.parent.GetComponent<Light>();
					}
					if (_light != null)
					{
						// e.g. a white light with intensity 2 and both scales 1 gives 0.5 per
						// channel and size 2, stored below as alpha 2/32 = 0.0625.
						_colour = _light.color * 0.5f * _lightFlareArray[_lightFlareIndex].m_intensityScale;
						_size = _light.intensity * 1f * _lightFlareArray[_lightFlareIndex].m_radiusScale;
					}

					//===

					float _maxChannel = Mathf.Max(_colour.r, Mathf.Max(_colour.g, _colour.b));
					// Moves each channel 40% toward the brightest; e.g. (1, 0.5, 0) becomes (1,
					// 0.7, 0.4).
					const float _saturationScale = 0.6f;
					_colour.r = _maxChannel - (_maxChannel - _colour.r) * _saturationScale;
					_colour.g = _maxChannel - (_maxChannel - _colour.g) * _saturationScale;
					_colour.b = _maxChannel - (_maxChannel - _colour.b) * _saturationScale;

					// Size travels in alpha as size/32; a float Color holds values above 1 for
					// sizes over 32.
					_colour.a = _size / 32f;

					//===

					_vertices[_currentVertexIndex + 0] = _position;
					_vertices[_currentVertexIndex + 1] = _position;
					_vertices[_currentVertexIndex + 2] = _position;
					_vertices[_currentVertexIndex + 3] = _position;
		
					_colours[_currentVertexIndex + 0] = _colour;
					_colours[_currentVertexIndex + 1] = _colour;
					_colours[_currentVertexIndex + 2] = _colour;
					_colours[_currentVertexIndex + 3] = _colour;
		
					// The corner UVs (0,0), (1,0), (0,1), (1,1) tell the four coincident vertices
					// apart.
					_uvs[_currentVertexIndex + 0].x = 0f;
					_uvs[_currentVertexIndex + 0].y = 0f;
		
					_uvs[_currentVertexIndex + 1].x = 1f;
					_uvs[_currentVertexIndex + 1].y = 0f;
		
					_uvs[_currentVertexIndex + 2].x = 0f;
					_uvs[_currentVertexIndex + 2].y = 1f;
		
					_uvs[_currentVertexIndex + 3].x = 1f;
					_uvs[_currentVertexIndex + 3].y = 1f;

					//===

					_currentVertexIndex += 4;
				}
			}

			_mesh.vertices = _vertices;
			_mesh.colors = _colours;
			_mesh.uv = _uvs;

			//===

			int[] _indices = new int[_numMeshIndices];

			int currentFirstVertexIndex = 0;
			int currentIndex = 0;

			for (int _meshInstanceIndex = 0; _meshInstanceIndex < _numEnabledLightFlares; _meshInstanceIndex++)
			{
				// Two triangles per quad, using corners 0,2,1 and 1,2,3.
				_indices[currentIndex++] = currentFirstVertexIndex + 0;
				_indices[currentIndex++] = currentFirstVertexIndex + 2;
				_indices[currentIndex++] = currentFirstVertexIndex + 1;
				_indices[currentIndex++] = currentFirstVertexIndex + 1;
				_indices[currentIndex++] = currentFirstVertexIndex + 2;
				_indices[currentIndex++] = currentFirstVertexIndex + 3;

				currentFirstVertexIndex += 4;
			}

			_mesh.triangles = _indices;

			//===

			Bounds _bounds = new Bounds();
			_bounds.center = Vector3.zero;
			// Very large bounds keep the batch from being culled wherever the flares are.
			_bounds.extents = new Vector3(1e+08f, 1e+08f, 1e+08f);
			_mesh.bounds = _bounds;

			//===

			_meshFilter.mesh = _mesh;
				
			//===
		}
	}
}
