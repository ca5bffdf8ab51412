/*
 * Shows messages from a provider one at a time: each tweens in, holds for _onScreenTime, tweens
 * out, and then the next one is pulled. The state goes WAITING_FOR_MESSAGE, MOVING_IN, IN,
 * MOVING_OUT and back to waiting. Tween-finished callbacks advance the moving states, and Update
 * ends the hold. OnNewMessage starts a message only while waiting; otherwise the message is picked
 * up after the current one leaves.
 */
using UnityEngine;

public class Screen_HUDMessage : MonoBehaviour {
	/// <summary>
	/// _pNextMessage returns null when nothing is pending, and OnMessageShown runs after each
	/// message is taken.
	/// </summary>
	public interface IMessageProvider {
		string _pNextMessage { get; }
		void OnMessageShown();
	}


	public UILabel			_messageTextLabel;
	public UIWidget			_messageWidget;
	public int				_tweenInGroup;
	public int				_tweenOutGroup;
	public float			_onScreenTime;

	private EMessageState	_currentState = EMessageState.WAITING_FOR_MESSAGE;
	private float			_stateTimer = 0;

	private IMessageProvider _messageProvider = null;
	public IMessageProvider	_pMessageProvider { set { _messageProvider = value; } }


	private void Update() {
		if (_stateTimer > 0) {
			// The hold uses NGUI's RealTime, so it is not affected by Time.timeScale.
			_stateTimer -= RealTime.deltaTime;
		}

		switch (_currentState) {
		case EMessageState.IN:
			if (_stateTimer <= 0) {
				_currentState = EMessageState.MOVING_OUT;
				Screen_HUD.TriggerTween(_messageWidget, _tweenOutGroup, OnTweenFinished);
			}
			break;
		}
	}


	/// <summary>
	/// This resets to waiting without stopping any running tween. A later callback then does
	/// nothing, because only the two moving states react to it.
	/// </summary>
	public void OnShowScreen(IMessageProvider messageProvider) {
		_messageProvider = messageProvider;
		if (_messageTextLabel != null) {
			_messageTextLabel.text = string.Empty;
		}
		_currentState = EMessageState.WAITING_FOR_MESSAGE;
	}


	public void OnNewMessage() {
		if (_currentState == EMessageState.WAITING_FOR_MESSAGE) {
			ShowMessage();
		}
	}


	void ShowMessage() {
		if (_messageProvider == null) {
			return;
		}

		string newMessage = _messageProvider._pNextMessage;

		// A null message leaves the state at waiting, so the next OnNewMessage tries again.
		if (newMessage == null) {
			return;
		}

		if (_messageTextLabel != null) {
			_messageTextLabel.text = newMessage;
		}
		_currentState = EMessageState.MOVING_IN;
		Screen_HUD.TriggerTween(_messageWidget, _tweenInGroup, OnTweenFinished);

		if (_messageProvider != null) {
			_messageProvider.OnMessageShown();
		}
	}

	void OnMessageTweenedIn() {
		_currentState = EMessageState.IN;
		_stateTimer = _onScreenTime;
	}

	void OnMessageTweenedOut() {
		_currentState = EMessageState.WAITING_FOR_MESSAGE;
		// Pulling the next message straight away chains queued messages back to back.
		ShowMessage();
	}

	void OnTweenFinished() {
		switch (_currentState) {
		case EMessageState.MOVING_IN:
			OnMessageTweenedIn();
			break;
		case EMessageState.MOVING_OUT:
			OnMessageTweenedOut();
			break;
		}
	}
}
