/*
 * Shows a spinning indicator while a login is pending. It is opened and closed through the static
 * ManualShow and ManualHide, which do nothing until OnRegisterScreen has stored the instance. When
 * the exit finishes, it shows a login-failed pop-up, or a reward pop-up after a login that awarded
 * currency.
 */
using UnityEngine;

public class Screen_WaitingForLogin : ProjectScreenBase
{
	private const string LOG_TAG = "[Screen_WaitingForLogin] ";


	private static Screen_WaitingForLogin _instance;

	public UIWidget _spinner;
	public float _spinSpeed;


	public static void ManualShow()
	{
		if (_instance != null && Facades<ScreenFacade>.Instance != null)
			Facades<ScreenFacade>.Instance.ManualShowScreen(_instance);
	}


	public static void ManualHide()
	{
		if (_instance != null && Facades<ScreenFacade>.Instance != null)
			Facades<ScreenFacade>.Instance.ManualExitScreen(_instance);
	}
		
	
	protected override void Update()
	{
		base.Update();

		if (_spinner != null)
		{
			Vector3 euler = _spinner.transform.eulerAngles;
			euler.z += _spinSpeed * Time.deltaTime;
			// Keeps the z angle below 180 degrees: 170 plus a 20-degree step gives 190, stored as
			// -170.
			while (euler.z >= 180)
				euler.z -= 360;
			_spinner.transform.eulerAngles = euler;
		}
	}


	protected override void OnRegisterScreen()
	{
		base.OnRegisterScreen();

		_instance = this;
	}


	protected override void OnScreenExitComplete()
	{
		base.OnScreenExitComplete();
		
		// Display reward pop-up.
		if (DatabaseManager.Instance == null || !DatabaseManager.Instance._pIsLoggedIn)
		{
			Screen_NoInternetPopUp.ManualShow(Screen_NoInternetPopUp.EMode.LOGIN_FAILED);
		}
		else if (playerProgressionFacade.Instance != null)
		{
			int moolahAwarded = playerProgressionFacade.Instance._pMoolahRewardedForLogin;
			if (moolahAwarded > 0)
			{
				Screen_RewardReceivedPopUp.ManualShow(moolahAwarded);
			}
		}
	}
}
