/*
 * Drives the front end through its screens with StandInPlayer, waiting simulated seconds between
 * presses, and checks progression, boosts, fuel, the shop, options, saving and the daily reward.
 * The job tests begin with StartAtTitle or StartAtBoosts, while the rule tests call FrontEnd.Start
 * alone and set manager values directly. State is read through singleton instances, chiefly
 * playerProgressionFacade via Ppf, and FrontEnd.Location names the screen reached.
 */
using System;
using LitJson;
using UnityEngine;
using Xunit;
using GameDefines;
using Object = UnityEngine.Object;

/// <summary>
/// The front end's jobs (title, bottom bar, daily reward, boosts, fuel, shop, options, credits,
/// saving) and the rules under them, through the game's own screens and managers.
/// </summary>
public class ProgressionTests
{
	static playerProgressionFacade Ppf { get { return playerProgressionFacade.Instance; } }

	/// <summary>
	/// Returns the first loaded component of type T; if there is none, indexing the empty array
	/// throws and fails the test.
	/// </summary>
	static T Shown<T>() where T : Component
	{
		return Object.FindObjectsOfType<T>()[0];
	}

	/// <summary>
	/// A fresh start, past the first daily reward (100 cow bells), at the title.
	/// </summary>
	static void StartAtTitle()
	{
		FrontEnd.Start();
		StandInPlayer.Wait(4.0f);
		Shown<Screen_DailyReward>().OnSkipPressed();
		StandInPlayer.Wait(0.5f);
		Assert.Equal("Title", FrontEnd.Location);
	}

	static void StartAtBoosts()
	{
		StartAtTitle();
		Screen_NavigationOverlay.Instance.onBoostPressed();
		StandInPlayer.Wait(0.5f);
	}

	static string LabelText(Component screen, string labelName)
	{
		// Searches inactive children too, and returns the first label with that name, or null when
		// none matches.
		foreach (UILabel label in screen.GetComponentsInChildren<UILabel>(true))
			if (label.name == labelName)
				return label.text;
		return null;
	}

	#region Jobs

