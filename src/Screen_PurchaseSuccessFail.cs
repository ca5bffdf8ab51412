/*
 * Shows the result of a purchase from static flags that callers set before showing it. WAS_SUCCESS
 * picks both the localised title and the flow link followed on OK. _pIsRequestHideBackground hides
 * the background for one showing only.
 */
using UnityEngine;
using GameDefines;

public class Screen_PurchaseSuccessFail : ProjectScreenBase
{
	private const string LOCAL_PATH = "Shop.";
	private const string LOCAL_FAIL = "TitleFailed";
	private const string LOCAL_SUCCESS = "TitleSuccess";
	
	public static bool		WAS_SUCCESS = false;
	public UILabel			_bodyLabel		= null;
	public GameObject		_backgroundRoot	= null;
	
	public static bool		_pIsRequestHideBackground
		{ get; set; }
	
	// OVERRIDES

	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		
		// Read and reset at once, so a hide request applies to the next showing only.
		bool hideBackgroundRequested = _pIsRequestHideBackground;
		_pIsRequestHideBackground = false;
		if (_backgroundRoot != null)
		{
			_backgroundRoot.SetActive(!hideBackgroundRequested);
		}

		bool success = WAS_SUCCESS;		
		// The key is Shop.TitleSuccess or Shop.TitleFailed. WAS_SUCCESS is not reset here, so
		// OnOKPressed sees the same value.
		SetLocalText(_bodyLabel, LOCAL_PATH + (success ? LOCAL_SUCCESS : LOCAL_FAIL));
	}

	public void OnOKPressed()
	{
		PlaySoundGUINext();
		
		if (Facades<FlowFacade>.Instance != null)
		{
			Facades<FlowFacade>.Instance.FollowLink(WAS_SUCCESS ? "Success" : "Fail");
		}
	}
}
