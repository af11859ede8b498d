using UnityEngine;

public static class ParticleUtils
{
	/// <summary>
	/// A burst of the emitter's own count, between its min and max emission.
	/// </summary>
	public static void Emit(ParticleEmitter _emitter, Transform _transform, float _radius, Color _colour)
	{
		Emit(_emitter, _transform, _radius, _colour, Mathf.RoundToInt(Random.Range(_emitter.minEmission, _emitter.maxEmission)));
	}

	/// <summary>
	/// Emits the count of particles at random points within the radius of the transform, each with
	/// the emitter's own size and energy ranges.
	/// </summary>
	public static void Emit(ParticleEmitter _emitter, Transform _transform, float _radius, Color _colour, int _count)
	{
		Vector3 centre = _transform.position;
		for (int index = 0; index < _count; index++)
		{
			Vector3 position = centre + Random.insideUnitSphere * _radius;
			float size = Random.Range(_emitter.minSize, _emitter.maxSize);
			float energy = Random.Range(_emitter.minEnergy, _emitter.maxEnergy);
			_emitter.Emit(position, Vector3.zero, size, energy, _colour);
		}
	}
}
