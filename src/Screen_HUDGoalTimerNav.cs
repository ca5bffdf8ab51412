/*
 * Shows a HUD strip for the current mission's chosen goal, made of its icon, an mm:ss countdown
 * and an arrow turning from the mower toward the goal on screen. LateUpdate re-picks the goal,
 * derives the display mode from it (or from _forceMode) and refreshes the timer text. FixedUpdate
 * turns the arrow with a spring. Each mode change toggles the elements and then re-centres the
 * visible boxes side by side. Reset clears the goal and forces OFF at start and when a mission is
 * finalized.
 */
using UnityEngine;

public class Screen_HUDGoalTimerNav : MonoBehaviour {
	private const string LOG_TAG = "[Screen_HUDGoalTimerNav] ";


	public enum EMode {
		OFF,
		TIMER_ONLY,
		ARROW_ONLY,
		TIMER_ARROW
	}


	public UIWidget		_background;
	public UISprite		_icon;
	public UILabel		_timer;
	public UISprite		_arrow;
	public float		_arrowOffsetAngle;
	public float		_arrowSpring;
	public float		_arrowDamping;

	public UIWidget		_iconBox;
	public UIWidget		_timerBox;
	public UIWidget		_arrowBox;
	public UIWidget		_boxParent;
	public float		_boxSpacing;
	public float		_boxBorder;

	public bool			_isForceMode;
	public EMode		_forceMode;


	/// <summary>
	/// Reset forces a layout pass even though _mode already starts as OFF, so every element is
	/// hidden from the first frame.
	/// </summary>
	void Start() {
		Reset();
	}


	/// <summary>
	/// The arrow runs on the fixed step so that the spring always integrates with a constant dt.
	/// </summary>
	void FixedUpdate() {
		UpdateArrow(Time.fixedDeltaTime);
	}


	/// <summary>
	/// The timer runs last because it reads the mode that RefreshMode has just set this frame.
	/// </summary>
	void LateUpdate() {
		RefreshTargetGoal();
		RefreshMode();
		UpdateTimer();
	}


	public void OnMissionFinalized() {
		Reset();
	}


	void Reset() {
		_targetGoal = null;
		SetMode(EMode.OFF, true);
		_arrowAngleSpeed = 0f;
	}


	/// <summary>
	/// Without a manager or session, the previous target is kept unchanged.
	/// </summary>
	void RefreshTargetGoal() {
		if (MissionManager._pInstance == null) {
			return;
		}

		MissionSession session = MissionManager._pInstance._pCurrentSession;
		if (session == null) {
			return;
		}

		MissionGoal firstGoal = null;
		// This keeps the first goal, in ForEachGoal order, that is unachieved, achievable and
		// attemptable, and that either wants navigation or is an active timed goal. Later matches
		// are ignored.
		session.ForEachGoal(delegate(MissionGoal g) {

			if (g._pIsAchieved) {
				return;
			}

			if (!g._pIsAchievable) {
				return;
			}

			if (!g._pIsAttemptable) {
				return;
			}

			if (g._pIsWantNavigation || (g._pIsTimedGoal && g._pIsActive)) {
				if (firstGoal == null) {
					firstGoal = g;
				}
			}

		}, false);

		// When nothing matches, the target becomes null, which drives the mode to OFF.
		SetTargetGoal(firstGoal);
	}


	/// <summary>
	/// The icon sprite changes only when the target itself changes.
	/// </summary>
	void SetTargetGoal(MissionGoal newTargetGoal) {
		if (_targetGoal == newTargetGoal) {
			return;
		}
		
		_targetGoal = newTargetGoal;

		if (_icon != null) {
			_icon.spriteName = (_targetGoal != null ? _targetGoal._pGuiIconName : string.Empty);
		}
	}


