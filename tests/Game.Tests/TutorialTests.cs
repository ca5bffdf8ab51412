/*
 * Drives the game's front end through scripted clicks and waits, then asserts the tutorial state
 * that each step leaves behind. Every test begins with StartAtTitle, which sets the tutorial level
 * on the shared progression singleton before the title's start button is pressed. Next, Said and
 * Text then step the dialogue overlay and compare what it shows with localised strings. The Jobs
 * tests follow one tutorial level each from the title to the mission's end, and the Rules tests
 * check saving, restarting and loading of that level. Each Jobs test ends by requiring that no
 * exceptions were counted during the run.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The tutorial for a new player, level by level, as the title, map, brief, boost screen and
/// missions start it, with its dialogues told page by page; and the rules under it.
/// </summary>
public class TutorialTests
{
	/// <summary>
	/// Progression state is shared across every step of a test, and the tests both set it and read
	/// it through this property.
	/// </summary>
	static playerProgressionFacade Ppf { get { return playerProgressionFacade.Instance; } }
	static Screen_DialogueOverlay Dialogue { get { return Screen_DialogueOverlay._pInstance; } }

	/// <summary>
	/// A fresh start at the title at that tutorial level, with the mission it plays unlocked and,
	/// past the first lawn, that lawn's XP (player level 2, which unlocks the mowing and speed boosts), as the
	/// wins before leave it.
	/// </summary>
	static void StartAtTitle(int tutorialLevel)
	{
		FrontEnd.Start();
		StandInPlayer.Wait(4.0f);
		// The daily reward is skipped before any state is set, so the title screen is what the
		// next click reaches.
		Commands.Click("Screen_DailyReward.OnSkipPressed", null);
		StandInPlayer.Wait(0.5f);
		Ppf._pTutorialLevel = tutorialLevel;
		Ppf.getMissionStats(tutorialLevel)._unlocked = true;
		// Level 0 gets no XP, so StartAtTitle(0) leaves the player at the start.
		if (tutorialLevel > 0)
			Ppf.playerGainXP(260);
	}

	/// <summary>
	/// Each click waits one second so the next page is showing before it is pressed; with pages of
	/// 0 nothing is clicked.
	/// </summary>
	static void Next(int pages)
	{
		for (int i = 0; i < pages; i++)
		{
			Commands.Click("Screen_DialogueOverlay.OnNextPressed", null);
			StandInPlayer.Wait(1.0f);
		}
	}

	static string Said()
	{
		// The left label is checked first; if it is disabled, the right label's text is returned
		// even when that label is disabled too.
		return Dialogue._leftDialogueLabel.enabled ? Dialogue._leftDialogueLabel.text : Dialogue._rightDialogueLabel.text;
	}

	static string Text(string id)
	{
		return LocalisationFacade.Instance.GetString(id);
	}

	static bool IsEnabled(UIButton button)
	{
		// Input is read from the ScreenButton component's flag rather than from the UIButton
		// itself.
		return button.GetComponent<ScreenButton>()._pIsInputEnabled;
	}

	/// <summary>
	/// From the map: the chosen lawn's brief, played until the results.
	/// </summary>
	static void PlayFromTheMap(bool isStoryTold)
	{
		Commands.Click("Screen_Map.OnNextPressed", null);
		StandInPlayer.Wait(0.5f);
		Commands.Click("Screen_Brief.OnPressedPlay", null);
		// With true the wait ends at the story overlay, and with false it ends in play; either way
		// it gives up after 15 seconds.
		Assert.True(Mission.Until(() => FrontEnd.Location == (isStoryTold ? "MissionStory" : "Playing"), 15.0f));
	}

	#region Jobs

	[Fact]
	public void LevelZeroShowsTheStripThenTellsTheFirstLawnsStoryOverTheHudAndItsWinRaisesTheLevel()
	{
		StartAtTitle(0);
		Commands.Click("Screen_Title.OnStartPressed", null);
		StandInPlayer.Wait(0.5f);
		Assert.Equal("TutorialStrip", FrontEnd.Location);
		Assert.Contains("_titleLabel: " + Text("TutorialStrip.Title1"), Commands.Look());

		Commands.Click("Screen_TutorialStrip.OnContinuePressed", null);
		Assert.True(Mission.Until(() => FrontEnd.Location == "MissionStory", 15.0f));
		StandInPlayer.Wait(0.5f);
		Assert.Equal(1, GameDefines.GlobalDefines._pCurrentMissionId);
		Assert.Equal(Text("Dialogue.Tutorial1.1"), Said());
		Assert.True(Screen_HUD.Instance._grassPointer.enabled);
		// One page moves from the grass pointer to the controls pointer, and two more end the
		// story and start play.
		Next(1);
		Assert.True(Screen_HUD.Instance._leftControlsPointer.enabled);
		Next(2);
		Assert.True(Mission.Until(() => FrontEnd.Location == "Playing", 5.0f));

		Mission.MowRows();
		Assert.True(Mission.Until(() => FrontEnd.Location == "GameOver", 10.0f));
		// A win at level 0 raises the level to 1 in memory and in PlayerPrefs, unlocks mission 1
		// and unlocks the radius boost.
		Assert.Equal(1, Ppf._pTutorialLevel);
		Assert.Equal(1, PlayerPrefs.GetInt(TutorialManager.TUTORIAL_LEVEL));
		Assert.True(Ppf.getMissionStats(1)._unlocked);
		Assert.True(ManagerBoost._pInstance.IsBoostUnlocked(GameDefines.EBoostType.RADIUS));
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	[Fact]
	public void LevelOneShowsTheMapThenTellsOfTheBoostInTheNextLawnAndItsWinRaisesTheLevel()
	{
		StartAtTitle(1);
		Commands.Click("Screen_Title.OnStartPressed", null);
		StandInPlayer.Wait(1.0f);
		Assert.Equal(Text("Dialogue.Tutorial2_mapScreen.1"), Said());
		// While the map dialogue runs, map input stays locked; after four pages the current lawn's
		// button shows its arrow.
		Assert.False(Screen_Map.Instance._pIsInputEnabled);
		Next(4);
		Assert.True(Screen_Map.Instance.getCurrentButton()._tutorialArrow.enabled);

		PlayFromTheMap(true);
		StandInPlayer.Wait(0.5f);
		Assert.Equal(Text("Dialogue.Tutorial2_inGame.1"), Said());
		Next(3);
		Assert.True(Screen_HUD.Instance._boostPointer.enabled);
		Next(1);
		Assert.True(Mission.Until(() => FrontEnd.Location == "Playing", 5.0f));
		Screen_HUD.Instance._buttonBoostLeft.OnButtonPressed();
		StandInPlayer.Step();
		// A single step after the left boost is pressed is enough to hide the pointer.
		Assert.False(Screen_HUD.Instance._boostPointer.enabled);

		Mission.MowRows();
		Assert.True(Mission.Until(() => FrontEnd.Location == "GameOver", 10.0f));
		Assert.Equal(2, Ppf._pTutorialLevel);
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	[Fact]
	public void LevelTwoGivesMoolahThenPutsTheSpeedBoostInASlotAndItsLawnsWinRaisesTheLevel()
	{
		StartAtTitle(2);
		Commands.Click("Screen_Title.OnStartPressed", null);
		StandInPlayer.Wait(1.0f);
		Assert.Equal(Text("Dialogue.Tutorial3_mapScreen.1"), Said());
		Next(3);
		// After three pages the player holds 50 premium currency, and the next page frees the
		// boost button.
		Assert.Equal(50, Ppf._pPlayerPremiumCurrency);
		Assert.Equal(Text("Dialogue.Tutorial3_mapScreen1.1"), Said());
		Next(1);
		Assert.True(IsEnabled(Screen_NavigationOverlay.Instance._boostButtonRef));

		Commands.Click("Screen_NavigationOverlay.onBoostPressed", null);
		StandInPlayer.Wait(0.5f);
		Assert.Equal(Text("Dialogue.Tutorial3_boostScreen.6"), Said());
		Commands.Click("Screen_BoostSelect.OnSlot3Pressed", null);
		StandInPlayer.Step();
		// Slot 3 is picked before player slot 02, and this order puts the speed boost on the right
		// side and ends the dialogue.
		Commands.Click("Screen_BoostSelect.onPlayerSlot02Pressed", null);
		StandInPlayer.Wait(0.5f);
		Assert.Equal(GameDefines.EBoostType.SPEED, GameDefines.GlobalDefines._pBoostRight);
		Assert.False(Dialogue._leftDialogueLabel.enabled);
		// The step reached on the boost screen is stored as 2 under its own key, apart from the
		// tutorial level.
		Assert.Equal(2, PlayerPrefs.GetInt(TutorialManager.TUTORIAL3_BOOST1));

		Commands.Click("Screen_NavigationOverlay.OnMapPressed", null);
		StandInPlayer.Wait(0.5f);
		Assert.Equal(Text("Dialogue.Tutorial3_mapScreen2.1"), Said());
		Next(1);
		PlayFromTheMap(false);
		Assert.True(Mission.Until(() => FrontEnd.Location == "GameOver", 10.0f));
		Assert.Equal(3, Ppf._pTutorialLevel);
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	[Fact]
	public void LevelThreeEndsTheTutorialOnTheMapAndFreesItsButtons()
	{
		StartAtTitle(3);
		Commands.Click("Screen_Title.OnStartPressed", null);
		StandInPlayer.Wait(1.0f);
		Assert.Equal(Text("Dialogue.Tutorial3_mapScreen3.1"), Said());
		// At level 3 the boost button is locked until the last two pages are done, which lifts the
		// level to 4 and frees the map and boost button.
		Assert.False(IsEnabled(Screen_NavigationOverlay.Instance._boostButtonRef));
		Next(2);

		Assert.Equal(4, Ppf._pTutorialLevel);
		Assert.Equal(4, PlayerPrefs.GetInt(TutorialManager.TUTORIAL_LEVEL));
		Assert.True(Screen_Map.Instance._pIsInputEnabled);
		Assert.True(IsEnabled(Screen_NavigationOverlay.Instance._boostButtonRef));
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	#endregion

	#region Rules

	[Fact]
	public void TheTutorialLevelSavedIsLoadedAgainAfterARestart()
	{
		StartAtTitle(2);
		// Only what is saved here survives the restart, which is why level 2 is read back and its
		// map dialogue shows.
		TutorialManager.Instance.saveTutorialProgress(false);

		FrontEnd.Restart();
		StandInPlayer.Wait(4.0f);
		Assert.Equal(2, Ppf._pTutorialLevel);
		Commands.Click("Screen_Title.OnStartPressed", null);
		StandInPlayer.Wait(1.0f);
		Assert.Equal("Map", FrontEnd.Location);
		Assert.Equal(Text("Dialogue.Tutorial3_mapScreen.1"), Said());
	}

	[Fact]
	public void LoadingTheTutorialProgressReleasesTheTutorialsLocks()
	{
		StartAtTitle(1);
		Commands.Click("Screen_Title.OnStartPressed", null);
		StandInPlayer.Wait(1.0f);
		Assert.False(Screen_Map.Instance._pIsInputEnabled);
		Assert.False(IsEnabled(Screen_NavigationOverlay.Instance._shedButtonRef));

		// After loading, the level reads 0, the map and shed button accept input again and the
		// dialogue is gone.
		TutorialManager.Instance.loadTutorialProgress();
		Assert.Equal(0, Ppf._pTutorialLevel);
		Assert.True(Screen_Map.Instance._pIsInputEnabled);
		Assert.True(IsEnabled(Screen_NavigationOverlay.Instance._shedButtonRef));
		Assert.False(Dialogue._leftDialogueLabel.enabled);
	}

	#endregion
}
