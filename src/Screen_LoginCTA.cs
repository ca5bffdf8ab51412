/*
 * Shows a login prompt popup and reports back through a single callback. The static DisplayPopup
 * does nothing until OnRegisterScreen has stored the instance, and it refuses while the popup is
 * already showing. Both buttons dismiss the popup and then finish through OnComplete. The login
 * button waits for the login's second callback before finishing.
 */
using UnityEngine;

public class Screen_LoginCTA : ProjectScreenBase
{
	
	private const string LOG_TAG = "[Screen_LoginCTA] ";

	private static Screen_LoginCTA _instance = null;

	public static void DisplayPopup(System.Action onComplete)
	{
		if (_instance == null)
		{
			return;
		}

		_instance.DisplayPopup_(onComplete);
	}

	#region Internal

	private System.Action _onComplete;

	#endregion

	#region Screen navigation callbacks

	protected override void OnRegisterScreen()
	{
		base.OnRegisterScreen();

		_instance = this;
	}

	#endregion

	#region UI callbacks

	public void OnLoginPressed()
	{
		if (DatabaseManager.Instance == null)
		{
			Debug.LogWarning("[Screen_LoginCTA] Cannot log in because no database manager!", gameObject);
			return;
		}
		
		PlaySoundGUINext();

		DismissPopup();

		// Show webview
		Screen_WaitingForLogin.ManualShow();
		
		DatabaseManager.Instance.FacebookLogin
		(
			() =>
			{	// Logged in successfully
				if (Facades<FacebookFacade>.Instance._pIsLoggedIn)
				{
				}
			},
			() =>
			{	// Got a definitive result from the server
				// Hide webview
				Screen_WaitingForLogin.ManualHide();

				OnComplete();
			}
		);
	}

	public void OnContinuePressed()
	{
		PlaySoundGUINext();

		DismissPopup();

		OnComplete();
	}

	#endregion

	#region Public methods

	private void DisplayPopup_(System.Action onComplete)
	{
		if (_pIsShowing)
		{
			Debug.LogError("[Screen_LoginCTA] Already showing screen");
			return;
		}

		_onComplete = onComplete;

		if (Facades<ScreenFacade>.Instance != null)
		{
			Facades<ScreenFacade>.Instance.ManualShowScreen(this);
		}
	}

	private void DismissPopup()
	{
		// Exits only when the screen was shown manually, as DisplayPopup_ does.
		if (_pIsManualShow)
		{
			if (Facades<ScreenFacade>.Instance != null)
			{
				Facades<ScreenFacade>.Instance.ManualExitScreen(this);
			}
		}
	}

	/// <summary>
	/// The callback is cleared after it runs, so a repeated completion calls nothing.
	/// </summary>
	private void OnComplete()
	{
		if (_onComplete != null)
		{
			_onComplete();
			_onComplete = null;
		}
	}

	#endregion
}
