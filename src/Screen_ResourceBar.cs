/*
 * Keeps the resource bar in step with the player: currency labels, level and XP percentage, an XP
 * fill bar that tweens on XP changes, milk-bottle fuel icons, and short fading flashes on the
 * cowbell and cash icons. Update runs the flash fades and the bar tween every frame, while Refresh
 * rewrites labels and fuel only when the screen is visible. Level and XP come from an optional
 * override source, falling back to playerProgressionFacade. Currencies always come from
 * playerProgressionFacade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameDefines;

public class Screen_ResourceBar : ProjectScreenBase
{
	/// <summary>
	/// Seconds the XP bar takes to tween to a new value; FLASH_TWEEN_DUR is how long a flash takes
	/// to fade out.
	/// </summary>
	const float BAR_TWEEN_DUR = 0.5f;
	const float FLASH_TWEEN_DUR = 0.2f;

	static Screen_ResourceBar _instance;
	public static Screen_ResourceBar Instance { get { return _instance; } }

	public UISprite _tutorialPointer;

	[Serializable]
	public class MilkBottle {
		public UISprite _milkEmpty;
		public UISprite _milkFull;
	}

	public MilkBottle[] _milkBottles;

	public UISprite _levelBar;

	public UILabel _cowBellsValueLabel;
	public UILabel _poundNotesValueLabel;
	public UILabel _levelLabel;
	public UILabel _levelPercentLabel;

	public UISprite _cowbellFlash;
	public UISprite _cashFlash;

	float _cowbellFlashTime = 0f;
	float _cashFlashTime = 0f;
	float levelBarWidth = -1f;

	public GameObject _screenRef;
	public UIPanel _panelRef;

	public GameObject _buyMoolahHighLight;
	public UIButton _buyMoolahBtnRef;


	float _targetXPBarTween;
	float _startXPBarTween;
	/// <summary>
	/// Last XP and level seen by UpdateLevelBar; any change in XP starts a new tween.
	/// </summary>
	int _lastKnownXPValue;
	int _lastKnownLevelValue;
	float _barTweenTime;

	ScreenButton _buyMoolahBtn;

	IPlayerLevelSource _playerLevelSourceOverride;
	IPlayerLevelSource _pPlayerLevelSourceCurrent
	{
		get
		{
			return _playerLevelSourceOverride != null ? _playerLevelSourceOverride : playerProgressionFacade.Instance;
		}
	}

	/// <summary>
	/// Write-only; assigning null returns to playerProgressionFacade, and Refresh runs only when
	/// the reference actually changes.
	/// </summary>
	public IPlayerLevelSource _pPlayerLevelSourceOverride
	{
		set
		{
			if ((object)_playerLevelSourceOverride != (object)value) {
				_playerLevelSourceOverride = value;
				Refresh();
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();	// Important!

		if (_buyMoolahBtnRef != null)
		{
			// Adds the ScreenButton if it is missing; the buy-button show, hide, enable and
			// disable calls below use it.
			_buyMoolahBtn = _buyMoolahBtnRef.EnsureComponent<ScreenButton>();
		}
	}

	protected override void Update()
	{
		base.Update();	// Important!

		//COWBELL FLASH
		if (_cowbellFlashTime > 0)
		{
			_cowbellFlashTime -= RealTime.deltaTime;
			_cowbellFlash.alpha = (_cowbellFlashTime / FLASH_TWEEN_DUR);
		}
		else
		{
			_cowbellFlash.alpha = 0f;
		}
		
		//CASH FLASH
		if (_cashFlashTime > 0)
		{
			_cashFlashTime -= RealTime.deltaTime;
			_cashFlash.alpha = (_cashFlashTime / FLASH_TWEEN_DUR);
		}
		else
		{
			_cashFlash.alpha = 0f;
		}

		UpdateLevelBar();
	}

	protected override void OnRegisterScreen()
	{
		base.OnRegisterScreen();
		_instance = this;
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		// reset last known level, so we don't tween up
		// if you were lucky to level up on the previous screen
		_lastKnownLevelValue = _pPlayerLevelSourceCurrent._pPlayerLevel;

		// also reset the flash time so it doesn't try to start the flashing
		_cowbellFlashTime = 0;

		Refresh();
	}

	/// <summary>
	/// Does nothing while hidden; OnShowScreen calls it again, so the values catch up when the
	/// screen appears.
	/// </summary>
	public void Refresh()
	{
		if (!_isVisible)
		{
			return;
		}

		updateTextFields();
		updateFuelGauge();
		UpdateLevelBar();
	}

	public void FlashCowbells()
	{
		_cowbellFlashTime = FLASH_TWEEN_DUR;
	}

	public void FlashCash()
	{
		_cashFlashTime = FLASH_TWEEN_DUR;
	}

	public void OnMoreMoolarPressed()
	{
		// During the moolah dialogue tutorial step, pressing here also advances that dialogue.
		if (playerProgressionFacade.Instance._pTutorialLevel == PlayerProgression_Tutorial.DialogueAchieveMoolah)
		{
			Screen_DialogueOverlay._pInstance.OnNextPressed();
		}

		PlaySoundGUINext();

		//track moolah popup
		if (Facades<TrackingFacade>.Instance != null)
		{
			Dictionary<string, string> prams = new Dictionary<string, string>();

			// Records where the shop was opened from as the tracking location plus the mission
			// index.
			prams.Add("From", Facades<TrackingFacade>.Instance._pCurrentLocation + ", Level " + GlobalDefines._pCurrentMissionIndex.ToString());

			Facades<TrackingFacade>.Instance.LogParameterMetric("Shop Visit", prams);
		}

		Navigate("Shop");
	}

	public void OnFuelPressed()
	{
		// Opens the fuel screen only when fuel is below the maximum.
		if (fuelManager.Instance.getFuelCount() != fuelManager.Instance.maxFuel)
		{
			PlaySoundGUINext();
			Navigate("Fuel");
		}
	}

	public void showTutorialPointer()
	{
		if (_tutorialPointer == null)
		{
			return;
		}

		_tutorialPointer.enabled = true;
	}

	public void hideTutorialPointer()
	{
		if (_tutorialPointer == null)
		{
			return;
		}

		_tutorialPointer.enabled = false;
	}

	/// <summary>
	/// Passes the caller's context along with each hide or input request, to the buy button here
	/// and to this screen in disableButtons and enableButtons.
	/// </summary>
	public void showBuyBtn(object context)
	{
		_buyMoolahBtn.RequestHide(false, context);
	}

	public void hideBuyBtn(object context)
	{
		_buyMoolahBtn.RequestHide(true, context);
	}

	public void disableBuyBtn(object context)
	{
		_buyMoolahBtn.RequestDisableInput(true, context);
	}

	public void enableBuyBtn(object context)
	{
		_buyMoolahBtn.RequestDisableInput(false, context);
	}

	public void disableButtons(object context)
	{
		RequestDisableInput(true, context);
	}
	public void enableButtons(object context)
	{
		RequestDisableInput(false, context);
	}

	//Determines the XP bar length/fill amount
	public void UpdateLevelBar()
	{
		// An XP change starts the tween from the current fill, and a level-up adds the levels
		// gained to the target. For example, fill 0.8 at level 3 and new XP at level 4 with
		// fraction 0.3 gives a target of 1.3. The tween then runs from 0.8 to 1.3, and Frac wraps
		// it so the bar fills to the end and restarts up to 0.3. After BAR_TWEEN_DUR the fill is
		// set to the exact fraction.
		float currFraction = playerProgressionFacade.GetPlayerXPFraction(_pPlayerLevelSourceCurrent._pPlayerLevel, _pPlayerLevelSourceCurrent._pPlayerXP);

		if (_lastKnownXPValue != _pPlayerLevelSourceCurrent._pPlayerXP)
		{
			_lastKnownXPValue = _pPlayerLevelSourceCurrent._pPlayerXP;
			_startXPBarTween = _levelBar.fillAmount;
			_targetXPBarTween = currFraction;

			// if we leveled up, set our percent to previous_percent + next_percent
			if (_pPlayerLevelSourceCurrent._pPlayerLevel > _lastKnownLevelValue)
			{
				_targetXPBarTween += (_pPlayerLevelSourceCurrent._pPlayerLevel - _lastKnownLevelValue);
			}

			_lastKnownLevelValue = _pPlayerLevelSourceCurrent._pPlayerLevel;

			_barTweenTime = 0;
		}

		if (_barTweenTime < BAR_TWEEN_DUR)
		{
			var progress = Easing.Ease(Easing.EaseType.QuintInOut, _barTweenTime, BAR_TWEEN_DUR, _startXPBarTween, _targetXPBarTween);
			_levelBar.fillAmount = Frac(progress);
		}
		else
		{
			_levelBar.fillAmount = currFraction;
		}

		// Time accumulates on every call, including calls made from Refresh.
		_barTweenTime += RealTime.deltaTime;
	}

	/// <summary>
	/// Keeps only the fractional part, so 1.3 gives 0.3 and 2.0 gives 0.
	/// </summary>
	float Frac(float v)
	{
		return (v - Mathf.Floor(v));
	}

	void updateTextFields()
	{
		_cowBellsValueLabel.text = playerProgressionFacade.Instance._pPlayerCowBells.ToString();
		_poundNotesValueLabel.text = playerProgressionFacade.Instance._pPlayerPremiumCurrency.ToString();
		
		_levelLabel.text = _pPlayerLevelSourceCurrent._pPlayerLevel.ToString();

		float currFraction = playerProgressionFacade.GetPlayerXPFraction(_pPlayerLevelSourceCurrent._pPlayerLevel, _pPlayerLevelSourceCurrent._pPlayerXP);
		// Floors the percentage, so 0.999 shows 99%.
		_levelPercentLabel.text = (Mathf.FloorToInt(currFraction * 100f)) + "%";
	}

	void updateFuelGauge()
	{
		if (_milkBottles == null || _milkBottles.Length == 0)
		{
			return;
		}

		for (int i = 0; i < _milkBottles.Length; i++)
		{ 
			if (_milkBottles[i] == null)
			{
				continue;
			}

			// Bottle i shows empty while fuelManager reports unit i as regenerating and full
			// otherwise; null entries are skipped.
			bool regenerating = fuelManager.Instance.isRegenerating(i);
			_milkBottles[i]._milkEmpty.gameObject.SetActive(regenerating);
			_milkBottles[i]._milkFull.gameObject.SetActive(!regenerating);
		}
	}
}
