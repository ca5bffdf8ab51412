/*
 * Runs one HUD boost button: it starts the assigned boost when tapped or when a named input button
 * goes down, and it redraws itself from ManagerBoost state. The owner sets _pType, which picks the
 * icon from Screen_HUD's icon list. It then calls OnShowScreen once and OnUpdate every frame;
 * OnUpdate polls input before redrawing. The redraw sets the currency sprites, the cooldown fill
 * and the particle effect, and it shakes _shakeRoot around its saved screen position while the
 * boost is active. Until a type is set, _type holds the NUM_BOOST_TYPES sentinel, which hides the
 * root and makes presses do nothing.
 */
using UnityEngine;

public class Screen_HUDBoostButton : MonoBehaviour {
	public const string SPRITE_BACKGROUND_COWBELL	= "boostButtonPanel_Blue";
	public const string SPRITE_TAG_COWBELL			= "boostCowbellLabel";
	public const string SPRITE_ICON_COWBELL			= "cowbellIcon";

	public const string SPRITE_BACKGROUND_MOOLAH	= "boostButtonPanel_Green";
	public const string SPRITE_TAG_MOOLAH			= "boostMoolahLabel";
	public const string SPRITE_ICON_MOOLAH			= "moolahNote";

	public UIWidget _root;
	public UIWidget _shakeRoot;			// Moved around while the boost is active

	public UISprite _iconSprite;		// Changes per boost type

	public UISprite _backgroundGrey;
	public UISprite _backgroundColour;	// Fills back up while the boost cools down
	public UIWidget _currencyTag;		// Changes per cost type. Whole thing turns off when boost is active

	// Currency tag
	public UISprite _currencyBg;
	public UISprite _currencyIconCowbell;
	public UISprite _currencyIconMoolah;
	public UILabel _currencyValue;

	public UIButton _buttonRef;			// Drives button interaction
	public ParticleSystem _activeFx;	// Plays while a boost is in use

	public float _shakeRadius;
	public float _shakePeriod;

	public string _inputButton;			// e.g. "Boost1", "Boost2", "Boost3"


	/// <summary>
	/// The setter copies the icon name from the first non-null entry in
	/// Screen_HUD.Instance._boostIcons whose _boostType matches. A null name clears the sprite, and
	/// no match keeps the previous sprite. Screen_HUD.Instance must exist whenever _iconSprite is
	/// assigned.
	/// </summary>
	public GameDefines.EBoostType _pType {
		get { return _type; }
		set {
			_type = value;

			// update the boost icon
			if (_iconSprite != null) {
				for (int i = 0; i < Screen_HUD.Instance._boostIcons.Length; ++i) {

					var item = Screen_HUD.Instance._boostIcons[i];
					if (item == null) {
						continue;
					}
					else if (item._boostType != _type) {
						continue;
					}
					
					if (item._boostIconName != null) {
						_iconSprite.spriteName = item._boostIconName;
					}
					else {
						_iconSprite.spriteName = string.Empty;
					}

					break;
				}
			}
		}
	}

	/// <summary>
	/// NUM_BOOST_TYPES serves as the "unset" sentinel, so any value at or above it counts as having
	/// no type.
	/// </summary>
	private bool _pHasTypeSet {
		get { return (_type < GameDefines.EBoostType.NUM_BOOST_TYPES); }
	}


	void Awake() {
		_uiRoot = GetComponentInParent<UIRoot>();
		
		if (_buttonRef != null) {
			// EnableButton and DisableButton work through _button, so without _buttonRef they do
			// nothing.
			_button = _buttonRef.EnsureComponent<ScreenButton>();
		}
	}


	public void OnShowScreen() {
		UpdateAppearance(0f);
	}


	/// <summary>
	/// Input is polled before the redraw so that the appearance reflects this press in the same
	/// call.
	/// </summary>
	public void OnUpdate(float dt) {
		if (!string.IsNullOrEmpty(_inputButton)) {
			if (Input.GetButtonDown(_inputButton)) {
				OnButtonPressed();
			}
		}

		UpdateAppearance(dt);
	}


