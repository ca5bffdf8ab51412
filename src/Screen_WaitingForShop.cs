/*
 * Runs the waiting screen for an in-app purchase through Unibiller. A caller picks a bundle index
 * with SelectMoolahBundle or sets PURCHASE_INDEX, the screen is shown, and two frames later
 * makePurchase starts the purchase. Unibiller's complete, failed and cancelled events, or the test
 * flags, credit currency when the item id names a Moolah bundle, notify the one-shot static
 * _onCallback and store a navigation link. Update follows that link only once no screen is
 * tweening.
 */
using UnityEngine;



public class Screen_WaitingForShop : ProjectScreenBase
{
    public const string ID_GRASS = "GRASS";
    public const string ID_POINTS = "SCORE";
    public const string ID_TIME = "TIME";
    public const string PREFIX_CURRENCY_ID = "MOOLAH";
    public const string PREFIX_EXTRA_ID = "EXTRA";

    /// <summary>
    /// Reports whether a bundle was chosen and whether it covers the whole shortfall.
    /// </summary>
    public delegate void DOnSelectMoolahBundleResult(bool isSelected, bool isEnough);

    /// <summary>
    /// One-shot: every result path invokes it and then clears it.
    /// </summary>
    public static System.Action<bool> _onCallback;
    /// <summary>
    /// Item id used by the test success path in place of a real purchase event.
    /// </summary>
    public static string TEST_PURCHASE = string.Empty;
    /// <summary>
    /// Used as an index into both Unibiller.AllPurchasableItems and SHOPMOOLAH; -1 means nothing
    /// selected, and makePurchase resets it after starting a purchase.
    /// </summary>
    public static int PURCHASE_INDEX = -1;

    /// <summary>
    /// Inspector toggles that trigger the test result paths on the next Update, each one clearing
    /// itself.
    /// </summary>
    public bool doFakeSuccess;
    public bool doFakeFailure;
    public bool doFakeCancel;

    public GameObject _backgroundRoot;


    public UIButton _testSuccess;
    public UIButton _testFailure;

    private static bool _isSuccess;
    /// <summary>
    /// Copied from _pIsRequestHideBackground on show and handed to the result screen, because the
    /// request property is cleared straight away.
    /// </summary>
    private static bool _isHideBackground;

    private playerProgressionFacade _ppf;
    /// <summary>
    /// Counts down from 2 after each show; makePurchase runs on the frame it reaches 0, and only if
    /// an index is set.
    /// </summary>
    private int _delayFrames;
    private string _exitNavigation = string.Empty;

    public static bool _pIsSuccess
    {
        get { return _isSuccess; }
        private set { _isSuccess = value; }
    }

    public static bool _pIsRequestHideBackground { get; set; }

    protected override void Update()
    {
        base.Update();

        if (_delayFrames > 0)
        {
            _delayFrames--;

            if (_delayFrames == 0 && PURCHASE_INDEX >= 0)
                makePurchase();
        }

        // The result handlers only store a link; navigating waits here until no screen is
        // tweening, and clearing the link stops a repeat.
        if (!Facades<ScreenFacade>.Instance._pIsAnyScreenTweening && !string.IsNullOrEmpty(_exitNavigation))
        {
            Navigate(_exitNavigation);
            _exitNavigation = string.Empty;
        }

        // Test triggers.
        if (doFakeSuccess)
        {
            doFakeSuccess = false;
            OnPurchaseSucceededPressed();
        }

        if (doFakeFailure)
        {
            doFakeFailure = false;
            OnPurchaseFailedPressed();
        }

        if (doFakeCancel)
        {
            doFakeCancel = false;
            onPurchaseCancelled(null);
        }
    }

    public void onPurchaseSuccess(PurchaseEvent purchaseEvent)
    {
        _isSuccess = true;
        string itemId = purchaseEvent.PurchasedItem.Id;

        // An id counts as a currency bundle only if it is longer than the prefix and starts with
        // it: MOOLAH3 does, MOOLAH alone does not.
        if (itemId.Length > PREFIX_CURRENCY_ID.Length &&
               itemId.Substring(0, PREFIX_CURRENCY_ID.Length) == PREFIX_CURRENCY_ID)
        {
            creditCurrency(itemId);

            // Log METRICS!
            if (Facades<TrackingFacade>.Instance != null)
            {
                System.Collections.Generic.Dictionary<string, string> purchaseParams = new System.Collections.Generic.Dictionary<string, string>();
                purchaseParams.Add("Package", itemId);

                Facades<TrackingFacade>.Instance.LogParameterMetric("Purchase Success: Moolah", purchaseParams);
            }
        }

        // Update playerprogression
        playerProgressionFacade.Instance.OnSuccessfulPurchase(itemId);

        if (_onCallback != null)
        {
            _onCallback(true);
            _onCallback = null;
        }

        // The result and the background request are handed to the success/fail screen before
        // navigation.
        Screen_PurchaseSuccessFail.WAS_SUCCESS = true;
        Screen_PurchaseSuccessFail._pIsRequestHideBackground = _isHideBackground;
        _exitNavigation = "Success";
    }

    public void onPurchaseFailed(PurchasableItem item)
    {
        _isSuccess = false;

        if (_onCallback != null)
        {
            _onCallback(false);
            _onCallback = null;
        }

        Screen_PurchaseSuccessFail.WAS_SUCCESS = false;
        Screen_PurchaseSuccessFail._pIsRequestHideBackground = _isHideBackground;
        _exitNavigation = "Failure";
    }

