/*
 * The pause menu of a mission, kept as the static instance when it registers. Its buttons play a
 * sound and navigate with "Continue", "Retry" or "Exit". The goal button toggles a panel filled
 * from the current mission's goals, and the audio button flips the global mute flag and relabels
 * itself. The tutorial methods hide pointers and re-enable buttons through each button's
 * ScreenButton, using a context object.
 */
using UnityEngine;

/// <summary>
/// The pause menu of a mission: continue, restart, exit, the mission's goals and the sound switch.
/// The tutorial disables its buttons, points at some of them and shows its game changer buttons.
/// </summary>
public class Screen_PauseMenu : ProjectScreenBase
{
	public UIButton _continueButton;
	public UIButton _exitButton;
	public UIButton _goalButton;
	public UIButton _restartButton;
	public UIButton _audioButton;
	public UILabel _audioLabel;
	public UISprite _tutorialChangerPointer;
	public UISprite _tutorialContinuePointer;
	public GameObject _changersPanel;
	public UIButton _changerButton;
	public GameObject _goalsPanel;
	public UILabel[] _goalLabels;

	private static Screen_PauseMenu _instance;

	public static Screen_PauseMenu Instance
	{
		get { return _instance; }
	}

	public bool _pTutorialChangersShow
	{
		set { _changersPanel.SetActive(value); }
	}

	public bool _pTutorialChangerEnable
	{
		// The disable request is made with this screen as context, while the enable...Btn methods
		// pass the caller's context.
		set { _changerButton.EnsureComponent<ScreenButton>().RequestDisableInput(!value, this); }
	}

	protected override void OnRegisterScreen()
	{
		base.OnRegisterScreen();
		_instance = this;
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		// Each showing starts with the goals hidden; OnGoalPressed toggles them.
		_goalsPanel.SetActive(false);
		RefreshAudioLabel();
	}

	#region Buttons

	public void OnContinuePressed()
	{
		PlaySoundGUIBack();
		Navigate("Continue");
	}

	public void OnRestartPressed()
	{
		PlaySoundGUINext();
		Navigate("Retry");
	}

	public void OnExitPressed()
	{
		PlaySoundGUINext();
		Navigate("Exit");
	}

	/// <summary>
	/// Shows or hides the goals of the mission being played.
	/// </summary>
	public void OnGoalPressed()
	{
		PlaySoundGUINext();
		_goalsPanel.SetActive(!_goalsPanel.activeSelf);
		MissionDefinition mission = GameDefines.GlobalDefines._pCurrentMission;
		for (int i = 0; i < _goalLabels.Length; i++)
		{
			// Labels past the goal count, or all of them with no current mission, are hidden. With
			// three labels and two goals, labels 0 and 1 show goal text and label 2 is hidden.
			bool isShown = mission != null && i < mission._pGoalList.Count;
			_goalLabels[i].gameObject.SetActive(isShown);
			if (isShown)
			{
				_goalLabels[i].text = mission._pGoalList[i].GetBriefText();
			}
		}
	}

	public void OnAudioPressed()
	{
		GameDefines.GlobalDefines.IS_MUTE = !GameDefines.GlobalDefines.IS_MUTE;
		RefreshAudioLabel();
		PlaySoundGUINext();
	}

	#endregion

	#region Tutorial

	public void hideTutorialChangerPointer()
	{
		_tutorialChangerPointer.enabled = false;
	}

	public void hideTutorialContinuePointer()
	{
		_tutorialContinuePointer.enabled = false;
	}

	public void enableContinueBtn(object context)
	{
		EnableButton(_continueButton, context);
	}

	public void enableExitBtn(object context)
	{
		EnableButton(_exitButton, context);
	}

	public void enableGoalBtn(object context)
	{
		EnableButton(_goalButton, context);
	}

	public void enableRestartBtn(object context)
	{
		EnableButton(_restartButton, context);
	}

	public void enableAudioBtn(object context)
	{
		EnableButton(_audioButton, context);
	}

	#endregion

	private void EnableButton(UIButton button, object context)
	{
		button.EnsureComponent<ScreenButton>().RequestDisableInput(false, context);
	}

	private void RefreshAudioLabel()
	{
		// The label follows the flag, so it must be refreshed after each change of IS_MUTE.
		_audioLabel.text = LocalisationFacade.Instance.GetString(GameDefines.GlobalDefines.IS_MUTE ? "Pause.SoundOff" : "Pause.SoundOn");
	}
}
