/*
 * Keeps one instantiated copy of each particle prefab under a single root object, so many
 * components can share one emitter. Get finds or creates that root by name. GetEmitter returns the
 * cached emitter for a prefab and instantiates it on first request.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Graphics/Shared Particles")]
public class SharedParticles : MonoBehaviour
{
	private Dictionary<int, ParticleEmitter> m_emitters = new Dictionary<int, ParticleEmitter>();

	private static readonly string c_sharedParticleSystemsName = "__SharedParticleSystems";
	private static readonly string c_sharedParticleSystemsFind = "/" + c_sharedParticleSystemsName;

	public ParticleEmitter GetEmitter(GameObject _prefab)
	{
		if (_prefab == null)
		{
			return null;
		}

		// IF WE'VE ALREADY CREATED AN INSTANCE FOR THIS PREFAB, RETURN THAT
		int instanceID = _prefab.GetInstanceID();
		// Keyed by the prefab's instance ID, so repeated requests for the same prefab reuse one
		// instance.
		if (m_emitters.ContainsKey(instanceID))
		{
			return m_emitters[instanceID];
		}

		// CREATE A NEW INSTANCE
		GameObject instance = (GameObject)(GameObject.Instantiate(_prefab));
		instance.transform.parent = transform;

		// STORE EMITTER
		ParticleEmitter emitter = instance.particleEmitter;
		// Automatic emission is turned off, so particles appear only when emitted explicitly.
		emitter.emit = false;
		m_emitters[instanceID] = emitter;

		return emitter;
	}

	public static SharedParticles Get()
	{
		// The leading slash limits the search to a root-level object with this name.
		GameObject sharedParticleSystems = GameObject.Find(c_sharedParticleSystemsFind);
		if (sharedParticleSystems == null)
		{
			sharedParticleSystems = new GameObject(c_sharedParticleSystemsName);
			sharedParticleSystems.AddComponent<SharedParticles>();
		}

		return sharedParticleSystems.GetComponent<SharedParticles>();
	}
}
