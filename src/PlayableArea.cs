using UnityEngine;

/// <summary>
/// Marks the area play happens in, on the object tagged PlayableArea: its position is the area's
/// centre, its scale the area's size and its turn about Y the area's heading.
/// </summary>
[AddComponentMenu("Gameplay/Playable Area")]
public class PlayableArea : MonoBehaviour
{
}
