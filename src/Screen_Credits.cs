/*
 * Plays the credits as a sequence of logo groups, and navigates "Complete" after the last group.
 * Each group fades in, holds, then fades out. Update runs a small state machine on _currentState,
 * with _fadeTimer counting down in real time. showNextLogo hides the finished group, activates the
 * next one at zero alpha and restarts the fade-in. If the device is offline when the screen opens,
 * Update pauses and a no-internet screen is shown; its connection callback resumes the sequence.
 */
using System;
using UnityEngine;

public class Screen_Credits : ScreenBase
{
    /// <summary>
    /// One group of textures that fade together as a single credits step.
    /// </summary>
    [Serializable]
    public class logosTextures
    {
        public UITexture[] _logos;
    }

    public float _fadeInTime = 0.5f;
    public float _inTime = 2f;
    public float _fadeOutTime = 0.5f;

    public UITexture _fadeTexture;
    public UITexture _squareLogoDisplayTexture;

    public logosTextures[] _logosToDisplay;
    private CreditsState _currentState;
    private int _logoIndex;
    private float _fadeTimer;
    private bool _noNet;

    protected override void Update()
    {
        base.Update();

        // While offline nothing advances. The timer and the alphas stay frozen until onConnected
        // runs.
        if (_noNet)
            return;


        if (_fadeTimer > 0f)
        {
            // The countdown stops once it reaches zero or below, so the timer can end slightly
            // negative.
            _fadeTimer -= RealTime.deltaTime;
        }

        float alpha = 0f;
        // The OUT state set at the end has no case here, so the screen stays idle after
        // navigating.
        switch (_currentState)
        {

            case CreditsState.FADING_IN:
                // With a 0.5s fade-in and 0.2s left, alpha is 1 - 0.4 = 0.6. Once the timer passes
                // zero the clamp gives exactly 1, which lets the equality check below succeed.
                alpha = 1 - Mathf.Clamp01(_fadeTimer / _fadeInTime);

                for (int i = 0; i < _logosToDisplay[_logoIndex]._logos.Length; i++)
                {
                    _logosToDisplay[_logoIndex]._logos[i].alpha = alpha;
                }

                if (alpha == 1f)
                {
                    _currentState = CreditsState.IN;
                    _fadeTimer = _inTime;
                }

                break;
            case CreditsState.IN:
                if (_fadeTimer <= 0)
                {
                    _currentState = CreditsState.FADING_OUT;
                    _fadeTimer = _fadeOutTime;
                }
                break;
            case CreditsState.FADING_OUT:
                alpha = Mathf.Clamp01(_fadeTimer / _fadeOutTime);

                for (int i = 0; i < _logosToDisplay[_logoIndex]._logos.Length; i++)
                {
                    _logosToDisplay[_logoIndex]._logos[i].alpha = alpha;
                }

                // Clamp01 returns exactly 0 once the timer is at or below zero, so this exact
                // comparison is reached.
                if (alpha == 0f)
                {
                    showNextLogo();
                }
                break;
        }

    }

    protected override void OnShowScreen()
    {
        base.OnShowScreen();
        _logoIndex = 0;
        _fadeTimer = _fadeInTime;
        _currentState = CreditsState.FADING_IN;
        _noNet = false;

        //Show all of the screen elements
        for (int i = 0; i < _logosToDisplay[_logoIndex]._logos.Length; i++)
        {
            _logosToDisplay[_logoIndex]._logos[i].gameObject.SetActive(true);
            _logosToDisplay[_logoIndex]._logos[i].alpha = 0f;
        }

        //Check if the network is online
        if (!ExternalMessageHandler.Instance._pIsOnline)
        {
            _noNet = true;
            Screen_NoInternet.Instance.setConnectionCallBack(onConnected, gameObject, false);
            Facades<ScreenFacade>.Instance.ManualShowScreen(Screen_NoInternet.Instance);
        }
    }

    public void onConnected()
    {

        _noNet = false;
        // Resumes by advancing past the current group rather than restarting its fade-in.
        showNextLogo();

    }

    private void showNextLogo()
    {

        //hide all
        for (int i = 0; i < _logosToDisplay[_logoIndex]._logos.Length; i++)
        {
            _logosToDisplay[_logoIndex]._logos[i].gameObject.SetActive(false);
        }

        _logoIndex++;
        // Past the last group the sequence ends, with no group left active.
        if (_logoIndex >= _logosToDisplay.Length)
        {
            onCreditsFinished();
            return;
        }

        //show next 

        for (int i = 0; i < _logosToDisplay[_logoIndex]._logos.Length; i++)
        {
            _logosToDisplay[_logoIndex]._logos[i].gameObject.SetActive(true);
            _logosToDisplay[_logoIndex]._logos[i].alpha = 0f;
        }
        //reset the timer
        _fadeTimer = _fadeInTime;
        _currentState = CreditsState.FADING_IN;
    }

    private void onCreditsFinished()
    {
        _currentState = CreditsState.OUT;

        Navigate("Complete");
    }

}
