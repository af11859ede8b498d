// Stand-in for the EZGUI text control: it holds the text it would draw.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public string Text = string.Empty;
}
