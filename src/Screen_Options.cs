/*
 * Backs a testing and options screen whose handlers change player data directly: clearing
 * progress, granting or removing currency, resetting boosts and missions, unlocking levels,
 * changing player level and applying game changers. Most handlers go through
 * playerProgressionFacade, then refresh the resource bar and save. Some call OnShowScreen again so
 * the level label, testing buttons and game changer toggles reread current values. Leaving the
 * screen saves player data.
 */
using UnityEngine;
using GameDefines;

public class Screen_Options : ScreenBase 
{
	public GameObject[]		_testingButtons			= null;
	public UILabel			_playerLevelLbl 		= null;
	
	public UIToggle 		_gameChangerGrass 		= null;
	public UIToggle 		_gameChangerPoints 		= null;
	public UIToggle 		_gameChangerTime		= null;
	public UIToggle			_dblTextRef             = null;
	public UIToggle			_colTextRef             = null;
	
	/// <summary>
	/// Because this is a constant true, OnShowScreen activates every assigned testing button.
	/// </summary>
	private const bool DO_SHOW_TESTING_BUTTONS = true;

	public Screen_Options()
	{
	}

	/// <summary>
	/// Each text toggle sets a static localisation flag and then refreshes localised labels so the
	/// change shows at once.
	/// </summary>
	public void OnDoubleTextPressed(bool active)
	{
		LocalisationFacade.DO_DOUBLE_TEXT = active;
		MirevexNGUILocalize.Refresh();
	}
	public void OnColoredTextPressed(bool active)
	{
		LocalisationFacade.DO_OVERRIDE_TEXT_COLOUR = active;
		MirevexNGUILocalize.Refresh();
	}

	public void OnBackPressed()
	{
		Facades<FlowFacade>.Instance.GoBack();
	}

	/// <summary>
	/// Order matters: stored and internal data are cleared before local data is reloaded, levels
	/// are then locked, and finally the resource bar and this screen's labels are refreshed from
	/// the new state.
	/// </summary>
	public void OnClearPPPressed()
	{
		playerProgressionFacade.Instance.clearPlayerData();
		playerProgressionFacade.Instance.ClearInternalData();
		playerProgressionFacade.Instance.LoadLocalData();
		StreetProgressManager.Instance.LockAllLevels();
		Screen_ResourceBar.Instance.Refresh();
		OnShowScreen();
	}
	
	public void OnLogPlayerPrefsPressed()
	{
		PlayerPrefsFacade.DebugLogPlayerPrefs();
	}

	/// <summary>
	/// Grants 100 cow bells and 10 pound notes, then fuel. If fuelManager is absent it returns
	/// after the currency awards, before the resource bar refresh and the save.
	/// </summary>
	public void OnMaxResourcesPressed()
	{
		playerProgressionFacade ppFacade = playerProgressionFacade.Instance;
		if (ppFacade == null)
		{
			return;
		}
		
		ppFacade.awardCurrency(100, Currencies.COW_BELLS);
		ppFacade.awardCurrency(10, Currencies.POUND_NOTES);

		fuelManager fuelMgr = fuelManager.Instance;
		if (fuelMgr == null)
		{
			return;
		}

		fuelMgr.addFuel();
		
		Screen_ResourceBar.Instance.Refresh();
		ppFacade.SavePlayerData(true, null);
	}
	
	/// <summary>
	/// Removes the same amounts as OnMaxResourcesPressed through negative awards; whether totals
	/// can fall below zero is left to awardCurrency.
	/// </summary>
	public void OnLoseResourcesPressed()
	{
		playerProgressionFacade ppFacade = playerProgressionFacade.Instance;
		if (ppFacade == null)
		{
			return;
		}
		
		ppFacade.awardCurrency(-100, Currencies.COW_BELLS);
		ppFacade.awardCurrency(-10, Currencies.POUND_NOTES);
		
		Screen_ResourceBar.Instance.Refresh();
		ppFacade.SavePlayerData(true, null);
	}
	
	/// <summary>
	/// Walks every boost type from 0 up to NUM_BOOST_TYPES. Only types with an inventory of 1 or
	/// more get upgrade level 1 and inventory 0, so a type with an empty inventory keeps its
	/// upgrade level. One save follows the loop.
	/// </summary>
	public void OnResetBoostsPressed()
	{
		for (int boostIndex = 0;
			boostIndex < (int)GameDefines.EBoostType.NUM_BOOST_TYPES;
			boostIndex++)
		{
			int boostInventory = playerProgressionFacade.Instance.getBoostInventory(boostIndex);
			if (boostInventory >= 1)
			{
				ManagerBoost._pInstance.SetBoostUpgradeLevel((GameDefines.EBoostType)boostIndex, 1);
				playerProgressionFacade.Instance.setBoostInventory(boostIndex, 0);
			}
		}
		
		playerProgressionFacade.Instance.SavePlayerData(true, null);
	}
	
	public void OnUnlockAllLevelsPressed()
	{
		StreetProgressManager.Instance.UnlockAllLevels();
	}
	
