/*
 * Shows a single-instance popup with a localised failure message chosen by mode. ManualShow,
 * reachable statically, sets the text for the given mode and shows the popup through ScreenFacade
 * if it is not already showing. The registered instance also subscribes to the database's failed
 * logged-in request event, which shows the popup in DATABASE_FAIL mode. OK either exits a manually
 * shown popup or follows the Dismiss flow link.
 */
using UnityEngine;
using System.Text;

public class Screen_NoInternetPopUp : ProjectScreenBase
{
	public enum EMode
	{
		LOGIN_FAILED = 0,
		DATABASE_FAIL,
		GENERIC_FAIL,
		NO_PURCHASES,
	}
	
	private const string LOG_TAG = "[Screen_NoInternetPopUp] ";
	
	private const string BODY_TEXT_LOGIN_FAILED = "NoInternet.LoginFailed";
	private const string BODY_TEXT_DATABASE_FAIL = "NoInternet.DatabaseFail";
	private const string BODY_TEXT_GENERIC_FAIL = "NoInternet.GenericFail";
	private const string BODY_TEXT_NO_PURCHASES = "NoInternet.NoPurchases";
	
	private static MirevexEngine.Singleton<Screen_NoInternetPopUp> _singleton;
	
	public UILabel _bodyLabel 							= null;
	
	private EMode _mode									= EMode.LOGIN_FAILED;
	
	// statics
	
	public static void ManualShow(EMode mode)
	{
		// Does nothing until an instance has registered. The text is reset even when the popup is
		// already showing, so a later call replaces the message in place.
		if (_singleton._pExists)
		{
			_singleton._pInstance.Setup(mode);
			
			if (!_singleton._pInstance._pIsShowing &&
				Facades<ScreenFacade>.Instance != null)
			{
				Facades<ScreenFacade>.Instance.ManualShowScreen(_singleton._pInstance);
			}
		}
	}
	
	// inherited
	
	protected override void OnRegisterScreen()
	{
		base.OnRegisterScreen();

		_singleton.Set(this);
		
		// The handler is static, so it does not depend on this instance once subscribed.
		DatabaseManager._pOnFailedLoggedInRequest += OnFailedLoggedInDatabaseRequest;
	}
	
	// public
	
	public void OnOkPressed()
	{
		// Manually shown popups are closed through ScreenFacade; popups reached through the flow
		// leave by its Dismiss link.
		if (_pIsManualShow)
		{
			Facades<ScreenFacade>.Instance.ManualExitScreen(this);
		}
		else
		{
			Facades<FlowFacade>.Instance.FollowLink("Dismiss");
		}
	}

	// private

	private void Setup(EMode mode)
	{
		_mode = mode;
		
		// A value outside these four cases leaves the previous text in place.
		switch (mode)
		{
		case EMode.LOGIN_FAILED:
			SetBodyText(BODY_TEXT_LOGIN_FAILED);
			break;
		case EMode.DATABASE_FAIL:
			SetBodyText(BODY_TEXT_DATABASE_FAIL);
			break;
		case EMode.GENERIC_FAIL:
			SetBodyText(BODY_TEXT_GENERIC_FAIL);
			break;
		case EMode.NO_PURCHASES:
			SetBodyText(BODY_TEXT_NO_PURCHASES);
			break;
		}
	}
	
	private void SetBodyText(string localisationKey)
	{
		if (_bodyLabel != null)
		{
			if (LocalisationFacade.Instance != null)
			{
				_bodyLabel.text = LocalisationFacade.Instance.GetString(localisationKey);
			}
			else
			{
				_bodyLabel.text = localisationKey;
			}
		}
	}
	
	// callback
	
	private static void OnFailedLoggedInDatabaseRequest()
	{
		ManualShow(EMode.DATABASE_FAIL);
	}
}
