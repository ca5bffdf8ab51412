/*
 * Handles sharing a mission result to Facebook. On show it loads the localised link, title, image
 * and caption text, builds a summary message from the mission result, displays it, and refreshes
 * the share and invite rewards. Each button plays a sound, reports to Screen_GameOver whether the
 * player shared, and follows the Continue link.
 */
using UnityEngine;
using System;
using System.Text;

public class Screen_ShareResultsFacebook : ProjectScreenBase
{
	public UILabel _detailLabel;
	public FacebookShareButton _shareButton;
	public FacebookInviteButton _inviteButton;
	public UIButton _continueButton;
	public UIGrid _buttonGrid;

	string _linkURL;
	string _titleText;
	string _imageURL;
	string _imageCaptionText;
	string _summaryText;

	public Screen_ShareResultsFacebook()
	{
	}

	public void OnCancelPressed()
	{
		PlaySoundGUINext();
		// Reports that nothing was shared before leaving.
		Screen_GameOver.OnShareAction(false);

		Facades<FlowFacade>.Instance.FollowLink("Continue");
	}

	public void OnSharePressed()
	{
		PlaySoundGUINext();

		// The share is reported as done even when no share button is assigned.
		if (_shareButton != null)
		{
			_shareButton.DoShare(_titleText, _imageCaptionText, _summaryText, _linkURL, _imageURL);
		}

		// Track the share
		Screen_GameOver.OnShareAction(true);

		// Proceed to next screen
		Facades<FlowFacade>.Instance.FollowLink("Continue");
	}

	public void OnInvitePressed()
	{
		PlaySoundGUINext();

		if (_inviteButton != null)
		{
			_inviteButton.DoInvite(_titleText);
		}

		// Track the invite
		Screen_GameOver.OnShareAction(true);

		// Proceed to next screen
		Facades<FlowFacade>.Instance.FollowLink("Continue");
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		// Get the localised text
		_linkURL = LocalisationFacade.Instance.GetString("Share.Link");
		_titleText = LocalisationFacade.Instance.GetString("Share.Title");
		_imageURL = LocalisationFacade.Instance.GetString("Share.ImageURL");
		_imageCaptionText = LocalisationFacade.Instance.GetString("Share.ImageCaption");

		// Must run before the label is set, because it fills _summaryText.
		SetShareMessage();

		// Set summary text
		_detailLabel.text = _summaryText;

		RefreshRewards();
	}

	void RefreshRewards()
	{
		if (_shareButton != null)
		{
			_shareButton.RefreshReward();
		}
		if (_inviteButton != null)
		{
			_inviteButton.RefreshReward();
		}
	}

	/// <summary>
	/// Picks a winning message by priority: trophy first, then high score, then the first achieved
	/// goal that offers a share message. A loss uses a fixed failure template, and standard tags
	/// are replaced in both cases. _summaryText stays empty when there is no manager, no session,
	/// or no winning text.
	/// </summary>
	void SetShareMessage()
	{
		_summaryText = string.Empty;

		if (MissionManager._pInstance == null)
		{
			return;
		}

		MissionSession mSession = MissionManager._pInstance._pCurrentSession;
		if (mSession == null)
		{
			return;
		}

		if (mSession._pHasWon)
		{
			string messageText = null;

			if (Screen_GameOver._pIsTrophyAchieved)
			{
				messageText = LocalisationFacade.Instance.GetString("Share.Message.ProTrophy");
			}
			else if (Screen_GameOver._pIsHighScoreAchieved)
			{
				// Only share highscores if you have succeeded

				messageText = LocalisationFacade.Instance.GetString("Share.Message.HighScore");
				// The score is formatted with no decimal places.
				string score = ManagerPoints._pInstance._pTotalMissionScore.ToString("F0");
				messageText = messageText.Replace("[SCORE]", score);
			}
			else
			{
				// Use the goal earned except if a trophy or highscore was earned
				mSession.ForEachGoal(g => 
					{
						// Once a message has been found, later goals are skipped.
						if (!g._pIsAchieved || !string.IsNullOrEmpty(messageText))
						{
							return;
						}

						if (!g.GetShareMessage(out messageText))
						{
							return;
						}
					}, false);
			}

			if (messageText == null || messageText.Length == 0)
			{
				Debug.LogWarning("[Screen_ShareResultsFacebook] No share text!");
				return;
			}

			MissionGoal.ShareMessageReplaceStandardTags(ref messageText, mSession._pMissionDef);

			// Set summary text
			_summaryText = messageText;
		}
		else // !mSession._pHasWon
		{
			// Player failed level
			_summaryText = "[PLAYERNAME] failed [MISSIONNAME] in [APPNAME]!";

			MissionGoal.ShareMessageReplaceStandardTags(ref _summaryText, mSession._pMissionDef);
		}
	}
}
