// Stand-in for Unity's legacy ParticleEmitter: it keeps the particles it was asked to emit, each
// living for its energy in seconds, so that what was emitted can be seen. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Particle
	{
		public Vector3 position;
		public Vector3 velocity;
		public float size;
		public float energy;
		public Color color;
	}

	public class ParticleEmitter : Component
	{
		private List<Particle> m_particles = new List<Particle>();

		public bool emit = true;
		public float minSize = 0.1f;
		public float maxSize = 0.1f;
		public float minEnergy = 3f;
		public float maxEnergy = 3f;
		public float minEmission = 50f;
		public float maxEmission = 50f;

		public int particleCount
		{
			get { return m_particles.Count; }
		}

		public Particle[] particles
		{
			get { return m_particles.ToArray(); }
		}

		public void Emit(Vector3 _position, Vector3 _velocity, float _size, float _energy, Color _color)
		{
			m_particles.Add(new Particle() { position = _position, velocity = _velocity, size = _size, energy = _energy, color = _color });
		}

		public void ClearParticles()
		{
			m_particles.Clear();
		}

		/// <summary>
		/// Moves the particles on and drops those whose energy has run out.
		/// </summary>
		internal void Age(float _deltaTime)
		{
			for (int i = m_particles.Count - 1; i >= 0; --i)
			{
				Particle particle = m_particles[i];
				particle.energy -= _deltaTime;
				particle.position += particle.velocity * _deltaTime;
				if (particle.energy <= 0f)
				{
					m_particles.RemoveAt(i);
				}
				else
				{
					m_particles[i] = particle;
				}
			}
		}

		internal override void OnCloned()
		{
			m_particles = new List<Particle>(m_particles);
		}
	}
}