	/// <summary>
	/// The guards run in this order: type set, manager present, boost activatable. Only then does
	/// affordability choose between triggering the boost and offering a quick purchase.
	/// </summary>
	public void OnButtonPressed() {
		if (!_pHasTypeSet) {
			return;
		}

		if (!ManagerBoost._pExists) {
			return;
		}

		if (!ManagerBoost._pInstance.CanBoostBeActivated(_type)) {
			return;
		}

		bool isPremiumCurrency;
		int currencyValue;
		// currencyValue comes back with the affordability answer and is reused below as the amount
		// for the quick-purchase check.
		bool canAffordBoost = ManagerBoost._pInstance.CanAffordBoostUsage(_type, out isPremiumCurrency, out currencyValue);
		if (canAffordBoost) {
			if (ManagerBoost._pInstance.TriggerBoost(_pType, true)) {
				// Track the boost being activated
				if (Facades<TrackingFacade>.Instance != null) {
					// For example, a premium-priced boost logs "<type name>:Moolah" under "Boosts:
					// Level 3" when the current mission index is 3.
					string boostName = _type.ToString() + ":" + (isPremiumCurrency ? "Moolah" : "Cowbell");
					Facades<TrackingFacade>.Instance.LogParameterMetric("Boosts: Level " + GameDefines.GlobalDefines._pCurrentMissionIndex, new System.Collections.Generic.Dictionary<string, string>() {
						{"Boost", boostName}
					});
				}
				//Play boost SFX
				SFXTriggerManager.Instance.Fire2d("Hud_StartBoost");
			}
		}
		else if (playerProgressionFacade.Instance._pTutorialLevel >= 4) {
			// The quick-purchase offer appears only from tutorial level 4 upward; below that, an
			// unaffordable press does nothing.
			MoolahBundles.CheckQuickPurchase(currencyValue, true, true, "QuickPurchase");
		}
	}


	public void EnableButton(object context) {
		if (_button != null) {
			_button.RequestDisableInput(false, context);
		}
	}


	public void DisableButton(object context) {
		if (_button != null) {
			_button.RequestDisableInput(true, context);
		}
	}


	/// <summary>
	/// Unlike OnButtonPressed, this method does not check ManagerBoost._pExists, so a manager
	/// instance must exist once a type is set.
	/// </summary>
	void UpdateAppearance(float dt) {
		if (_type == GameDefines.EBoostType.NUM_BOOST_TYPES) {
			SetVisible(false);
			return;
		}

		bool isPremiumCurrency;
		int currencyValue;
		bool canAffordBoost = ManagerBoost._pInstance.CanAffordBoostUsage(_type, out isPremiumCurrency, out currencyValue);
		SetCurrencyAppearance(canAffordBoost, isPremiumCurrency, currencyValue);

		UpdateStateAppearance(dt);

		SetVisible(true);
	}


	void SetVisible(bool value) {
		if (_root == null) {
			return;
		}

		_root.gameObject.SetActive(value);
	}


	/// <summary>
	/// Both backgrounds get the same sprite. The coloured one's fillAmount, set later, is what
	/// shows cooldown progress over the grey one.
	/// </summary>
	void SetCurrencyAppearance(bool canAfford, bool isPremiumCurrency, int currencyValue) {
		if (_backgroundGrey != null) {
			_backgroundGrey.spriteName = (isPremiumCurrency) ? SPRITE_BACKGROUND_MOOLAH : SPRITE_BACKGROUND_COWBELL;
		}

		if (_backgroundColour != null) {
			_backgroundColour.spriteName = (isPremiumCurrency) ? SPRITE_BACKGROUND_MOOLAH : SPRITE_BACKGROUND_COWBELL;
		}

		if (_currencyBg != null) {
			_currencyBg.spriteName = (isPremiumCurrency) ? SPRITE_TAG_MOOLAH : SPRITE_TAG_COWBELL;
		}

		setCurrencyIcon(isPremiumCurrency);

		if (_currencyValue != null) {
			_currencyValue.text = currencyValue.ToString();
		}
	}
	
	/// <summary>
	/// Exactly one of the two currency icons ends up active, whichever ones are assigned.
	/// </summary>
	private void setCurrencyIcon( bool isMoolah ) {
		if (_currencyIconCowbell != null) {
			_currencyIconCowbell.gameObject.SetActive( !isMoolah );
		}
		
		if (_currencyIconMoolah != null) {
			_currencyIconMoolah.gameObject.SetActive( isMoolah );
		}
	}

