/*
 * Warms up every shader once at start; m_includedShaders is not read by this code.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Shader Warmer")]
public class ShaderWarmer : MonoBehaviour
{
	void Start()
	{
		Shader.WarmupAllShaders();
	}

	public Shader[] m_includedShaders;
}
