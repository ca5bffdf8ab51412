/*
 * Drives a HUD bar that fills while the player keeps collecting grass, turns into a timed mower
 * boost when it is full, and then drains. Grass totals reach it through GrassCollected, which
 * switches between MOWING and NOTHING. Each LateUpdate runs the three state updates and then
 * writes the fill value to the sprite. The mower deltas are added when BOOSTING starts and
 * subtracted when it ends, either by draining or through StopBoosts. Tuning values come from the
 * ConfigData.ITarget members, which read from the attached ConfigFiles in Awake.
 */
using UnityEngine;
using MirevexEngine;

public class Screen_HUDMowBar : MonoBehaviour, ConfigData.ITarget
{
	private const string CONFIG_ID = "Power Play";

	/// <summary>
	/// Set in OnEnable and cleared in OnDisable, so _pInstance only finds an enabled bar.
	/// </summary>
	static Singleton<Screen_HUDMowBar> _singleton;
	public UISprite _barForeground;
	public UISprite _barWhiteout;
	public UIButton	_buttonRef;
	enum EBarState
	{
		MOWING,
		BOOSTING,
		NOTHING,
	}
	EBarState _state = EBarState.NOTHING;
	float _maxBarWidth = -1;
	float _numWhiteoutPulses = 15;
	float _maxWhiteoutAlpha = 0.6f;
	float _mowTimeToFull = 15;
	float _mowTimeToEmpty = 20;
	/// <summary>
	/// Grace window in seconds. GrassCollected keeps the bar in MOWING if the last increase
	/// happened within this long.
	/// </summary>
	float _mowTimeStreak = (1/3.0f);
	float _mowTimeDeplete = 7.5f;
	float _deltaRadius = 1;
	float _deltaSpeed = 10f;
	float _deltaTurnSpeed = 3;
	float _deltaTurnRadius = -0.6f; // turning radius is inverted so make sure we are negative
	float _timeLastIncrease;
	float _lastGrass;
	/// <summary>
	/// Fill amount in 0..1, shared by the three update methods. Every change goes through Clamp01.
	/// </summary>
	float _parametric;
	UIProgressBar _progressBar;
	ConfigFiles _configFiles;
	ScreenButton _button;
	/// <summary>
	/// While true, UpdateBoosting does nothing, so the bar neither drains nor ends a boost that is
	/// running.
	/// </summary>
	bool _overideBoosting;

	void ConfigData.ITarget.SetValue(ConfigData.IPath path, LitJson.JsonData valueData)
	{
		// Paths that match no case are ignored. When ReadFloat fails it only logs, and the field
		// keeps its previous value.
		switch(path._pFullPath)
		{
		case "NUM_WHITEOUT_PULSES": ConfigData.ReadFloat(valueData, delegate(float value) { _numWhiteoutPulses = value; }, delegate(string msg) { Debug.LogWarning(msg); }); break;
		case "MAX_WHITEOUT_ALPHA":	ConfigData.ReadFloat(valueData, delegate(float value) { _maxWhiteoutAlpha = value; }, delegate(string msg) { Debug.LogWarning(msg); }); break;
		case "MOW_TIME_TO_FULL":
			ConfigData.ReadFloat(valueData,
				delegate(float value) { _mowTimeToFull = value; }, delegate(string msg) { Debug.LogWarning(msg); });
			break;
		case "MOW_TIME_TO_EMPTY":
			ConfigData.ReadFloat(valueData,
				delegate(float value) { _mowTimeToEmpty = value; }, delegate(string msg) { Debug.LogWarning(msg); });
			break;
		case "MOW_TIME_STREAK":
			ConfigData.ReadFloat(valueData,
				delegate(float value) { _mowTimeStreak = value; }, delegate(string msg) { Debug.LogWarning(msg); });
			break;
		case "MOW_TIME_DEPLETE":
			ConfigData.ReadFloat(valueData,
				delegate(float value) { _mowTimeDeplete = value; }, delegate(string msg) { Debug.LogWarning(msg); });
			break;
		// The deltas are stored as magnitudes, so in ActivateBoosts only the activate flag decides
		// whether they are added or taken away.
		case "DELTA_RADIUS":
			ConfigData.ReadFloat(valueData,
				delegate(float value) { _deltaRadius = Mathf.Abs(value); }, delegate(string msg) { Debug.LogWarning(msg); });
			break;
		case "DELTA_SPEED":
			ConfigData.ReadFloat(valueData,
				delegate(float value) { _deltaSpeed = Mathf.Abs(value); }, delegate(string msg) { Debug.LogWarning(msg); });
			break;
		case "DELTA_TURNSPEED":
			ConfigData.ReadFloat(valueData,
				delegate(float value) { _deltaTurnSpeed = Mathf.Abs(value); }, delegate(string msg) { Debug.LogWarning(msg); });
			break;
		// Forced negative. A config value of 0.6 or -0.6 both store -0.6.
		case "DELTA_TURNCIRCLE":
			ConfigData.ReadFloat(valueData,
				delegate(float value) { _deltaTurnRadius = -Mathf.Abs(value); }, delegate(string msg) { Debug.LogWarning(msg); });
			break;
		}
	}
	
