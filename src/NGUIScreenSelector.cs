/*
 * Keeps groups of UIRoot screens and shows one screen at a time, chosen by a single flat index
 * that runs across all groups in order. GetScreens builds "group/name" labels in the same order
 * that GetScreen walks, so a label's position in the list selects that same screen. SelectScreen
 * deactivates the previous screen and activates the new one.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIScreenSelector : MonoBehaviour
{
	[System.Serializable]
	public class ScreenGroup
	{
		public string _name;
		public List<UIRoot> _screens;
		public bool _show = true;
	}
	
	public List<ScreenGroup> _groups;
	public int _currentScreenIndex;
	public bool _showGroups = true;
	
	/// <summary>
	/// Starts true so the first SelectScreen call applies even if the index equals the serialized
	/// _currentScreenIndex.
	/// </summary>
	bool _forceChange = true;

	public string[] GetScreens()
	{
		if(_groups == null || _groups.Count == 0)
		{
			// With no groups it returns one empty label, not an empty array.
			return new string[]{string.Empty};
		}
		
		int count = 0;
		foreach(ScreenGroup group in _groups)
		{
			if(group._screens != null)
			{
				count += group._screens.Count;
			}
		}
		
		string[] screens = new string[count];
		int index = 0;
		for(int i = 0; i < _groups.Count; i++)
		{
			// Skipping null or empty lists matches the first counting pass, so index never exceeds
			// count.
			if(_groups[i]._screens == null || _groups[i]._screens.Count == 0)
			{
				continue;
			}
			
			foreach(UIRoot ui in _groups[i]._screens)
			{
				screens[index] = _groups[i]._name + "/" + (ui == null ? "<unassigned>" : ui.gameObject.name);
				index++;
			}
		}
		
		return screens;
	}
	
	public void SelectScreen(int index)
	{
		if(_currentScreenIndex == index && !_forceChange)
		{
			return;
		}
		
		_forceChange = false;
		
		UIRoot previous = GetScreen(_currentScreenIndex);
		UIRoot current = GetScreen(index);
		
		if(previous != null)
		{
			previous.gameObject.SetActive(false);
		}
		if(current != null)
		{
			current.gameObject.SetActive(true);
		}
		
		_currentScreenIndex = index;
	}
	
	UIRoot GetScreen(int index)
	{
		if(index < 0)
		{
			return null;
		}
		
		if (_groups == null || _groups.Count == 0)
		{
			return null;
		}
		
		int totalIndex = 0;
		int currentIndex = 0;
		int groupIndex = 0;
		do
		{
			// The loop walks cumulative counts. With groups of 2 and 3 screens, index 3 fails
			// against total 2, then gives 3 < 5 and returns the second group's element 1. A null
			// list counts as 0, and an index past the total returns null.
			totalIndex += _groups[groupIndex]._screens == null ? 0 : _groups[groupIndex]._screens.Count;
			if(index < totalIndex)
			{
				return _groups[groupIndex]._screens[index - currentIndex];
			}
			
			currentIndex = totalIndex;
			groupIndex++;
		}
		while(groupIndex < _groups.Count);
		return null;	
	}
}
