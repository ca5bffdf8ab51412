using System;
using UnityEngine;

/// <summary>
/// The front end's part for movies, Facebook, leaderboards and the connection check: the movie facade
/// with its config, the share and invite buttons, the rows of the two leaderboards, and the connection
/// check's test address, which the setting INTERNET_TEST_URL replaces.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The rows of each leaderboard: a page of friends' scores.
	/// </summary>
	const int LEADERBOARD_ROWS = 10;

	static void WireSocial(GameObject managers, GameObject uiRoot)
	{
		Place<FullScreenMovieFacade>(managers)._config = Resources.Load<TextAsset>("MovieConfig");

		Screen_ShareResultsFacebook share = uiRoot.GetComponentInChildren<Screen_ShareResultsFacebook>();
		share._shareButton = Child<FacebookShareButton>(share.transform, "ShareButton");
		share._inviteButton = Child<FacebookInviteButton>(share.transform, "InviteButton");

		Screen_GameOver gameOver = uiRoot.GetComponentInChildren<Screen_GameOver>();
		gameOver._inviteButton = Child<FacebookInviteButton>(gameOver.transform, "InviteButton");
		gameOver._leaderboardRef._rows = Children<LeaderboardRow>(gameOver._leaderboardRef.transform, "Row", LEADERBOARD_ROWS);

		Screen_LeaderBoard leaderboard = uiRoot.GetComponentInChildren<Screen_LeaderBoard>();
		leaderboard._inviteButton = Child<FacebookInviteButton>(leaderboard.transform, "InviteButton");
		leaderboard._scoreSlots = new GameObject[LEADERBOARD_ROWS];
		for (int i = 0; i < LEADERBOARD_ROWS; i++)
		{
			Transform slot = Child<UIWidget>(leaderboard._dragRef.transform, "ScoreSlot" + (i + 1)).transform;
			foreach (string label in new[] { "PosLabel", "NameLabel", "ScoreLabel" })
				Child<UILabel>(slot, label);
			Child<UITexture>(slot, "FBPic");
			leaderboard._scoreSlots[i] = slot.gameObject;
		}

		Screen_NoInternet noInternet = uiRoot.GetComponentInChildren<Screen_NoInternet>();
		noInternet._connectionRequired.text = "An internet connection is needed here.";
		noInternet._connectionLost.text = "The internet connection was lost.";
		string testUrl = Environment.GetEnvironmentVariable("INTERNET_TEST_URL");
		if (!string.IsNullOrEmpty(testUrl))
			noInternet._internetTestUrl = testUrl;
	}
}
