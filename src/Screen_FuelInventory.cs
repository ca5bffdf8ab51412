/*
 * Shows the out-of-fuel popup, where the player can gain one fuel by spending a fixed amount of
 * premium currency, gain one by watching a rewarded video, or cancel. OnShowScreen caches the fuel
 * manager and progression facade, picks the title from the current fuel count and sets the button
 * states, and Update then rewrites the countdown label every frame. A successful purchase and a
 * completed video both go through addFuelAndNavigateBack, which adds the fuel, refreshes the
 * resource bar and goes back through the flow facade. _isWatchingVideo locks every button between
 * the video request and its callback.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
public class Screen_FuelInventory : ScreenBase
{
    private static Screen_FuelInventory _instance;
	
	public static Screen_FuelInventory Instance { get { return _instance; } }
	
	public UILabel _timeLeft;
    public UILabel _titleText;

    public UIButton _moolahButton;
    public UIButton _videoButton;
    public UIButton _cancelButton;
    public UILabel _moolahCostLabel;

    /// <summary>
    /// Cached in Awake from the inspector buttons; refreshButtons writes to all three without null
    /// checks.
    /// </summary>
    private ScreenButton _moolahButtonInt;
    private ScreenButton _videoButtonInt;
    private ScreenButton _cancelButtonInt;

    private fuelManager _fm;
    private playerProgressionFacade _ppf;

    /// <summary>
    /// True from the video request until OnVideoFinished runs; while it is set, refreshButtons
    /// disables every button so the player cannot buy or cancel during the ad.
    /// </summary>
    private bool _isWatchingVideo;

    private const int MILKMOOLAHCOST = 75;// This is were the moolah cost for obtaining a milk is set.
	
	protected void Awake()
	{
		base.Awake();

        // Setup component access caches
        if (_moolahButton != null)
		{
			_moolahButtonInt = _moolahButton.EnsureComponent<ScreenButton>();	
		}
        if (_videoButton != null)
        {
            _videoButtonInt = _videoButton.EnsureComponent<ScreenButton>();
        }
        if (_cancelButton != null)
        {
            _cancelButtonInt = _cancelButton.EnsureComponent<ScreenButton>();
        }
	}
	
    #region Fuel Manager Event Handlers
    public void OnFuelSlotsChanged()
    {
        refreshButtons();
    }
    #endregion

    #region UI Event Handlers
    public void OnNoPressed()
    {
        //re enable the buttons in the resource bar
        Screen_ResourceBar.Instance.enableButtons(this);

        if (Facades<FlowFacade>.Instance != null)
        {
            Facades<FlowFacade>.Instance.GoBack();
        }
    }

    public void OnBuyPressed()
    {
        //re enable the buttons in the resource bar
        Screen_ResourceBar.Instance.enableButtons(this);

        // Affordability is checked against the premium-currency balance: with a cost of 75, a
        // balance of 74 follows the NotEnoughMoolah link and nothing is deducted or saved.
        int playerCoins = _ppf._pPlayerPremiumCurrency;
		
		if(playerCoins < MILKMOOLAHCOST)
		{
			if (Facades<FlowFacade>.Instance != null)
        	{
            	Facades<FlowFacade>.Instance.FollowLink("NotEnoughMoolah");
        	}
			return;
        }
		
		if(Facades<TrackingFacade>.Instance != null)
        {
            Dictionary<string,string> parameter = new System.Collections.Generic.Dictionary<string, string>();
			parameter.Add("From", Facades<TrackingFacade>.Instance._pPreviousLocation+", Level "+GameDefines.GlobalDefines._pCurrentMissionIndex.ToString());

			Facades<TrackingFacade>.Instance.LogParameterMetric("Fuel Purchased",parameter);
		}


        // A negative award deducts the cost, and saving straight after stores the deduction before
        // the fuel is added.
        _ppf.awardCurrency(-MILKMOOLAHCOST, Currencies.POUND_NOTES);

        _ppf.SavePlayerData();
 
        // Increase fuel by 1 and navigate back
        addFuelAndNavigateBack();
    }

    public void OnVideoPressed()
    {
        if (!TapjoyManager.Instance._pIsDirectPlayVideoAvalible)
        {
            return;
        }

        if (Facades<TrackingFacade>.Instance != null)
        {
            Facades<TrackingFacade>.Instance.LogMetric("Video", "Out of Milk", false);
        }

        // Set before the refresh below so the buttons stay locked until the video callback clears
        // the flag.
        _isWatchingVideo = true;

        refreshButtons();

        TapjoyManager.Instance.showDirectPlayVideoAd(OnVideoFinished);
    }
    #endregion

    #region Screen Base
    protected override void OnRegisterScreen()
    {
        base.OnRegisterScreen();

        _instance = this;
    }
    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        // The singletons are cached here and not in Awake, so updateFuelTime logs a warning and
        // returns until the screen has been shown once.
        _fm = fuelManager.Instance;
        _ppf = playerProgressionFacade.Instance;

        // With zero fuel the out-of-fuel title is shown; with any fuel left the get-more title is
        // shown.
        if (_fm.getFuelCount() == 0)
        {
            _titleText.text = LocalisationFacade.Instance.GetString("FuelInventory.Title");
        }
        else
        {
            _titleText.text = LocalisationFacade.Instance.GetString("FuelInventory.GetMoreMilk");
        }

        // Reset on every show so buttons are not left locked from an earlier showing.
        _isWatchingVideo = false;
        refreshButtons();

        updateFuelTime();

        if (_moolahCostLabel != null)
        {
            _moolahCostLabel.text = MILKMOOLAHCOST.ToString();
        }
    }

    protected override void Update()
    {
        base.Update();
        updateFuelTime();
    }
    #endregion

    #region Private Methods
    private void OnVideoFinished(bool didVideoCompleteWithoutErrors)
    {
        // Cleared first so that after a failed video refreshButtons re-enables the buttons; after
        // a completed video the screen is left instead.
        _isWatchingVideo = false;

        if (didVideoCompleteWithoutErrors)
        {
            // Increase fuel by 1 and navigate back
            addFuelAndNavigateBack();
        }
        else
        {
            refreshButtons();
        }
    }

    private void refreshButtons()
    {
        bool shouldEnableButtons = !_isWatchingVideo;
        // Buy and video are enabled only while fuel is below the maximum; a missing fuel manager
        // counts as full.
        bool shouldShowTapjoyButton = (fuelManager.Instance != null) ? (fuelManager.Instance.getFuelCount() < fuelManager.Instance._pMaxFuel) : false;
        // The video button also needs the Tapjoy manager to report a direct-play video as
        // available.
        bool shouldEnableTapjoyButton = (TapjoyManager.Instance != null) && TapjoyManager.Instance._pIsDirectPlayVideoAvalible;

        _cancelButtonInt._pWantInputEnabledSelf = shouldEnableButtons;
        _moolahButtonInt._pWantInputEnabledSelf = shouldEnableButtons && shouldShowTapjoyButton;
        _videoButtonInt._pWantInputEnabledSelf = shouldEnableButtons && shouldShowTapjoyButton && shouldEnableTapjoyButton;
    }

    /// <summary>
    /// Updates the label showing the time left until the next fuel.
    /// </summary>
    private void updateFuelTime()
    {
        if (_fm == null)
        {
            Debug.LogWarning("FUEL MANAGER NOT FOUND");
            return;
        }
        // Shows the slot closest to refilling, with hours in x and minutes in y, each padded to
        // two digits; for example 1 hour 5 minutes is shown as 01:05.
        int index = _fm.findLeastTimeLeftSlot();
        Vector2 timeToFuel = _fm.getFuelTime(index);
        int hours = (int)timeToFuel.x;
        int minutes = (int)timeToFuel.y;
        _timeLeft.text = hours.ToString ("D2") + ":" + minutes.ToString ("D2");
    }

    /// <summary>
    /// Used to handle adding a new fuel and updating teh UI accordingly.
    /// </summary>
    private void addFuelAndNavigateBack()
    {
        // Increase fuel by 1 and navigate back
        _fm.addFuel();

        // The resource bar is refreshed before leaving so it shows the new fuel count.
        Screen_ResourceBar.Instance.Refresh();

        if (Facades<FlowFacade>.Instance != null)
        {
            Facades<FlowFacade>.Instance.GoBack();
        }
    }
    #endregion
}
