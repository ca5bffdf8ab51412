using UnityEngine;

/// <summary>
/// Receives the messages that the device's own code sends to the game: for now whether the device
/// is online. Until it says otherwise the game takes it to be.
/// </summary>
public class ExternalMessageHandler : MonoBehaviour
{
	private const string LOG_TAG = "[ExternalMessageHandler] ";

	private static ExternalMessageHandler _instance;

	private bool _isOnline = true;

	public static ExternalMessageHandler Instance
	{
		get { return _instance; }
	}

	public bool _pIsOnline
	{
		get { return _isOnline; }
	}

	private void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// The device's message about its connection: "true" when online.
	/// </summary>
	public void OnNetworkStatus(string isOnline)
	{
		_isOnline = isOnline == "true";
		Debug.Log(LOG_TAG + (_isOnline ? "Online" : "Offline"));
	}
}
