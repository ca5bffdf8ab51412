using UnityEngine;
using LitJson;

/// <summary>
/// Receives one goal's config values. Only targetItems and requiredForWin are stored. Any other
/// path is just logged.
/// </summary>
public class GoalProgressState : ConfigData.ITarget
{
	private const string NOT_ITEM_BASED = "NotItemBased";

	private const string ITEM_TARGET = "targetItems";
	private const string ICON_NAME = "guiIcon";
	private const string IS_REQUIRED_FOR_WIN = "requiredForWin";

	private string _targetItem = NOT_ITEM_BASED;
	private string _iconName = string.Empty;
	private bool _isRequiredForWin = false;

	#region Goal ITarget Interface

	void ConfigData.ITarget.SetValue(ConfigData.IPath path, JsonData valueData)
	{
		switch(path._pFullPath)
		{
		case ITEM_TARGET:
			// Replaces the NotItemBased default once the config names target items.
			_targetItem = valueData.ToString();
			break;

		case IS_REQUIRED_FOR_WIN:
			// TryParse writes false when the text does not parse, so a bad value leaves the goal
			// not required for win.
			bool.TryParse(valueData.ToString(), out _isRequiredForWin);
			break;
		}
		Debug.Log("Goal value at path[" + path._pFullPath + "] set [" + valueData + "]");
	}

	JsonData ConfigData.ITarget.GetValue(ConfigData.IPath path)
	{
		return null;
	}

	void ConfigData.ITarget.SetArrayLength(ConfigData.IPath path, int length) {}
	int ConfigData.ITarget.GetArrayLength(ConfigData.IPath path)
	{
		return 0;
	}
	void ConfigData.ITarget.BeginRead(ConfigData.IPath path) {}
	void ConfigData.ITarget.EndRead(ConfigData.IPath path) {}

	/// <summary>
	/// A goal has no nested targets, so every path resolves to the goal itself.
	/// </summary>
	ConfigData.ITarget ConfigData.ITarget.GetTarget(ConfigData.IPath path)
	{
		return this;
	}
	#endregion

	/// <summary>
	/// Saves the goal progress state.
	/// </summary>
	public void Save()
	{
	}

	/// <summary>
	/// Load the goal progress state from resource playerpref.
	/// </summary>
	public void LoadSavedData()
	{
	}

	/// <summary>
	/// Load the goal progress state serialized data.
	/// </summary>
	public void LoadSerializedData()
	{
	}

	/// <summary>
	/// Resets goal progress state.
	/// </summary>
	public void Reset()
	{
	}

	/// <summary>
	/// Locks the goal progress state.
	/// </summary>
	public void Lock()
	{
	}

	/// <summary>
	/// Unlocks the goal progress state.
	/// </summary>
	public void Unlock()
	{
	}
}
