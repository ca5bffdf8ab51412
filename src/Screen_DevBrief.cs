using UnityEngine;

/// <summary>
/// Shows the current brief's name and goal text before the game starts.
/// </summary>
public class Screen_DevBrief : ScreenBase
{

	public UILabel _titleText;
	public UILabel _descriptionText;
		
	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		
		// Both labels must be assigned; unlike the loading screen, nothing checks them for null.
		_titleText.text = GameDefines.GlobalDefines._pBriefGameName;
		_descriptionText.text = GameDefines.GlobalDefines._pBriefGoalDest;
	}
	
	
	
	  //--------------------
 	 //---== Button Handlers
	//--------------------

	// Call back from a button. Go back to the previous screen
	public void OnBackPressed()
	{
		Navigate("<<");
	}

	// Call back from a button. Skip to next screen
	public void OnStartPressed()
	{
		Navigate("Continue");
	}
}
