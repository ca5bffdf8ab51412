/*
 * Shows remaining time as minutes and seconds and turns the label red in blinks once the time
 * falls to _flashTime. The time and maximum are pushed in through setTime and setMaxTime, and
 * Update only handles the colour.
 */
using UnityEngine;

public class Screen_HUDTimer : MonoBehaviour
{
	public UILabel _timeText;
	
	private static Color NORMAL_COLOUR = Color.white;
	private static Color FLASH_COLOUR = Color.red;
	
	public float _flashTime;
	public float _flashPeriod;
	public float _flashSplit;
	
	private float _currTime;
	private float _maxTime;
	
	private int _lastSoundPlayed;
	
	// Update the countdown and make sure we're flashing if the time left is low enough
	void Update()
	{
		UpdateFlash();
	}
	
	public float _pMaxTime
	{
		get{ return _maxTime; }
	}
	
	public float _pTimeElapsed
	{
		get{ return _maxTime - _currTime; }
	}
	
	public float _pTimeRemaining
	{
		get{ return _currTime; }
	}
	
	public void setTime(float currentTime)
	{
		_currTime = currentTime;
		refreshClock();
	}
	
	public void setMaxTime(float maxTime)
	{
		_maxTime = maxTime;
		_lastSoundPlayed = 6;
		refreshClock();
	}
	
	private void refreshClock()
	{
		// Truncates rather than rounds. For example, 125.7 s shows "2:05".
		_timeText.text = ((int)(_currTime/60)).ToString() + ":" + ((int)(_currTime%60)).ToString("D2");
	}
	
	private void UpdateFlash()
	{
		if(_currTime <= _flashTime)
		{
			// Position within the current blink cycle. With period 1 and split 0.5, 3.3 s gives
			// 0.3, which is below the split, so the label shows red.
			float parametric = (_currTime % _flashPeriod) / _flashPeriod;
			
			if(parametric < _flashSplit)
				SetFlashUp(true);
			else
				SetFlashUp(false);
		}
		else
		{
			// make sure we are unflashing
			SetFlashUp(false);
		}
	}
	
	private void SetFlashUp(bool isFlashUp)
	{
		if(_timeText == null)
			return;
		
		_timeText.color = isFlashUp? FLASH_COLOUR : NORMAL_COLOUR;
	}
}
