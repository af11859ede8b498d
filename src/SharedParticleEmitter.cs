/*
 * Emits particles every frame from the shared emitter for m_prefab, at this object's transform,
 * with its radius and colour.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Shared Particle Emitter")]
public class SharedParticleEmitter : MonoBehaviour
{
	private Transform m_transform;
	private ParticleEmitter m_emitter;
	private float m_emissionRemainder;

	public GameObject m_prefab;
	public float m_radius;
	public Color m_colour = Color.white;

	private void Awake()
	{
		m_transform = transform;
	}

	private void Start()
	{
		SharedParticles particles = SharedParticles.Get();
		m_emitter = particles.GetEmitter(m_prefab);
	}

	private void Update()
	{
		// Fractional particles carry over between frames; e.g. a rate of 30 over 0.02 s gives 0.6,
		// so nothing is emitted until the remainder reaches 1.
		float emission = (m_emissionRemainder + Random.Range(m_emitter.minEmission, m_emitter.maxEmission) * Time.deltaTime);
		int numParticles = Mathf.FloorToInt(emission);
		if (numParticles > 0)
		{
			ParticleUtils.Emit(m_emitter, m_transform, m_radius, m_colour, numParticles);
		}

		m_emissionRemainder = emission - numParticles;
	}

	// ACTIVATION

	public void ActivateOnLaunch_Replay()
	{
		// Clear all the particles.
		m_emitter.ClearParticles();
	}
}
