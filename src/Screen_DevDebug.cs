/*
 * Developer debug menu whose buttons navigate back or to the debug and boost option screens.
 */
using UnityEngine;

public class Screen_DevDebug : ScreenBase
{
	
	public void OnBackPressed()
	{
		Navigate("<<");
	}
	
	public void OnDebugOptionsPressed()
	{
		Navigate("DebugOptions");
	}
	
	public void OnBoostOptionsPressed()
	{
		Navigate("BoostOptions");
	}
	
}
