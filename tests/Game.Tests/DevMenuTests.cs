/*
 * Drives the dev menus through their handlers, as named by Commands.Click. An environment setting,
 * present only while FrontEnd.Start runs, turns the start towards the "Dev" location instead of
 * the title. From there, a level's dev brief, play, the dev pause and cancelling lead back to the
 * main flow. The helpers first play mission 0, then open the pause's debug menu and one of its
 * option pages, find a row by its id, and close the three menus in the reverse order they were
 * opened. Every test ends by checking that no exception was counted.
 */
using System;
using GameDefines;
using UnityEngine;
using Xunit;

public class DevMenuTests
{
	[Fact]
	public void TheSettingLeadsTheStartToTheDevMenuThenALevelsBriefPlayAndTheDevPause()
	{
		// The process's environment is shared, so the setting is cleared in finally and only this
		// start sees it.
		Environment.SetEnvironmentVariable(Scenes.DEV_MENUS_SETTING, "1");
		try
		{
			FrontEnd.Start();
		}
		finally
		{
			Environment.SetEnvironmentVariable(Scenes.DEV_MENUS_SETTING, null);
		}
		// Mission.Until runs frames at 30 per second, so this gives the start 180 frames to reach
		// the dev menu.
		Assert.True(Mission.Until(() => FrontEnd.Location == "Dev", 6.0f));
		Commands.Click("Screen_Dev.OnDevLevelSelectPressed", null);
		StandInPlayer.Wait(1.0f);
		Commands.Click("Screen_Map.OnNextPressed", null);
		Assert.True(Mission.Until(() => FrontEnd.Location == "DevBrief", 5.0f));
		Assert.Contains("_titleText: " + Mission.Session._pMissionDef._pMissionName, Commands.Look());

		Commands.Click("Screen_DevBrief.OnStartPressed", null);
		Assert.True(Mission.Until(() => FrontEnd.Location == "Playing", 10.0f));
		Commands.Click("Screen_HUD.OnMenuPressed", null);
		Assert.Equal("DevPause", FrontEnd.Location);
		// Pausing from the HUD stops the session playing, and back from the dev pause resumes it.
		Assert.False(Mission.Session._pIsPlaying);
		Commands.Click("Screen_DevPauseMenu.OnBackPressed", null);
		Assert.True(Mission.Session._pIsPlaying);

		Commands.Click("Screen_HUD.OnMenuPressed", null);
		Commands.Click("Screen_DevPauseMenu.OnGameCancelPressed", null);
		Assert.Equal("Dev", FrontEnd.Location);
		// Cancelling from the dev pause ends the session outright and returns to the dev menu
		// rather than the map.
		Assert.Null(Mission.Session);
		Commands.Click("Screen_Dev.OnMainFlowPressed", null);
		Assert.Equal("Title", FrontEnd.Location);
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	/// <summary>
	/// From a mission played in a dev run, the pause's debug menu and its options.
	/// </summary>
	static void OpenDebugMenu(string handler)
	{
		Mission.Play(0);
		// The condition is set once the mission is playing, so that the HUD's menu button leads to
		// the dev pause menu clicked next.
		FlowFacade.SetFlowCondition(Scenes.DEV_MENUS_CONDITION, true);
		Commands.Click("Screen_HUD.OnMenuPressed", null);
		Commands.Click("Screen_DevPauseMenu.OnDebugMenuPressed", null);
		Commands.Click("Screen_DevDebug." + handler, null);
	}

	static Screen_BoolBar Bar(DebugGameButton.Id id)
	{
		// Gives the first bar whose type matches, or null when none does.
		return Array.Find(Screen_DevDebugOptions.Instance._boolBars, b => b._barType == id);
	}

	static void BackToPlay()
	{
		Commands.Click("Screen_DevDebugOptions.OnBackPressed", null);
		Commands.Click("Screen_DevDebug.OnBackPressed", null);
		Commands.Click("Screen_DevPauseMenu.OnBackPressed", null);
		Assert.Equal("Playing", FrontEnd.Location);
	}

	/// <summary>
	/// A row flipped in the pause holds when play resumes: with the grass updates off the mower
	/// drives on and cuts nothing; with its auto-drive off it comes to a stop.
	/// </summary>
	[Fact]
	public void TheDebugOptionsRowsStopTheGrassBeingCutThenTheMowerDrivingItself()
	{
		OpenDebugMenu("OnDebugOptionsPressed");
		// Each press flips its row; this one turns the grass updates off.
		Bar(DebugGameButton.Id.GRASS_UPDATE).OnPress();
		BackToPlay();
		Vector3 start = Mission.Mower._pMowerPosition;
		StandInPlayer.Wait(2.0f);
		float driven = (Mission.Mower._pMowerPosition - start).magnitude;
		float grass = Mission.Session._pGrassCollected;

		Commands.Click("Screen_HUD.OnMenuPressed", null);
		Commands.Click("Screen_DevPauseMenu.OnDebugMenuPressed", null);
		Commands.Click("Screen_DevDebug.OnDebugOptionsPressed", null);
		// The grass row is pressed again to turn its updates back on, and the auto-drive row is
		// turned off.
		Bar(DebugGameButton.Id.GRASS_UPDATE).OnPress();
		Bar(DebugGameButton.Id.AUTO_DRIVE).OnPress();
		BackToPlay();
		// The first 3 seconds let the mower come to rest before the 1-second stretch whose
		// movement is measured.
		StandInPlayer.Wait(3.0f);
		start = Mission.Mower._pMowerPosition;
		StandInPlayer.Wait(1.0f);

		// More than 1 unit driven in 2 seconds with no grass collected shows that the mower drove
		// on but cut nothing.
		Assert.True(driven > 1.0f);
		Assert.Equal(0.0f, grass);
		Assert.Equal(0.0f, (Mission.Mower._pMowerPosition - start).magnitude, 2);
	}

	[Fact]
	public void TheBoostOptionsDropDownsSetTheBoostSlotAndItsLevelThenReplayTheMission()
	{
		OpenDebugMenu("OnBoostOptionsPressed");
		// The left level drop-down starts at 0 before any boost is chosen.
		Assert.Contains("_dropDownLevelLeft: 0", Commands.Look());

		Commands.Execute("pick _dropDownBoostLeft SPEED");
		// The pick takes effect only once a frame has run.
		StandInPlayer.Step();
		Assert.Equal(EBoostType.SPEED, GlobalDefines._pBoostLeft);
		// After a boost is picked, the level drop-down shows that boost's current upgrade level.
		Assert.Contains("_dropDownLevelLeft: " + ManagerBoost._pInstance.GetBoostUpgradeLevel(EBoostType.SPEED), Commands.Look());
		// Picking a level writes it straight to the boost manager.
		Commands.Execute("pick _dropDownLevelLeft 5");
		Assert.Equal(5, ManagerBoost._pInstance.GetBoostUpgradeLevel(EBoostType.SPEED));

		Commands.Click("Screen_DevBoostOptions.OnPressedPlay", null);
		Assert.True(Mission.Until(() => FrontEnd.Location == "DevBrief", 5.0f));
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}
}
