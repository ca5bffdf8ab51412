/*
 * Tracks three per-mission boosts (grass, score and time). Each is activated either directly or
 * after a purchase popup, and active ones are mirrored into consumable save slots.
 * ApplyGameChanger is the entry point: it refuses a type that is already active, can log tracking,
 * and then either applies at once or hands an apply callback to Screen_GameChangerPopUp.
 * SetGameChanger raises the flag, saves when allowed, and fires GameplayEvents only on the change
 * from false to true. The static constructor hooks mission events: saving is paused when a session
 * ends, restored when it is extended, and everything is cleared when the mission is finalized.
 */
using UnityEngine;

using System.Collections.Generic;
using LitJson;

using GameDefines;

public static class GameChangers
{
    #region Instance Variables

    private const string LOG_TAG = "[GameChangers] ";

    /// <summary>
    /// Maps each changer to the consumable slot that SetGameChangerSave writes; a type missing here
    /// makes that indexer throw.
    /// </summary>
    private static Dictionary<GameDefines.EGameChangerType, consumableInventory.Consumable> _consumableLookup = new Dictionary<GameDefines.EGameChangerType, consumableInventory.Consumable>()
        {
            {GameDefines.EGameChangerType.GRASS, consumableInventory.Consumable.GRASS},
            {GameDefines.EGameChangerType.SCORE, consumableInventory.Consumable.POINTS},
            {GameDefines.EGameChangerType.TIME,  consumableInventory.Consumable.TIME},
        };

    /// <summary>
    /// Maps each changer to its popup purchase type. ApplyGameChanger checks ContainsKey before
    /// using it and reports a missing entry through onNoApply.
    /// </summary>
    private static Dictionary<EGameChangerType, Screen_GameChangerPopUp.EPurchaseType> _popupLookup = new Dictionary<EGameChangerType, Screen_GameChangerPopUp.EPurchaseType>()
        {
            {EGameChangerType.GRASS, Screen_GameChangerPopUp.EPurchaseType.GRASS},
            {EGameChangerType.SCORE, Screen_GameChangerPopUp.EPurchaseType.SCORE},
            {EGameChangerType.TIME,  Screen_GameChangerPopUp.EPurchaseType.TIME},
        };

    private static Dictionary<EGameChangerType, bool> _cachedState = new Dictionary<EGameChangerType, bool>();
    /// <summary>
    /// Only these three keys exist, so any other type makes the indexers in the properties,
    /// ApplyGameChanger and SetGameChanger throw KeyNotFoundException.
    /// </summary>
    private static Dictionary<GameDefines.EGameChangerType, bool> _gameChangerState = new Dictionary<GameDefines.EGameChangerType, bool>()
        {
            {EGameChangerType.GRASS, false},
            {EGameChangerType.SCORE, false},
            {EGameChangerType.TIME,  false},
        };

    /// <summary>
    /// Turned off when a mission session ends, and back on when it is extended or the mission is
    /// finalized.
    /// </summary>
    private static bool _doGameChangerSaves = true;

    private static object _gameChangerUsedContext = null;

    #endregion

    #region Static Constructor

    /// <summary>
    /// Runs once, before the first use of any static member, so the handlers are attached only
    /// after something touches GameChangers.
    /// </summary>
    static GameChangers()
    {
        GameplayEvents._pMissionSessionEnded._pCallbacks    += new System.Action<MissionSession>(OnMissionSessionEnded);
        GameplayEvents._pMissionSessionExtended._pCallbacks += new System.Action<MissionSession>(OnMissionSessionExtended);
        MissionManager._pOnMissionFinalized                 += new System.Action(OnMissionFinalized);
    }

    #endregion

    #region Public Properties

    private static bool _pDoGameChangerSaves
    {
        get
        {
            // Saving also needs a player progression facade whose tutorial level is above 2. At
            // tutorial level 2, an applied changer is set in memory but no slot is written.
            return _doGameChangerSaves &&
                playerProgressionFacade.Instance != null &&
                playerProgressionFacade.Instance._pTutorialLevel > 2;
        }
    }