	[Fact]
	public void DailyRewardPaysTheDayThenTheTitleShowsItOnTheResourceBar()
	{
		StartAtTitle();

		// The 100 cow bells come from the daily reward skipped in StartAtTitle, and a second
		// collection on the same day is refused.
		Assert.Equal(100, Ppf._pPlayerCowBells);
		Assert.Equal("100", Screen_ResourceBar.Instance._cowBellsValueLabel.text);
		Assert.False(DailyRewardFacade.Instance.canCollectReward());
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	[Fact]
	public void StartOnAFreshSaveBeginsTheTutorialsFirstMissionInTheGarden()
	{
		StartAtTitle();
		Shown<Screen_Title>().OnStartPressed();
		StandInPlayer.Wait(0.5f);

		Assert.Equal("TutorialStrip", FrontEnd.Location);
		Assert.Equal(0, GlobalDefines._pCurrentMissionIndex);
		Assert.Equal("Garden", (string)FlowFacade.GetFlowVariable("ZONE_SCENE"));
		Assert.True(GlobalDefines._pHasImmediateMissionToLoad);
	}

	[Fact]
	public void BottomBarGoesToTheBoostsTheMapAndBackToTheShed()
	{
		StartAtBoosts();
		Assert.Equal("BoostSelect", FrontEnd.Location);

		Screen_NavigationOverlay.Instance.OnMapPressed();
		StandInPlayer.Wait(1.0f);
		Assert.Equal("Map", FrontEnd.Location);
		Assert.True(FrontEnd.IsShowing("Screen_ResourceBar"));
		Assert.Equal("1", LabelText(Screen_Map.Instance, "_number"));

		Screen_NavigationOverlay.Instance.OnShedPressed();
		StandInPlayer.Wait(0.5f);
		Assert.Equal("Title", FrontEnd.Location);
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	[Fact]
	public void BoostUnlockedWithMoolahIsChosenIntoTheFirstSlot()
	{
		StartAtBoosts();
		// Unlocking RADIUS through its upgrade button costs 30 of the 100 Moolah; the slot presses
		// then put it in the first player slot.
		Ppf._pPlayerPremiumCurrency = 100;
		Screen_BoostSelect boosts = Screen_BoostSelect.Instance;

		boosts.OnUpgrade06Pressed();
		boosts.OnSlot6Pressed();
		boosts.onPlayerSlot01Pressed();

		Assert.True(ManagerBoost._pInstance.IsBoostUnlocked(EBoostType.RADIUS));
		Assert.Equal(70, Ppf._pPlayerPremiumCurrency);
		Assert.Equal(1, Ppf.getBoostInventory((int)EBoostType.RADIUS));
		Assert.Equal(EBoostType.RADIUS, GlobalDefines._pBoostLeft);
	}

	[Fact]
	public void UpgradeShortOfCowBellsPaysTheDifferenceInMoolah()
	{
		StartAtBoosts();
		ManagerBoost._pInstance.UnlockBoost(EBoostType.RADIUS, false);
		// With 30 cow bells the upgrade falls short; paying the difference spends all 30 bells and
		// 7 of the 10 Moolah, and RADIUS reaches level 2.
		Ppf._pPlayerCowBells = 30;
		Ppf._pPlayerPremiumCurrency = 10;

		Screen_BoostSelect.Instance.OnUpgrade06Pressed();
		StandInPlayer.Wait(0.5f);
		Assert.True(FrontEnd.IsShowing("Screen_CowBellPopUp"));

		Shown<Screen_CowBellPopUp>().OnUseMoolahPressed();

		Assert.Equal(2, ManagerBoost._pInstance.GetBoostUpgradeLevel(EBoostType.RADIUS));
		Assert.Equal(0, Ppf._pPlayerCowBells);
		Assert.Equal(3, Ppf._pPlayerPremiumCurrency);
	}

	[Fact]
	public void ThirdSlotIsUnlockedForTwoHundredMoolahThroughItsOverlay()
	{
		StartAtBoosts();
		Ppf._pPlayerPremiumCurrency = 250;

		Screen_BoostSelect.Instance.onUnlockSlot03Pressed();
		StandInPlayer.Wait(0.5f);
		Assert.Equal("BoostSelectOverlay", FrontEnd.Location);
		Screen_BoostOverlay.Instance.OnUnlockPressed();
		StandInPlayer.Wait(0.5f);

		Assert.Equal("BoostSelect", FrontEnd.Location);
		// Slot indexes count from zero, so index 2 is the third slot; 250 less the 200 price
		// leaves 50.
		Assert.True(Screen_BoostSelect.Instance.IsBoostSlotUnlocked(2));
		Assert.Equal(50, Ppf._pPlayerPremiumCurrency);
	}

	[Fact]
	public void ThirdSlotShortOfMoolahOpensTheShopSayingHowMuchMore()
	{
		StartAtBoosts();

		// A fresh save holds no Moolah here, so the whole 200 price is asked for.
		Screen_BoostSelect.Instance.onUnlockSlot03Pressed();
		StandInPlayer.Wait(0.5f);

		Assert.Equal("Shop", FrontEnd.Location);
		Assert.Equal("You need 200 more Moolah", Screen_InGameShop.Instance._needMoolahLabel.text);
		Assert.True(Screen_InGameShop.Instance._needMoolahRef.gameObject.activeSelf);
	}

	[Fact]
	public void BoostInfoShowsTheBoostsNameAndDescriptionThenGoesBack()
	{
		StartAtBoosts();

		Screen_BoostSelect.Instance.OnInfo3Pressed();
		StandInPlayer.Wait(0.5f);
		Assert.Equal("Speed", Screen_BoostOverlay.Instance._panelTitleText.text);
		Assert.Equal("Your mower's top speed goes up.", Screen_BoostOverlay.Instance._panelBodyText.text);

		Screen_BoostOverlay.Instance.OnNoUnlockPressed();
		StandInPlayer.Wait(0.5f);
		Assert.Equal("BoostSelect", FrontEnd.Location);
	}

	[Fact]
	public void FuelScreenBuysALostMilkForMoolah()
	{
		StartAtTitle();
		// One fuel used leaves 4, with 30 minutes on its refill; buying spends 75 of the 100
		// Moolah, brings the count to 5 and returns to the title.
		fuelManager.Instance.fuelConsumed();
		Ppf._pPlayerPremiumCurrency = 100;

		Screen_ResourceBar.Instance.OnFuelPressed();
		StandInPlayer.Wait(0.5f);
		Assert.Equal("Fuel", FrontEnd.Location);
		Assert.Equal("00:30", Screen_FuelInventory.Instance._timeLeft.text);

		Screen_FuelInventory.Instance.OnBuyPressed();
		StandInPlayer.Wait(0.5f);
		Assert.Equal(5, fuelManager.Instance.getFuelCount());
		Assert.Equal(25, Ppf._pPlayerPremiumCurrency);
		Assert.Equal("Title", FrontEnd.Location);
	}

	[Fact]
	public void MoolahPackIsAnsweredUnpaidTheHiddenTestButtonCreditsNothingAndTheShopComesBack()
	{
		StartAtTitle();
		Screen_ResourceBar.Instance.OnMoreMoolarPressed();
		StandInPlayer.Wait(0.5f);

		// With no purchase approved, the pack fails even after the hidden success button is
		// clicked, and neither Moolah nor the ad removal is given.
		Screen_InGameShop.Instance.OnBuy02Pressed();
		StandInPlayer.Step();
		Commands.Click("Screen_WaitingForShop.OnPurchaseSucceededPressed", null);
		StandInPlayer.Wait(0.5f);
		Assert.Equal("PurchaseResult", FrontEnd.Location);
		Assert.Equal("Purchase failed", Shown<Screen_PurchaseSuccessFail>()._bodyLabel.text);
		Assert.Equal(0, Ppf._pPlayerPremiumCurrency);
		Assert.False(Ppf._pHasRemovedAds);

		Shown<Screen_PurchaseSuccessFail>().OnOKPressed();
		StandInPlayer.Wait(0.5f);
		Assert.Equal("Shop", FrontEnd.Location);
	}

	[Fact]
	public void PaidPackGivesItsMoolahAndTakesTheAdsAway()
	{
		StartAtTitle();
		Screen_ResourceBar.Instance.OnMoreMoolarPressed();
		StandInPlayer.Wait(0.5f);

		// Only the next purchase is approved, so pack 02 goes through, giving 500 Moolah and
		// removing ads.
		Unibiller.StandInApproveNextPurchase();
		Screen_InGameShop.Instance.OnBuy02Pressed();
		StandInPlayer.Wait(0.5f);

		Assert.Equal(500, Ppf._pPlayerPremiumCurrency);
		Assert.True(Ppf._pHasRemovedAds);
		Assert.Equal("Purchase successful", Shown<Screen_PurchaseSuccessFail>()._bodyLabel.text);
	}

	[Fact]
	public void TutorialsFreeMoolahGivesTheSmallestPacksAmount()
	{
		StartAtTitle();
		Screen_ResourceBar.Instance.OnMoreMoolarPressed();
		StandInPlayer.Wait(0.5f);

		Screen_InGameShop.Instance.OnFreeMoolah();

		Assert.Equal(GlobalDefines.SHOPMOOLAH[0], Ppf._pPlayerPremiumCurrency);
		Assert.Equal("100", Screen_ResourceBar.Instance._poundNotesValueLabel.text);
	}

	[Fact]
	public void OptionsToggleTheDoubledTextAndRollTheCreditsBackToThemOnEachVisit()
	{
		StartAtTitle();
		Shown<Screen_Title>().OnConfigPressed();
		StandInPlayer.Wait(0.5f);
		Screen_Options options = Shown<Screen_Options>();

		// The global flag is read between the two presses and switched off before the assert, so a
		// failed check still leaves it off for other tests.
		options.OnDoubleTextPressed(true);
		bool isDoubled = LocalisationFacade.DO_DOUBLE_TEXT;
		options.OnDoubleTextPressed(false);
		Assert.True(isDoubled);

		// On each visit the credits run for 7 seconds and then return to Options by themselves;
		// the second visit checks that they start again.
		for (int visit = 0; visit < 2; visit++)
		{
			options.Navigate("Credits");
			StandInPlayer.Wait(0.5f);
			Assert.Equal("Credits", FrontEnd.Location);
			StandInPlayer.Wait(7.0f);
			Assert.Equal("Options", FrontEnd.Location);
		}
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	[Fact]
	public void TheBackKeyDoesWhatTheMainScreensBackButtonDoesExceptWhileTheTutorialHoldsIt()
	{
		StartAtTitle();
		Shown<Screen_Title>().OnConfigPressed();
		StandInPlayer.Wait(0.5f);
		Commands.Execute("key Escape");
		Assert.Equal("Title", FrontEnd.Location);

		// With tutorial level 1 and mission 1 unlocked, Start followed by Escape is expected to
		// end on the map.
		Ppf._pTutorialLevel = 1;
		Ppf.getMissionStats(1)._unlocked = true;
		Shown<Screen_Title>().OnStartPressed();
		StandInPlayer.Wait(1.0f);
		Commands.Execute("key Escape");
		StandInPlayer.Wait(0.5f);
		Assert.Equal("Map", FrontEnd.Location);
	}

	[Fact]
	public void ProgressIsFoundAgainAfterARestart()
	{
		StartAtBoosts();
		Ppf._pPlayerPremiumCurrency = 100;
		Screen_BoostSelect.Instance.OnUpgrade06Pressed();
		Screen_BoostSelect.Instance.OnSlot6Pressed();
		Screen_BoostSelect.Instance.onPlayerSlot01Pressed();
		fuelManager.Instance.fuelConsumed();
		Screen_NavigationOverlay.Instance.OnMapPressed();
		StandInPlayer.Wait(0.5f);
		Screen_NavigationOverlay.Instance.onBoostPressed();
		StandInPlayer.Wait(0.5f);

		// After the restart the saved state must return: the bells of the one daily reward, 70
		// Moolah after the unlock, RADIUS in the left slot and 4 fuel.
		FrontEnd.Restart();
		StandInPlayer.Wait(4.0f);
		// A second progression facade (a scene that holds one again) comes and goes; the first stays.
		Object.Destroy(new GameObject().AddComponent<playerProgressionFacade>());
		StandInPlayer.Step();

		Assert.Equal("Title", FrontEnd.Location);
		Assert.Equal(100, Ppf._pPlayerCowBells);
		Assert.Equal(70, Ppf._pPlayerPremiumCurrency);
		Assert.True(ManagerBoost._pInstance.IsBoostUnlocked(EBoostType.RADIUS));
		Assert.Equal(EBoostType.RADIUS, GlobalDefines._pBoostLeft);
		Assert.Equal(4, fuelManager.Instance.getFuelCount());
	}

	[Fact]
	public void DialogueTellsItsStoryPageByPageThenEnds()
	{
		StartAtBoosts();
		Screen_DialogueOverlay dialogue = Screen_DialogueOverlay._pInstance;
		int done = 0;

		// The story's completion begins a follow-up story, whose own completion is heard too.
		dialogue.BeginStory("Tutorial3_mapScreen3");
		dialogue.setOnComplete(delegate()
		{
			done++;
			dialogue.BeginStory("Tutorial3_mapScreen3");
			dialogue.setOnComplete(delegate() { done++; });
		});
		// Each pass waits through one story's two pages; after the second Next the completion has
		// run once more, so done equals the pass number.
		for (int story = 1; story <= 2; story++)
		{
			StandInPlayer.Wait(0.5f);
			Assert.Equal("You've learnt it all!", dialogue._leftDialogueLabel.text);
			Assert.Equal("The Farmer", dialogue._leftNameLabel.text);

			dialogue.OnNextPressed();
			StandInPlayer.Wait(1.0f);
			Assert.Equal("Daisy", dialogue._rightNameLabel.text);
			dialogue.OnNextPressed();
			StandInPlayer.Wait(0.5f);
			Assert.Equal(story, done);
		}
	}

	#endregion

	#region Rules

	[Fact]
	public void XpAboveTheLevelsThresholdLevelsUpAndUnlocksThatLevelsBoosts()
	{
		FrontEnd.Start();

		// 250 XP gives level 1 with 150 left; one more point, 151, reaches level 2 carrying 1, and
		// that level unlocks RADIUS with one in the inventory.
		Assert.True(Ppf.playerGainXP(250));
		Assert.Equal(1, Ppf._pPlayerLevel);
		Assert.Equal(150, Ppf._pPlayerXP);
		Assert.False(ManagerBoost._pInstance.IsBoostUnlocked(EBoostType.RADIUS));

		Assert.True(Ppf.playerGainXP(1));
		Assert.Equal(2, Ppf._pPlayerLevel);
		Assert.Equal(1, Ppf._pPlayerXP);
		Assert.True(ManagerBoost._pInstance.IsBoostUnlocked(EBoostType.RADIUS));
		Assert.Equal(1, Ppf.getBoostInventory((int)EBoostType.RADIUS));
	}

	[Fact]
	public void UpgradesCostMoreEachLevelUpToTheTenth()
	{
		FrontEnd.Start();
		ManagerBoost boosts = ManagerBoost._pInstance;

		// The cost goes from 100 to 200 after one upgrade, and a level of 12 is held at 10.
		Assert.Equal(100.0f, boosts.GetBoostCostUpgradeGameCurrency(EBoostType.SPEED));
		boosts.IncrementBoostUpgradeLevel(EBoostType.SPEED);
		Assert.Equal(200.0f, boosts.GetBoostCostUpgradeGameCurrency(EBoostType.SPEED));
		boosts.SetBoostUpgradeLevel(EBoostType.SPEED, 12);
		Assert.Equal(10, boosts.GetBoostUpgradeLevel(EBoostType.SPEED));
		Assert.Equal(2, boosts.GetLevelRequired(EBoostType.SPEED));
		Assert.Equal(50.0f, boosts.GetBoostCostUnlockPremiumCurrency(EBoostType.SPEED));
	}

	[Fact]
	public void BoostUseCostsCowBellsThenMoolahWhileItCoolsDown()
	{
		FrontEnd.Start();
		ManagerBoost boosts = ManagerBoost._pInstance;
		Ppf._pPlayerCowBells = 60;
		Ppf._pPlayerPremiumCurrency = 5;

		// A locked boost cannot trigger. Once unlocked, one use takes 50 of the 60 bells; while it
		// cools down, use is paid in Moolah, the next trigger takes all 5, and a third then fails.
		Assert.False(boosts.TriggerBoost(EBoostType.SPEED, true));
		boosts.UnlockBoost(EBoostType.SPEED, false);
		Assert.True(boosts.TriggerBoost(EBoostType.SPEED, true));
		Assert.Equal(10, Ppf._pPlayerCowBells);
		Assert.True(boosts.IsBoostActive(EBoostType.SPEED));

		StandInPlayer.Wait(8.1f);
		Assert.True(boosts.IsBoostCoolingDown(EBoostType.SPEED));
		bool isPremium;
		int cost;
		Assert.True(boosts.CanAffordBoostUsage(EBoostType.SPEED, out isPremium, out cost));
		Assert.True(isPremium);
		Assert.True(boosts.TriggerBoost(EBoostType.SPEED, true));
		Assert.Equal(0, Ppf._pPlayerPremiumCurrency);
		Assert.False(boosts.TriggerBoost(EBoostType.SPEED, true));
	}

	[Fact]
	public void UsedFuelRefillsOnTheDeviceClockOneSlotAfterAnother()
	{
		FrontEnd.Start();
		fuelManager fuel = fuelManager.Instance;

		// Two uses leave 3 of 5; refills run one slot after another, the first due in 30 minutes.
		fuel.fuelConsumed();
		fuel.fuelConsumed();
		Assert.Equal(3, fuel.getFuelCount());
		Assert.Equal(new Vector2(0, 30), fuel.getFuelTime(fuel.findLeastTimeLeftSlot()));

		// Moving each non-zero refill time 45 minutes earlier completes the first refill and
		// leaves the second 15 minutes short.
		JsonData saved = JsonMapper.ToObject(fuel.serializeFuelInventory());
		for (int i = 0; i < saved["refill"].Count; i++)
			if ((long)saved["refill"][i] != 0)
				saved["refill"][i] = new JsonData((long)saved["refill"][i] - TimeSpan.FromMinutes(45).Ticks);
		fuel.parseSerialisedFuelInventory(saved);

		Assert.Equal(4, fuel.getFuelCount());
		Assert.Equal(new Vector2(0, 15), fuel.getFuelTime(fuel.findLeastTimeLeftSlot()));
	}

	[Fact]
	public void StreakStartsAgainAfterTwoDaysAway()
	{
		FrontEnd.Start();
		// A day-3 streak last collected 49 hours ago restarts at day 1 with 100 bells, while after
		// 25 hours the next test continues it to day 4 with 250.
		DailyRewardFacade.Instance.parseSerialisedRewardData(RewardData(3, TimeSpan.FromHours(49)));
		StandInPlayer.Wait(4.0f);

		Assert.Equal("DailyReward", FrontEnd.Location);
		Shown<Screen_DailyReward>().OnSkipPressed();
		Assert.Equal(1, DailyRewardFacade.Instance.getRewardDay());
		Assert.Equal(100, Ppf._pPlayerCowBells);
	}

	[Fact]
	public void NextDayContinuesTheStreak()
	{
		FrontEnd.Start();
		DailyRewardFacade.Instance.parseSerialisedRewardData(RewardData(3, TimeSpan.FromHours(25)));
		StandInPlayer.Wait(4.0f);

		Shown<Screen_DailyReward>().OnSkipPressed();
		Assert.Equal(4, DailyRewardFacade.Instance.getRewardDay());
		Assert.Equal(250, Ppf._pPlayerCowBells);
	}

	/// <summary>
	/// Builds the saved reward state: the streak day and the last collection, as UTC ticks that far
	/// in the past.
	/// </summary>
	static JsonData RewardData(int day, TimeSpan ago)
	{
		JsonData data = new JsonData();
		data["day"] = day;
		data["last"] = DateTime.UtcNow.Ticks - ago.Ticks;
		return data;
	}

	#endregion
}
