/*
 * Tweens a widget between a start state, made of its placed local position plus the current set's
 * offset, the set's scale and the set's colour, and its placed state. The placed position, scale
 * and colour are captured once, on the first call of any SetTo method or tween, and are the
 * tween-in end from then on. TweenIn and TweenOut restart a timer that Update advances on the
 * unscaled clock; Apply blends all three values by the elapsed fraction, backwards for a tween
 * out, and returns to IDLE when the time is up.
 */
using System;
using UnityEngine;

/// <summary>
/// Tweens a widget between its tween-in start (an offset from its placed position, a colour and a
/// scale, taken from the current named set) and its placed state.
/// </summary>
public class ScreenObjectTransitionWidget : MonoBehaviour
{
	public enum TweenType
	{
		IDLE,
		TWEEN_IN,
		TWEEN_OUT
	}

	/// <summary>
	/// One named set of tween-in start values.
	/// </summary>
	[Serializable]
	public class TransitionSet
	{
		public string _name = "Default";
		public Vector3 _startPosOffset = new Vector3(0, -100, 0);
		public Color _startColor = new Color(1, 1, 1, 0);
		public Vector3 _startScale = Vector3.zero;
		public float _tweenTime = 0.3f;
	}

	public TransitionSet[] _sets;

	private TransitionSet _set;
	private bool _isEndCaptured;
	private Vector3 _endPos;
	private Color _endColor;
	private Vector3 _endScale;
	private TweenType _tweenType = TweenType.IDLE;
	private float _timer;
	private bool _consideredTweenedIn = true;

	public TweenType _pTweenType { get { return _tweenType; } }
	public bool _pConsideredTweenedIn { get { return _consideredTweenedIn; } }

	private TransitionSet _pSet
	{
		get
		{
			// With no set chosen through TryChangeSet, the first entry of _sets is used, or a
			// default set when _sets is null or empty.
			if (_set == null)
				_set = _sets != null && _sets.Length > 0 ? _sets[0] : new TransitionSet();
			return _set;
		}
	}

	private UIWidget _pWidget { get { return GetComponent<UIWidget>(); } }

	private void CaptureEnd()
	{
		// Capturing only once keeps the placed state as the end; capturing again while the widget
		// sits at its start values would make the start the end.
		if (_isEndCaptured)
			return;
		_isEndCaptured = true;
		_endPos = transform.localPosition;
		_endScale = transform.localScale;
		// Without a UIWidget the end colour is white, and SetColor changes nothing.
		_endColor = _pWidget != null ? _pWidget.color : Color.white;
	}

	/// <summary>
	/// Switches to the named set of start values; false when there is none of that name.
	/// </summary>
	public bool TryChangeSet(string setName)
	{
		if (_sets != null)
			foreach (TransitionSet set in _sets)
				if (set._name == setName)
				{
					_set = set;
					return true;
				}
		return false;
	}

	public void SetToTweenInStartPos() { CaptureEnd(); transform.localPosition = _endPos + _pSet._startPosOffset; }
	public void SetToTweenInEndPos() { CaptureEnd(); transform.localPosition = _endPos; }
	public void SetToTweenInStartScale() { CaptureEnd(); transform.localScale = _pSet._startScale; }
	public void SetToTweenInEndScale() { CaptureEnd(); transform.localScale = _endScale; }
	public void SetToTweenInStartColor() { CaptureEnd(); SetColor(_pSet._startColor); }
	public void SetToTweenInEndColor() { CaptureEnd(); SetColor(_endColor); }

	public void SetStateConsideredTweenedIn(bool isTweenedIn)
	{
		_consideredTweenedIn = isTweenedIn;
	}

	public void TweenIn(bool isInstant = false)
	{
		StartTween(TweenType.TWEEN_IN, isInstant);
		_consideredTweenedIn = true;
	}

	public void TweenOut(bool isInstant = false)
	{
		StartTween(TweenType.TWEEN_OUT, isInstant);
		_consideredTweenedIn = false;
	}

	private void StartTween(TweenType type, bool isInstant)
	{
		CaptureEnd();
		_tweenType = type;
		// An instant tween starts with the full tween time already on the timer, so this Apply
		// sets the final values and returns to IDLE at once.
		_timer = isInstant ? _pSet._tweenTime : 0.0f;
		Apply();
	}

	void Update()
	{
		if (_tweenType == TweenType.IDLE)
			return;
		_timer += RealTime.deltaTime;
		Apply();
	}

	private void Apply()
	{
		// A tween time of zero or less counts as done at once. With a tween time of 0.3 and a
		// timer of 0.15, t is 0.5; a tween out then has amount 0.5, halfway between the start and
		// the placed values.
		float t = _pSet._tweenTime > 0.0f ? Mathf.Clamp01(_timer / _pSet._tweenTime) : 1.0f;
		float amount = _tweenType == TweenType.TWEEN_IN ? t : 1.0f - t;
		transform.localPosition = Vector3.Lerp(_endPos + _pSet._startPosOffset, _endPos, amount);
		transform.localScale = Vector3.Lerp(_pSet._startScale, _endScale, amount);
		SetColor(Color.Lerp(_pSet._startColor, _endColor, amount));
		if (t >= 1.0f)
			_tweenType = TweenType.IDLE;
	}

	private void SetColor(Color colour)
	{
		if (_pWidget != null)
			_pWidget.color = colour;
	}
}