    public static object _pGameChangerUsedContext
    {
        get
        {
            if (_gameChangerUsedContext == null)
            {
                // Created on the first read and reused afterwards, so every caller receives the
                // same context object.
                _gameChangerUsedContext = new BooleanStateRequests.Context("GameChangerUsed");
            }
            return _gameChangerUsedContext;
        }
    }

    public static bool _pGameChangerGrass
    {
        get
        {
            return _gameChangerState[EGameChangerType.GRASS];
        }
        private set
        {
            _gameChangerState[EGameChangerType.GRASS] = value;
        }
    }
    public static bool _pGameChangerScore
    {
        get
        {
            return _gameChangerState[EGameChangerType.SCORE];
        }
        private set
        {
            _gameChangerState[EGameChangerType.SCORE] = value;
        }
    }
    public static bool _pGameChangerTime
    {
        get
        {
            return _gameChangerState[EGameChangerType.TIME];
        }
        private set
        {
            _gameChangerState[EGameChangerType.TIME] = value;
        }
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Sets the flags directly, without writing save slots or firing activation events.
    /// </summary>
    public static void LoadGameChangerStates(bool grassState, bool scoreState, bool timeState)
    {
        _pGameChangerGrass = grassState;
        _pGameChangerScore = scoreState;
        _pGameChangerTime = timeState;
    }

	public static void ApplyGameChanger(GameDefines.EGameChangerType gameChangerType, EPopupAction popupActions, DOnApplyResult onResult, string screenNameForTracking = null)
    {
        // Reports that nothing was applied: wasAttempted passes through and wasSuccessful is
        // always false. A non-null message is also logged as an error.
        System.Action<bool, string> onNoApply = delegate(bool wasAttempted, string errorMessage)
        {
            if (errorMessage != null)
            {
                Debug.LogError(LOG_TAG + errorMessage);
            }
            if (onResult != null)
            {
                onResult(wasAttempted, false);
            }
        };

        // A changer that is already active returns (false, false) without tracking or a popup.
        if (_gameChangerState[gameChangerType])
        {
            onNoApply(false, null);
            return;
        }
        
        if (screenNameForTracking != null)
        {
            DoTrackingLog(gameChangerType.ToString(), screenNameForTracking);
        }

        System.Action onApply = delegate()
        {
            // Whether a slot is written is decided at apply time, so a purchase that completes
            // after the session ended is kept in memory only.
            SetGameChanger(gameChangerType, _pDoGameChangerSaves, true);
    
            if (onResult != null)
            {
                onResult(true, true);
            }
        };
        

        // If both bits are set, ManualShow wins and Setup is not called. If neither is set, the
        // changer is applied at once.
        bool shouldPopup = ((popupActions & EPopupAction.SETUP_SHOW) != 0);
        bool shouldSetup = ((popupActions & EPopupAction.SETUP_ONLY) != 0);

        if (shouldPopup || shouldSetup)
        {
            if ( !_popupLookup.ContainsKey(gameChangerType) )
            {
                onNoApply(false, "No matching popup type for game changer type: " + gameChangerType.ToString());
                return;
            }

            bool isHidePopupBackgrounds = ((popupActions & EPopupAction.HIDE_BACKGROUND) != 0);

            // Set before the popup appears, and reset below only when the user closed it without
            // pressing BUY.
            Screen_WaitingForShop._pIsRequestHideBackground = isHidePopupBackgrounds;

            Screen_GameChangerPopUp.EPurchaseType popupType = _popupLookup[gameChangerType];

            Screen_GameChangerPopUp.DOnResult changerPopupOnResult = delegate(bool isBuyPressed, bool isBuySuccess) 
                {    
                    if (isBuySuccess)
                    {
                        onApply();
                    }
                    else
                    {
                        // NOTE: isBuyPressed is true whenever the user clicked BUY.
                        // We should only bring back the background if this game changer is part of a popup tip and the user did NOT click BUY

                        if (!isBuyPressed && isHidePopupBackgrounds)
                        {
                            Screen_WaitingForShop._pIsRequestHideBackground = false;
                        }
                    
                        // wasAttempted mirrors isBuyPressed, so a purchase that was pressed but
                        // failed reports (true, false).
                        onNoApply(isBuyPressed, null);
                    }
                };

            if (shouldPopup)
            {

                Screen_GameChangerPopUp.Instance.ManualShow(popupType, changerPopupOnResult);

            }
            else if (shouldSetup)
            {
                Screen_GameChangerPopUp.Instance.Setup(popupType, changerPopupOnResult);
            }

        }
        else
        {
            onApply();
        }
    }

    private static void DoTrackingLog(string gameChangerName, string screenName)
    {
        if (Facades<TrackingFacade>.Instance == null)
        {
            return;
        }

        Dictionary<string, string> customEventValue = new Dictionary<string, string>();
        // The tracked parameter's key is built from the screen name, and its value is the current
        // mission index.
        customEventValue.Add("Screen: " + screenName, GlobalDefines._pCurrentMissionIndex.ToString());
        Facades<TrackingFacade>.Instance.LogParameterMetric("Game Changer: " + gameChangerName, customEventValue);
    }


    private static void ClearGameChangers()
    {
        _pGameChangerGrass = false;
        _pGameChangerScore = false;
        _pGameChangerTime = false;

        ClearGameChangerSaves();
    }

    private static void SetGameChanger(GameDefines.EGameChangerType gameChangerType, bool doSave, bool doEvent)
    {
        // Capturing the old flag lets a repeated activation save again without firing a second
        // event.
        bool wasApplied = _gameChangerState[gameChangerType];
        _gameChangerState[gameChangerType] = true;
        
        if (doSave)
        {
            SetGameChangerSave(gameChangerType);
        }
        
        if (doEvent && !wasApplied)
        {
            GameplayEvents._pGameChangerActivated.OnEvent(gameChangerType);
        }
    }

    private static void ClearGameChangerSaves()
    {
        if (playerProgressionFacade.Instance != null)
        {
            playerProgressionFacade.Instance._ci.clearSlots();
        }
    }

    private static void SetGameChangerSave(GameDefines.EGameChangerType gameChangerType)
    {
        if (playerProgressionFacade.Instance == null)
        {
            return;
        }

        consumableInventory.Consumable save = _consumableLookup[gameChangerType];
        playerProgressionFacade.Instance._ci.setSlot(save);
    }

    /// <summary>
    /// Rewrites slots from the in-memory flags; used when a session is extended after its slots
    /// were cleared.
    /// </summary>
    private static void SetGameChangerSaves()
    {
        if (_pGameChangerGrass)
        {
            SetGameChangerSave(GameDefines.EGameChangerType.GRASS);
        }
        if (_pGameChangerScore)
        {
            SetGameChangerSave(GameDefines.EGameChangerType.SCORE);
        }
        if (_pGameChangerTime)
        {
            SetGameChangerSave(GameDefines.EGameChangerType.TIME);
        }
    }
    #endregion

    #region Event Handlers
    private static void OnMissionSessionEnded(MissionSession session)
    {
        ClearGameChangerSaves();
        // The flags stay set here and only the saved slots are removed, so an extension can
        // restore them from memory.
        _doGameChangerSaves = false;
    }
    private static void OnMissionSessionExtended(MissionSession session)
    {
        SetGameChangerSaves();
        _doGameChangerSaves = true;
    }
    private static void OnMissionFinalized()
    {
        // Clears both the flags and the slots, then turns saving back on for the next mission.
        ClearGameChangers();
        _doGameChangerSaves = true;
    }
    #endregion

    /// <summary>
    /// wasAttempted is true once a purchase was pressed or the changer was applied; wasSuccessful
    /// is true only when it was applied.
    /// </summary>
    public delegate void DOnApplyResult(bool wasAttempted, bool wasSuccessful);

    /// <summary>
    /// The bits combine: SETUP_SHOW | HIDE_BACKGROUND is 5, which shows the popup with the
    /// background hidden.
    /// </summary>
    [System.Flags]
    public enum EPopupAction
	{
		NONE			= 0,
		SETUP_SHOW      = 1 << 0, // ONLY shows the popup (does not change behaviour)
		SETUP_ONLY      = 1 << 1, // This sets up a state to automatically show the popup on first screen entrance next state and does not run the apply function (if it exists, sends false for both success and initiation)
        HIDE_BACKGROUND = 1 << 2, // This hides the background when the popup appears
	};
}
