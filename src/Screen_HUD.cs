/*
 * Drives the in-game heads-up display: static setters and APIs pass gauge, score, boost and goal
 * data to the one registered instance, and do nothing before OnRegisterScreen has set it. Goal
 * messages and goal progress counters live in static dictionaries keyed by generated ids.
 * ResetMessageData and ResetDynamicData must therefore run before the matching Init calls, which
 * otherwise return -1. Messages wait in a queue per type, and Screen_HUDMessage pulls them through
 * IMessageProvider in a fixed priority order. Each frame, Update adjusts the music pitch, the
 * low-time alarm and the currency labels. It then runs either the start countdown or, otherwise,
 * the goal progress rotation, the boost buttons and the stuck-mower reverse prompt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Screen_HUD : ScreenBase, Screen_HUDMessage.IMessageProvider
{
    #region DELEGATES

    /// <summary>
    /// Callback stored with a goal message; OnMessageShown invokes it once Screen_HUDMessage
    /// reports that message as shown.
    /// </summary>
    public delegate void DOnMessageShown();

    #endregion



    #region CLASSES

    [System.Serializable]
    public class BoostIcon
    {
        public GameDefines.EBoostType _boostType;
        public string _boostIconName;
    }

    /// <summary>
    /// Message priority classes: NextMessageData drains WARNING1, then WARNING2, then RESULT, then
    /// SUPPORT. ResetMessageData creates no queue for NULL, so showing a message as NULL only
    /// removes it from every queue.
    /// </summary>
    public enum EMessageType
    {
        NULL,
        WARNING1,
        WARNING2,
        RESULT,
        SUPPORT
    }

    /// <summary>
    /// One goal counter for the dynamic info panel: _currValue is the latest value reported through
    /// SetDynamicValue, and _showValue is the value last pushed to the panel.
    /// </summary>
    private class GoalProgressData
    {
        public int _goalUid;

        public string _title;
        public string _iconId;
        public Color _fillColour;

        public float _currValue;
        public float _showValue;
        public float _maxValue;
        public bool _isPercent;

        /// <summary>
        /// True while the panel lags behind the reported value; RefreshGoalProgressUI uses it to
        /// skip partial refreshes that have nothing new to show.
        /// </summary>
        public bool _pIsValueDirty
        {
            get
            {
                return _showValue != _currValue;
            }
        }

        /// <summary>
        /// Marks the current value as displayed, which clears _pIsValueDirty.
        /// </summary>
        public void OnShow()
        {
            _showValue = _currValue;
        }
    }

    /// <summary>
    /// Text and optional shown-callback for one goal message; ShowMessageData overwrites the text
    /// each time the message is queued.
    /// </summary>
    private class GoalMessageData
    {
        public string _text;

        public DOnMessageShown _onMessageShown;
    }

    #endregion



    #region CONSTANTS

    /// <summary>
    /// Music pitch with no ramp applied; updateMusicPitch also restores it once the timer reaches
    /// zero.
    /// </summary>
    public const float PITCH_BASE = 1;
    private const float PITCH_ADDITION = 0.3f;
    /// <summary>
    /// With 0.75 and a 100 s max time, the pitch starts rising once 75 s have elapsed, which leaves
    /// 25 s for the ramp towards PITCH_BASE + PITCH_ADDITION.
    /// </summary>
    private const float PITCH_INCREASE_TIME_DECIMAL = 0.75f;                            // the amount of time left when the boost starts to play (%  max time)
    /// <summary>
    /// Seconds the countdown starts from; CeilToInt turns it into the first number displayed.
    /// </summary>
    private const float COUNTDOWN_TIME = 3;

    /// <summary>
    /// Flat speed threshold in metres per second (1 mph = 0.44704 m/s); a mower at or below it
    /// while trying to go forward counts as stuck.
    /// </summary>
    private const float REVERSE_PROMPT_MOWER_STUCK_SPEED = 0.44704f;                    // 1mph
    /// <summary>
    /// Seconds the mower must stay stuck before the reverse prompt appears.
    /// </summary>
    private const float REVERSE_PROMPT_MOWER_STUCK_TIME = 1f;
    /// <summary>
    /// With these values, the blink root is visible for the first 60% of each 1 s period (0.6 s on,
    /// 0.4 s off), and the reverse sound follows the visible part.
    /// </summary>
    private const float REVERSE_PROMPT_BLINK_PERIOD = 1f;
    private const float REVERSE_PROMPT_BLINK_RATIO = 0.6f;

    #endregion



    #region DATA

    /// <summary>
    /// Goal progress state is static, so gameplay code can register and update counters whether or
    /// not the HUD instance exists. The queue holds ids waiting for the dynamic info panel while
    /// another counter is displayed.
    /// </summary>
    private static Utils.SimpleIntegerIdGenerator _goalProgressIds;
    private static Dictionary<int, GoalProgressData> _goalProgressData;
    private static Queue<int> _goalProgressQueue;

    /// <summary>
    /// Message ids and data persist until ResetMessageData replaces them. CancelMessage only
    /// removes an id from the queues, and nothing in this class removes entries from
    /// _goalMessageData.
    /// </summary>
    private static Utils.SimpleIntegerIdGenerator _goalMessageIds;
    private static Dictionary<int, GoalMessageData> _goalMessageData;
    private static Dictionary<EMessageType, List<int>> _goalMessageQueues;

    /// <summary>
    /// Set in OnRegisterScreen; every static API routes through it and returns early while it is
    /// null.
    /// </summary>
    private static Screen_HUD _instance;

    #endregion



    #region VARIABLES

    public GameObject _screenRef;

    public UIPanel _panelRef;

    public UISprite _leftControlsPointer;
    public UISprite _rightControlsPointer;
    public UISprite _grassPointer;
    public UISprite _boostPointer;
    public GameObject _mowhemPointers;
    public UISprite _pausePointer;

    public UIButton _pauseButtonRef;
    public UIButton _purchaseButtonRef;

    public Screen_HUDInfoPanel _mowerInfoPanel; 
    public Screen_HUDInfoPanel _grassInfoPanel;
    public Screen_HUDInfoPanel _dynamicInfoPanel;

    public Screen_HUDTimer _timer;
    public Screen_HUDMowBar _mowBar;

    public Screen_HUDMessage _message;

    public Screen_HUDScorePanel _score;

    public Screen_HUDBoostButton _buttonBoostLeft;
    public Screen_HUDBoostButton _buttonBoostRight;
    public Screen_HUDBoostButton _buttonBoostRight2;

    public Screen_HUDGoalTimerNav _goalTimerNav;

    public UILabel _cowBellsValueLabel;
    public UILabel _poundNotesValueLabel;

    public BoostIcon[] _boostIcons;

    public Color _boostUnavalibleColour;
    public Color _boostAvalibleColour;

    /// <summary>
    /// Seconds an updated goal counter stays on the dynamic panel before UpdateGoalProgress moves
    /// to the next queued one.
    /// </summary>
    public float _goalProgressDisplayTime;

    public UIButton _leftSteer;
    public UIButton _rightSteer;

    // star power
    public UILabel _countdownTextTitle;
    public UILabel _countdownTextNumber;

    // reverse
    public UIWidget _reversePromptPopup;
    public UIWidget _reversePromptBlinkRoot;

    private ScreenButton _pauseButton;
    private ScreenButton _purchaseButton;

    private ScreenButton _leftSteerButton;
    private ScreenButton _rightSteerButton;

    /// <summary>
    /// Held state of the steering buttons, set by the press and release callbacks and cleared on
    /// show and exit so a hold cannot carry over.
    /// </summary>
    private bool _isTurnLeftPressed;
    private bool _isTurnRightPressed;

    private Camera _cameraHud;

    private float _goalProgressTimer;

    private bool _isCountingDown;
    private float _countdownTimer;

    /// <summary>
    /// True while the timer is under 6 seconds and the alarm has started; _alarmSource is the
    /// looping horn that stopAlarm stops.
    /// </summary>
    private bool _isAlarming;
    private AudioSource _alarmSource;

    /// <summary>
    /// Seconds the mower has been stuck without a break; reset to 0 on any frame it is not stuck.
    /// </summary>
    private float _mowerStuckTimer;
    private bool _isShowingReversePrompt;
    private float _reversePromptTimer;
    private AudioSource _reverseAudioSource;

    /// <summary>
    /// -1 means no counter is on the dynamic panel; any other value is a key into
    /// _goalProgressData.
    /// </summary>
    private int _currGoalProgressId = -1;
    /// <summary>
    /// Id most recently taken from the message queues, kept so OnMessageShown can fire its
    /// callback; -1 when the queues were empty.
    /// </summary>
    private int _currGoalMessageId = -1;

    #endregion




    #region PROPERTIES

    public static Screen_HUD Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Write-only static properties that forward to the private setters below, so callers can
    /// assign values without reaching the instance.
    /// </summary>
    public static float _pMaxHealth { set { SetMaxHealth(value); } }
    public static float _pHealth { set { SetHealth(value); } }

    public static float _pMaxGrass
    {
        set { SetMaxGrass(value); }
    }

    public static float _pGrass
    {
        set { SetGrass(value); }
    }

    public static float _pTimer { set { SetTimer(value); } }

    public static float _pMaxTime { set { SetMaxTime(value); } }

    /// <summary>
    /// Reads return 0 while no HUD instance or score panel exists.
    /// </summary>
    public static float _pScoreTotal 
    { 
        get { return GetScoreTotal(); }
        set { SetScoreTotal(value); }
    }
    public static float _pScoreCombo { set { SetScoreCombo(value); } }
    public static float _pScoreMultip { set { SetScoreMultiplier(value); } }

    public static GameDefines.EBoostType _pBoostLeft { set { SetBoostTypeLeft(value); } }
    public static GameDefines.EBoostType _pBoostRight { set { SetBoostTypeRight(value); } }
    public static GameDefines.EBoostType _pBoostRight2 { set { SetBoostTypeRight2(value); } }

        /// <summary>
        /// Holding both steer buttons at once is the reverse input: drive becomes -1 and brake 1,
        /// while _pSteerInput returns 0 in that case.
        /// </summary>
        public float _pDriveInput
    {
        get { return _isTurnLeftPressed && _isTurnRightPressed ? -1 : 0; }
    }

    public float _pBrakeInput
    {
        get { return _isTurnLeftPressed && _isTurnRightPressed ? 1 : 0; }
    }

    public bool _pIsDriveBrakeInputCombined
    {
        get { return true; }
    }

    /// <summary>
    /// One button gives -1 (left) or 1 (right); both or neither gives 0.
    /// </summary>
    public float _pSteerInput
    {
        get
        {
            if (_isTurnLeftPressed)
            {
                return _isTurnRightPressed ? 0 : -1;
            }
            else
            {
                return _isTurnRightPressed ? 1 : 0;
            }
        }
    }

    public bool _pHandbrakeInput
    {
        get { return false; }
    }

    public bool _pJumpInput
    {
        get { return false; }
    }

    /// <summary>
    /// Looked up lazily among the children and cached. If no camera is found, the field stays null
    /// and the search repeats on the next access.
    /// </summary>
    public Camera _pCameraHud
    {
        get
        {
            if (_cameraHud == null)
            {
                _cameraHud = transform.GetComponentInChildren<Camera>();
            }

            return _cameraHud;
        }
    }

    public bool _pIsCountingDown
    {
        get
        {
            return _isCountingDown;
        }
    }
    #endregion



    #region GOAL MESSAGE DATA API

    /// <summary>
    /// Replaces all message state, so ids issued earlier no longer resolve and queued messages are
    /// dropped. Only the four non-NULL types get a queue.
    /// </summary>
    public static void ResetMessageData()
    {
        _goalMessageIds = new Utils.SimpleIntegerIdGenerator();
        _goalMessageData = new Dictionary<int, GoalMessageData>();
        _goalMessageQueues = new Dictionary<EMessageType, List<int>>();
        _goalMessageQueues.Add(EMessageType.WARNING1, new List<int>());
        _goalMessageQueues.Add(EMessageType.WARNING2, new List<int>());
        _goalMessageQueues.Add(EMessageType.RESULT, new List<int>());
        _goalMessageQueues.Add(EMessageType.SUPPORT, new List<int>());

        if (_instance != null)
        {
            _instance.ResetGoalMessageUI();
        }
    }

    /// <summary>
    /// Registers a message without queuing it; the returned id is later passed to ShowMessageData
    /// or CancelMessage. Returns -1 if ResetMessageData has not run yet.
    /// </summary>
    public static int InitMessageData(string text, DOnMessageShown onMessageShown)
    {
        if (_goalMessageIds == null)
        {
            return -1;
        }

        if (_goalMessageData == null)
        {
            return -1;
        }

        int uid = _goalMessageIds._pNew;

        GoalMessageData messageData = new GoalMessageData();
        messageData._text = text;
        messageData._onMessageShown = onMessageShown;

        _goalMessageData.Add(uid, messageData);

        return uid;
    }

    /// <summary>
    /// Overwrites the stored text with messageText, then queues the id under messageType. The text
    /// is updated even when no HUD instance exists, but the call then returns false and nothing is
    /// queued.
    /// </summary>
    public static bool ShowMessageData(int messageDataId, string messageText, EMessageType messageType)
    {
        if (_goalMessageData == null)
        {
            return false;
        }

        if (!_goalMessageData.ContainsKey(messageDataId))
        {
            return false;
        }

        GoalMessageData data = _goalMessageData[messageDataId];

        if (data == null)
        {
            return false;
        }

        _goalMessageData[messageDataId]._text = messageText;

        if (_instance == null)
        {
            return false;
        }

        _instance.OnNewMessage(messageDataId, messageType);

        return true;
    }

    /// <summary>
    /// Unknown ids are ignored. A known id is removed from whichever queue holds it, but its data
    /// stays registered and can be shown again.
    /// </summary>
    public static void CancelMessage(int messageDataId)
    {
        if (_goalMessageData == null)
        {
            return;
        }

        if (!_goalMessageData.ContainsKey(messageDataId))
        {
            return;
        }

        if (_instance != null)
        {
            _instance.OnCancelMessage(messageDataId);
        }
    }

    #endregion



    #region DYNAMIC DATA API

    /// <summary>
    /// Clears all counters and the queue. If the HUD exists, it also hides the dynamic panel by
    /// refreshing with no current id.
    /// </summary>
    public static void ResetDynamicData()
    {
        _goalProgressIds = new Utils.SimpleIntegerIdGenerator();
        _goalProgressData = new Dictionary<int, GoalProgressData>();
        _goalProgressQueue = new Queue<int>();

        if (_instance != null)
        {
            _instance.ResetGoalProgressUI();
        }
    }

    /// <summary>
    /// Registers a counter without displaying it. The counter reaches the panel through the first
    /// SetDynamicValue that changes its value or forces a show. Returns -1 before ResetDynamicData.
    /// </summary>
    public static int InitDynamicData(string title, string iconId, Color colour, float value, float maxValue, bool isPercent)
    {
        if (_goalProgressIds == null)
        {
            return -1;
        }

        if (_goalProgressData == null)
        {
            return -1;
        }

        int uid = _goalProgressIds._pNew;

        GoalProgressData progressData = new GoalProgressData();
        progressData._title = title;
        progressData._iconId = iconId;
        progressData._fillColour = colour;
        progressData._currValue = value;
        progressData._maxValue = maxValue;
        progressData._isPercent = isPercent;

        _goalProgressData.Add(uid, progressData);

        return uid;
    }

    /// <summary>
    /// Setting the same value without isForceShow does nothing. Example: a counter at 3 set to 3
    /// with isForceShow goes onto the panel or into the queue. If it is already current, though,
    /// the partial refresh finds nothing dirty and the display timer is not restarted.
    /// </summary>
    public static void SetDynamicValue(int dataId, float value, bool isForceShow)
    {
        if (_goalProgressData == null) 
        {
            return;
        }

        if (!_goalProgressData.ContainsKey(dataId))
        {
            return;
        }

        GoalProgressData data = _goalProgressData[dataId];

        if (data == null)
        {
            return;
        }

        if (data._currValue == value && !isForceShow)
        {
            return;
        }

        _goalProgressData[dataId]._currValue = value;

        if (_instance != null)
        {
            _instance.OnGoalProgressDataChanged(dataId);
        }
    }

    #endregion




    /// <summary>
    /// Resets the mow bar and disables the purchase and control buttons for the start of a level,
    /// leaving pause usable; MissionManager._pStaticContext is the context handed to each disable
    /// request.
    /// </summary>
    public static void OnLevelStart()
    {
        if (_instance == null)
        {
            return;
        }

        if(_instance._mowBar != null)
        {
            _instance._mowBar.ResetBar();
        } 

        _instance.DisableAllButtons(MissionManager._pStaticContext, true);
    }

    /// <summary>
    /// Maps the score panel's world position through the HUD camera into viewport coordinates (0..1
    /// across the camera view). Returns Vector3.zero when the instance, score panel or camera is
    /// missing.
    /// </summary>
    public static Vector3 GetPosScoreComboViewPort()
    {
        if (_instance == null || _instance._score == null)
        {
            return Vector3.zero;
        }

        if (_instance._pCameraHud == null)
        {
            return Vector3.zero;
        }

        return _instance._pCameraHud.WorldToViewportPoint(_instance._score.GetPosScorePanelWorld());
    }




    #region SET GAUGES API

    /// <summary>
    /// Each gauge setter drops the value when the instance or its target widget is missing; only
    /// SetMaxGrass logs that case.
    /// </summary>
    private static void SetMaxHealth( float maxHealth )
    {
        if (_instance == null || _instance._mowerInfoPanel == null)
        {
            return;
        }

        _instance._mowerInfoPanel.setMaxValue(maxHealth);
    }

    private static void SetHealth( float health )
    {
        if (_instance == null || _instance._mowerInfoPanel == null)
        {
            return;
        }

        _instance._mowerInfoPanel.setCurrentValue(health);
    }

    private static void SetMaxGrass( float maxGrass )
    {
        if (_instance == null || _instance._grassInfoPanel == null)
        {
            Debug.LogWarning("[Screen_HUD] Faield to set max grass: " + maxGrass);
            return;
        }

        _instance._grassInfoPanel.setMaxValue(maxGrass);
    }

    /// <summary>
    /// Grass feeds both the grass info panel and the mow bar, and each is skipped on its own if
    /// unassigned.
    /// </summary>
    private static void SetGrass( float grass )
    {
        if (_instance == null)
        {
            return;
        }

        if (_instance._grassInfoPanel != null)
        {
            _instance._grassInfoPanel.setCurrentValue(grass);
        }

        if (_instance._mowBar != null)
        {
            _instance._mowBar.GrassCollected(grass);
        }
    }

    private static void SetTimer( float timer )
    {
        if (_instance == null || _instance._timer == null)
        {
            return;
        }

        _instance._timer.setTime(timer);
    }

    private static void SetMaxTime( float timer )
    {
        if (_instance == null || _instance._timer == null)
        {
            return;
        }

        _instance._timer.setMaxTime(timer);
    }

    #endregion



    #region SCORE API

    public static void FlashScore()
    {
        if (_instance == null || _instance._score == null)
        {
            return;
        }

        _instance._score.FlashScore();
    }

    private static void SetScoreTotal(float score)
    {
        if (_instance == null || _instance._score == null)
        {
            return;
        }

        _instance._score._pScoreTotal = score;
    }

    private static float GetScoreTotal()
    {
        if (_instance == null || _instance._score == null)
        {
            return 0;
        }

        return _instance._score._pScoreTotal;
    }

    private static void SetScoreCombo(float score)
    {
        if (_instance == null || _instance._score == null)
        {
            return;
        }

        _instance._score.SetScoreCombo(score);
    }

    private static void SetScoreMultiplier(float score)
    {
        if (_instance == null || _instance._score == null)
        {
            return;
        }

        _instance._score.SetScoreMultiplier(score);
    }

    #endregion



    #region BOOST API

    /// <summary>
    /// The boost setters only assign the button's type; OnShowScreen reapplies the globally chosen
    /// types on each show.
    /// </summary>
    private static void SetBoostTypeLeft(GameDefines.EBoostType type)
    {
        if (_instance == null || _instance._buttonBoostLeft == null)
        {
            return;
        }

        _instance._buttonBoostLeft._pType = type;
    }

    private static void SetBoostTypeRight(GameDefines.EBoostType type)
    {
        if (_instance == null || _instance._buttonBoostRight == null)
        {
            return;
        }

        _instance._buttonBoostRight._pType = type;
    }

    private static void SetBoostTypeRight2(GameDefines.EBoostType type)
    {
        if (_instance == null || _instance._buttonBoostRight2 == null)
        {
            return;
        }

        _instance._buttonBoostRight2._pType = type;
    }

    #endregion



    #region API

    private static Vector3 GetPosScoreComboWorld()
    {
        if (_instance == null || _instance._score == null)
        {
            return Vector3.zero;
        }

        return _instance._score.GetPosScorePanelWorld();
    }

    /// <summary>
    /// Restarts every UITweener on the widget, or, when tweenGroup is 0 or more, only those whose
    /// tweenGroup matches. onFinished is added with the oneShot flag to each matching tweener, so
    /// it can run once per tweener. Logs a warning and returns when the widget has no tweeners.
    /// </summary>
    public static void TriggerTween(UIWidget widget, int tweenGroup = -1, EventDelegate.Callback onFinished = null)
    {
        if (widget == null)
        {
            return;
        }

        UITweener[] tweeners = widget.GetComponents<UITweener>();
        if (tweeners == null || tweeners.Length == 0)
        {
            Debug.LogWarning("[Screen_HUD] No tweeners found on widget: " + widget.name);
            return;
        }

        int tweenerCount = tweeners.Length;
        for (int i = 0; i < tweenerCount; i++)
        {
            if (tweeners[i] == null)
            {
                continue;
            }

            if (tweenGroup >= 0 && tweeners[i].tweenGroup != tweenGroup)
            {
                continue;
            }

            // Resetting before PlayForward makes a repeat trigger replay from the start instead of
            // leaving a finished tween at its end.
            tweeners[i].ResetToBeginning();

            if (onFinished != null)
            {
                EventDelegate.Add(tweeners[i].onFinished, new EventDelegate(onFinished), true);
            }
            
            tweeners[i].PlayForward();
        }
    }

    #endregion
    #region UPDATE CALLS



    /// <summary>
    /// Wraps each assigned UIButton with a ScreenButton via EnsureComponent. The enable and disable
    /// methods go through these wrappers and skip any that are null.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (_pauseButtonRef != null)
        {
            _pauseButton = _pauseButtonRef.EnsureComponent<ScreenButton>();
        }

        if (_purchaseButtonRef != null)
        {
            _purchaseButton = _purchaseButtonRef.EnsureComponent<ScreenButton>();
        }

        if (_leftSteer != null)
        {
            _leftSteerButton = _leftSteer.EnsureComponent<ScreenButton>();
        }

        if (_rightSteer != null)
        {
            _rightSteerButton = _rightSteer.EnsureComponent<ScreenButton>();
        }
    }

    /// <summary>
    /// The countdown branch returns before goal progress, boost buttons and the reverse prompt
    /// update, so those wait until StopCountdown clears _isCountingDown. Pitch, alarm and currency
    /// labels keep updating.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // get the new music pitch
        updateMusicPitch();

        updateAlarm();
        updateCurrencyTextFields();

        if (_isCountingDown)
        {
            UpdateCountdown();
            return;
        }
        else
        {
            UpdateGoalProgress(Time.deltaTime);
            UpdateBoostButtons(Time.deltaTime);
            UpdateReversePrompt(Time.deltaTime);
        }
    }

    /// <summary>
    /// Example with a 100 s max time: startPoint is 75. At 60 s elapsed the excess is clamped to 0.
    /// At 80 s, 5 of the 25 s span goes to the InCubic ease over 0..1, and the result is scaled by
    /// PITCH_ADDITION (0.3) and added to PITCH_BASE.
    /// </summary>
    private void updateMusicPitch()
    {
        if (_timer._pTimeRemaining <= 0)
        {
            SoundManager.SetPitchMusic(PITCH_BASE);     // no need to call after going past 0 - reset to 1
        }
        else
        {
            float startPoint = _timer._pMaxTime * PITCH_INCREASE_TIME_DECIMAL;
            SoundManager.SetPitchMusic(PITCH_BASE + (Easing.Ease(Easing.EaseType.InCubic, Mathf.Max(0, _timer._pTimeElapsed - startPoint), _timer._pMaxTime - startPoint, 0, 1) * PITCH_ADDITION));
        }
    }

    /// <summary>
    /// The alarm starts on the frame the remaining time drops below 6 and stops when it is back at
    /// 6 or more. When muted, the method returns before updating _isAlarming, so the start check
    /// repeats each frame and the horn begins if mute is turned off while time is still low.
    /// </summary>
    private void updateAlarm()
    {
        // minimum number is 0
        bool alarmOn = (_timer._pTimeRemaining < 6);

        if (alarmOn && _isAlarming == false)
        {
            // if mute is true, no SFX will play, so bypass it
            if (GameDefines.GlobalDefines.IS_MUTE == true)
                return;

            _alarmSource = SoundManager.PlaySFX("Ahooga_Horn", true);
        }

        if (alarmOn == false && _isAlarming == true)
        {
            stopAlarm();
        }

        _isAlarming = alarmOn;
    }

    /// <summary>
    /// Rewrites both currency labels every frame from the progression facade; skipped while the
    /// facade does not exist.
    /// </summary>
    private void updateCurrencyTextFields()
    {
        if (playerProgressionFacade.Instance == null)
        {
            return;
        }

        // assign the strings to their respective labels
        _cowBellsValueLabel.text = playerProgressionFacade.Instance._pPlayerCowBells.ToString();
        _poundNotesValueLabel.text = playerProgressionFacade.Instance._pPlayerPremiumCurrency.ToString();
    }

    #endregion



    #region FOR TUTORial

    public void showTutorialBoost()
    {
        _boostPointer.enabled = true;
    }

    public void hideTutorialBoost()
    {
        _boostPointer.enabled = false;
    }

    /// <summary>
    /// The pointers and the mow bar override are switched on either way; onOff only picks whether
    /// the bar is whited out (1) or not (0).
    /// </summary>
    public void showTutorialMowhem(bool onOff)
    {
        _mowhemPointers.SetActive(true);
        _mowBar.setMowHemOveride(true);
        
        if(onOff == true)
        {
            _mowBar.whiteOutBar(1);
        }
        else
        {
            _mowBar.whiteOutBar(0);
        }
    }

    /// <summary>
    /// Undoes showTutorialMowhem completely, including the white-out.
    /// </summary>
    public void hideTutorialMowhem()
    {
        _mowhemPointers.SetActive(false);
        _mowBar.setMowHemOveride(false);
        _mowBar.whiteOutBar(0);
    }

    public void showTutorialSteering()
    {
        _leftControlsPointer.enabled = true;
        _rightControlsPointer.enabled = true;
    }

    public void hideTutorialSteering()
    {
        _leftControlsPointer.enabled = false;
        _rightControlsPointer.enabled = false;
    }

    public void showTutorialGrassPointer()
    {
        _grassPointer.enabled = true;
    }

    public void hideTutorialGrassPointer()
    {
        _grassPointer.enabled = false;
    }

    public void showTutorialPausePointer()
    {
        _pausePointer.enabled = true;
    }

    public void hideTutorialPausePointer()
    {
        _pausePointer.enabled = false;
    }

    /// <summary>
    /// The context is passed unchanged to the button's disable request, just as the matching Enable
    /// method passes its context.
    /// </summary>
    private void DisablePauseButton(object context)
    {
        if (_pauseButton != null)
        {
            _pauseButton.RequestDisableInput(true, context);
        }
    }

    public void EnablePauseButton(object context)
    {
        if (_pauseButton != null)
        {
            _pauseButton.RequestDisableInput(false, context);
        }
    }

    public void DisablePurchaseButton(object context)
    {
        if (_purchaseButton != null)
        {
            _purchaseButton.RequestDisableInput(true, context);
        }
    }

    public void EnablePurchaseButton(object context)
    {
        if (_purchaseButton != null)
        {
            _purchaseButton.RequestDisableInput(false, context);
        }
    }

    /// <summary>
    /// Covers both steering buttons, all three boost buttons and the mow bar.
    /// </summary>
    private void DisableControlButtons(object context)
    {
        if (_leftSteerButton != null)
        {
            _leftSteerButton.RequestDisableInput(true, context);
        }

        if (_rightSteerButton != null)
        {
            _rightSteerButton.RequestDisableInput(true, context);
        }

        if (_buttonBoostLeft != null)
        {
            _buttonBoostLeft.DisableButton(context);
        }

        if (_buttonBoostRight != null)
        {
            _buttonBoostRight.DisableButton(context);
        }

        if (_buttonBoostRight2 != null)
        {
            _buttonBoostRight2.DisableButton(context);
        }

        if (_mowBar != null)
        {
            _mowBar.DisableButton(context);
        }
    }

    public void EnableControlButtons(object context)
    {
        if (_leftSteerButton != null)
        {
            _leftSteerButton.RequestDisableInput(false, context);
        }

        if (_rightSteerButton != null)
        {
            _rightSteerButton.RequestDisableInput(false, context);
        }

        if (_buttonBoostLeft != null)
        {
            _buttonBoostLeft.EnableButton(context);
        }

        if (_buttonBoostRight != null)
        {
            _buttonBoostRight.EnableButton(context);
        }

        if (_buttonBoostRight2 != null)
        {
            _buttonBoostRight2.EnableButton(context);
        }

        if (_mowBar != null)
        {
            _mowBar.EnableButton(context);
        }
    }

    /// <summary>
    /// isExcludePause lets OnLevelStart keep pause available while everything else is locked.
    /// </summary>
    public void DisableAllButtons(object context, bool isExcludePause = false)
    {
        if (!isExcludePause)
        {
            DisablePauseButton(context);
        }
        
        DisablePurchaseButton(context);
        DisableControlButtons(context);
    }

    public void EnableAllButtons(object context)
    {
        EnablePauseButton(context);
        EnablePurchaseButton(context);
        EnableControlButtons(context);
    }

    #endregion



    #region Button Actions / Callbacks
    public void continueGame()
    {
        Navigate("Playing");
    }

    public void OnMenuPressed()
    {
        Navigate("Pause");
    }

    /// <summary>
    /// The reverse prompt shows both steering pointers, so a press while it is up leaves them
    /// visible. Otherwise the press dismisses the left tutorial pointer.
    /// </summary>
    public void OnTurnLeftPressed()
    {
        _isTurnLeftPressed = true;

        if (_isShowingReversePrompt)
        {
        }
        else
        {
            _leftControlsPointer.enabled = false;
        }
    }

    public void OnTurnLeftReleased()
    {
        _isTurnLeftPressed = false;
    }

    public void OnTurnRightPressed()
    {
        _isTurnRightPressed = true;

        if (_isShowingReversePrompt)
        {
        }
        else
        {
            _rightControlsPointer.enabled = false;
        }
    }

    public void OnTurnRightReleased()
    {
        _isTurnRightPressed = false;
    }

    public void OnBuyMoolahPressed()
    {
        Facades<FlowFacade>.Instance.FollowLink("Shop");
    }

    /// <summary>
    /// Puts Update into countdown mode; UpdateCountdown then counts down with beeps, and
    /// StopCountdown ends it.
    /// </summary>
    public void StartCountdown()
    {
        _isCountingDown = true;
        _countdownTimer = COUNTDOWN_TIME;

        _countdownTextNumber.gameObject.SetActive(true);
        _countdownTextNumber.text = Mathf.CeilToInt(COUNTDOWN_TIME).ToString();
            
        _countdownTextTitle.gameObject.SetActive(true);
    }

    /// <summary>
    /// Does nothing when no horn is playing. Clears the reference so that a later alarm gets a new
    /// source from PlaySFX.
    /// </summary>
    public void stopAlarm()
    {
        if (_alarmSource == null)
        {
            return;
        }

        SoundManager.StopSFXObject(_alarmSource);
        _alarmSource = null;
    }

    public void onMowhemPressed()
    {
    }
    #endregion



    #region Screens API

    /// <summary>
    /// Registers this screen as the static instance and creates the AudioSource for the reverse
    /// sound (panLevel 0 makes it non-positional). Also subscribes to mission initialise, finalise
    /// and goal-achieved events.
    /// </summary>
    protected override void OnRegisterScreen()
    {
        base.OnRegisterScreen();

        _instance = this;

        _reverseAudioSource = gameObject.AddComponent<AudioSource>();
        _reverseAudioSource.clip = SoundManager.Load("reverse");
        _reverseAudioSource.panLevel = 0;
        _reverseAudioSource.playOnAwake = false;

        MissionManager._pOnMissionInitialized += OnMissionInitialized;
        MissionManager._pOnMissionFinalized += OnMissionFinalized;

        GameplayEvents._pMissionGoalAcheived._pCallbacks += OnObjectiveMet;
    
    }

    /// <summary>
    /// On each show: caches an interstitial ad if supported and hides any reverse prompt. Then
    /// applies tutorial-specific setup and pushes the global boost choices to the three boost
    /// buttons. Finally syncs the countdown labels with _isCountingDown and passes the show on to
    /// the message, score and boost widgets.
    /// </summary>
    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        recomendedBoosts();  // setups and moves boost buttons to the correct place.

        if (AdFacade.Instance != null
            && AdFacade.Instance._pDoesSupportInterstitial)
        {
            AdFacade.Instance.cacheInterstitial("PostResutls", new SupportedAdManagers[]{SupportedAdManagers.ADMOB, SupportedAdManagers.IAD});
        }

        HideReversePrompt();

        // check if tutorial mission
        if (playerProgressionFacade.Instance._pTutorialLevel == 0)
        {
            TutorialManager.Instance.startTutorial("Tutorial1");
        }

        // hide / show mowbar
        playerProgressionFacade playerProgression = playerProgressionFacade.Instance;

        // Tutorial level 0 hides the mow bar; any other level, or a missing progression facade,
        // shows it.
        if (playerProgression != null && playerProgression._pTutorialLevel == 0 && _mowBar != null)
        {
            _mowBar.gameObject.SetActive(false);
        }
        else
        {
            _mowBar.gameObject.SetActive(true);
        }

        // confirm there are boosts active for tutorial with boosts
        if (playerProgressionFacade.Instance._pTutorialLevel == 1)
        {
            // Tutorial level 1 forces a RADIUS boost into the left slot before the buttons are set
            // up below.
            GameDefines.GlobalDefines._pBoostLeft = GameDefines.EBoostType.RADIUS;
            TutorialManager.Instance.startTutorial("Tutorial2_inGame");
        }

        // Tutorial level 2 steps _tutorial3HudStates. The first show sets RADIUS and SPEED boosts,
        // moves the state to 1 and clears the slots. The next show moves it to 2, and later shows
        // change nothing here.
        if (playerProgressionFacade.Instance._pTutorialLevel == 2)
        {
            // a little switch mechanic
            if (TutorialManager.Instance._tutorial3HudStates == 0)
            {

                if (playerProgressionFacade.Instance._pTutorialLevel == 2)
                {
                    GameDefines.GlobalDefines._pBoostLeft = GameDefines.EBoostType.RADIUS;
                    GameDefines.GlobalDefines._pBoostRight = GameDefines.EBoostType.SPEED;
                }

                // artificially set speed and radius in first tutorial

                TutorialManager.Instance._tutorial3HudStates = 1;
                playerProgressionFacade.Instance._ci.clearSlots();
            }
            else if (TutorialManager.Instance._tutorial3HudStates == 1)
            {
                TutorialManager.Instance._tutorial3HudStates = 2;
            }
        }

        // Runs after the tutorial overrides above so that the forced boosts reach the buttons.
        SetBoostTypeLeft(GameDefines.GlobalDefines._pBoostLeft);
        SetBoostTypeRight(GameDefines.GlobalDefines._pBoostRight);
        SetBoostTypeRight2(GameDefines.GlobalDefines._pBoostRight2);

        _countdownTextNumber.gameObject.SetActive(_isCountingDown);
        _countdownTextTitle.gameObject.SetActive(_isCountingDown);

        _message.OnShowScreen(this);
        _score.OnShowScreen();
        _buttonBoostLeft.OnShowScreen();
        _buttonBoostRight.OnShowScreen();
        _buttonBoostRight2.OnShowScreen();

        // Clears held steering so a press registered before the screen was shown does not keep
        // steering.
        _isTurnLeftPressed = _isTurnRightPressed = false;
    }
    
    /// <summary>
    /// Drops held steering and hides the steering pointers, which the reverse prompt may have left
    /// on, before the base exit handling.
    /// </summary>
    protected override void OnExitScreen()
    {
        _isTurnLeftPressed = _isTurnRightPressed = false;
        hideTutorialSteering();

        base.OnExitScreen();
    }
    #endregion



    #region Recomended Boosts
    private void recomendedBoosts()
    {
        if (MissionManager._pInstance == null)
        {
            return;
        }

        for (int i = 0; i < 3; i++)
        {
            GameDefines.EBoostType boost = MissionManager._pInstance._pCurrentSession._pMissionDef.GetRecommendedBoost(i);

            if (boost != GameDefines.EBoostType.NUM_BOOST_TYPES)
            {
            }
        }
    }
    #endregion

    #region COUNTDOWN

    /// <summary>
    /// Ends countdown mode, letting Update resume goal progress, boost buttons and the reverse
    /// prompt on the next frame.
    /// </summary>
    private void StopCountdown()
    {
        _isCountingDown = false;
        _countdownTimer = 0;

        _countdownTextNumber.gameObject.SetActive(false);
        _countdownTextTitle.gameObject.SetActive(false);
    }

    /// <summary>
    /// Trace from 3: the number stays 3 until the timer drops to 2 or below, then shows 2 with a
    /// low beep, then 1 with a low beep. Crossing 0 clears the text with a high beep, and the frame
    /// after the timer goes negative, StopCountdown runs.
    /// </summary>
    private void UpdateCountdown()
    {
        if (_countdownTimer >= 0)
        {
            int prevNum = Mathf.CeilToInt(_countdownTimer);

            _countdownTimer -= RealTime.deltaTime;

            int currNum = Mathf.CeilToInt(_countdownTimer);

            _countdownTextNumber.text = currNum == 0 ? string.Empty : currNum.ToString();

            if (prevNum != currNum)
            {
                SFXTriggerManager.Instance.Fire2d(currNum == 0 ? "Hud_BeepHigh" : "Hud_BeepLow");
            }
        }
        else
        {
            StopCountdown();
        }
    }
    #endregion

    /// <summary>
    /// Plays the objective sound for every achieved goal; the goal argument itself is not
    /// inspected.
    /// </summary>
    private void OnObjectiveMet(MissionGoal goal)
    {
        SFXTriggerManager.Instance.Fire2d("Hud_ObjectiveMet");
    }

    #region GOAL DATA

    private void OnMissionInitialized()
    {
    }

    private void OnMissionFinalized()
    {
        if (_goalTimerNav != null)
        {
            _goalTimerNav.OnMissionFinalized();
        }
    }

    #endregion




    #region MESSAGE UI

    /// <summary>
    /// Forgets the current message id; the queues themselves are replaced by ResetMessageData.
    /// </summary>
    private void ResetGoalMessageUI()
    {
        _currGoalMessageId = -1;
    }

    /// <summary>
    /// Keeps each id in at most one queue: it is appended to messageType's list if absent and
    /// removed from all other lists. Showing an id again under another type moves it; under the
    /// same type it keeps its place.
    /// </summary>
    private void EnqueueMessage(EMessageType messageType, int messageDataId)
    {
        if (_goalMessageQueues == null)
        {
            return;
        }

        foreach (var keyValue in _goalMessageQueues)
        {
            List<int> queue = keyValue.Value;

            if (keyValue.Key == messageType)
            {
                if (!queue.Contains(messageDataId))
                {
                    queue.Add(messageDataId);
                }
            }
            else
            {
                if (queue.Contains(messageDataId))
                {
                    queue.Remove(messageDataId);
                }
            }
        }
    }

    /// <summary>
    /// Removes and returns the oldest id of that type, or -1 when the queue is empty or message
    /// state was never reset.
    /// </summary>
    private int DequeueMessage(EMessageType messageType)
    {
        if (_goalMessageQueues == null)
        {
            return -1;
        }

        if (_goalMessageQueues[messageType] == null)
        {
            return -1;
        }


        if (_goalMessageQueues[messageType].Count == 0)
        {
            return -1;
        }

        int messageId = _goalMessageQueues[messageType][0];
        _goalMessageQueues[messageType].RemoveAt(0);

        return messageId;
    }

    /// <summary>
    /// Removes the id from every queue it appears in. _currGoalMessageId is left alone, so a
    /// message already taken for display still gets its callback.
    /// </summary>
    private void OnCancelMessage(int messageDataId)
    {
        if (_goalMessageQueues == null)
        {
            return;
        }

        foreach (var keyValue in _goalMessageQueues)
        {
            List<int> queue = keyValue.Value;

            if (queue.Contains(messageDataId))
            {
                queue.Remove(messageDataId);
            }
        }
    }

    /// <summary>
    /// Queues the id, then tells the message widget that something is waiting; the widget pulls the
    /// text back through _pNextMessage.
    /// </summary>
    private void OnNewMessage(int messageDataId, EMessageType messageType)
    {
        EnqueueMessage(messageType, messageDataId);

        if (_message != null)
        {
            _message.OnNewMessage();
        }
    }

    /// <summary>
    /// Takes the first id in priority order WARNING1, WARNING2, RESULT, SUPPORT, and leaves -1 when
    /// all four are empty.
    /// </summary>
    private void NextMessageData()
    {
        _currGoalMessageId = DequeueMessage(EMessageType.WARNING1);

        if (_currGoalMessageId < 0)
        {
            _currGoalMessageId = DequeueMessage(EMessageType.WARNING2);

            if (_currGoalMessageId < 0)
            {
                _currGoalMessageId = DequeueMessage(EMessageType.RESULT);

                if (_currGoalMessageId < 0)
                {
                    _currGoalMessageId = DequeueMessage(EMessageType.SUPPORT);
                }
            }
        }
    }

    string Screen_HUDMessage.IMessageProvider._pNextMessage
    {
        get
        {
            return _pNextMessage;
        }
    }

    /// <summary>
    /// Each read consumes one id. If the dequeued id has no usable data, it recurses to take the
    /// next, skipping stale ids until it returns a text or null. Null means nothing is queued.
    /// </summary>
    private string _pNextMessage
    {
        get
        {
            NextMessageData();

            if (_currGoalMessageId < 0)
            {
                return null;
            }

            if (_goalMessageData == null)
            {
                return null;
            }

            if (!_goalMessageData.ContainsKey(_currGoalMessageId))
            {
                return _pNextMessage;
            }

            if (_goalMessageData[_currGoalMessageId] == null)
            {
                return _pNextMessage;
            }

            return _goalMessageData[_currGoalMessageId]._text;
        }
    }

    void Screen_HUDMessage.IMessageProvider.OnMessageShown()
    {
        OnMessageShown();
    }

    /// <summary>
    /// Invokes the callback of the message last handed out by _pNextMessage. Does nothing when that
    /// read found no message or the message has no callback.
    /// </summary>
    private void OnMessageShown()
    {
        if (_currGoalMessageId < 0)
        {
            return;
        }

        if (_goalMessageData == null)
        {
            return;
        }

        if (!_goalMessageData.ContainsKey(_currGoalMessageId))
        {
            return;
        }

        if (_goalMessageData[_currGoalMessageId] == null)
        {
            return;
        }

        if (_goalMessageData[_currGoalMessageId]._onMessageShown == null)
        {
            return;
        }

        _goalMessageData[_currGoalMessageId]._onMessageShown.Invoke();
    }

    #endregion




    #region PROGRESS UI

    /// <summary>
    /// Clearing the current id and doing a full refresh finds no data, so the dynamic panel is
    /// disabled.
    /// </summary>
    private void ResetGoalProgressUI()
    {
        _currGoalProgressId = -1;
        RefreshGoalProgressUI(true);
    }

    /// <summary>
    /// A full refresh rewrites the title, icon, max and value; the title is localised via
    /// LocalisationFacade and falls back to the raw title on null. A partial refresh only pushes a
    /// changed value. A hidden panel is re-enabled, and an already visible one is bumped on a full
    /// refresh. Any pushed value restarts the display timer, and no current data disables the
    /// panel.
    /// </summary>
    private void RefreshGoalProgressUI(bool isFullRefresh)
    {
        if (_dynamicInfoPanel == null)
        {
            return;
        }

        GoalProgressData data = null;
        if (_goalProgressData != null && _goalProgressData.ContainsKey(_currGoalProgressId))
        {
            data = _goalProgressData[_currGoalProgressId];
        }

        bool isShow = false;
        bool isValueUpdated = false;

        if (data != null)
        {
            if (isFullRefresh)
            {
                string loTitle = LocalisationFacade.Instance.GetString(data._title);
                string title = loTitle == null ? data._title : loTitle;

                _dynamicInfoPanel.SetTitle(title);
                _dynamicInfoPanel.SetIcon(data._iconId);
                _dynamicInfoPanel.setMaxValue(data._maxValue);
                _dynamicInfoPanel.setCurrentValue(data._currValue);
                data.OnShow();

                isValueUpdated = true;
            }
            else if (data._pIsValueDirty)
            {
                _dynamicInfoPanel.setCurrentValue(data._currValue);
                data.OnShow();
            
                isValueUpdated = true;
            }

            isShow = true;
        }

        if (isShow)
        {
            if (!_dynamicInfoPanel._pIsEnabled)
            {
                _dynamicInfoPanel._pIsEnabled = true;
            }
            else if (isFullRefresh)
            {
                _dynamicInfoPanel.Bump();
            }

            if (isValueUpdated)
            {
                _goalProgressTimer = _goalProgressDisplayTime;
            }
        }
        else
        {
            if (_dynamicInfoPanel._pIsEnabled)
            {
                _dynamicInfoPanel._pIsEnabled = false;
            }
        }
    }

    /// <summary>
    /// Moves to the next queued counter. With nothing queued, the current counter stays up unless
    /// the panel reports its value maxed, in which case it is cleared and hidden. Since the timer
    /// stays expired, this check reruns every frame.
    /// </summary>
    private void ShowNextGoalProgress()
    {
        if (_goalProgressQueue != null && _goalProgressQueue.Count > 0)
        {
            _currGoalProgressId = _goalProgressQueue.Dequeue();
            RefreshGoalProgressUI(true);
        }
        else if (_dynamicInfoPanel != null && _dynamicInfoPanel._pIsValueMaxed)
        {
            _currGoalProgressId = -1;
            RefreshGoalProgressUI(true);
        }
    }

    /// <summary>
    /// Only runs while a counter is displayed. Example: with _goalProgressDisplayTime at 2, a value
    /// update sets the timer to 2. About 2 s of frames later it reaches 0 or below, and
    /// ShowNextGoalProgress is tried.
    /// </summary>
    private void UpdateGoalProgress(float dt)
    {
        if (_currGoalProgressId < 0)
        {
            return;
        }

        if (_goalProgressTimer > 0)
        {
            _goalProgressTimer -=dt;
        }

        if (_goalProgressTimer <= 0)
        {
            ShowNextGoalProgress();
        }
    }

    /// <summary>
    /// Routes a changed counter. With none on the panel, it becomes current with a full refresh; if
    /// it is already current, its value is refreshed in place. Otherwise it is queued once, and it
    /// shows its latest value when its turn comes.
    /// </summary>
    private void OnGoalProgressDataChanged(int dataId)
    {
        if (_currGoalProgressId < 0)
        {
            _currGoalProgressId = dataId;
            RefreshGoalProgressUI(true);
        }
        else if (_currGoalProgressId == dataId)
        {
            RefreshGoalProgressUI(false);
        }
        else
        {
            if (!_goalProgressQueue.Contains(dataId))
            {
                _goalProgressQueue.Enqueue(dataId);
            }
        }
    }

    #endregion

    private void UpdateBoostButtons(float dt)
    {
        if (_buttonBoostLeft != null)
        {
            _buttonBoostLeft.OnUpdate(dt);
        }

        if (_buttonBoostRight != null)
        {
           _buttonBoostRight.OnUpdate(dt);
        }

        if (_buttonBoostRight2 != null)
        {
            _buttonBoostRight2.OnUpdate(dt);
        }
    }

    #region REVERSE PROMPT

    /// <summary>
    /// Stuck means a flat speed of at most 1 mph while trying to go forward. After 1 s stuck the
    /// prompt is required, and once shown it stays required while the player is reversing. When no
    /// longer required, it only hides on a frame where the blink root is already invisible or
    /// absent, so it never vanishes mid-flash.
    /// </summary>
    private void UpdateReversePrompt(float dt)
    {
        bool isMowerStuck = false;
        bool isReversePromptRequired = false;

        // Without a mower facade the mower never counts as stuck, and the stuck timer resets.
        if (Facades<MowerFacade>.Instance != null)
        {
            isMowerStuck = (Facades<MowerFacade>.Instance._pMowerFlatSpeed <= REVERSE_PROMPT_MOWER_STUCK_SPEED)
                && Facades<MowerFacade>.Instance._pMowerIsTryingToGoForward;
        }

        if (isMowerStuck)
        {
            _mowerStuckTimer += dt;
        }
        else
        {
            _mowerStuckTimer = 0;
        }

        isReversePromptRequired = (_mowerStuckTimer >= REVERSE_PROMPT_MOWER_STUCK_TIME)
            || (_isShowingReversePrompt
                && Facades<MowerFacade>.Instance._pMowerIsTryingToReverse);

        if (isReversePromptRequired && !_isShowingReversePrompt)
        {
            ShowReversePrompt();
        }
        else if (_isShowingReversePrompt && !isReversePromptRequired)
        {
            if (_reversePromptBlinkRoot == null || _reversePromptBlinkRoot.alpha == 0)
            {
                HideReversePrompt();
            }
        }

        if (_isShowingReversePrompt)
        {
            _reversePromptTimer += dt;

            if (_reversePromptBlinkRoot != null)
            {
                // Example with a 1 s period and a 0.6 ratio: a timer of 2.3 gives progress 0.3
                // (visible), and 2.7 gives 0.7 (hidden).
                float progress = (_reversePromptTimer % REVERSE_PROMPT_BLINK_PERIOD) / REVERSE_PROMPT_BLINK_PERIOD;
                _reversePromptBlinkRoot.alpha = (progress < REVERSE_PROMPT_BLINK_RATIO) ? 1 : 0;
            }
        }

        if (_reverseAudioSource != null)
        {
            // The reverse sound follows the visible half of the blink, so it starts and stops in
            // step with the flashing; with no blink root it plays while the prompt shows.
            bool isReverseSoundRequired = _isShowingReversePrompt
                && (_reversePromptBlinkRoot == null || _reversePromptBlinkRoot.alpha > 0);
            if (isReverseSoundRequired && !_reverseAudioSource.isPlaying)
            {
                Debug.Log("[Screen_HUD] Play reverse sound");
                _reverseAudioSource.Play();
            }
            else if (_reverseAudioSource.isPlaying && !isReverseSoundRequired)
            {
                Debug.Log("[Screen_HUD] Stop reverse sound");
                _reverseAudioSource.Stop();
            }
        }
    }

    /// <summary>
    /// Restarts the blink cycle in its visible phase and shows the steering pointers alongside the
    /// popup.
    /// </summary>
    private void ShowReversePrompt()
    {
        _isShowingReversePrompt = true;
        _reversePromptTimer = 0;

        showTutorialSteering();

        if (_reversePromptPopup != null)
        {
            _reversePromptPopup.gameObject.SetActive(true);
        }

        if (_reversePromptBlinkRoot != null)
        {
            _reversePromptBlinkRoot.alpha = 1;
        }
    }

    /// <summary>
    /// Also hides the steering pointers; the blink timer is reset on the next show rather than
    /// here.
    /// </summary>
    private void HideReversePrompt()
    {
        _isShowingReversePrompt = false;

        hideTutorialSteering();

        if (_reversePromptPopup != null)
        {
            _reversePromptPopup.gameObject.SetActive(false);
        }
    }

    #endregion
}
