using LitJson;
using UnityEngine;

/// <summary>
/// The config files of the component beside it: its default config document, read from the
/// game's resources (the file named by _defaultConfigName) on Initialise().
/// </summary>
public class ConfigFiles : MonoBehaviour
{
	public string _defaultConfigName;

	private JsonData _defaultConfigData;
	private bool _isInitialised;

	/// <summary>
	/// The default document; read on first use if Initialise has not run yet.
	/// </summary>
	public JsonData _pDefaultConfigData
	{
		get
		{
			Initialise();
			return _defaultConfigData;
		}
	}

	/// <summary>
	/// Reads the default document once; later calls do nothing.
	/// </summary>
	public void Initialise()
	{
		if (_isInitialised)
		{
			return;
		}
		_isInitialised = true;
		_defaultConfigData = JsonLoader.data(_defaultConfigName);
	}
}