	/// <summary>
	/// The timer needs an active timed goal, and the arrow needs the navigation flag; each alone
	/// gives the matching single mode.
	/// </summary>
	EMode GetTargetGoalMode() {
		if (_targetGoal == null) {
			return EMode.OFF;
		}

		bool requestTimer	= (_targetGoal._pIsActive && _targetGoal._pIsTimedGoal);
		bool requestArrow	= _targetGoal._pIsWantNavigation;

		if	   (requestTimer && requestArrow) return EMode.TIMER_ARROW;
		else if(requestTimer				) return EMode.TIMER_ONLY;
		else if(requestArrow				) return EMode.ARROW_ONLY;
		else								  return EMode.OFF;
	}


	void RefreshMode() {
		EMode newMode = (_isForceMode ? _forceMode : GetTargetGoalMode());
		SetMode(newMode, false);
	}


	/// <summary>
	/// isForce bypasses the equality check so that layout re-runs even when the mode is unchanged.
	/// </summary>
	void SetMode(EMode newMode, bool isForce) {
		if (_mode == newMode && !isForce) {
			return;
		}

		_mode = newMode;

		RefreshLayout();
	}


	void RefreshLayout() {
		switch (_mode) {
			
			case EMode.OFF: {
				SetElementsEnabled(false, false, false, false);
			} break;
			
			case EMode.TIMER_ONLY: {
				SetElementsEnabled(true, true, true, false);
			} break;

			case EMode.ARROW_ONLY: {
				SetElementsEnabled(false, false, false, true);
			} break;

			case EMode.TIMER_ARROW: {
				SetElementsEnabled(true, true, true, true);
			} break;
		}

		RefreshBoxLayout();
	}


	/// <summary>
	/// Null widgets are skipped, so any element may be left unassigned.
	/// </summary>
	void SetElementsEnabled(bool enableBg, bool enableIcon, bool enableTimer, bool enableArrow) {
		System.Action<UIWidget, bool> SetActive = delegate(UIWidget w, bool v) {
			if (w == null) {
				return;
			}

			w.gameObject.SetActive(v);
		};

		SetActive(_background , enableBg	);
		SetActive(_icon		  , enableIcon	);
		SetActive(_timer	  , enableTimer	);
		SetActive(_arrow	  , enableArrow	);
	}


	void UpdateTimer() {
		if (_mode != EMode.TIMER_ARROW && _mode != EMode.TIMER_ONLY) {
			return;
		}

		if (_targetGoal == null) {
			return;
		}

		if (_timer == null) {
			return;
		}

		// For example, 125.7 seconds gives 2 minutes and 5 seconds, shown as "02:05". D2 pads to
		// two digits, but 100 minutes or more shows three.
		int min	= (int)( _targetGoal._pGoalTimer / 60f );
		int sec = (int)( _targetGoal._pGoalTimer % 60f );
		
		_timer.text = min.ToString("D2") + ":" + sec.ToString("D2");
	}


