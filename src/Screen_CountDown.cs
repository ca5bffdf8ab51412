/*
 * Runs a three-step countdown. Showing the screen sets the count to 3 with a low beep. Update then
 * lowers the count once per second, showing each new digit with a low beep, and at zero beeps high
 * and follows the "Continue" flow link.
 */
using UnityEngine;

public class Screen_CountDown : ScreenBase {

	private const float TIME_PER_DIGIT = 1.0f;
	private const int NUM_DIGITS = 3;
	
	public UILabel _numberText = null;
	

	private int _countDown = 0;
	private float _digitTimer = 0.0f;
	
	protected override void Update() {
		base.Update();
		
		_digitTimer += Time.deltaTime;
		if(_digitTimer >= TIME_PER_DIGIT) {
			// Resetting to zero rather than subtracting drops any leftover time, so each step
			// lasts at least one second.
			_digitTimer = 0.0f;
			
			--_countDown;
			
			if(_countDown <= 0) {
				Facades<FlowFacade>.Instance.FollowLink("Continue");
				SFXTriggerManager.Instance.Fire2d("Hud_BeepHigh");
			} else {
				if(_numberText != null) {
					_numberText.text = _countDown.ToString();
				}
				SFXTriggerManager.Instance.Fire2d("Hud_BeepLow");
			}
		}
	}

	protected override void OnShowScreen() {
		base.OnShowScreen();
		
		// Without a current mission the count and timer are not reset.
		if(GameDefines.GlobalDefines._pCurrentMission == null) return;
						
		SFXTriggerManager.Instance.Fire2d("Hud_BeepLow");
		
		int len = GameDefines.GlobalDefines._pCurrentMission._pGoalList.Count;
		
		_countDown = NUM_DIGITS;
		_digitTimer = 0.0f;
		
		if(_numberText != null) {
			_numberText.text = _countDown.ToString();
		}
	}
}
