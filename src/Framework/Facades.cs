/// <summary>
/// One registered instance per facade type, found by type from anywhere. Registering null
/// unregisters.
/// </summary>
public static class Facades<T> where T : class
{
	private static T _instance;

	public static T Instance
	{
		get { return _instance; }
	}

	public static void Register(T instance)
	{
		_instance = instance;
	}
}