	void UpdateArrow(float dt) {
		if (_mode != EMode.TIMER_ARROW && _mode != EMode.ARROW_ONLY) {
			return;
		}

		if (_targetGoal == null) {
			return;
		}

		if (_arrow == null) {
			return;
		}

		Vector3 targetPos = Vector3.zero;
		if (!_targetGoal.GetNavigationPos(out targetPos)) {
			return;
		}
		
		if (Facades<MowerFacade>.Instance == null) {
			return;
		}
		
		if (Facades<MowerFacade>.Instance._pUnityCamera == null) {
			return;
		}

		// The result is in screen pixels, and a negative z means the goal is behind the camera.
		targetPos = Facades<MowerFacade>.Instance._pUnityCamera.WorldToScreenPoint(targetPos);

		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		max.x = Screen.width;
		max.y = Screen.height;
		
		// Behind the camera the projection comes out mirrored, so each axis snaps to the opposite
		// screen edge. For example, on an 800-wide screen, x = 100 (left of centre 400) becomes
		// 800. A value exactly on the centre is left as is.
		if (targetPos.z < 0f) {
			Vector3 center = 0.5f * (min + max);

			if (targetPos.x < center.x) {
				targetPos.x = max.x;
			}
			else if (targetPos.x > center.x) {
				targetPos.x = min.x;
			}
			
			if (targetPos.y < center.y) {
				targetPos.y = max.y;
			}
			else if (targetPos.y > center.y) {
				targetPos.y = min.y;
			}

			targetPos.z = 0f;
		}

		Vector3 mowerPos = Facades<MowerFacade>.Instance._pUnityCamera.WorldToScreenPoint(Facades<MowerFacade>.Instance._pMowerPosition);

		Vector3 dirV = (targetPos - mowerPos);
		
		Vector3 arrowAngles	= _arrow.transform.eulerAngles;

		// Atan2(x, y) measures clockwise from screen up, and the value is negated for the z
		// rotation. _arrowOffsetAngle accounts for the sprite's own orientation. A target straight
		// to the right gives 90°, so the aim is offset − 90.
		float arrowAngleTarget = _arrowOffsetAngle - Mathf.Atan2(dirV.x, dirV.y) * Mathf.Rad2Deg;

		{
			// da is wrapped into [−180, 180] so the spring turns the short way. For example,
			// current 350 and target 10 give da = 340, which wraps to −20.
			float da = arrowAngles.z - arrowAngleTarget;
			while (da < -180f) {
				da += 360f;
			}

			while (da > 180f) {
				da -= 360f;
			}

			// StepSpring updates da and the persisted _arrowAngleSpeed in place; the new da is
			// then added back onto the target.
			MathHelper.StepSpring (ref da, ref _arrowAngleSpeed, _arrowSpring, _arrowDamping, 0f, 1f, dt);

			arrowAngles.z = (arrowAngleTarget + da);
		}

		_arrow.transform.eulerAngles = arrowAngles;
	}


	/// <summary>
	/// Lines up the visible boxes left to right, centred on zero, with _boxSpacing between them.
	/// This reads activeSelf, so it must run after SetElementsEnabled. For example, an icon of
	/// width 40 and a timer of width 60 with spacing 10 give boxW 110: the icon goes at −55 and the
	/// timer at −5.
	/// </summary>
	void RefreshBoxLayout() {
		float boxW = 0f;

		float iconBoxW = 0f;
		if (_iconBox != null && _icon != null && _icon.gameObject.activeSelf) {
			iconBoxW = _iconBox.width;
			boxW += iconBoxW + _boxSpacing;
		}

		float timerBoxW = 0f;
		if (_timerBox != null && _timer != null && _timer.gameObject.activeSelf) {
			timerBoxW = _timerBox.width;
			boxW += timerBoxW + _boxSpacing;
		}

		float arrowBoxW = 0f;
		if (_arrowBox != null && _arrow != null && _arrow.gameObject.activeSelf) {
			arrowBoxW = _arrowBox.width;
			boxW += arrowBoxW + _boxSpacing;
		}

		// back last as offset (but not if it's zero - will kill -ve boxW values!)
		if (boxW > 0f)
			boxW -= _boxSpacing;

		float px = -0.5f * boxW;

		if (iconBoxW > 0f) {
			Vector3 localPos = _iconBox.transform.localPosition;
			localPos.x = px;
			_iconBox.transform.localPosition = localPos;
			px += iconBoxW + _boxSpacing;
		}

		if (timerBoxW > 0f) {
			Vector3 localPos = _timerBox.transform.localPosition;
			localPos.x = px;
			_timerBox.transform.localPosition = localPos;
			px += timerBoxW + _boxSpacing;
		}

		if (arrowBoxW > 0f) {
			Vector3 localPos = _arrowBox.transform.localPosition;
			localPos.x = px;
			_arrowBox.transform.localPosition = localPos;
			px += arrowBoxW + _boxSpacing;
		}

		if (_background != null) {
			// For example, boxW 110 with a border of 8 makes the background 126 wide.
			_background.width = (int)(boxW + 2f * _boxBorder);
		}
	}


	public EMode			_pMode		{ get { return _mode; } }
	EMode					_mode		= EMode.OFF;

	MissionGoal				_targetGoal	= null;

	/// <summary>
	/// Angular velocity carried between FixedUpdate calls; Reset zeroes it.
	/// </summary>
	float					_arrowAngleSpeed = 0f;
}
