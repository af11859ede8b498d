/*
 * Forwards this renderer's visibility changes to its ancestors as messages carrying this
 * component; ancestors without a handler are ignored.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Send Visibility Upwards")]
public class SendVisibilityUpwards : MonoBehaviour
{
	private void OnBecameVisible()
	{
		SendMessageUpwards("OnChildBecameVisible", this, SendMessageOptions.DontRequireReceiver);
	}

	private void OnBecameInvisible()
	{
		SendMessageUpwards("OnChildBecameInvisible", this, SendMessageOptions.DontRequireReceiver);
	}
}
