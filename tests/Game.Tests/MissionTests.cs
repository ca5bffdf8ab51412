/*
 * Plays missions by index through the Mission helper, which starts the front end on a fresh save
 * and takes each mission to "Playing". Time passes only through StandInPlayer.Wait or
 * Mission.Until, which run frames, so each check reads the state after a known number of seconds.
 * The tests cover the pause, the results tally and its return to the map, the pause menu's sound
 * switch, running out of time, the reverse prompt and game changers. They also cover scoring, and
 * one goal type per mission index: destroy, collect, exit, boost and health.
 */
using System;
using UnityEngine;
using Xunit;

public class MissionTests
{
	[Fact]
	public void AMissionIsPlayedFromLoadingThroughPauseToItsResultsAndBackToTheMap()
	{
		Mission.Play(0);
		Assert.True(Mission.Session._pIsPlaying);

		Commands.Click("Screen_HUD.OnMenuPressed", null);
		// The time left is read as soon as the pause is asked for; 1 second later it has not
		// moved.
		float timeLeft = Mission.Session._pTimeRemaining;
		StandInPlayer.Wait(1.0f);
		Assert.Equal("Pause", FrontEnd.Location);
		Assert.Equal(timeLeft, Mission.Session._pTimeRemaining);
		Commands.Click("Screen_HUD.continueGame", null);
		Assert.Equal("Playing", FrontEnd.Location);

		Mission.MowRows();
		Assert.True(Mission.Until(() => FrontEnd.Location == "PreResult", 10.0f));
		// Declining the game changer offer moves the flow from PreResult to GameOver.
		Commands.Click("Screen_GameChangerPopUp.OnNoThanks", null);
		Assert.True(Mission.Until(() => FrontEnd.Location == "GameOver", 2.0f));
		Assert.True(Mission.Session._pHasWon);
		Assert.True(Mission.Goal<MissionGoal_Mow>()._pIsAchieved && Mission.Goal<MissionGoal_Combo>()._pIsAchieved
			&& Mission.Goal<MissionGoal_Time>()._pIsAchieved);

		// Twenty seconds gives the results tally time to finish before the saved high score is
		// compared, with both cast to int.
		StandInPlayer.Wait(20.0f);
		float score = ManagerPoints._pInstance._pTotalMissionScore;
		Assert.Equal((int)score, (int)playerProgressionFacade.Instance._pCurrentMissionHighScore);
		// The results' score label shows the combo total rounded to a whole number.
		Assert.Contains("_scoreLabelScore: " + Mathf.RoundToInt(ManagerPoints._pInstance._pTotalComboScore), Commands.Look());

		Commands.Click("Screen_GameOver.OnContinuePressed", null);
		Assert.Equal("Map", FrontEnd.Location);
		// The map counts the goals that the brief shows (not the time goal): the combo of two.
		StandInPlayer.Wait(1.0f);
		Assert.Contains("_secGoals: 1/2", Commands.Look());
		Assert.Null(MissionManager._pInstance._pCurrentSession);
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	[Fact]
	public void TheResultsTallyEndsWithItsButtonsWhenGoalsLeaveSlotsEmptyAndTheTrophyHasNoScoreIcon()
	{
		Mission.Play(0);
		// Three goals for the four slots, all met (the trophy), on a screen without its score icon.
		ConfigData.ReadConfig(Mission.Goal<MissionGoal_Points>(), LitJson.JsonMapper.ToObject("{\"showResult\":false}"));
		Screen_GameOver._pInstance._goldenMowerScoreIcon = null;
		Mission.MowRows();
		Assert.True(Mission.Until(() => FrontEnd.Location == "PreResult", 10.0f));
		Commands.Click("Screen_GameChangerPopUp.OnNoThanks", null);
		StandInPlayer.Wait(20.0f);

		Commands.Click("Screen_GameOver.OnContinuePressed", null);
		Assert.Equal("Map", FrontEnd.Location);
		// The tally finishes and Continue leads to the map without any exception, even with empty
		// slots and no score icon.
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	[Fact]
	public void ThePauseMenusSoundSwitchKeepsEffectsFromStartingAndMutesTheMusic()
	{
		Mission.Play(0);
		Commands.Click("Screen_HUD.OnMenuPressed", null);
		AudioSource effects = SFXTriggerManager.Instance.GetComponent<AudioSource>();
		AudioSource music = GameObject.Find("SoundManager").GetComponent<AudioSource>();
		// The effects source is stopped first, so isPlaying afterwards shows whether any effect
		// started while the sound was off.
		effects.Stop();
		Commands.Click("Screen_PauseMenu.OnAudioPressed", null);
		Commands.Click("Screen_HUD.continueGame", null);
		Mission.Session._pTimeRemaining = 5.0f;
		StandInPlayer.Wait(1.0f);
		// Besides no effect playing and the music muted, the sound manager must hold no audio
		// source other than the music one.
		bool isSilent = !effects.isPlaying && music.mute && Array.TrueForAll(GameObject.Find("SoundManager").GetComponents<AudioSource>(), s => s == music);

		Commands.Click("Screen_HUD.OnMenuPressed", null);
		Commands.Click("Screen_PauseMenu.OnAudioPressed", null);
		Assert.True(isSilent);
		// Pressing the switch again has the effects source playing and the music unmuted.
		Assert.True(effects.isPlaying && !music.mute);
	}

	[Fact]
	public void RunningOutOfTimeEndsTheSessionLostWithTheGoalsLeftUnmet()
	{
		Mission.Play(6);
		// With 0.5 seconds left, the 1-second wait runs the clock out.
		Mission.Session._pTimeRemaining = 0.5f;
		StandInPlayer.Wait(1.0f);

		Assert.True(Mission.Session._pIsFinished);
		Assert.False(Mission.Session._pHasWon);
		// None of the four goals counts as met when time runs out.
		Assert.False(Mission.Goal<MissionGoal_Combo>()._pIsAchieved || Mission.Goal<MissionGoal_Mow>()._pIsAchieved
			|| Mission.Goal<MissionGoal_Points>()._pIsAchieved || Mission.Goal<MissionGoal_Time>()._pIsAchieved);
		Assert.True(Mission.Until(() => FrontEnd.Location == "PreResult", 10.0f));
		StandInPlayer.Wait(0.5f);
		Commands.Click("Screen_GameChangerPopUp.OnNoThanks", null);
		Assert.Equal("GameOver", FrontEnd.Location);
		// The GameOver subtitle is the localised out-of-time text.
		Assert.Equal(LocalisationFacade.Instance.GetString("Results.SubtitleOutOfTime"), Screen_GameOver._pInstance._subTitle.text);

		// A mission config that omits the time limit is untimed: no seconds in its brief, no
		// loss out of time.
		MissionDefinition untimed = MissionDefinition.CreateInstance();
		// The config gives only a mow goal with a target of 25 and no time limit.
		ConfigData.ReadConfig(untimed, LitJson.JsonMapper.ToObject("{\"mowGoal\":{\"target\":25,\"uid\":1,\"requiredForWin\":true}}"));
		Assert.StartsWith("You must ", untimed._pMissionBrief);
		// For an untimed mission, even the current session, lost out of time, gets the generic
		// failure message.
		Assert.Equal(LocalisationFacade.Instance.GetString("Results.SubtitleGenericFail"), untimed.GetMissionResultMessage(Mission.Session));
	}

	[Fact]
	public void AMowerStuckAgainstTheFenceShowsTheReversePromptWithItsSound()
	{
		Mission.Play(5);
		// A HUD whose prompt has no blink root.
		Screen_HUD.Instance._reversePromptBlinkRoot = null;
		// Eight seconds straight ahead in mission 5 leaves the mower pressed against the fence
		// while the session still plays.
		Mission.Steer(false, false, 8.0f);

		Assert.True(Mission.Session._pIsPlaying);
		Assert.True(Screen_HUD.Instance._reversePromptPopup.gameObject.activeSelf);
		Assert.Contains(Screen_HUD.Instance.GetComponents<AudioSource>(), s => s.isPlaying);
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	[Fact]
	public void GameChangersTakenBeforeTheMissionAddGrassAndTimeAsPlayStarts()
	{
		// The game changers are applied before the mission starts; finally clears all three states
		// so that later tests start without them.
		GameChangers.ApplyGameChanger(GameDefines.EGameChangerType.GRASS, GameChangers.EPopupAction.NONE, null);
		GameChangers.ApplyGameChanger(GameDefines.EGameChangerType.TIME, GameChangers.EPopupAction.NONE, null);
		try
		{
			Mission.Play(0);
			// The grass game changer starts the session with a quarter of the mow goal's target
			// already collected.
			Assert.Equal(0.25f * Mission.Goal<MissionGoal_Mow>()._pGrassCollectedTarget, Mission.Session._pGrassCollected, 3);
			// The time limit is 135 seconds, and the time left is at most 1 second below it
			// because play has only just begun.
			Assert.InRange(Mission.Session._pTimeRemaining, 134.0f, 135.0f);
			Assert.Equal(135.0f, Mission.Session._pTimeLimit);
		}
		finally
		{
			GameChangers.LoadGameChangerStates(false, false, false);
		}
	}

	[Fact]
	public void GrassCutByTheBladeScoresTenPerSquareMetreTimesAComboMultiplierBankedWhenMowingStops()
	{
		Mission.Play(0);
		Mission.Steer(false, false, 4.0f);

		float grass = Mission.Session._pGrassCollected;
		Assert.True(grass > 0.0f);
		// The percentage is 100 × collected / total grass; for example, 5 of 200 gives 2.5.
		Assert.Equal(100.0f * grass / GrassManager.Instance._pTotalGrass, Mission.Session._pGrassCollectedPercent, 3);
		// While mowing goes on unbroken the multiplier reads x2, so the score exceeds the plain
		// POINTS_PER_GRASS × grass.
		Assert.True(ManagerPoints._pInstance._pTotalGameplayScore > ManagerPoints.POINTS_PER_GRASS * grass);
		Assert.Equal("x2", Screen_HUD.Instance._score._labelScoreMultiplier.text);
		// Nothing is banked into the combo total while the blade is still cutting.
		Assert.Equal(0.0f, ManagerPoints._pInstance._pTotalComboScore);

		Assert.True(Mission.Until(() => ManagerPoints._pInstance._pTotalComboScore > 0.0f, 6.0f));
		// Once mowing stops, the whole gameplay score is banked as the combo, which is also the
		// best combo so far.
		Assert.Equal(ManagerPoints._pInstance._pTotalGameplayScore, ManagerPoints._pInstance._pTotalComboScore);
		Assert.Equal(ManagerPoints._pInstance._pTotalComboScore, ManagerPoints._pInstance._pBestComboScore);
	}

	[Fact]
	public void DestroyGoalIsMetWhenTheBladeHasMownDownEveryWeed()
	{
		Mission.Play(2);
		MissionGoal_Destroy weeds = Mission.Goal<MissionGoal_Destroy>();
		Mission.Steer(false, false, 4.5f);
		Assert.False(weeds._pIsAchieved);
		// After 4.5 seconds two of the three weeds are down, which gives a progress of 2/3.
		Assert.Equal(2.0f / 3.0f, weeds._pCurrentProgress, 3);

		// The last weed falls within 3 more seconds, and the met goal ends and wins the session.
		Assert.True(Mission.Until(() => Mission.Session._pIsFinished, 3.0f));
		Assert.True(weeds._pIsAchieved);
		Assert.True(Mission.Session._pHasWon);
	}

	[Fact]
	public void CollectGoalIsMetWhenTheMowerHasPickedUpItsTarget()
	{
		Mission.Play(1);
		int cowBells = playerProgressionFacade.Instance._pPlayerCowBells;
		MissionGoal_Collect cowbells = Mission.Goal<MissionGoal_Collect>();
		Mission.Steer(false, false, 2.5f);
		Assert.False(cowbells._pIsAchieved);
		// After 2.5 seconds half of the target has been picked up.
		Assert.Equal(0.5f, cowbells._pCurrentProgress);

		Mission.Steer(false, false, 1.5f);
		Assert.True(cowbells._pIsAchieved);
		// Meeting the collect goal adds 10 cowbells to the player's count.
		Assert.Equal(cowBells + 10, playerProgressionFacade.Instance._pPlayerCowBells);
	}

	[Fact]
	public void ExitGoalIsMetWhenTheMowerDrivesThroughTheGate()
	{
		Mission.Play(4);
		MissionGoal_Exit exit = Mission.Goal<MissionGoal_Exit>();
		Mission.Steer(false, false, 5.4f);
		Mission.Steer(true, false, 1.3f);
		// The straight run and the left turn stop short of the gate, so the goal is still unmet.
		Assert.False(exit._pIsAchieved);

		Mission.Steer(false, false, 3.0f);
		Assert.True(exit._pIsAchieved);
		Assert.True(Mission.Session._pHasWon);
	}

	[Fact]
	public void BoostGoalIsMetWhenMowingWithoutABreakFillsThePowerPlayBar()
	{
		Mission.Play(7);
		MissionGoal_Boost powerPlay = Mission.Goal<MissionGoal_Boost>();
		// Ten seconds straight ahead does not fill the power play bar, so the goal stays unmet; a
		// fresh play of the same mission with mown rows fills it.
		Mission.Steer(false, false, 10.0f);
		Assert.False(powerPlay._pIsAchieved);

		Mission.Play(7);
		powerPlay = Mission.Goal<MissionGoal_Boost>();
		Mission.MowRows();
		Assert.True(powerPlay._pIsAchieved);
	}

	[Fact]
	public void HealthGoalIsLostWhenACrashTakesTheMowerBelowItsTarget()
	{
		Mission.Play(8);
		Mission.Steer(false, false, 7.0f);

		// The crash leaves the health between 1 and 79 and finishes the session at once, lost.
		Assert.InRange(Mission.Mower._pMowerHealth, 1.0f, 79.0f);
		Assert.True(Mission.Session._pIsFinished);
		Assert.False(Mission.Goal<MissionGoal_Health>()._pIsAchieved);
		Assert.False(Mission.Session._pHasWon);
	}

	[Fact]
	public void HealthGoalIsMetWhenTheSessionEndsWithHealthToSpare()
	{
		Mission.Play(8);
		Mission.Steer(false, false, 2.0f);
		// The health goal is not met while the session is still playing; it is decided only when
		// the session ends.
		Assert.False(Mission.Goal<MissionGoal_Health>()._pIsAchieved);

		Mission.Session._pTimeRemaining = 0.5f;
		StandInPlayer.Wait(1.0f);
		Assert.True(Mission.Goal<MissionGoal_Health>()._pIsAchieved);
		Assert.True(Mission.Session._pHasWon);
	}
}