	/// <summary>
	/// Returns null for an unknown path. The turn circle is reported as a positive magnitude, so
	/// writing it back through SetValue gives the same negative field.
	/// </summary>
	LitJson.JsonData ConfigData.ITarget.GetValue(ConfigData.IPath path)
	{
		LitJson.JsonData json = null;
		switch(path._pFullPath) {
			case "NUM_WHITEOUT_PULSES":		json = new LitJson.JsonData(_numWhiteoutPulses); break;
			case "MAX_WHITEOUT_ALPHA":		json = new LitJson.JsonData(_maxWhiteoutAlpha); break;
			case "MOW_TIME_TO_FULL":		json = new LitJson.JsonData(_mowTimeToFull); break;
			case "MOW_TIME_TO_EMPTY":		json = new LitJson.JsonData(_mowTimeToEmpty); break;
			case "MOW_TIME_STREAK":			json = new LitJson.JsonData(_mowTimeStreak); break;
			case "MOW_TIME_DEPLETE":		json = new LitJson.JsonData(_mowTimeDeplete); break;
			case "DELTA_RADIUS":			json = new LitJson.JsonData(Mathf.Abs(_deltaRadius)); break;
			case "DELTA_SPEED":				json = new LitJson.JsonData(Mathf.Abs(_deltaSpeed)); break;
			case "DELTA_TURNSPEED":			json = new LitJson.JsonData(Mathf.Abs(_deltaTurnSpeed)); break;
			case "DELTA_TURNCIRCLE":		json = new LitJson.JsonData(Mathf.Abs(_deltaTurnRadius)); break;
		}
		
		return json;

	}
	
	void ConfigData.ITarget.SetArrayLength(ConfigData.IPath path, int length)
	{
		
	}
	
	int ConfigData.ITarget.GetArrayLength(ConfigData.IPath path)
	{
		return 0;
	}
	
	void ConfigData.ITarget.BeginRead(ConfigData.IPath path)
	{
	}
	
	void ConfigData.ITarget.EndRead(ConfigData.IPath path)
	{
	}
	
	/// <summary>
	/// There are no arrays or nested targets, so every path resolves directly against this
	/// component.
	/// </summary>
	ConfigData.ITarget ConfigData.ITarget.GetTarget(ConfigData.IPath path)
	{
		return this;
	}
	
	public static Screen_HUDMowBar _pInstance
	{
		get
		{
			return _singleton._pInstance;
		}
	}

	/// <summary>
	/// Turns the duration into a fill rate per second. For example, 15 s gives about 0.0667 per
	/// second.
	/// </summary>
	float _pMowTimeToFullInverted
	{
		get
		{
			return 1/_mowTimeToFull;
		}
	}

