using UnityEngine;

/// <summary>
/// Wraps a button: its input is enabled when the button itself wants it, no context requests it
/// disabled and its screen's input is enabled; it is hidden while any context requests it hidden.
/// </summary>
public class ScreenButton : MonoBehaviour
{
	private bool _wantInputEnabledSelf = true;
	private bool _isInputDisabled;
	private bool _isHidden;
	private bool _isForceTweenedInOnInputEnabled;
	private bool _wasInputEnabled = true;
	private BooleanStateRequests _disableRequests;
	private BooleanStateRequests _hideRequests;

	public bool _pWantInputEnabledSelf
	{
		get { return _wantInputEnabledSelf; }
		set
		{
			_wantInputEnabledSelf = value;
			Refresh();
		}
	}

	public bool _pIsInputEnabled
	{
		get
		{
			ScreenBase screen = GetComponentInParent<ScreenBase>();
			return _wantInputEnabledSelf && !_isInputDisabled && (screen == null || screen._pIsInputEnabled);
		}
	}

	/// <summary>
	/// When set, the button's transition widget tweens in whenever its input becomes enabled.
	/// </summary>
	public bool _pIsForceTweenedInOnInputEnabled
	{
		set { _isForceTweenedInOnInputEnabled = value; }
	}

	public void RequestDisableInput(bool disable, object context)
	{
		if (_disableRequests == null)
			_disableRequests = new BooleanStateRequests(delegate(bool state) { _isInputDisabled = state; }, delegate() { return _isInputDisabled; }, false);
		_disableRequests.RequestState(disable, context);
		Refresh();
	}

	public void RequestHide(bool hide, object context)
	{
		if (_hideRequests == null)
			_hideRequests = new BooleanStateRequests(delegate(bool state) { _isHidden = state; }, delegate() { return _isHidden; }, false);
		_hideRequests.RequestState(hide, context);
		gameObject.SetActive(!_isHidden);
	}

	void Update()
	{
		Refresh();
	}

	private void Refresh()
	{
		bool enabled = _pIsInputEnabled;
		UIButton button = GetComponent<UIButton>();
		if (button != null)
			button.isEnabled = enabled;

		if (enabled && !_wasInputEnabled && _isForceTweenedInOnInputEnabled)
		{
			ScreenObjectTransitionWidget widget = GetComponent<ScreenObjectTransitionWidget>();
			if (widget != null)
				widget.TweenIn();
		}
		_wasInputEnabled = enabled;
	}
}
