/*
 * Developer menu with two buttons, each triggering one named navigation.
 */
using UnityEngine;

public class Screen_Dev : ScreenBase
{
	
	public void OnMainFlowPressed()
	{
		Navigate("StartGameFlow");
	}
	
	public void OnDevLevelSelectPressed()
	{
		Navigate("LevelSelect");
	}
}
