using UnityEngine;

/// <summary>
/// The front end's buttons that the game's code shows, hides or enables, wired to their handlers as
/// the scene's UIButton.onClick was, so that the start's click presses only what a tap could.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// Type, button field (a UIButton, or an object that is given one), handler, and the field whose
	/// object holds the button, if any.
	/// </summary>
	static readonly string[][] BUTTONS =
	{
		new[] { "Screen_WaitingForShop", "_testSuccess", "OnPurchaseSucceededPressed" },
		new[] { "Screen_WaitingForShop", "_testFailure", "OnPurchaseFailedPressed" },
		new[] { "Screen_FreeMoolah", "_likeButtonRef", "OnLikePressed" },
		new[] { "Screen_FreeMoolah", "_followButtonRef", "OnFollowPressed" },
		new[] { "Screen_Title", "_likeButtonRef", "OnFacebookPressed" },
		new[] { "Screen_Title", "_tweetButtonRef", "OnTwitterPressed" },
		new[] { "Screen_Title", "_googlePlayServicesSignIn", "OnGooglePlayServicesLoginPressed" },
		new[] { "Screen_InGameShop", "_freeButton", "OnFreeMoolah", "_freeButtonRef" },
		new[] { "Screen_InGameShop", "_freeMoolahButton", "OnFreeMoolahPressed" },
		new[] { "Screen_InGameShop", "_exitBtnRef", "OnBackPressed" },
		new[] { "Screen_GameChangerPopUp", "_buyBtnRef", "OnBuy" },
		new[] { "Screen_GameChangerPopUp", "_noThanksBtnRef", "OnNoThanks" },
		new[] { "Screen_BoostOverlay", "_yesButton", "OnUnlockPressed" },
		new[] { "Screen_BoostOverlay", "_noButton", "OnNoUnlockPressed" },
		new[] { "Screen_BoostOverlay", "_backButton", "OnNoUnlockPressed" },
		new[] { "Screen_CowBellPopUp", "_buyButtonRef", "OnUseMoolahPressed" },
		new[] { "Screen_CowBellPopUp", "_cancelButtonRef", "OnDontUseMoolahPressed" },
		new[] { "Screen_DialogueOverlay", "_nextButton", "OnNextPressed", "_nextButtonRef" },
		new[] { "Screen_BoostSelect", "_backBtnRef", "OnPressedBack", "_backButtonRef" },
		new[] { "Screen_BoostSelect", "_unlock02", "onUnlockSlot02Pressed" },
		new[] { "Screen_BoostSelect", "_unlock03", "onUnlockSlot03Pressed" },
		new[] { "Screen_BoostSelect", "_slot01_btn", "onPlayerSlot01Pressed" },
		new[] { "Screen_BoostSelect", "_slot02_btn", "onPlayerSlot02Pressed" },
		new[] { "Screen_BoostSelect", "_slot03_btn", "onPlayerSlot03Pressed" },
		new[] { "Screen_GameOver", "_continueButton", "OnContinuePressed" },
		new[] { "Screen_GameOver", "_replayButton", "OnRetryPressed" },
		new[] { "Screen_GameOver", "_extraTimeButton", "OnTimeGameChangerPressed" },
		new[] { "Screen_GameOver", "_extraGrassButton", "OnGrassGameChangerPressed" },
		new[] { "Screen_GameOver", "_extraScoreButton", "OnScoreGameChangerPressed" },
		new[] { "Screen_GameOver", "_skipButton", "OnSkipPressed" },
		new[] { "Screen_GameOver", "_inviteButton", "OnInvitePressed" },
		new[] { "Screen_GameOver", "_googleAchievementsButton", "OnAchievementsServicePressed" },
		new[] { "Screen_GameOver", "_googleLeaderboardsButton", "OnLeaderboardServicePressed" },
		new[] { "Screen_LeaderBoard", "_inviteButton", "OnInvitePressed" },
		new[] { "Screen_LeaderBoard", "_googleAchievementsButton", "OnAchievementsServicePressed" },
		new[] { "Screen_LeaderBoard", "_googleLeaderboardsButton", "OnLeaderboardServicePressed" },
		new[] { "Leaderboard", "_upButton", "OnUpPressed" },
		new[] { "Leaderboard", "_downButton", "OnDownPressed" }
	};

	/// <summary>
	/// The buttons of the table, and the shop's pack buttons, the first in the spot of the 69p button
	/// (which the tutorial's free button takes).
	/// </summary>
	static void WireButtons(GameObject uiRoot)
	{
		foreach (MonoBehaviour script in uiRoot.GetComponentsInChildren<MonoBehaviour>(true))
			foreach (string[] row in BUTTONS)
				if (script.GetType().Name == row[0])
				{
					GameObject button = ObjectOf(script, row[1]);
					if (row.Length > 3)
						button.transform.SetParent(ObjectOf(script, row[3]).transform, false);
					OnClick(button, script, row[2]);
				}

		Screen_InGameShop shop = uiRoot.GetComponentInChildren<Screen_InGameShop>();
		shop._shopSlotsRef[0]._buyButton.transform.SetParent(shop._69pButtonRef.transform, false);
		for (int i = 0; i < shop._shopSlotsRef.Length; i++)
			OnClick(shop._shopSlotsRef[i]._buyButton.gameObject, shop, "OnBuy0" + (i + 1) + "Pressed");
	}

	/// <summary>
	/// Adds the handler to the button's onClick, giving the object a UIButton if it has none.
	/// </summary>
	static void OnClick(GameObject button, MonoBehaviour target, string handler)
	{
		UIButton uiButton = button.GetComponent<UIButton>() ?? button.AddComponent<UIButton>();
		EventDelegate.Add(uiButton.onClick, new EventDelegate(target, handler), false);
	}

	static GameObject ObjectOf(MonoBehaviour script, string field)
	{
		object value = script.GetType().GetField(field).GetValue(script);
		return value as GameObject ?? ((Component)value).gameObject;
	}
}
