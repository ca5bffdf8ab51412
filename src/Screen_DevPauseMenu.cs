/*
 * Developer pause menu whose buttons each trigger one named navigation: back, level select,
 * mission select, cancel mission or debug menu.
 */
using UnityEngine;

public class Screen_DevPauseMenu : ScreenBase
{
	
	public void OnBackPressed()
	{
		Navigate("<<");
	}
	
	public void OnLevelSelectPressed()
	{
		Navigate("SelectLevel");
	}
	
	public void OnGameSelectPressed()
	{
		Navigate("SelectMission");
	}
	
	public void OnGameCancelPressed()
	{
		Navigate("CancelMission");
	}
	
	public void OnDebugMenuPressed()
	{
		Navigate("DebugMenu");
	}
}
