/*
 * Persistent singleton that builds one StreetProgressState for each ConfigFiles component found
 * under it and passes save, load, lock and unlock requests on to those streets. startInitialising
 * loads the serialized config first, because LoadSavedData only walks streets that already exist,
 * and then marks initialisation finished in the same call. As a config target, it routes indexed
 * "missions" paths to the street at that position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Street progress manager
/// </summary>
public class StreetProgressManager : InitialisationObject, ConfigData.ITarget
{
	private const string MISSIONS_KEY = "missions";
	private const bool DO_DEBUG = false;

	#region Private Variables
	private static StreetProgressManager _instance = null;
	
	private List<StreetProgressState> _streets = new List<StreetProgressState>();
	#endregion


	#region Streets ITarget interface

	void ConfigData.ITarget.SetValue(ConfigData.IPath path, LitJson.JsonData valueData) { }
	LitJson.JsonData ConfigData.ITarget.GetValue(ConfigData.IPath path)
	{
		return null;
	}

	void ConfigData.ITarget.SetArrayLength(ConfigData.IPath path, int length) { }
	int ConfigData.ITarget.GetArrayLength(ConfigData.IPath path)
	{
		return 0;
	}

	void ConfigData.ITarget.BeginRead(ConfigData.IPath path) { }
	void ConfigData.ITarget.EndRead(ConfigData.IPath path) { }

	ConfigData.ITarget ConfigData.ITarget.GetTarget(ConfigData.IPath path)
	{
		// A path must have exactly two elements: the first is "missions" and the second carries an
		// index. Any other path resolves to the manager itself.
		if (path._pElements.Count == 0 || (path._pElements.Count != 2 || (path._pElements[0] != MISSIONS_KEY || path._pIndices[1] == null)) )
		{
			return this;
		}
		int streetIdx = path._pIndices[1].Value;
		// An index outside the street list also falls back to the manager instead of throwing.
		if (streetIdx >= 0 && streetIdx < _streets.Count)
		{
			return _streets[streetIdx];
		}
		return this;
	}
	#endregion

	public static StreetProgressManager Instance {
		get
		{
			return _instance;
		}
	}

	#region MonoBehaviour
	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		// Assigned unconditionally, so a later Awake replaces the reference to an earlier manager.
		_instance = this;
		
		// Kept across scene loads, so the loaded streets survive them.
		DontDestroyOnLoad(this);
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	protected override void OnDestroy()
	{		
		base.OnDestroy();
		
		_instance = null;
	}
	#endregion

	#region Unlock Lock Levels
	/// <summary>
	/// Unlocks all levels.
	/// </summary>
	public void UnlockAllLevels()
	{
		if (_streets == null || _streets.Count == 0)
		{
			return;
		}
		
		for(int i = 0; i < _streets.Count; ++i)
		{
            if (_streets[i] == null)
            {
                continue;
            }

			_streets[i].Unlock();
		}
	}

	/// <summary>
	/// Locks all levels.
	/// </summary>
	public void LockAllLevels()
	{
		if (_streets == null || _streets.Count == 0)
		{
			return;
		}
		
		for(int i = 0; i < _streets.Count; ++i)
		{
            if (_streets[i] == null)
            {
                continue;
            }

			// Relocking goes through each street's Reset rather than its Lock.
			_streets[i].Reset();
		}	
	}
	#endregion

	#region Load Save
	public override void startInitialising()
	{
		LoadSerializedData();
		LoadSavedData();

		_currentState = InitialisationState.FINISHED;
	}
	
	/// <summary>
	/// Loads the serialized.
	/// </summary>
	public void LoadSerializedData()
	{		
		float startTime = Time.realtimeSinceStartup;
		// The order in which these children are found fixes each street's index, which GetTarget
		// relies on.
		ConfigFiles[] streetsConfigFiles = base.gameObject.GetComponentsInChildren<ConfigFiles>();
		
		// Clearing first means a repeated load replaces the streets instead of appending
		// duplicates.
		_streets.Clear();
		
		for(int i = 0; i < streetsConfigFiles.Length; ++i)
		{
			StreetProgressState street = new StreetProgressState();
			street.LoadSerializedData(streetsConfigFiles[i]);
            _streets.Add(street);
		}
		
		// Log has an empty body, so this timing message is never output.
		Log ("Reading in json data took [" + (Time.realtimeSinceStartup - startTime) + "] seconds.");
	}
	
	/// <summary>
	/// Loads the saved data.
	/// </summary>
	public void LoadSavedData()
	{
		if (_streets == null || _streets.Count == 0)
		{
			return;
		}
		
		for(int i = 0; i < _streets.Count; ++i)
		{
            if (_streets[i] == null)
            {
                continue;
            }

			_streets[i].LoadSavedData();
		}
	}
	
	/// <summary>
	/// Saves the progress
	/// </summary>
	public void Save()
	{
		if (_streets == null || _streets.Count == 0)
		{
			return;
		}
		
		for(int i = 0; i < _streets.Count; ++i)
		{
            if (_streets[i] == null)
            {
                continue;
            }


			_streets[i].Save();
		}
	}
	#endregion
	
	/// <summary>
	/// Logs output in the console.
	/// </summary>
	/// <param name="message">Message.</param>
	/// <param name="o">O.</param>
	public static void Log(string message, UnityEngine.Object o = null)
	{
	}
}