	float _pMowTimeToEmptyInverted
	{
		get
		{
			return 1/_mowTimeToEmpty;
		}
	}

	float _pMowTimeDepleteInverted
	{
		get
		{
			return 1/_mowTimeDeplete;
		}
	}

	bool _pIsMowing
	{
		get
		{
			return _state == EBarState.MOWING;
		}
	}
	bool _pIsBoosting
	{
		get
		{
			return _state == EBarState.BOOSTING;
		}
	}
	bool _pIsDormant
	{
		get
		{
			return _state == EBarState.NOTHING;
		}
	}
	
	/// <summary>
	/// The ScreenButton wrapper exists only when _buttonRef is assigned. Without it, EnableButton
	/// and DisableButton do nothing. Initialise must run before ReadConfig reads the default data.
	/// </summary>
	void Awake()
	{
		if (_buttonRef != null)
		{
			_button = _buttonRef.EnsureComponent<ScreenButton>();
		}

		_configFiles = GetComponent<ConfigFiles>();
		if(_configFiles != null) {
			_configFiles.Initialise();
			ReadConfig();
		}
	}

	void OnEnable()
	{
		_singleton.Set(this);
	}

	void OnDisable()
	{
		_singleton.Unset(this);
	}
	
	/// <summary>
	/// The order matters. If UpdateMowing reaches full and switches to BOOSTING, UpdateBoosting
	/// starts draining in the same frame.
	/// </summary>
	void LateUpdate()
	{	
		UpdateMowing();
		UpdateBoosting();
		UpdateNotMowing();
		
		setBarValue(_parametric);
	}

	public void whiteOutBar(float alpha)
	{
		_barWhiteout.alpha = alpha;
	}

	public void setMowHemOveride(bool onOff)
	{
		_overideBoosting = onOff;
	}
	
	public void ResetBar()
	{
		_state = EBarState.NOTHING;
		_timeLastIncrease = 0;
		_lastGrass = 0;
		_parametric = 0;
	}
	
	/// <summary>
	/// grass is compared against the previous call. For example, totals 10, 12, 12 give MOWING,
	/// then MOWING again if the second 12 arrives within _mowTimeStreak of the increase, and
	/// NOTHING after that. During a boost the tracking still updates but the state does not change.
	/// </summary>
	public void GrassCollected(float grass)
	{		
		bool increased = grass > _lastGrass;
		_lastGrass = grass;
		
		if(increased)
		{
			_timeLastIncrease = Time.realtimeSinceStartup;
		}
		else // update current timer and allow a bit of grace
		{
			if((Time.realtimeSinceStartup - _timeLastIncrease) <= _mowTimeStreak)
				increased = true;
		}
		
		if(_pIsBoosting)
			return;
		
		_state = increased ? EBarState.MOWING : EBarState.NOTHING;
	}

	public void EnableButton(object context)
	{
		if (_button != null)
		{
			_button.RequestDisableInput(false, context);
		}
	}

	public void DisableButton(object context)
	{
		if (_button != null)
		{
			_button.RequestDisableInput(true, context);
		}
	}
	
	void UpdateMowing()
	{
		if(!_pIsMowing)
			return;
		
		// With the default 15 s at 60 fps this adds about 0.0011 per frame, so the bar takes 15 s
		// of steady mowing to fill.
		_parametric = Mathf.Clamp01(_parametric + Time.deltaTime * _pMowTimeToFullInverted);
		
		if(_parametric >= 1)
		{
			SFXTriggerManager.Instance.Fire("CowMoo");
			
			// The state changes before the boosts are applied, so later GrassCollected calls
			// cannot pull the bar out of the boost.
			_state = EBarState.BOOSTING;
			GameplayEvents._pBoostTriggered.OnEvent(GameDefines.EBoostType.POWER_PLAY, false, false);
			ActivateBoosts(true);
		}
	}
	
	void UpdateNotMowing()
	{
		if(!_pIsDormant)
			return;
		
		_parametric = Mathf.Clamp01(_parametric - Time.deltaTime * _pMowTimeToEmptyInverted);
	}
	
