/*
 * Drives the purchase popup for both premium-currency packs and in-level game-changer offers.
 * Setup is called directly or through ManualShow. It stores the purchase type and result callback
 * and publishes the type as the PURCHASE_TYPE flow variable. It also shows the matching item art
 * and fills the title, price and amount from the Unibiller item whose Id matches the type's lookup
 * id. In tutorial level 2, OnBuy completes the purchase for free; otherwise it hands the item
 * index to Screen_WaitingForShop, whose callback reports back through OnResult, which fires the
 * stored callback at most once. When the screen is shown in flow mode PreResult, earlier
 * mission-goal reports decide whether a grass or time game changer is offered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class Screen_GameChangerPopUp : ScreenBase
{
    #region Public Data Types
    /// <summary>
    /// MOOLAH1 to MOOLAH5 are mapped to amount-label indices 0 to 4 in SetMoolahAmount.
    /// INVALID_PURCHASE_TYPE equals PURCHASE_TYPE_COUNT, which GetPurchaseTypeFromPurchaseIndex
    /// returns on failure.
    /// </summary>
    public enum EPurchaseType
    {
        MOOLAH1 = 0,
        MOOLAH2,
        MOOLAH3,
        MOOLAH4,
        MOOLAH5,
        TIME,
        GRASS,
        SCORE,

        PURCHASE_TYPE_COUNT,
        INVALID_PURCHASE_TYPE = PURCHASE_TYPE_COUNT,
    }

    /// <summary>
    /// isBuyPressed is false only for No Thanks; isBuySuccess carries the store outcome when buy
    /// was pressed.
    /// </summary>
    public delegate void DOnResult(bool isBuyPressed, bool isBuySuccess);
    #endregion

    private static readonly Dictionary<EPurchaseType, string> _debugPurchasePriceLookup = new Dictionary<EPurchaseType, string>()
    {
        { EPurchaseType.MOOLAH1, "£0.69" },
        { EPurchaseType.MOOLAH2, "£1.49" },
        { EPurchaseType.MOOLAH3, "£2.49" },
        { EPurchaseType.MOOLAH4, "£5.49" },
        { EPurchaseType.MOOLAH5, "£9.99" },
        { EPurchaseType.TIME,    "£0.69" },
        { EPurchaseType.GRASS,   "£0.69" },
        { EPurchaseType.SCORE,   "£0.69" },
    };

    private static readonly Dictionary<EPurchaseType, string> _debugPurchaseDescriptionLookup = new Dictionary<EPurchaseType, string>()
    {
        { EPurchaseType.MOOLAH1, "100" },
        { EPurchaseType.MOOLAH2, "500" },
        { EPurchaseType.MOOLAH3, "1100" },
        { EPurchaseType.MOOLAH4, "2500" },
        { EPurchaseType.MOOLAH5, "7500" },
        { EPurchaseType.TIME,    string.Empty },
        { EPurchaseType.GRASS,   string.Empty },
        { EPurchaseType.SCORE,   string.Empty },
    };

    /// <summary>
    /// Maps each type to the Unibill item Id that Setup searches for. OnBuy matches items against
    /// _purchaseType.ToString() instead, so the two agree only while each id equals its enum name.
    /// </summary>
    private static readonly Dictionary<EPurchaseType, string> _purchaseIdLookup = new Dictionary<EPurchaseType, string>()
    {
        { EPurchaseType.MOOLAH1, "MOOLAH1" },
        { EPurchaseType.MOOLAH2, "MOOLAH2" },
        { EPurchaseType.MOOLAH3, "MOOLAH3" },
        { EPurchaseType.MOOLAH4, "MOOLAH4" },
        { EPurchaseType.MOOLAH5, "MOOLAH5" },
        { EPurchaseType.TIME,    "TIME"    },
        { EPurchaseType.GRASS,   "GRASS"   },
        { EPurchaseType.SCORE,   "SCORE"   },
    };

    /// <summary>
    /// Reverse of _purchaseIdLookup, turning a store item Id back into a purchase type.
    /// </summary>
    private static readonly Dictionary<string, EPurchaseType> _purchaseTypeLookup = new Dictionary<string, EPurchaseType>()
    {
        { "MOOLAH1", EPurchaseType.MOOLAH1 },
        { "MOOLAH2", EPurchaseType.MOOLAH2 },
        { "MOOLAH3", EPurchaseType.MOOLAH3 },
        { "MOOLAH4", EPurchaseType.MOOLAH4 },
        { "MOOLAH5", EPurchaseType.MOOLAH5 },
        { "TIME",    EPurchaseType.TIME    },
        { "GRASS",   EPurchaseType.GRASS   },
        { "SCORE",   EPurchaseType.SCORE   },
    };

    private static Screen_GameChangerPopUp _instance;

    #region Public Fields
    public GameObject _screenRef;

    public GameObject _gcTime;
    public GameObject _gcGrass;
    public GameObject _gcScore;

    public GameObject _moolah1;
    public GameObject _moolah2;
    public GameObject _moolah3;
    public GameObject _moolah4;
    public GameObject _moolah5;

    /// <summary>
    /// Indexed 0 to 4 by MOOLAH1 to MOOLAH5 in SetMoolahAmount; a short array or a null slot is
    /// skipped.
    /// </summary>
    public UILabel[] _moolahAmountLabels;

    public UIButton _noThanksBtnRef;
    public UIButton _buyBtnRef;
    public UILabel _titleLabel;
    public UILabel _costLabel;
    public UILabel _buyLabel;
    public UILabel _freeLabel;
    public UISprite _tutorialBuyPointer;
    #endregion

    /// <summary>
    /// Set by Setup and cleared after its first call in OnResult, so later results for the same
    /// Setup are dropped.
    /// </summary>
    private DOnResult _onResult;
    private EPurchaseType _purchaseType;
    /// <summary>
    /// Filled by the mission-goal report handlers below and read by SetupForPreResultOffer.
    /// </summary>
    private float _mowGoalProgress;
    private bool _isMowGoalAchieved;
    private int _subGoalAchievedCount;

    #region Accessors
    public static Screen_GameChangerPopUp Instance {get {return _instance;}}
    #endregion

    #region Public Interface
    /// <summary>
    /// To be called from Flow to show the pointer above the buy button
    /// </summary>
    public void showTutorialBuyPointer()
    {
        _tutorialBuyPointer.enabled = true;
    }

    /// <summary>
    /// To be called from Flow to hide the pointer above the buy button
    /// </summary>
    public void hideTutorialBuyPointer()
    {
        _tutorialBuyPointer.enabled = false;
    }

    /// <summary>
    /// To be called from Flow to show the free tag on the buy button
    /// </summary>
    public void setFreeLabel()
    {
        _costLabel.enabled = false;
        _buyLabel.enabled = false;
        _freeLabel.enabled = true;
    }

    /// <summary>
    /// To be called from Flow to hide the free tag on the buy button
    /// </summary>
    public void clearFreeLabel()
    {                
        _costLabel.enabled = true;
        _buyLabel.enabled = true;
        _freeLabel.enabled = false;
    }

    /// <summary>
    /// To be called from Flow to disable the no thanks button
    /// </summary>
    public void disableNoThanks()
    {
        _noThanksBtnRef.isEnabled = false;
    }

    /// <summary>
    /// To be called from Flow to enable the no thanks button
    /// </summary>
    public void enableNoThanks()
    {
        _noThanksBtnRef.isEnabled = true;
    }

    /// <summary>
    /// To be called from Flow to disable the buy button
    /// </summary>
    public void disableBuyButton()
    {
        _buyBtnRef.isEnabled = false;
    }

    /// <summary>
    /// To be called from Flow to enable the buy button
    /// </summary>
    public void enableBuyButton()
    {
        _buyBtnRef.isEnabled = true;
    }
    #endregion

    #region UI Event Handlers
    /// <summary>
    /// from 'OnClick' in inspector
    /// </summary>
    public void OnNoThanks()
    {
        if(_pIsManualShow)
        {
            ManualHide();
        }
        OnResult(false, false);
    }

    /// <summary>
    /// from 'OnClick' in inspector
    /// </summary>
    public void OnBuy()
    {
        // Tutorial level 2 skips the store: the purchase is credited through the progression
        // facade and reported as a success, with no tracking and no internet check.
        if(playerProgressionFacade.Instance._pTutorialLevel == 2)
        {
            if(_pIsManualShow)
            {
                ManualHide();
            }

            playerProgressionFacade.Instance.OnSuccessfulPurchase(_purchaseType.ToString());
            OnBuyResult(true);
            return;
        }

        if(Facades<TrackingFacade>.Instance!=null)
        {
            Facades<TrackingFacade>.Instance.LogMetric("Purchase "+_purchaseType.ToString(),"Game Changer");
        }

        // if no internet, can't buy anything, so show the help message about internet connection required
        if (!UnibillInitialiser._pCanPurchase)
        {
            // The popup stays open and no result is reported, so the stored callback stays
            // pending.
            Screen_NoInternetPopUp.ManualShow(Screen_NoInternetPopUp.EMode.NO_PURCHASES);
        }
        else
        {
            if(_pIsManualShow)
            {
                ManualHide();
            }

            // Set before navigating so the shop screen can report back; OnBuyResult forwards the
            // result to OnResult with isBuyPressed true.
            Screen_WaitingForShop._onCallback = OnBuyResult;

            int purchaseIndex = -1;
            PurchasableItem[] purchasableItems = Unibiller.AllPurchasableItems;
            // At this point the popup is already hidden, so an empty store list leaves it closed
            // with no result reported.
            if(purchasableItems == null)
                return;
            // Finds the first store item whose Id equals the enum name.
            for(int i = 0; i < purchasableItems.Length; i++)
            {
                if(purchasableItems[i].Id == _purchaseType.ToString())
                {
                    purchaseIndex = i;
                    break;
                }
            }

            // Navigates only when a match was found; an unmatched type leaves the popup hidden
            // with no result.
            if (purchaseIndex >= 0 && purchasableItems.Length > purchaseIndex && purchasableItems[purchaseIndex] != null)
            {
                // Both static fields are handed to Screen_WaitingForShop: the item Id and its
                // index in the store list.
                Screen_WaitingForShop.TEST_PURCHASE = purchasableItems[purchaseIndex].Id;
                Navigate("OnBuy");
                Screen_WaitingForShop.PURCHASE_INDEX = purchaseIndex;
            }
        }
    }
    #endregion

    #region Configuration
    private void OnBuyResult(bool isSuccess)
    {
        OnResult(true, isSuccess);
    }
    
    private void OnResult(bool isBuyPressed, bool isBuySuccess)
    {
        if(_onResult != null)
        {
            // Clearing after the call makes the result one-shot per Setup.
            _onResult(isBuyPressed, isBuySuccess);
            _onResult = null;
        }
    }
    #endregion

    #region Utility
    public void Setup(EPurchaseType purchaseType, DOnResult onResult)
    {
        _purchaseType = purchaseType;

        // Lets the flow branch on which item is being offered.
        FlowFacade.SetFlowVariable("PURCHASE_TYPE", new JsonData(purchaseType.ToString()));

        _onResult = onResult;

        // Exactly one of the eight item objects becomes active; an invalid type activates none.
        _moolah1.SetActive(purchaseType == EPurchaseType.MOOLAH1);
        _moolah2.SetActive(purchaseType == EPurchaseType.MOOLAH2);
        _moolah3.SetActive(purchaseType == EPurchaseType.MOOLAH3);
        _moolah4.SetActive(purchaseType == EPurchaseType.MOOLAH4);
        _moolah5.SetActive(purchaseType == EPurchaseType.MOOLAH5);

        _gcTime.SetActive(purchaseType == EPurchaseType.TIME);
        _gcGrass.SetActive(purchaseType == EPurchaseType.GRASS);
        _gcScore.SetActive(purchaseType == EPurchaseType.SCORE);

        // Pack types get the shop title and game changers the game-changer title; any other value
        // leaves the title unchanged.
        switch(_purchaseType)
        {
            case EPurchaseType.MOOLAH1:
            case EPurchaseType.MOOLAH2:
            case EPurchaseType.MOOLAH3:
            case EPurchaseType.MOOLAH4:
            case EPurchaseType.MOOLAH5:
            {
                SetTitleText("Shop.Title");
            }
            break;

            case EPurchaseType.TIME:
            case EPurchaseType.GRASS:
            case EPurchaseType.SCORE:
            {
                SetTitleText("GameChanger.MainTitle");
            }
            break;
        }

        string itemDescription = string.Empty;
        if(_purchaseIdLookup != null && _purchaseIdLookup.ContainsKey(_purchaseType))
        {
            string purchaseId = _purchaseIdLookup[_purchaseType];
            PurchasableItem[] purchasableItems = Unibiller.AllPurchasableItems;
            if(purchasableItems != null)
            {
                // Takes the first store item whose Id matches; its localized price and its
                // description, which is used as the pack amount, fill the labels.
                PurchasableItem purchasableItem = System.Array.Find(purchasableItems, (PurchasableItem i) => { return i.Id == purchaseId; });
                if(purchasableItem != null)
                {
                    SetPriceText(purchasableItem.localizedPriceString);
                    SetMoolahAmount(_purchaseType, purchasableItem.description);
                }
                else
                {
                    Debug.LogError("[Screen_GameChangerPopUp] Failed to find purchasable item '" + purchaseId + "' in Unibill item list");
                    // On any lookup failure the error is logged and both the price and the amount
                    // are blanked, so no stale values from an earlier Setup remain.
                    SetPriceText(string.Empty);
                    SetMoolahAmount(_purchaseType, string.Empty);
                }
            }
            else
            {
                Debug.LogError("[Screen_GameChangerPopUp] No Unibill item list");
                SetPriceText(string.Empty);
                SetMoolahAmount(_purchaseType, string.Empty);
            }
        }
        else
        {
            Debug.LogError("[Screen_GameChangerPopUp] Failed to find purchasable item '" + _purchaseType + "' in lookup table");
            SetPriceText(string.Empty);
            SetMoolahAmount(_purchaseType, string.Empty);
        }
    }

    /// <summary>
    /// Converts a store item index back into a type; for example, an index whose item Id is TIME
    /// returns EPurchaseType.TIME. An out-of-range index, a null item or an unknown id is logged
    /// and returns PURCHASE_TYPE_COUNT.
    /// </summary>
    public static EPurchaseType GetPurchaseTypeFromPurchaseIndex(int index)
    {
        PurchasableItem[] purchasableItems = Unibiller.AllPurchasableItems;
        if(purchasableItems != null && 0 <= index && index < purchasableItems.Length)
        {
            if(purchasableItems[index] != null)
            {
                string purchaseId = purchasableItems[index].Id;
                if(_purchaseTypeLookup != null && _purchaseTypeLookup.ContainsKey(purchaseId))
                {
                    return _purchaseTypeLookup[purchaseId];
                }
                else
                {
                    Debug.Log("[Screen_GameChangerPopUp] Failed to find purchase id '" + purchaseId + "' in look-up table");
                    return EPurchaseType.PURCHASE_TYPE_COUNT;
                }
            }
            else
            {
                Debug.Log("[Screen_GameChangerPopUp] Null purchasable item at index '" + index + "' in Unibill item list");
                return EPurchaseType.PURCHASE_TYPE_COUNT;
            }
        }
        else
        {
            Debug.Log("[Screen_GameChangerPopUp] Invalid index '" + index + "' in Unibill item list");
            return EPurchaseType.PURCHASE_TYPE_COUNT;
        }
    }

    // Mission Goal Report Listening
    public void OnBeginMissionGoalReports()
    {
        // Resets the collected state before a new round of goal reports.
        _mowGoalProgress = 0.0f;
        _isMowGoalAchieved = false;
        _subGoalAchievedCount = 0;
    }

    public void OnMissionGoalReport(MissionGoal goal)
    {
        if(goal == null)
            return;

        // The required goal's progress and achievement overwrite any earlier report for it, while
        // optional goals only add to the achieved count.
        if(goal._pIsRequiredForWin)
        {
            _mowGoalProgress = goal._pCurrentProgress;
            _isMowGoalAchieved = goal._pIsAchieved;
        }
        else
        {
            if(goal._pIsAchieved)
            {
                _subGoalAchievedCount++;
            }
        }
    }

    private bool SetupForPreResultOffer()
    {
        // Show in all conditions bar the following:
        // - In tutorial
        // - Mower is already dead
        // - No internet available to purchase with
        bool isInTutorial = (playerProgressionFacade.Instance._pTutorialLevel >= 0 && playerProgressionFacade.Instance._pTutorialLevel <= 3);
        bool isMowerAlive = (Facades<MowerFacade>.Instance != null && Facades<MowerFacade>.Instance._pMowerHealth > 0.0f);
        bool canPurchase = UnibillInitialiser._pCanPurchase;
        if(isInTutorial || !isMowerAlive || !canPurchase)
            return false;

        GameDefines.EGameChangerType? gameChangerType = null;
        // Grass is offered when the mow goal is unmet, grass is not yet active and progress is
        // within a quarter of completion: progress 0.8 gives 1.05 and qualifies, while 0.7 gives
        // 0.95 and falls through. Otherwise time is offered if the mow goal is unmet or fewer than
        // three sub-goals were achieved, unless time is already active.
        if(!_isMowGoalAchieved && !GameChangers._pGameChangerGrass && (_mowGoalProgress + 0.25f) >= 1.0f)
        {
            gameChangerType = GameDefines.EGameChangerType.GRASS;
        }
        else if(!_isMowGoalAchieved || _subGoalAchievedCount < 3)
        {
            if(!GameChangers._pGameChangerTime)
            {
                gameChangerType = GameDefines.EGameChangerType.TIME;
            }
        }

        if(gameChangerType.HasValue)
        {
            // The callback follows DeclineOffer only when no purchase was attempted.
            GameChangers.ApplyGameChanger(
                gameChangerType.Value, 
                GameChangers.EPopupAction.SETUP_ONLY | GameChangers.EPopupAction.HIDE_BACKGROUND, 
                delegate(bool wasAttempted, bool wasSuccessful)
                {
                    if(!wasAttempted)
                    {
                        Facades<FlowFacade>.Instance.FollowLink("DeclineOffer");
                    }
                });
            return true;
        }

        return false;
    }

    public void ManualShow(EPurchaseType purchaseType, DOnResult onResult)
    {
        // Setup runs first so the screen is configured before the screen facade shows it.
        Setup(purchaseType, onResult);
        Facades<ScreenFacade>.Instance.ManualShowScreen(this);
    }

    private void ManualHide()
    {
        Facades<ScreenFacade>.Instance.ManualExitScreen(this);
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

        // Resets every Flow-controlled tweak from an earlier showing: cost and buy labels back,
        // free tag hidden, both buttons enabled and the pointer hidden.
        clearFreeLabel();
        enableNoThanks();
        enableBuyButton();
        clearFreeLabel();
        hideTutorialBuyPointer();

        // Are we showing this popup because of the pre-result offer event or because of IAP taps?
        string flowMode = Facades<ScreenFacade>.Instance.GetShowScreenFlowArg("mode");
        // Only PreResult mode builds an offer from the mission reports, and the flow follows
        // NoPreResultOffer when none qualifies; any other mode uses the state from an earlier
        // Setup.
        if(flowMode == "PreResult")
        {
            if(!SetupForPreResultOffer())
            {
                Facades<FlowFacade>.Instance.FollowLink("NoPreResultOffer");
            }
        }
    }

    private void SetTitleText(string titleText)
    {
        if(_titleLabel != null)
        {
            _titleLabel.text = LocalisationFacade.Instance.GetString(titleText);
        }
    }

    private void SetPriceText(string priceText)
    {
        if(_costLabel != null)
        {
            _costLabel.text = priceText;
        }
    }

    private void SetMoolahAmount(EPurchaseType purchaseType, string itemDescription)
    {
        // Stays -1 for non-pack types, which fails the range check below so no label changes.
        int moneyAmountLabelIndex = -1;
        switch(purchaseType)
        {
            case EPurchaseType.MOOLAH1: moneyAmountLabelIndex = 0; break;
            case EPurchaseType.MOOLAH2: moneyAmountLabelIndex = 1; break;
            case EPurchaseType.MOOLAH3: moneyAmountLabelIndex = 2; break;
            case EPurchaseType.MOOLAH4: moneyAmountLabelIndex = 3; break;
            case EPurchaseType.MOOLAH5: moneyAmountLabelIndex = 4; break;
        }

        if(_moolahAmountLabels != null && 0 <= moneyAmountLabelIndex && moneyAmountLabelIndex < _moolahAmountLabels.Length && _moolahAmountLabels[moneyAmountLabelIndex] != null)
        {
            _moolahAmountLabels[moneyAmountLabelIndex].text = itemDescription;
        }
    }
    #endregion
}
