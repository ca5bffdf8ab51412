/*
 * Shows a localised moolah reward message. The amount comes from Setup or ManualShow, or from the
 * login reward when the screen is opened through flow with mode LOGIN. The registered instance is
 * held in a named singleton so the static calls can reach it.
 */
using System;
using UnityEngine;

// A popup to display how much moolah you have been given.
// Typically used after the daily login
public class Screen_RewardReceivedPopUp : ProjectScreenBase
{
	static MirevexEngine.Singleton<Screen_RewardReceivedPopUp> _singleton = new MirevexEngine.Singleton<Screen_RewardReceivedPopUp>(
			"Screen_RewardReceivedPopUp");

	public UILabel _rewardLabel;
	public UISprite _rewardIcon;

	/// <summary>
	/// Does nothing when no instance has registered yet.
	/// </summary>
	public static void Setup(int moolahAmount)
	{
		if (!_singleton._pExists) return;
		_singleton._pInstance.Setup_(moolahAmount);
	}

	public static void ManualShow(int moolahAmount)
	{
		Setup(moolahAmount);
		if (_singleton._pExists && Facades<ScreenFacade>.Instance != null)
		{
			Facades<ScreenFacade>.Instance.ManualShowScreen(_singleton._pInstance);
		}
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		string mode = Facades<ScreenFacade>.Instance.GetShowScreenFlowArg("mode");
		if (!string.IsNullOrEmpty(mode))
		{
			// Mode matching ignores case.
			switch (mode.ToUpper())
			{
			case "LOGIN":
				if (playerProgressionFacade.Instance != null)
				{
					Setup_(playerProgressionFacade.Instance._pMoolahRewardedForLogin);
				}

				break;
			}
		}
	}
	protected override void OnRegisterScreen()
	{
		base.OnRegisterScreen();
		_singleton.Set(this);
	}

	public void OnOkPressed()
	{
		// Leaves the way it came: a manual show exits manually, and a flow show follows the
		// Dismiss link.
		if(_pIsManualShow)
		{
			Facades<ScreenFacade>.Instance.ManualExitScreen(this);
		}
		else
		{
			Facades<FlowFacade>.Instance.FollowLink("Dismiss");
		}
	}

	void Setup_(int moolahAmount)
	{
		if (_rewardLabel != null)
		{
			string msg = LocalisationFacade.Instance.GetString("FreeMoolah.YouveBeenGivenXMoolah");
			// Replaces every [X] token in the localised text with the amount.
			_rewardLabel.text = msg.Replace("[X]", moolahAmount.ToString());
		}
	}
}
