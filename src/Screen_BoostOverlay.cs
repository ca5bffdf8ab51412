/*
 * Boost overlay with two modes: a setup call fills the panel either with a boost's name,
 * description and icon or with a slot-unlock prompt and cost, and stores yes and no callbacks.
 * Setup disables the resource bar buttons. Either answer re-enables them, runs its callback and
 * navigates away. The last registered instance stays reachable through Instance until destroyed.
 */
using UnityEngine;

public class Screen_BoostOverlay : ScreenBase
{
    public UILabel _panelTitleText;
    public UILabel _panelBodyText;

    public UISprite _panelIcon;

    public UIButton _backButton;

    public UIButton _noButton;
    public UIButton _yesButton;
    public UILabel _costText;

    public UISprite _padlock;

    public GameObject _screenRef;

    public enum EBOOSTOVERLAYTYPE
    {
        BOOST_INFO_PANEL = 0,
        BOOST_UNLOCK_SLOT_PANEL,
        NUM_OVERLAY_TYPES,

        /// <summary>
        /// Shares the value of NUM_OVERLAY_TYPES, so the starting mode equals the invalid one.
        /// </summary>
        OVERLAY_TYPE_INVALID = NUM_OVERLAY_TYPES
    };

    public delegate void onNoCallBack();
    public delegate void onYesCallBack();

    static Screen_BoostOverlay _instance;

    //LUT
    const string BOOSTUNLOCK02 = "Boosts.BoostUnlock2";
    const string BOOSTUNLOCK03 = "Boosts.BoostUnlock3";
    const string BOOSTUNLOCKPROMPT02 = "Boosts.BoostUnlockPrompt2";
    const string BOOSTUNLOCKPROMPT03 = "Boosts.BoostUnlockPrompt3";

    EBOOSTOVERLAYTYPE _overlayMode = EBOOSTOVERLAYTYPE.NUM_OVERLAY_TYPES;
    onNoCallBack _onNoCallBAck;
    onYesCallBack _onYesCallBack;


    public static Screen_BoostOverlay Instance
    {
        get
        {
            return _instance;
        }
    }


    void OnDestroy()
    {
        // Clearing the static reference makes Instance return null once this screen is gone.
        _instance = null;
    }


    protected override void OnRegisterScreen()
    {
        base.OnRegisterScreen();

        _instance = this;
    }


    public void OnNoUnlockPressed()
    {
        // Presses during any screen tween are ignored, leaving the buttons, callback and
        // navigation untouched.
        if (Facades<ScreenFacade>.Instance != null && Facades<ScreenFacade>.Instance._pIsAnyScreenTweening)
        {
            return;
        }

        Screen_ResourceBar.Instance.enableButtons(this);

        // The stored callback runs before Navigate is called.
        _onNoCallBAck();

        Navigate("<<", false);
    }

    public void OnUnlockPressed()
    {
        if (Facades<ScreenFacade>.Instance != null && Facades<ScreenFacade>.Instance._pIsAnyScreenTweening)
        {
            return;
        }

        Screen_ResourceBar.Instance.enableButtons(this);

        _onYesCallBack();

        Navigate("<<", false);
    }

    public void setupUnlockSlotPanel(int slotNum, onNoCallBack onNo, onYesCallBack onYes)
    {
        _overlayMode = EBOOSTOVERLAYTYPE.BOOST_UNLOCK_SLOT_PANEL;

        _onNoCallBAck = onNo;
        _onYesCallBack = onYes;

        // Slot 3 uses the third-slot strings and a cost of 200; every other slot number uses the
        // second-slot strings and 50.
        if (slotNum == 3)
        {
            _panelBodyText.text = LocalisationFacade.Instance.GetString(BOOSTUNLOCK03);
            _panelTitleText.text = LocalisationFacade.Instance.GetString(BOOSTUNLOCKPROMPT03);
            _costText.text = 200.ToString();
        }
        else
        {
            _panelBodyText.text = LocalisationFacade.Instance.GetString(BOOSTUNLOCK02);
            _panelTitleText.text = LocalisationFacade.Instance.GetString(BOOSTUNLOCKPROMPT02);
            _costText.text = 50.ToString();
        }

        // Unlock mode shows the padlock in place of the boost icon and offers yes and no instead
        // of back.
        _panelIcon.enabled = false;
        _padlock.enabled = true;

        _backButton.gameObject.SetActive(false);

        _yesButton.gameObject.SetActive(true);
        _noButton.gameObject.SetActive(true);

        // The resource bar buttons stay disabled until OnNoUnlockPressed or OnUnlockPressed
        // enables them again.
        Screen_ResourceBar.Instance.disableButtons(this);
    }


    public void setupInfoPanel(GameDefines.EBoostType btype, string iconTex, onNoCallBack onNo, onYesCallBack onYes)
    {
        _overlayMode = EBOOSTOVERLAYTYPE.BOOST_INFO_PANEL;

        _onNoCallBAck = onNo;
        _onYesCallBack = onYes;

        // Info mode offers only the back button, though its yes and no callbacks are still stored.
        _backButton.gameObject.SetActive(true);

        _yesButton.gameObject.SetActive(false);
        _noButton.gameObject.SetActive(false);

        _padlock.enabled = false;

        _panelIcon.enabled = true;

        _panelBodyText.text = ManagerBoost._pInstance.GetBoostDescription(btype);
        _panelTitleText.text = ManagerBoost._pInstance.GetBoostName(btype);
        _panelIcon.spriteName = iconTex;

        Screen_ResourceBar.Instance.disableButtons(this);
    }
}
