/*
 * Acts as the ConfigData target for one house's configuration and routes each destroy-goal or
 * collect-goal entry to its own GoalProgressState. Both goal arrays share one list, and each
 * array's start offset is recorded when its length is announced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class HouseProgressState : ConfigData.ITarget
{
	private const string DESTROY_GOAL_KEY = "destroyGoals";
	private const string COLLECT_GOAL_KEY = "collectGoals";

	private List<GoalProgressState> _goals = new List<GoalProgressState>();

	/// <summary>
	/// Both counts stay -1 until SetArrayLength reports the array, and GetArrayLength returns that
	/// -1 for an array that was never reported.
	/// </summary>
	private int _numDestroyGoals = -1;
	private int _numCollectGoals = -1;

	private int _destroyGoalStartIdx = -1;
	private int _collectGoalStartIdx = -1;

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
			case DESTROY_GOAL_KEY:
			{
				_numDestroyGoals = length;

				// This array's goals are appended after any already present. For example,
				// destroyGoals of length 3 followed by collectGoals of length 2 give start indices
				// 0 and 3.
				_destroyGoalStartIdx = _goals.Count;

				for(int i = 0; i < _numDestroyGoals; ++i)
				{
					_goals.Add( new GoalProgressState() );
				}
				break;
			}
			case COLLECT_GOAL_KEY:
			{
				_numCollectGoals = length;

				_collectGoalStartIdx = _goals.Count;

				for(int i = 0; i < _numCollectGoals; ++i)
				{
					_goals.Add( new GoalProgressState() );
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
			case COLLECT_GOAL_KEY:
			{
				arrayLen = _numCollectGoals;
				break;
			}
			case DESTROY_GOAL_KEY:
			{
				arrayLen = _numDestroyGoals;
				break;
			}
		}
		return arrayLen;
	}

	void ConfigData.ITarget.BeginRead(ConfigData.IPath path) { }
	void ConfigData.ITarget.EndRead(ConfigData.IPath path) { }

	ConfigData.ITarget ConfigData.ITarget.GetTarget(ConfigData.IPath path)
	{
		// Only a path of exactly two elements, whose first element is a goal key and whose second
		// carries an index, is routed to a goal; every other path stays on this object.
		if (path._pElements.Count == 0 || (path._pElements.Count != 2 || ((path._pElements[0] != DESTROY_GOAL_KEY && path._pElements[0] != COLLECT_GOAL_KEY) || path._pIndices[1] == null)) )
		{
			return this;
		}
		int goalIdx = path._pIndices[1].Value;
		// In the example above, collectGoals index 1 maps to 3 + 1 = 4. If the start is still -1,
		// the sum can fall out of range, and the path then falls back to this object.
		goalIdx += (path._pElements[0] == DESTROY_GOAL_KEY) ? _destroyGoalStartIdx : _collectGoalStartIdx;
		if (goalIdx >= 0 && goalIdx < _goals.Count)
		{
			return _goals[goalIdx];
		}
		return this;
	}


	#endregion

	/// <summary>
	/// Saves the house progress state.
	/// </summary>
	public void Save()
	{
		
	}

	/// <summary>
	/// Loads the house progress state from playerpref.
	/// </summary>
	public void LoadSavedData()
	{
	}



	/// <summary>
	/// Resets all goals in the house.
	/// </summary>
	public void Reset()
	{
	}

	/// <summary>
	/// Not required but, locks all goals in the house.
	/// </summary>
	public void Lock()
	{

	}

	/// <summary>
	/// Not required but, unlocks all goals in the house.
	/// </summary>
	public void Unlock()
	{
		
	}
}
