using System.Text;
using UnityEngine;

/// <summary>
/// Base of every screen. ScreenFacade registers it once (OnRegisterScreen, then OnInitialise) and
/// hides it; a show activates it and tweens it in (OnShowScreen), an exit tweens it out (OnExitScreen)
/// and then hides it (OnScreenExitComplete), after which it is no longer updated.
/// </summary>
public abstract class ScreenBase : MonoBehaviour
{
	public enum ScreenTweenType
	{
		NONE,
		TweenIn,
		TweenOut
	}

	private const string LOG_TAG = "[ScreenBase] ";

	/// <summary>
	/// Seconds of unscaled time that a screen takes to tween in or out.
	/// </summary>
	public float _tweenTime = 0.3f;

	protected bool _isVisible;
	private bool _isShowing;
	private bool _isManualShow;
	private bool _isRegistered;
	private ScreenTweenType _tweenType = ScreenTweenType.NONE;
	private float _tweenTimer;
	private bool _isInputDisabled;
	private BooleanStateRequests _disableInputRequests;

	/// <summary>
	/// True while any screen shown through ScreenFacade.ManualShowScreen (a pop-up over the flow) shows.
	/// </summary>
	public static bool _pIsOverlayShowing
	{
		get { return Facades<ScreenFacade>.Instance != null && Facades<ScreenFacade>.Instance._pIsAnyManualScreenShowing; }
	}

	public bool _pIsShowing { get { return _isShowing; } }
	public bool _pIsManualShow { get { return _isManualShow; } }
	public bool _pIsTweening { get { return _tweenType != ScreenTweenType.NONE; } }
	public ScreenTweenType _pCurrentTweenType { get { return _tweenType; } }
	public bool _pIsInputEnabled { get { return !_isInputDisabled; } }

	protected virtual void Awake()
	{
		_disableInputRequests = new BooleanStateRequests(
			delegate(bool state) { _isInputDisabled = state; },
			delegate() { return _isInputDisabled; },
			false);
	}

	protected virtual void Update()
	{
		if (_tweenType == ScreenTweenType.NONE)
			return;

		_tweenTimer += RealTime.deltaTime;
		if (_tweenTimer < _tweenTime)
			return;

		if (_tweenType == ScreenTweenType.TweenIn)
		{
			_tweenType = ScreenTweenType.NONE;
		}
		else
		{
			FinishExit();
		}
	}

	protected virtual void OnRegisterScreen()
	{
	}

	protected virtual void OnInitialise()
	{
	}

	protected virtual void OnShowScreen()
	{
	}

	protected virtual void OnExitScreen()
	{
	}

	protected virtual void OnScreenExitComplete()
	{
	}

	#region Navigation

	public void Navigate(string linkName)
	{
		Navigate(linkName, true);
	}

	/// <summary>
	/// Follows a link of the flow location that shows this screen. With isCheckInput, nothing happens
	/// while the screen's input is disabled.
	/// </summary>
	public void Navigate(string linkName, bool isCheckInput)
	{
		if (isCheckInput && _isInputDisabled)
		{
			Debug.Log(LOG_TAG + name + " ignores " + linkName + " while its input is disabled");
			return;
		}

		FlowFacade flow = Facades<FlowFacade>.Instance;
		if (flow == null)
		{
			Debug.LogWarning(LOG_TAG + "No flow to follow " + linkName + " from " + name);
			return;
		}

		flow.NavigateFromScreen(this, linkName);
	}

	#endregion

	#region Input and widgets

	/// <summary>
	/// Input is disabled while any context requests it; the screen's buttons follow.
	/// </summary>
	public void RequestDisableInput(bool disable, object context)
	{
		if (_disableInputRequests == null)
			Awake();
		_disableInputRequests.RequestState(disable, context);
	}

	/// <summary>
	/// Switches every transition widget under root to the named set of tween positions.
	/// </summary>
	public void TryChangeWidgetSets(GameObject root, string set)
	{
		foreach (ScreenObjectTransitionWidget widget in root.GetComponentsInChildren<ScreenObjectTransitionWidget>(true))
			widget.TryChangeSet(set);
	}

	/// <summary>
	/// "STATIC_COLLISION" or "staticCollision" as "Static Collision".
	/// </summary>
	public static string formatCamelCaseForDebug(string text)
	{
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			bool wordStart = i == 0 || text[i - 1] == '_' || (char.IsUpper(c) && char.IsLower(text[i - 1]));
			if (c == '_')
				continue;
			if (wordStart && sb.Length > 0)
				sb.Append(' ');
			sb.Append(wordStart ? char.ToUpper(c) : char.ToLower(c));
		}
		return sb.ToString();
	}

	#endregion

	#region Show and exit (called by ScreenFacade)

	internal void RegisterScreen()
	{
		if (_isRegistered)
			return;
		_isRegistered = true;
		OnRegisterScreen();
	}

	internal void InitialiseScreen()
	{
		OnInitialise();
	}

	internal void ShowScreen(bool isManual)
	{
		if (_isShowing && _tweenType != ScreenTweenType.TweenOut)
			return;
		_isShowing = true;
		_isVisible = true;
		_isManualShow = isManual;
		gameObject.SetActive(true);
		_tweenType = ScreenTweenType.TweenIn;
		_tweenTimer = 0.0f;
		OnShowScreen();
	}

	internal void ExitScreen()
	{
		if (!_isShowing || _tweenType == ScreenTweenType.TweenOut)
			return;
		_tweenType = ScreenTweenType.TweenOut;
		_tweenTimer = 0.0f;
		OnExitScreen();
	}

	private void FinishExit()
	{
		_tweenType = ScreenTweenType.NONE;
		_isShowing = false;
		_isVisible = false;
		_isManualShow = false;
		OnScreenExitComplete();
		gameObject.SetActive(false);
	}

	#endregion
}
