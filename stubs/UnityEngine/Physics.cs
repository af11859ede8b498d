// Stand-in for Unity's physics types. Nothing is simulated: colliders, rigidbodies and materials hold
// what the scripts and the host give them.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		/// <summary>
		/// The Rigidbody on this object or the nearest parent that has one.
		/// </summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform current = transform; current != null; current = current.parent)
				{
					Rigidbody rigidbody = current.GetComponent<Rigidbody>();
					if (rigidbody != null)
					{
						return rigidbody;
					}
				}
				return null;
			}
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public PhysicMaterial sharedMaterial;
		public bool smoothSphereCollisions;
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
	}

	public class PhysicMaterial : Object
	{
	}

	public struct LayerMask
	{
		private static readonly string[] s_layerNames = new string[]
		{
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", null, null, null,
			// The project's own user layers, as its settings name them.
			"TrackSurround"
		};

		/// <summary>
		/// -1 for a name no layer has.
		/// </summary>
		public static int NameToLayer(string _layerName)
		{
			return System.Array.IndexOf(s_layerNames, _layerName);
		}
	}
}
