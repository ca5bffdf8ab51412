/*
 * Holds the houses of one street and is the root target when its config is read through
 * ConfigData. When the length of the "missions" array is announced, that many HouseProgressState
 * objects are created, and later indexed paths are forwarded to the matching house.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class StreetProgressState : ConfigData.ITarget
{
	private const string MISSIONS_KEY = "missions";

	private List<HouseProgressState> _houses = new List<HouseProgressState>();

	#region ITarget interface

	void ConfigData.ITarget.SetValue(ConfigData.IPath path, JsonData valueData) { }
	JsonData ConfigData.ITarget.GetValue(ConfigData.IPath path)
	{
		return null;
	}

	void ConfigData.ITarget.SetArrayLength(ConfigData.IPath path, int length)
	{
		switch(path._pFullPath)
		{
		case MISSIONS_KEY:
			{
				// Replaces any earlier list, so a second announcement discards the houses built by
				// the first.
				_houses = new List<HouseProgressState>(length);
				for(int i = 0; i < length; ++i)
				{
					_houses.Add( new HouseProgressState() );
				}
				break;
			}
	}
}

	int ConfigData.ITarget.GetArrayLength(ConfigData.IPath path)
	{
		int arrayLen = 0;
		switch(path._pFullPath)
		{
		case MISSIONS_KEY:
			{
				arrayLen = (_houses != null) ? _houses.Count : 0;
				break;
			}
	}
		return arrayLen;
}

	void ConfigData.ITarget.BeginRead(ConfigData.IPath path) { }
	void ConfigData.ITarget.EndRead(ConfigData.IPath path) { }

	ConfigData.ITarget ConfigData.ITarget.GetTarget(ConfigData.IPath path)
	{
		// The first element's name is not checked, so any two-element path with an index, such as
		// a missions path with index 2, goes to house 2.
		if (path._pElements.Count == 0 || (path._pElements.Count != 2 || path._pIndices[1] == null) )
		{
			return this;
		}
		int houseIdx = path._pIndices[1].Value;
		// An index past the last house resolves to this street instead of throwing.
		if (0 <= houseIdx && houseIdx < _houses.Count)
		{
			return _houses[houseIdx];
		}
		return this;
	}
	#endregion

	#region save load containers
	/// <summary>
	/// Saves the container.
	/// </summary>
	public void Save()
	{		
	}
	
	/// <summary>
	/// Loads the container from playerpref.
	/// </summary>
	public void LoadSavedData()
	{
	}
	
	/// <summary>
	/// Loads the container serialized data.
	/// </summary>
	public void LoadSerializedData(ConfigFiles streetConfigFiles)
	{
		// Reads the default config data with this object as the root target.
		ConfigData.ReadConfig(this, streetConfigFiles._pDefaultConfigData);
	}	
	
	/// <summary>
	/// Resets this container.
	/// </summary>
	public void Reset()
	{
	}
	#endregion
	
	#region Lock unlock
	/// <summary>
	/// Locks the container.
	/// </summary>
	public void Lock()
	{

	}
	
	/// <summary>
	/// Unlocks the container.
	/// </summary>
	public void Unlock()
	{
	}
	#endregion
}
