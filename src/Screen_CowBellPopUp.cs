/*
 * Shows a popup telling the player how many more Cow Bells they need and what it costs in Moolah
 * to proceed, then passes the choice to callbacks supplied by the caller. The static Show call
 * fills the panel through setupPanel, stores the cost and both callbacks, and opens the screen
 * manually through the screen facade. Each button closes the panel through HidePanel before
 * running one callback. Choosing Moolah with too small a balance runs the no callback and opens a
 * quick purchase instead.
 */
using UnityEngine;
using System;

public class Screen_CowBellPopUp : ScreenBase
{
    private const string REPLACEKEY = "[BELLS]";
    private const string NEEDCOWBELLS = "You need " + REPLACEKEY + " more Cow Bells\nUse your Moolah to proceed.";

    public UILabel _cost;
    public UILabel _panelMessage;
    public UIButton _yesBtn;
    public GameObject _buyButtonRef;
    public GameObject _cancelButtonRef;
    public UILabel _titleLabel;
    public UISprite _titleCowBell;
    public UISprite _titleMoolah;
    public GameObject _moolahPackRef;
    public UILabel _currencyCost;
    public UILabel _packLabelRef;
    public UILabel _moolahAmountLabel;
    public GameObject[] _moolahPacks;
    [HideInInspector]
    public int _moolahCost;

    public delegate void onNoCallBack();
    public delegate void onYesCallBack();

    /// <summary>
    /// Set when the screen registers. Show does nothing until then.
    /// </summary>
    static Screen_CowBellPopUp _instance;
    private onNoCallBack _onNoCallback;
    private onYesCallBack _onYesCallback;
    private string _origTitle;
    
    private int _purchaseIndex = 0;

    protected override void OnRegisterScreen()
    {
        base.OnRegisterScreen();
        _instance = this;
    }

    public void OnDontUseMoolahPressed()
    {
        HidePanel();
        _onNoCallback();
    }

    public void OnUseMoolahPressed()
    {
        playerProgressionFacade facade = playerProgressionFacade.Instance;
        if( facade == null )
        {
            Debug.LogWarning("Player progression facade not found");
            return;
        }
    
        // A balance equal to the cost is enough. For example, a balance of 40 against a cost of 50
        // takes this path, so the yes callback does not run.
        if (facade._pPlayerPremiumCurrency < _moolahCost)
        {
            HidePanel();
            _onNoCallback();
            // Runs after the no callback, asking for the full _moolahCost.
            MoolahBundles.CheckQuickPurchase(_moolahCost, false, false, "QuickPurchaseMoolah");
            return;
        }

        HidePanel();
        _onYesCallback();     
    }

    public static void Show(int cowbellsNeeded, int moolahNeeded, onNoCallBack nocb, onYesCallBack yescb)
    {
        // Without a registered instance or a screen facade, the popup is not shown and neither
        // callback ever runs.
        if (_instance == null) { return; }
        if (Facades<ScreenFacade>.Instance == null) { return; }
        
        _instance.setupPanel(cowbellsNeeded, moolahNeeded, nocb, yescb);
        Facades<ScreenFacade>.Instance.ManualShowScreen(_instance);
    }

    private void setupPanel(int cowbellsNeeded, int moolahNeeded, onNoCallBack nocb, onYesCallBack yescb)
    {
        // The buttons, message and title icon are turned back on every time, so nothing hidden in
        // an earlier showing stays hidden.
        _buyButtonRef.SetActive(true);
        _cancelButtonRef.SetActive(true);

        _panelMessage.enabled = true;
        _titleCowBell.enabled = true;

        _onNoCallback = nocb;
        _onYesCallback = yescb;

        _moolahCost = moolahNeeded;
        _cost.text = moolahNeeded + string.Empty;
        string cowbellsNeededStr = cowbellsNeeded.ToString();
        // With 3 bells needed, the built-in text reads "You need 3 more Cow Bells" followed by the
        // Moolah line.
        string message = NEEDCOWBELLS.Replace(REPLACEKEY, cowbellsNeededStr);

        if( LocalisationFacade.Instance != null)
        {
            // Whenever the facade exists, the localised body replaces the built-in text. A null or
            // empty result is shown as it is, with no substitution.
            message = LocalisationFacade.Instance.GetString("CowbellPopup.Body");

			if(!string.IsNullOrEmpty(message))
			{
				message = message.Replace(REPLACEKEY, cowbellsNeededStr);
			}
        }
        _panelMessage.text = message;
    }

    private void HidePanel()
    {
        // Only a manual show is closed here, which matches the ManualShowScreen call in Show.
        // Otherwise an error is logged and the screen is left open.
        if (_pIsManualShow)
        {
            if (Facades<ScreenFacade>.Instance != null)
            {
                Facades<ScreenFacade>.Instance.ManualExitScreen(this);
            }
        }
        else
        {
            Debug.LogError("[Screen_CowBellPopUp] Unexpected: popup shown via flow");
        }
    }
}
