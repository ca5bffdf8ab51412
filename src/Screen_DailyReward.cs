/*
 * Shows the daily reward streak and pays out one slot's currency. Awake marks every slot as locked
 * and unticked, with its amount as text. OnShowScreen reads the elapsed time and reward day from
 * DailyRewardFacade, resets the streak after a gap of two or more days or once the day passes 5,
 * and ticks the slots already reached. OnSkipPressed records the collection, awards the slot for
 * the new day, saves and navigates to "Complete".
 */
using UnityEngine;
using System;


public class Screen_DailyReward : ScreenBase
{
	
	[System.Serializable]
	public class slotInfo
	{
		public UISprite _tickIcon;
		public UISprite _lockIcon;
		public UILabel  _amountText;
		public int      _rewardAmount;
		public Currencies _currency = Currencies.COW_BELLS;
	}
	
	// public entries
	public slotInfo[] _rewardSlots;

	DailyRewardFacade _drf;
	

	//--------------------protexted


	protected override void Awake()
	{
		base.Awake();
		
		for(int r=0; r<_rewardSlots.Length; r++)
		{
			if(_rewardSlots[r]._tickIcon != null){
				_rewardSlots[r]._tickIcon.gameObject.SetActive(false);
			}
			if(_rewardSlots[r]._lockIcon != null){
				_rewardSlots[r]._lockIcon.gameObject.SetActive(true);
			}
			// _amountText has no null check, so every slot must have one assigned.
			_rewardSlots[r]._amountText.text = _rewardSlots[r]._rewardAmount + "";
		}
		
	}
	
	protected override void OnShowScreen()
	{
		_drf = DailyRewardFacade.Instance;
		if(_drf == null){
			Debug.LogWarning("NO daily reward facade found");
			return;
		}
		
		TimeSpan elapsed = _drf.getElaspedTime();
		
		// if more than 2 days has passed, we reset the streak and start from scratch
		if(elapsed.Days >= 2){
			if(_rewardSlots[0]._tickIcon != null){_rewardSlots[0]._tickIcon.gameObject.SetActive(true);}
			Debug.LogWarning("reseting daily reward progress");
			_drf.resetRewards(false);
		}
		else
		{
			int day = _drf.getRewardDay();
			// if all the rewards has been collected we reset
			if(day > 5){
				_drf.resetRewards(false);
				Debug.LogWarning("all rewards collected <> reseting");
			}
			
			// Read again because the reset above may have changed the day.
			day = _drf.getRewardDay();
			
			// if first time
			if(day <= 0){
				day = 0;
				if(_rewardSlots[0]._tickIcon != null){_rewardSlots[0]._tickIcon.gameObject.SetActive(true);}
				if(_rewardSlots[0]._lockIcon != null){_rewardSlots[0]._lockIcon.gameObject.SetActive(false);}
				return;
			}
			
			if(Facades<TrackingFacade>.Instance != null)
			{	
				var metrics = new System.Collections.Generic.Dictionary<string, string>();
				metrics.Add("Days", day.ToString());
				Facades<TrackingFacade>.Instance.LogParameterMetric("DailyReward", metrics);	
			}

			// go through each completed reward
			for(int r=0; r<day; r++)
			{
				if(_rewardSlots[r]._tickIcon != null){_rewardSlots[r]._tickIcon.gameObject.SetActive(true);}
				if(_rewardSlots[r]._lockIcon != null){_rewardSlots[r]._lockIcon.gameObject.SetActive(false);}
			}
		}
	}
	
	
	   //--------------------
	  //---== Button Handlers
	 //--------------------
	
	// Call back from a button. Skip to next screen
	public void OnSkipPressed()
	{
		// The collection is recorded first so the day read next includes it. Day 3 awards slot 2,
		// while days 0 and 1 both award slot 0.
		_drf.rewardCollected();
		
		int day = _drf.getRewardDay();
		if(day > 0){// awward zero always as it represents participation 
			day -=1;
		}
		
		int amount = _rewardSlots[day]._rewardAmount;
				
		playerProgressionFacade ppf = playerProgressionFacade.Instance;
		if(ppf == null){
			Debug.LogWarning("player progresssion facade NULL");
		}
		
		ppf.awardCurrency( amount, _rewardSlots[day]._currency);
		
		ppf.SavePlayerData(true, null);

		Navigate("Complete");
	}
	
}