	/// <summary>
	/// Resets missions 0 to 20, 21 in all, through unlockLevel, then refreshes the same way as
	/// after clearing progress.
	/// </summary>
	public void OnResetDemo()
	{
		for (int i = 0; i < 21; i++)
		{
			unlockLevel(i);
		}
		
		Screen_ResourceBar.Instance.Refresh();
		OnShowScreen();
	}
	
	/// <summary>
	/// Leaves the mission unlocked but clears its goals, medals, high score and reward flag.
	/// SaveMissionLocal runs even when no stats exist for the index.
	/// </summary>
	private void unlockLevel(int index)
	{
		playerProgressionFacade.MissionStats missionStats = playerProgressionFacade.Instance.getMissionStats(index);
		
		if(missionStats != null)
		{
			missionStats._unlocked = true;
			missionStats._mainGoal = false;
			missionStats._proMedal = false;
			missionStats._highScore = 0;
			missionStats._Rewarded = false;
			
			for(int boostIndex = 0; boostIndex < missionStats._boostGoals.Count; boostIndex++)
			{
				missionStats._boostGoals[boostIndex]._achieved = false;
			}
			
			for(int collectedIndex = 0; collectedIndex < missionStats._collectedGoals.Count; collectedIndex++)
			{
				missionStats._collectedGoals[collectedIndex]._achieved = false;
			}
			
			for(int comboIndex = 0; comboIndex < missionStats._comboGoals.Count; comboIndex++)
			{
				missionStats._comboGoals[comboIndex]._achieved = false;
			}
			
			for(int destroyedIndex = 0; destroyedIndex < missionStats._destroyedGoals.Count; destroyedIndex++)
			{
				missionStats._destroyedGoals[destroyedIndex]._achieved = false;
			}
			
			for(int mowIndex = 0; mowIndex < missionStats._mowGoals.Count; mowIndex++)
			{
				missionStats._mowGoals[mowIndex]._achieved = false;
			}
			
			for(int pointIndex = 0; pointIndex < missionStats._pointGoals.Count; pointIndex++)
			{
				missionStats._pointGoals[pointIndex]._achieved = false;
			}
		}
		playerProgressionFacade.Instance.SaveMissionLocal(index);
	}
	
	/// <summary>
	/// Changes the level by one through the debug call and shows the new value if the label is
	/// assigned; OnLevelDown does the same with minus one.
	/// </summary>
	public void OnLevelUp()
	{
		if (playerProgressionFacade.Instance == null)
		{
			return;
		}
		playerProgressionFacade.Instance.DebugChangePlayerLevel(1);
		if (_playerLevelLbl != null)
		{
			_playerLevelLbl.text = playerProgressionFacade.Instance._pPlayerLevel.ToString();
		}
	}
	public void OnLevelDown()
	{
		if (playerProgressionFacade.Instance == null)
		{
			return;
		}
		playerProgressionFacade.Instance.DebugChangePlayerLevel(-1);
		if (_playerLevelLbl != null)
		{
			_playerLevelLbl.text = playerProgressionFacade.Instance._pPlayerLevel.ToString();
		}
	}
	
	
	/// <summary>
	/// Only switching a toggle on applies its game changer; switching it off does nothing here.
	/// </summary>
	public void OnGameChangerGrass(bool active)
	{
		if (active)
		{
			GameChangers.ApplyGameChanger(EGameChangerType.GRASS, GameChangers.EPopupAction.NONE, null, null);
		}
	}
	
	public void OnGameChangerPoints(bool active)
	{
		if (active)
		{
			GameChangers.ApplyGameChanger(EGameChangerType.SCORE, GameChangers.EPopupAction.NONE, null, null);
		}
	}
	
	public void OnGameChangerTime(bool active)
	{
		if (active)
		{
			GameChangers.ApplyGameChanger(EGameChangerType.TIME, GameChangers.EPopupAction.NONE, null, null);
		}
	}

	// OVERRRIDES

	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		
		// Null entries in the array are skipped.
		for (int i = 0; i < _testingButtons.Length; ++i)
		{
			if (_testingButtons[i] == null)
			{
				continue;
			}
			
			_testingButtons[i].SetActive(DO_SHOW_TESTING_BUTTONS);
		}
		
		if (_playerLevelLbl != null &&
		    playerProgressionFacade.Instance != null)
		{
			_playerLevelLbl.text = playerProgressionFacade.Instance._pPlayerLevel.ToString();
		}
		
		// Toggles are set from GameChangers' current flags, so they show the live state.
		if (_gameChangerGrass != null)
		{
			_gameChangerGrass.value = GameChangers._pGameChangerGrass;
		}
		
		if (_gameChangerPoints != null)
		{
			_gameChangerPoints.value = GameChangers._pGameChangerScore;
		}
		
		if (_gameChangerTime != null)
		{
			_gameChangerTime.value = GameChangers._pGameChangerTime;
		}
	}
	
	/// <summary>
	/// Saves on every exit, which also stores level changes from handlers that do not save
	/// themselves.
	/// </summary>
	protected override void OnExitScreen()
	{
		if (playerProgressionFacade.Instance != null)
		{
			playerProgressionFacade.Instance.SavePlayerData(true, null);
		}
	}
}