	/// <summary>
	/// There are three states: active (full fill, shake, tag hidden, effect on), cooling down (fill
	/// is 1 minus the normalized time remaining, so 0.25 remaining gives 0.75 filled) and idle. The
	/// idle state has full fill with no shake or effect.
	/// </summary>
	void UpdateStateAppearance(float dt) {
		float backgroundColourFill	= 1f;
		bool isShaking				= false;
		bool currencyTagActive		= true;
		bool activeFxActive			= false;

		if (ManagerBoost._pInstance.IsBoostActive(_type)) {
			backgroundColourFill	= 1f;
			isShaking				= true;
			currencyTagActive		= false;
			activeFxActive			= true;
		}
		else if (ManagerBoost._pInstance.IsBoostCoolingDown(_type)) {
			float cooldownRemaining = ManagerBoost._pInstance.GetNormalizedCoolDownTimeRemaining(_type);
			backgroundColourFill	= 1f - cooldownRemaining;
			isShaking				= false;
			currencyTagActive		= true;
			activeFxActive			= false;
		}
		else {
			backgroundColourFill	= 1f;
			isShaking				= false;
			currencyTagActive		= true;
			activeFxActive			= false;
		}


		if (_backgroundColour != null) {
			_backgroundColour.fillAmount = backgroundColourFill;
		}

		// Begin and end run only on transitions, so the pre-shake position is captured once per
		// activation and restored once when it ends.
		if (isShaking && !_isShaking) {
			BeginShake();
		}
		else if (_isShaking && !isShaking) {
			EndShake();
		}

		if (_isShaking) {
			UpdateShake(dt);
		}

		if (_currencyTag != null) {
			_currencyTag.gameObject.SetActive(currencyTagActive);
		}

		// The effect is played or stopped only when its state differs, so it does not restart
		// every frame.
		if (_activeFx	 != null) {
			if (activeFxActive && !_activeFx.isPlaying) {
				_activeFx.Play();
			}
			else if (_activeFx.isPlaying && !activeFxActive) {
				_activeFx.Stop();
			}
		}
	}


	// Used for shake
	float _pScreenScale {
		// This is the factor between shake coordinates and real screen pixels; at 1, shake
		// positions are raw screen pixels.
		get { return 1f; }
	}

	float _pScreenScaleInv {
		get { return 1f / _pScreenScale; }
	}

	/// <summary>
	/// The shake root's position is read and written in screen space through UICamera.mainCamera,
	/// so _shakeRadius is measured in screen pixels. The z depth survives the round trip.
	/// _shakeRoot must be assigned.
	/// </summary>
	Vector3 _pShakeRootPos {
		get { return _pScreenScaleInv * UICamera.mainCamera.WorldToScreenPoint(_shakeRoot.gameObject.transform.position); }
		set { _shakeRoot.gameObject.transform.position = UICamera.mainCamera.ScreenToWorldPoint(_pScreenScale * value); }
	}


	void BeginShake() {
		if (_isShaking) {
			return;
		}

		if (_root == null) {
			return;
		}

		// The resting position is saved before the first move so that EndShake can put the root
		// back.
		_preShakePos	= _pShakeRootPos;
		_pShakeRootPos	= PickShakePos();
		_shakeTimer		= _shakePeriod;
		_isShaking		= true;
	}


	Vector3 PickShakePos() {
		if (_root == null) {
			return Vector3.zero;
		}

		// The offset lies on a circle of radius _shakeRadius at a random angle. For example,
		// radius 4 and angle 0 give (+4, 0). It is always measured from _preShakePos, so repeated
		// jumps never drift.
		float	angle			= Random.Range(-Mathf.PI, Mathf.PI);
		Vector3	offsetAmount	= Vector3.zero;
		offsetAmount.x			= _shakeRadius * Mathf.Cos(angle);
		offsetAmount.y			= _shakeRadius * Mathf.Sin(angle);

		return _preShakePos + offsetAmount;
	}


	/// <summary>
	/// The root jumps to a new random spot each time the timer runs out. With _shakePeriod at zero
	/// or below, it jumps every frame.
	/// </summary>
	void UpdateShake(float dt) {
		if (!_isShaking) {
			return;
		}

		if (_shakeTimer > 0f) {
			_shakeTimer -= dt;
		}
		
		if (_shakeTimer <= 0f) {
			_pShakeRootPos = PickShakePos();
			_shakeTimer		= _shakePeriod;
		}
	}


	void EndShake() {
		if (!_isShaking) {
			return;
		}

		if (_root == null) {
			return;
		}

		_pShakeRootPos	= _preShakePos;
		_isShaking		= false;
	}


	UIRoot					_uiRoot;

	Vector3					_preShakePos;
	bool					_isShaking;
	float					_shakeTimer;

	/// <summary>
	/// The root starts hidden and unpressable until _pType is assigned.
	/// </summary>
	GameDefines.EBoostType	_type = GameDefines.EBoostType.NUM_BOOST_TYPES;

	ScreenButton			_button;
}
