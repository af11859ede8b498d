/*
 * Emits one burst from a shared emitter when a rigidbody enters this trigger faster than
 * m_speedThreshold. The collider is then disabled for m_minInterval seconds, so entries during
 * that window are ignored.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Shared Particle Trigger")]
[RequireComponent(typeof(Collider))]
public class SharedParticleTrigger : MonoBehaviour
{
	private ParticleEmitter m_emitter;

	public GameObject m_prefab;
	public float m_radius;
	public float m_speedThreshold;
	public float m_minInterval;
	public Color m_colour = Color.white;

	private void Start()
	{
		SharedParticles particles = SharedParticles.Get();
		m_emitter = particles.GetEmitter(m_prefab);
	}

	private void OnTriggerEnter(Collider _collider)
	{
		// Colliders without an attached rigidbody never cause an emission.
		if (_collider.attachedRigidbody != null)
		{
			if (_collider.attachedRigidbody.velocity.magnitude > m_speedThreshold)
			{
				// HIT
				ParticleUtils.Emit(m_emitter, transform, m_radius, m_colour);

				// DISABLE COLLIDER, THEN WAIT FOR INTERVAL
				collider.enabled = false;
				Invoke("EnableCollider", m_minInterval);
			}
		}
	}

	private void EnableCollider()
	{
		collider.enabled = true;
	}
}