    /// <summary>
    /// Unlike failure, a cancel leaves the success/fail screen's fields untouched and exits through
    /// the Cancel link.
    /// </summary>
    public void onPurchaseCancelled(PurchasableItem item)
    {
        Debug.Log("Waiting for shop screen: Purchase cancelled.");

        _isSuccess = false;

        if (_onCallback != null)
        {
            _onCallback(false);
            _onCallback = null;
        }

        _exitNavigation = "Cancel";
    }

    /// <summary>
    /// Test counterpart of onPurchaseSuccess that uses TEST_PURCHASE as the item id and logs no
    /// metrics.
    /// </summary>
    public void OnPurchaseSucceededPressed()
    {
        _isSuccess = true;

        if (!string.IsNullOrEmpty(TEST_PURCHASE) && TEST_PURCHASE.Length > PREFIX_CURRENCY_ID.Length
               && TEST_PURCHASE.Substring(0, PREFIX_CURRENCY_ID.Length) == PREFIX_CURRENCY_ID)
        {
            creditCurrency(TEST_PURCHASE);
        }

        // Update playerprogression
        playerProgressionFacade.Instance.OnSuccessfulPurchase(TEST_PURCHASE);

        if (_onCallback != null)
        {
            _onCallback(true);
            _onCallback = null;
        }

        Screen_PurchaseSuccessFail.WAS_SUCCESS = true;
        Screen_PurchaseSuccessFail._pIsRequestHideBackground = _isHideBackground;
        _exitNavigation = "Success";
    }

    public void OnPurchaseFailedPressed()
    {
        _isSuccess = false;

        if (_onCallback != null)
        {
            _onCallback(false);
            _onCallback = null;
        }

        Screen_PurchaseSuccessFail.WAS_SUCCESS = false;
        Screen_PurchaseSuccessFail._pIsRequestHideBackground = _isHideBackground;
        _exitNavigation = "Failure";
    }

    protected override void OnRegisterScreen()
    {
        // Subscribes the three result handlers to Unibiller's static events.
        Unibiller.onPurchaseCompleteEvent += onPurchaseSuccess;
        Unibiller.onPurchaseFailed += onPurchaseFailed;
        Unibiller.onPurchaseCancelled += onPurchaseCancelled;
    }

    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        // Takes the one-shot background request and clears it, so a later show keeps the
        // background unless asked again.
        _isHideBackground = _pIsRequestHideBackground;
        _pIsRequestHideBackground = false;

        if (_backgroundRoot != null)
            _backgroundRoot.SetActive(!_isHideBackground);

        _exitNavigation = string.Empty;

        if (_testFailure != null)
            _testFailure.gameObject.SetActive(false);

        if (_testSuccess != null)
            _testSuccess.gameObject.SetActive(false);

        _delayFrames = 2;

        if (PURCHASE_INDEX < 0)
            Debug.LogWarning("[Screen_WaitingForShop] PURCHASE_INDEX not set");

        _ppf = playerProgressionFacade.Instance;

        _isSuccess = false;
    }

    private void makePurchase()
    {
        PurchasableItem[] items = Unibiller.AllPurchasableItems;
        // A missing catalogue, an index past its end or a null item ends in the failure path,
        // which still notifies _onCallback and navigates to Failure; PURCHASE_INDEX is cleared
        // only when a purchase starts.
        if (items != null && items.Length > PURCHASE_INDEX && items[PURCHASE_INDEX] != null)
        {
            Unibiller.initiatePurchase(items[PURCHASE_INDEX], string.Empty);
            PURCHASE_INDEX = -1;
        }
        else
        {
            OnPurchaseFailedPressed();
        }
    }

    /// <summary>
    /// Matches ids MOOLAH1 to MOOLAHn against SHOPMOOLAH's n entries, counting from one: MOOLAH2
    /// awards SHOPMOOLAH[1] and saves. It relies on _ppf, which OnShowScreen sets.
    /// </summary>
    private void creditCurrency(string purchaseId)
    {
        for (int i = 1; i <= GameDefines.GlobalDefines.SHOPMOOLAH.Length; i++)
        {
            if (purchaseId == PREFIX_CURRENCY_ID + i)
            {
                _ppf.awardCurrency(GameDefines.GlobalDefines.SHOPMOOLAH[i - 1], Currencies.POUND_NOTES);
                _ppf.SavePlayerData();
            }
        }
    }

    /// <summary>
    /// Picks the first SHOPMOOLAH entry, in array order, that covers wantMoolah minus currMoolah.
    /// With current 40 and wanted 100 the shortfall is 60; bundles 50, 120 and 300 give index 1 and
    /// (true, true). If no entry covers it, the last is picked with (true, false); an empty list
    /// gives (false, false).
    /// </summary>
    public static void SelectMoolahBundle(int currMoolah, int wantMoolah, DOnSelectMoolahBundleResult onResult)
    {
        // Having more than needed selects nothing, but an exact match falls through with a
        // shortfall of 0, which any non-negative first entry covers.
        if (currMoolah > wantMoolah)
        {
            if (onResult != null)
                onResult(false, true);
            return;
        }

        int moolahDiff = wantMoolah - currMoolah;
        int i = 0;
        int n = GameDefines.GlobalDefines.SHOPMOOLAH.Length;

        for (; i < n; i++)
        {
            if (GameDefines.GlobalDefines.SHOPMOOLAH[i] >= moolahDiff)
                break;
        }

        if (i < n)
        {
            PURCHASE_INDEX = i;

            if (onResult != null)
                onResult(true, true);
        }
        else
        {
            // Not enough moolah in any bundle
            if (n > 0)
            {
                PURCHASE_INDEX = n - 1;

                if (onResult != null)
                    onResult(true, false);
            }
            else
            {
                if (onResult != null)
                    onResult(false, false);
            }
        }
    }
}
