/*
 * Drives a HUD panel with a title, an icon and a percent readout with a fill bar for a
 * current-over-max value, shown and hidden through optional tween groups. Setting _pIsEnabled runs
 * the on tween, or the off tween whose completion callback deactivates the object; _isTweeningOff
 * marks that pending hide. setMaxValue and setCurrentValue both go through refreshPercent, which
 * updates the text and the bar together.
 */
using UnityEngine;

public class Screen_HUDInfoPanel : MonoBehaviour {
	public UILabel _titleLabel;
	public UISprite _iconSprite;
	public UILabel _textLabel;
	public UISprite _fillBar;
	/// <summary>
	/// −1 means no tween group; each trigger checks for a value of 0 or more before firing.
	/// </summary>
	public int _tweenGroupOn = -1;
	public int _tweenGroupOff = -1;
	public int _tweenGroupBump = -1;
	public UIWidget _tweenRoot;

	private float _fillBarWidth = -1;
	private float _maxValue = 100;
	private float _currentValue;
	private bool _isTweeningOff;

	public bool _pIsEnabled
	{
		get { return gameObject.activeSelf && !_isTweeningOff; }
		set
		{
			// A panel that is still running its off tween counts as disabled already, so enabling
			// it again keeps it shown.
			if (_pIsEnabled == value) {
				return;
			}

			if (value)
			{
				EnableInfoPanel();
			}
			else
			{
				DisableInfoPanel();
			}
		}
	}

	public bool _pIsValueMaxed
	{
		get { return _currentValue >= _maxValue; }
	}

	private float _pNormValue
	{
		// A max of zero or less reads as full, which avoids dividing by zero.
		get { return ( _maxValue > 0 ? _currentValue / _maxValue : 1.0f ); }
	}

	private void EnableInfoPanel()
	{
		// Clearing the flag makes a pending OnTweenOffFinished return early, so re-enabling during
		// the off tween is not undone.
		_isTweeningOff = false;
		gameObject.SetActive(true);
		if (_tweenGroupOn >= 0)
		{
			Screen_HUD.TriggerTween(_tweenRoot, _tweenGroupOn, null);
		}
	}

	private void DisableInfoPanel()
	{
		if (_tweenGroupOff >= 0)
		{
			_isTweeningOff = true;
			Screen_HUD.TriggerTween(_tweenRoot, _tweenGroupOff, OnTweenOffFinished);
		}
		else
		{
			// With no off tween group, the panel hides at once and the flag is never set.
			gameObject.SetActive(false);
		}
	}

	private void OnTweenOffFinished()
	{
		if (!_isTweeningOff)
		{
			return;
		}
		_isTweeningOff = false;
		gameObject.SetActive(false);
	}

	public void Bump()
	{
		if (_tweenGroupBump >= 0)
		{
			Screen_HUD.TriggerTween(_tweenRoot, _tweenGroupBump, null);
		}
	}

	public void SetTitle(string title)
	{
		if (_titleLabel == null)
		{
			return;
		}

		_titleLabel.text = title;
	}

	public void SetIcon(string newIconId)
	{
		if (_iconSprite == null)
		{
			return;
		}
		
		_iconSprite.spriteName = newIconId;
	}

	public void setMaxValue(float maxValue)
	{
		_maxValue = maxValue;
		refreshPercent();
	}

	public void setCurrentValue(float currentValue)
	{
		_currentValue = currentValue;
		refreshPercent();
	}

	public void refreshPercent()
	{
		setPercent(_pNormValue * 100.0f);
	}


	public void setPercent(float newPercent)
	{
		// The value is clamped, then floored. For example, 47.9 shows "47%", 150 shows "100%" and
		// 5 shows "05%".
		setText(Mathf.FloorToInt(Mathf.Clamp(newPercent, 0.0f, 100.0f)).ToString("D2") + "%");
		updateFillBar();
	}

	public void setText(string newText)
	{
		if (_textLabel == null)
		{
			return;
		}

		_textLabel.text = newText;
	}

	public void SetVisible(bool wantVisible)
	{
		System.Action<UIWidget, bool> SetActive = delegate(UIWidget w, bool v)
		{
			if (w == null)
			{
				return;
			}

			w.gameObject.SetActive(v);
		};

		SetActive(_iconSprite, wantVisible);
		SetActive(_fillBar	, wantVisible);
		SetActive(_textLabel, wantVisible);
	}

	void updateFillBar()
	{
		if (_fillBar == null)
		{
			return;
		}

		if (_fillBarWidth == -1)
		{
			_fillBarWidth = 1.0f;
		}
		// The bar uses the unclamped normalized value, not the clamped percent shown in the text.
		_fillBar.fillAmount = _pNormValue;
	}
}
