// Stand-in for the ad networks behind AdFacade (AdMob, iAd and Chartboost interstitials): no ad is shown;
// interstitials are not supported and each call is logged.
using UnityEngine;

/// <summary>
/// Interstitial ads at named locations of the game.
/// </summary>
public class AdFacade : MonoBehaviour
{
	const string LOG_TAG = "[AdFacade] ";

	public static AdFacade Instance { get; private set; }

	public bool _pDoesSupportInterstitial { get { return false; } }

	void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void cacheInterstitial(string location, SupportedAdManagers[] adManagers)
	{
		Debug.Log(LOG_TAG + "No interstitial to cache for " + location + " (" + string.Join(",", adManagers) + ")");
	}

	public void showInterstitial(string location, SupportedAdManagers[] adManagers)
	{
		Debug.Log(LOG_TAG + "No interstitial shown at " + location + " (" + string.Join(",", adManagers) + ")");
	}

	public static void SetAdsDisabled(bool isDisabled)
	{
		Debug.Log(LOG_TAG + "Ads " + (isDisabled ? "disabled" : "enabled"));
	}
}
