namespace MirevexEngine.ObjectSpawner
{
	/// <summary>
	/// Object kept by a spawner: told when it is spawned and despawned, and asked each update whether
	/// it wants to go.
	/// </summary>
	public interface ISpawnObject
	{
		void OnSpawned();
		void OnDespawn();
		bool _pIsWantDespawn { get; }
	}
}
