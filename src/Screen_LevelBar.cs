/*
 * Mirrors the player's level and progress to the next level as a label, a percentage and a bar
 * width. It polls playerProgressionFacade every frame and returns early unless the whole
 * percentage has changed.
 */
using UnityEngine;

public class Screen_LevelBar : MonoBehaviour
{
	public UITexture _barForeground;
	public UILabel _levelLabel;
	public UILabel _percentLabel;
	
	float _maxBarWidth = -1;
	int _lastLevel = -1;
	int _lastPercent = -1;
	int _tempPercent = -1;
	
	void Update()
	{
		// Make sure we are up to date with the playerprogression system
		if( _levelLabel != null && _lastLevel != playerProgressionFacade.Instance._pPlayerLevel ) {
			_lastLevel = playerProgressionFacade.Instance._pPlayerLevel;
			_levelLabel.text = _lastLevel.ToString();
		}
		
		// For example, 0.457 becomes 45. Only whole-percent changes pass the check below.
		_tempPercent = Mathf.FloorToInt(playerProgressionFacade.Instance._pPlayerDecimalProgressToLevel*100);
		if(_tempPercent == _lastPercent)
			return;
		
		_lastPercent = _tempPercent;

		// Update the percentage label
		if( _percentLabel != null )
			_percentLabel.text = _lastPercent + "%";
		
		if(_barForeground == null)
			return;
		
		// -1 marks the width as not captured yet. The full width is taken from the texture's first
		// width and used as the 100% reference.
		if(_maxBarWidth == -1)
			_maxBarWidth = _barForeground.width;
		
		// Update the progress bar
		_barForeground.width = Mathf.FloorToInt(_maxBarWidth * playerProgressionFacade.Instance._pPlayerDecimalProgressToLevel);
	}

}
