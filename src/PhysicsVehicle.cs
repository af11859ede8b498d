using UnityEngine;

public class PhysicsVehicle : MonoBehaviour
{
	/// <summary>
	/// Shows the track surround colliders as meshes, for debugging.
	/// </summary>
	public static bool DebugSurroundColliders = false;
}
