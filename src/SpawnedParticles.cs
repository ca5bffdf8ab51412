/*
 * Pooled particle effect that moves by an offset and plays when spawned. It asks to be despawned
 * once its particle system has stopped or is missing.
 */
using UnityEngine;
using MirevexEngine.ObjectSpawner;

public class SpawnedParticles : MonoBehaviour, ISpawnObject
{
	#region Instance Variables
	private const string LOG_TAG = "[SpawnedParticles] ";

	public ParticleSystem _particles;
	public Vector3 _initOffset = new Vector3(0f, 0f, -1f);
	#endregion

	#region General Implementation
	void ISpawnObject.OnSpawned()
	{
		transform.position += _initOffset;

		if (_particles != null)
		{
			_particles.Play();
		}
	}

	void ISpawnObject.OnDespawn()
	{
	}

	bool ISpawnObject._pIsWantDespawn
	{
		get
		{
			return (_particles == null || _particles.isStopped);
		}
	}
	#endregion

}