	void UpdateBoosting()
	{
		if(_overideBoosting) // If the mowHem Overide is on do not update boost behaviour
			return;

		// The whiteout is reset only while the override is off, because the override returns
		// first.
		if(!_pIsBoosting) // Turn off white out if we aren't boosting.
		{
			_barWhiteout.alpha = 0;
			return;
		}
		
		_parametric = Mathf.Clamp01(_parametric - Time.deltaTime * _pMowTimeDepleteInverted);
		// (1 - cos) / 2 runs from 0 to 1, so alpha runs from 0 to _maxWhiteoutAlpha. With 15
		// pulses the bar flashes 15 times as it drains from 1 to 0, and alpha is 0 at both ends.
		_barWhiteout.alpha = (1 - Mathf.Cos(_parametric* _numWhiteoutPulses* 360* Mathf.Deg2Rad)) * _maxWhiteoutAlpha *0.5f;
		
		
		// When the drain finishes, the bar goes dormant and the deltas are removed.
		if(_parametric <= 0) {
			_state = EBarState.NOTHING;
			ActivateBoosts(false);
		}
	}
	
	/// <summary>
	/// Does nothing when there is no mower facade. Removal subtracts the current field values, so a
	/// delta changed by config while boosting will not cancel exactly.
	/// </summary>
	void ActivateBoosts(bool activate)
	{
		if(Facades<MowerFacade>.Instance != null)
		{
			MowerFacade mower = Facades<MowerFacade>.Instance;
			mower._pVortexRadius += (activate? _deltaRadius : -_deltaRadius);
			
			float topSpeed = 0;
			float unusedAccSpeed = 0;
			float unusedTurnSpeed = 0;
			
			mower.GetMowerPerformance(out topSpeed, out unusedAccSpeed, out unusedTurnSpeed);
			topSpeed += (activate? _deltaSpeed : -_deltaSpeed);
			mower.SetMowerPerformance(topSpeed, unusedAccSpeed, unusedTurnSpeed);
			
			float turnSpeed = 0;
			float turnRadius = 0;
			
			mower.GetMowerHandling(out turnSpeed, out turnRadius);
			turnSpeed += (activate? _deltaTurnSpeed : -_deltaTurnSpeed);
			// _deltaTurnRadius is negative, so activating lowers the turn radius value and
			// deactivating raises it again.
			turnRadius += (activate? _deltaTurnRadius : -_deltaTurnRadius);
			
			mower.SetMowerHandling(turnSpeed, turnRadius);
			
		}
	}
	
	/// <summary>
	/// Starts a boost from any fill level, and the drain begins from the current _parametric. At 0
	/// the boost ends on the next LateUpdate, because the drain already reads 0.
	/// </summary>
	public void activateBoost()
	{
		if(_pIsBoosting)
			return;

		_state = EBarState.BOOSTING;
		GameplayEvents._pBoostTriggered.OnEvent(GameDefines.EBoostType.POWER_PLAY, false, false);
		ActivateBoosts(true);
	}
	
	/// <summary>
	/// _parametric is left as it is. UpdateNotMowing then empties it at the _mowTimeToEmpty rate.
	/// </summary>
	public void StopBoosts()
	{
		if (_state != EBarState.BOOSTING)
			return;

		_state = EBarState.NOTHING;
		ActivateBoosts(false);
	}

	void setBarValue(float decimalProgress)
	{
		if(_barForeground == null)
			return;
		
		_barForeground.fillAmount = decimalProgress;
	}

	/// <summary>
	/// Without ConfigFiles or default data, the field initialisers stay in effect.
	/// </summary>
	void ReadConfig()
	{
		if(_configFiles == null) {
			return;
		}

		if(_configFiles._pDefaultConfigData == null) {
			return;
		}

		ConfigData.ReadConfig(this, _configFiles._pDefaultConfigData);

	}
}
