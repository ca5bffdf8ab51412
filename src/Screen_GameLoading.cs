/*
 * Loading screen that shows the game name and up to five goal bullets from the current mission.
 * Play navigates "Continue".
 */
using UnityEngine;

public class Screen_GameLoading : ScreenBase
{
	public UILabel _titleText;
	public UILabel _bulletOneLabel;
	public UILabel _bulletTwoLabel;
	public UILabel _bulletThreeLabel;
	public UILabel _bulletFourLabel;
	public UILabel _bulletFiveLabel;
	
	UILabel[] _labels;
	
	void ensureLabels()
	{
		// The array is built once from the five fields on the first show. All five labels must be
		// assigned, since SetActive is called on each one.
		if(_labels != null)
		{
			return;
		}
		
		_labels = new UILabel[] {_bulletOneLabel, _bulletTwoLabel, _bulletThreeLabel, _bulletFourLabel, _bulletFiveLabel};
	}
	
	// Call back from a button. Skip to next screen
	public void OnPressedPlay()
	{
		Navigate("Continue");
	}
	
	protected override void OnShowScreen()
	{
		base.OnShowScreen();
			
		if(_titleText != null)
		{
			_titleText.text = GameDefines.GlobalDefines._pBriefGameName;
		}
		
		ensureLabels();
		
		if(GameDefines.GlobalDefines._pCurrentMission == null)
		{
			for(int i = 0; i < _labels.Length; i++)
			{
				_labels[i].gameObject.SetActive(false);
			}
			return;
		}
		
		int goalCount = GameDefines.GlobalDefines._pCurrentMission._pGoalList.Count;
		for(int i = 0; i < _labels.Length; i++)
		{
			// With 3 goals, labels 0 to 2 get brief text and labels 3 and 4 are hidden. Goals
			// beyond the fifth are not shown.
			bool showLabel = goalCount > i;
			_labels[i].gameObject.SetActive(showLabel);
			
			if(!showLabel)
			{
				continue;
			}
			
			_labels[i].text = GameDefines.GlobalDefines._pCurrentMission._pGoalList[i].GetBriefText();
		}
	}
}
