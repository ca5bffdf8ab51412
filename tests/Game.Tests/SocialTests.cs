using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class SocialTests
{
	static void StartAtTitle()
	{
		FrontEnd.Start();
		StandInPlayer.Wait(4.0f);
		Commands.Click("Screen_DailyReward.OnSkipPressed", null);
		StandInPlayer.Wait(0.5f);
	}

	/// <summary>
	/// What the game logs while the action runs.
	/// </summary>
	static string Logged(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	/// <summary>
	/// Logs out whoever is logged in, then logs in the user as the Facebook sign-in knows them
	/// (FACEBOOK_USER_ID / FACEBOOK_USER_NAME).
	/// </summary>
	static void LogInAs(string id, string name)
	{
		if (DatabaseManager.Instance._pIsLoggedIn)
			DatabaseManager.Instance.FacebookLogout();
		Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", id);
		Environment.SetEnvironmentVariable("FACEBOOK_USER_NAME", name);
		try
		{
			DatabaseManager.Instance.FacebookLogin(null, null);
			StandInPlayer.Frames(10);
		}
		finally
		{
			Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", null);
			Environment.SetEnvironmentVariable("FACEBOOK_USER_NAME", null);
		}
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ANewPlayerStartingSeesTheIntroMovieOrSkipsItOnToTheTutorialStrip(bool skip)
	{
		StartAtTitle();
		string log = Logged(() =>
		{
			Commands.Click("Screen_Title.OnStartPressed", null);
			StandInPlayer.Frames(2);
			Assert.Equal("IntroMovie", FrontEnd.Location);
			if (skip)
				Commands.Click("Screen_Video.onSkipPressed", null);
			StandInPlayer.Wait(1.0f);
		});

		Assert.Equal("TutorialStrip", FrontEnd.Location);
		Assert.Equal(!skip, log.Contains("Handheld.PlayFullScreenMovie: file://Movies/Intro.mp4"));
		Assert.Equal(!skip, Screen_GarageDoor.Instance._door.gameObject.activeSelf);
		Assert.False(GameDefines.GlobalDefines.IS_MUTE);

		// The player mutes the sound; the movie shown again leaves it muted.
		GameDefines.GlobalDefines.IS_MUTE = true;
		Facades<FlowFacade>.Instance.GoBack();
		StandInPlayer.Wait(1.0f);
		bool isMute = GameDefines.GlobalDefines.IS_MUTE;
		GameDefines.GlobalDefines.IS_MUTE = false;
		Assert.Equal("TutorialStrip", FrontEnd.Location);
		Assert.True(isMute);
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	[Fact]
	public void LoggingInFromTheTitleSavesANewUserOnlineAndLoadsThemBackAsReturning()
	{
		StartAtTitle();
		Commands.Click("Screen_Title.OnFacebookLoginPressed", null);
		StandInPlayer.Wait(1.0f);
		Assert.False(DatabaseManager.Instance._pIsReturningUser);
		Assert.Equal(100, playerProgressionFacade.Instance._pPlayerPremiumCurrency);
		Assert.True(FrontEnd.IsShowing("Screen_RewardReceivedPopUp"));
		Commands.Click("Screen_RewardReceivedPopUp.OnOkPressed", null);
		Assert.Equal("Log out", Screen_Title._pInstance._loginButtonLabel.text);

		Commands.Click("Screen_Title.OnFacebookLoginPressed", null);
		StandInPlayer.Wait(1.0f);
		Assert.False(DatabaseManager.Instance._pIsLoggedIn);
		Assert.Equal("no user", Facades<FacebookFacade>.Instance._pUserName);
		Assert.Equal(0, playerProgressionFacade.Instance._pPlayerPremiumCurrency);
		Commands.Click("Screen_DailyReward.OnSkipPressed", null);
		StandInPlayer.Wait(0.5f);

		Commands.Click("Screen_Title.OnFacebookLoginPressed", null);
		StandInPlayer.Wait(1.0f);
		Assert.True(DatabaseManager.Instance._pIsReturningUser);
		Assert.Equal(100, playerProgressionFacade.Instance._pPlayerPremiumCurrency);
		Assert.False(FrontEnd.IsShowing("Screen_RewardReceivedPopUp"));
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	[Fact]
	public void LikingAndFollowingOpenTheAddressesAndPayTheirRewardOnce()
	{
		StartAtTitle();
		string log = Logged(() => Commands.Click("Screen_Title.OnFacebookPressed", null));
		Assert.Contains("Application.OpenURL: " + Screen_FreeMoolah.Instance._webpageUrl, log);
		Assert.Contains("_rewardLabel: You've been given 30 Moolah!", Commands.Look());
		Commands.Click("Screen_RewardReceivedPopUp.OnOkPressed", null);
		log = Logged(() => Commands.Click("Screen_Title.OnTwitterPressed", null));
		Assert.Contains("Application.OpenURL: " + Screen_FreeMoolah.Instance._twitterUrl, log);

		Assert.Equal(60, playerProgressionFacade.Instance._pPlayerPremiumCurrency);
		Assert.False(Screen_Title._pInstance._likeButtonRef.activeSelf || Screen_Title._pInstance._tweetButtonRef.activeSelf);
	}

	/// <summary>
	/// Three users in turn store a score for the first mission; the last, still logged in, opens its
	/// leaderboard from the map, invites friends from there, then opens its brief.
	/// </summary>
	[Fact]
	public void TheLeaderboardAndTheBriefsScoreToBeatComeFromTheScoresStoredForEachUserAndFriendsAreInvited()
	{
		StartAtTitle();
		GameDefines.GlobalDefines.SetCurrentMission(0);
		string[] users = { "Ann", "Bob", "Cat" };
		for (int i = 0; i < users.Length; i++)
		{
			LogInAs("2000000000" + i, users[i]);
			ServiceManager.Instance.SaveHiscore(500 - 150 * i, "{}");
			StandInPlayer.Wait(0.5f);
		}
		Commands.Click("Screen_DailyReward.OnSkipPressed", null);
		playerProgressionFacade.Instance._pTutorialLevel = 10;
		Commands.Click("Screen_Title.OnStartPressed", null);
		StandInPlayer.Wait(1.0f);

		Screen_Map.Instance.SelectMission(0);
		Screen_Map.Instance.OnLeaderBoardPressed();
		StandInPlayer.Wait(1.0f);
		Assert.Equal("LeaderBoard", FrontEnd.Location);
		string look = Commands.Look();
		Assert.Contains("PosLabel: 1. / NameLabel: Ann / ScoreLabel: 500", look.Replace(Environment.NewLine + "    ", " / "));
		Assert.Contains("PosLabel: 3. / NameLabel: Cat / ScoreLabel: 200", look.Replace(Environment.NewLine + "    ", " / "));

		int moolah = playerProgressionFacade.Instance._pPlayerPremiumCurrency;
		Assert.Contains("Dialog 'apprequests' sent", Logged(() => Commands.Click("Screen_LeaderBoard.OnInvitePressed", null)));
		Assert.Equal(moolah + 10, playerProgressionFacade.Instance._pPlayerPremiumCurrency);
		Assert.Contains("_rewardValueLabel: +50", Commands.Look());

		Commands.Click("Screen_LeaderBoard.OnBackPressed", null);
		Facades<FlowFacade>.Instance.FollowLink("SelectLevel");
		StandInPlayer.Wait(1.0f);
		Assert.Equal("Brief", FrontEnd.Location);
		Assert.Equal("2. Bob", Screen_Brief._pInstance._nameToBeat.text);
		Assert.Equal("350", Screen_Brief._pInstance._scoreToBeat.text);
	}

	/// <summary>
	/// The results report the won mission to the platform's game services; the player logs in to
	/// Facebook there, sees the leaderboard and goes on to share the result.
	/// </summary>
	[Fact]
	public void AWonMissionIsReportedToGameServicesThenSharedFromTheResults()
	{
		string log = Logged(() =>
		{
			Mission.Play(0);
			Mission.MowRows();
			Assert.True(Mission.Until(() => FrontEnd.Location == "PreResult", 10.0f));
			Commands.Click("Screen_GameChangerPopUp.OnNoThanks", null);
			Assert.True(Mission.Until(() => FrontEnd.Location == "GameOver", 2.0f));
		});
		int score = (int)ManagerPoints._pInstance._pTotalMissionScore;
		Assert.Contains("[GameServicesFacade] Score " + score + " reported to level_1", log);
		Assert.Contains("[GameServicesFacade] Achievement level_1_complete at 1", log);

		// Nine friends' lower scores: with the player's they fill the leaderboard's page of ten.
		JsonObject users = ServerStore.Load();
		for (int i = 0; i < 9; i++)
			users["3000000000" + i] = JsonNode.Parse("{\"name\":\"F\",\"missions\":{\"0\":{\"score\":1}}}");
		ServerStore.Save(users);
		Commands.Click("Screen_GameOver.OnLoginWithFacebookPressed", null);
		StandInPlayer.Wait(20.0f);
		LeaderboardRow first = Screen_GameOver._pInstance._leaderboardRef._rows[0];
		Assert.Equal("Local Player " + score, first._nameLabel.text + " " + first._scoreLabel.text);
		// The next page is empty; the page before it comes back.
		Commands.Click("Leaderboard.OnDownPressed", null);
		StandInPlayer.Frames(3);
		Commands.Click("Leaderboard.OnUpPressed", null);
		StandInPlayer.Frames(3);
		Assert.True(first.gameObject.activeSelf);

		int moolah = playerProgressionFacade.Instance._pPlayerPremiumCurrency;
		Commands.Click("Screen_GameOver.OnContinuePressed", null);
		StandInPlayer.Wait(0.5f);
		Assert.Equal("ShareResults", FrontEnd.Location);
		Assert.Contains("Share dialog posted", Logged(() => Commands.Click("Screen_ShareResultsFacebook.OnSharePressed", null)));
		Assert.Equal(moolah + 50, playerProgressionFacade.Instance._pPlayerPremiumCurrency);
		StandInPlayer.Wait(0.5f);
		Assert.Equal("Map", FrontEnd.Location);
		Assert.Equal(0, StandInPlayer.ExceptionCount);

		// A dialog's result may start the next dialog, whose result comes back in turn.
		bool? isInvited = null;
		FacebookFacade facebook = Facades<FacebookFacade>.Instance;
		facebook.Share("", "", "", "", "", (isShared) => facebook.Invite("", "", (isSent) => isInvited = isSent));
		StandInPlayer.Frames(3);
		Assert.True(isInvited);
	}

	/// <summary>
	/// The mission (mow, time, collect, points) is won with the cowbells collected and the points
	/// short, below the lawn's saved best: the share gives the first achieved goal's text.
	/// </summary>
	[Fact]
	public void AWonMissionWithoutANewBestSharesItsFirstAchievedGoal()
	{
		Mission.Play(1);
		playerProgressionFacade.Instance.getMissionStats(1)._highScore = 100000;
		Mission.MowRows();
		Assert.True(Mission.Until(() => FrontEnd.Location == "PreResult", 10.0f));
		Commands.Click("Screen_GameChangerPopUp.OnNoThanks", null);
		Assert.True(Mission.Goal<MissionGoal_Collect>()._pIsAchieved && !Mission.Goal<MissionGoal_Points>()._pIsAchieved);
		Commands.Click("Screen_GameOver.OnLoginWithFacebookPressed", null);
		StandInPlayer.Wait(20.0f);
		Commands.Click("Screen_GameOver.OnContinuePressed", null);
		StandInPlayer.Wait(0.5f);

		string log = Logged(() => Commands.Click("Screen_ShareResultsFacebook.OnSharePressed", null));
		Assert.Contains("Share dialog posted", log);
		Assert.Contains(LocalisationFacade.Instance.GetString("Share.Message.MowGoal"), log);
	}

	/// <summary>
	/// A best score of the first lawn, saved in an earlier run, is reported when the next run signs
	/// in to the platform's game services.
	/// </summary>
	[Fact]
	public void SigningInReportsTheSavedBestScoresFromTheFirstLawn()
	{
		Mission.Play(0);
		Mission.MowRows();
		Assert.True(Mission.Until(() => FrontEnd.Location == "PreResult", 10.0f));
		Commands.Click("Screen_GameChangerPopUp.OnNoThanks", null);
		StandInPlayer.Wait(20.0f);
		int score = (int)playerProgressionFacade.Instance.getMissionStats(0)._highScore;

		FrontEnd.Restart();
		string log = Logged(() => StandInPlayer.Wait(5.0f));
		Assert.Contains("[GameServicesFacade] Score " + score + " reported to level_1", log);
	}

	/// <summary>
	/// Offline, the credits wait on the connection check; retrying asks the test address, here a
	/// server on this machine, a port of this machine where nothing listens, or a host that does not
	/// exist.
	/// </summary>
	[Theory]
	[InlineData(true, true)]
	[InlineData(false, true)]
	[InlineData(false, false)]
	public void TheCreditsWaitOfflineUntilTheConnectionCheckReachesTheTestAddress(bool isServerUp, bool isHostFound)
	{
		TcpListener port = new TcpListener(IPAddress.Loopback, 0);
		port.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
		port.Stop();
		HttpListener server = new HttpListener();
		server.Prefixes.Add(url);
		if (isServerUp)
		{
			server.Start();
			server.GetContextAsync().ContinueWith(t => { t.Result.Response.Close(Encoding.UTF8.GetBytes(Screen_NoInternet.Instance._checkString), false); });
		}
		Environment.SetEnvironmentVariable("INTERNET_TEST_URL", isHostFound ? url : "http://no-such-host.invalid/");
		try
		{
			StartAtTitle();
			ExternalMessageHandler.Instance.OnNetworkStatus("false");
			Commands.Click("Screen_Title.OnConfigPressed", null);
			Commands.Click("Screen_Options.Navigate", "Credits");
			StandInPlayer.Wait(0.5f);
			Assert.True(FrontEnd.IsShowing("Screen_NoInternet"));

			Commands.Click("Screen_NoInternet.OnBackPressed", null);
			DateTime end = DateTime.Now.AddSeconds(10);
			do
				StandInPlayer.Step();
			while (Screen_NoInternet.Instance._spinnerIcon.enabled && DateTime.Now < end);
			StandInPlayer.Wait(0.5f);
		}
		finally
		{
			Environment.SetEnvironmentVariable("INTERNET_TEST_URL", null);
			server.Close();
		}
		Assert.Equal(!isServerUp, FrontEnd.IsShowing("Screen_NoInternet"));
		Assert.Equal("Credits", FrontEnd.Location);
		Assert.Equal(0, StandInPlayer.ExceptionCount);
	}

	/// <summary>
	/// The server's store is held by another process while the player's save goes online.
	/// </summary>
	[Fact]
	public void AFailedServerRequestLogsThePlayerOutWithTheErrorPopUp()
	{
		StartAtTitle();
		LogInAs(null, null);
		using (new FileStream(Path.Combine(Application.persistentDataPath, "server.json"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
		{
			playerProgressionFacade.Instance.SavePlayerData();
			StandInPlayer.Frames(3);
		}
		StandInPlayer.Wait(0.5f);

		Assert.False(DatabaseManager.Instance._pIsLoggedIn);
		Assert.Contains("_bodyLabel: " + LocalisationFacade.Instance.GetString("NoInternet.DatabaseFail"), Commands.Look());
		Commands.Click("Screen_NoInternetPopUp.OnOkPressed", null);
		StandInPlayer.Wait(0.5f);
		Assert.False(FrontEnd.IsShowing("Screen_NoInternetPopUp"));
	}
}
