/*
 * Plays a named story as a chain of dialogue pages. The panel slides in and out and shows the
 * speaker's portrait, name and localised text on the left or right side. BeginStory fetches the
 * chain from DialogueManager and shows page 0. Update animates MOVING_IN and MOVING_OUT, easing
 * between an off-screen position and the resting position. OnNextPressed moves the current page
 * out, and OnDialogueMovedOut then shows the next page or finishes. Completion re-enables the HUD
 * buttons, fires the one-shot completion callback and can navigate to a named target.
 */
using System;
using UnityEngine;

/// <summary>
/// Wraps one atlas reference so a list of atlases can be set in the inspector and passed to
/// DialogueManager when portraits are set.
/// </summary>
[Serializable]
public class DialogueManagerAtlasList
{
    public UIAtlas atlasRef;
}

public class Screen_DialogueOverlay : ProjectScreenBase
{
    public DialogueManagerAtlasList[] atlasList;

    private static Screen_DialogueOverlay _instance;
    public UIWidget _panelWiget;
    public string fallbackDialogue = "Story1";
    public string testDialogue = "Story1";
    /// <summary>
    /// Setting this starts testDialogue on the next Update and then clears itself, so the story
    /// plays once.
    /// </summary>
    public bool doTestDialogue;
    public UISprite _panelBackground;
    public UITexture[] _panelBackgroundTextures;
    public UILabel _leftDialogueLabel;
    public UILabel _rightDialogueLabel;
    public UILabel _leftNameLabel;
    public UILabel _rightNameLabel;
    public UISprite _leftImageLabel;
    public UISprite _rightImageLabel;
    public UIButton _nextButton;
    public GameObject _nextButtonRef;
    string _localisedStringToDisplay;
    System.Action _onStoryComplete;
    System.Action<DialogueEntry> _onStoryPageChanged;

    public Transform panelMovableElement;
    public Transform leftSideAnchor;
    public Transform rightSideAnchor;
    public Transform bottomAnchor;

    private int _currentChainIndex;
    /// <summary>
    /// _inXPos and _inYPos are the resting panel position. _outXPos and _outYPos hold the
    /// off-screen end of the current transition and are recomputed for every move in and out.
    /// </summary>
    private float _inXPos;
    private float _outXPos;
    private float _inYPos = 16f;
    private float _outYPos;
    private float _transitionTimer;
    private DialogueChain _currentChain;
    private DialogueEntry _currentEntry;
    private string _currentDialogue = "Story1";
    private DialogueState _currentState = DialogueState.OUT;

    public bool _flipBackgroundOnDirection;
    private bool _elementsEnabled;
    private string _navigateOnComplete;
    /// <summary>
    /// Bottom anchor offset for the panel widget. It is reapplied at the start of every story and
    /// on every page.
    /// </summary>
    private int _adjustedY = 50;

    public static Screen_DialogueOverlay _pInstance
    {
        get
        {
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    protected override void Update()
    {
        base.Update();

        if (doTestDialogue)
        {
            BeginStory(testDialogue);
            doTestDialogue = false;
        }

        if (_currentState == DialogueState.MOVING_IN)
        {
            _transitionTimer -= RealTime.deltaTime;

            // For example, with a 0.4s in-time and 0.1s left, the fraction is 1 - 0.25 = 0.75
            // before easing. The clamp holds it at 1 once the timer passes zero, leaving the panel
            // exactly at rest.
            float transitionFraction = 1 - Mathf.Clamp01(_transitionTimer / _currentEntry._inTransitionTime);
            transitionFraction = Easing.Ease(Easing.EaseType.OutCubic, transitionFraction, 1f, 0f, 1f);
            movePanelHorizontally(Mathf.Lerp(_outXPos, _inXPos, transitionFraction));
            movePanelVertically(Mathf.Lerp(_outYPos, _inYPos, transitionFraction));

            if (_transitionTimer <= 0f)
            {
                // Once in, the page stays until OnNextPressed starts the move out.
                _currentState = DialogueState.IN;
            }
        }
        else if (_currentState == DialogueState.MOVING_OUT)
        {
            _transitionTimer -= RealTime.deltaTime;

            // Uses the out-time of the page being removed and runs from the in position to the out
            // position with an ease-in curve.
            float transitionFraction = 1 - Mathf.Clamp01(_transitionTimer / _currentEntry._outTransitionTime);
            transitionFraction = Easing.Ease(Easing.EaseType.InCubic, transitionFraction, 1f, 0f, 1f);
            movePanelHorizontally(Mathf.Lerp(_inXPos, _outXPos, transitionFraction));
            movePanelVertically(Mathf.Lerp(_inYPos, _outYPos, transitionFraction));

            if (_transitionTimer <= 0f)
            {
                _currentState = DialogueState.OUT;
                // Finishing the move out immediately chains to the next page or to completion.
                OnDialogueMovedOut();
            }
        }

    }

    protected override void OnShowScreen()
    {
        base.OnShowScreen();
        // Opening the screen parks the panel at the last out x and hides everything until a story
        // begins.
        movePanelHorizontally(_outXPos);
        SetElementsEnabled(false);
    }

    protected override void OnRegisterScreen()
    {
        base.OnRegisterScreen();
        _instance = this;
        SetElementsEnabled(false);
    }

    public void setPanelYpos(int ypos)
    {
        _adjustedY = ypos;
        if (_panelWiget != null)
        {
            _panelWiget.bottomAnchor.absolute = _adjustedY;
        }
    }

    public void showContinueButton()
    {
        _nextButtonRef.SetActive(true);
    }

    public void hideContinueButton()
    {
        _nextButtonRef.SetActive(false);
    }

    public void SetNextButtonEnabled(bool enabled, bool shouldHide)
    {
        if (shouldHide)
        {
            // shouldHide toggles the whole button object. Otherwise only the component's enabled
            // flag changes, so the button stays visible.
            _nextButton.gameObject.SetActive(enabled);
        }
        else
        {
            _nextButton.enabled = enabled;
        }
    }

    public void setOnComplete(System.Action cb)
    {
        // The callback is used up at completion, so it must be set again for each story.
        _onStoryComplete = cb;
    }

    public void BeginStory(string story, string navigateOnComplete = null, bool isDisableHud = false)
    {
        if (Screen_HUD.Instance != null && isDisableHud)
        {
            // OnDialogueComplete re-enables the HUD buttons whether or not they were disabled
            // here.
            Screen_HUD.Instance.DisableAllButtons(this, false);
        }

        _currentDialogue = story;
        _currentChain = DialogueManager.Instance.GetDialogueChain(_currentDialogue);
        _navigateOnComplete = navigateOnComplete;
        // A missing or empty chain completes at once, so the callback and the navigation still
        // run.
        if (_currentChain == null || _currentChain._chain == null || _currentChain._chain.Length == 0)
        {
            OnDialogueComplete();
            return;
        }

        _panelWiget.bottomAnchor.absolute = _adjustedY;

        if (_inYPos == -1)
        {
            _inYPos = panelMovableElement.localPosition.y;
            _inXPos = panelMovableElement.localPosition.x;
        }
        // Starts at -1 because ShowNextDialogue increments before reading, which gives page 0.
        _currentChainIndex = -1;
        SetElementsEnabled(true);
        SetNextButtonEnabled(true, true);
        ShowNextDialogue();
        
    }
    public string getCurrentStoryName()
    {
        return _currentDialogue;
    }

    public int getCurrentPageIndex()
    {
        return _currentChainIndex;
    }

    public void OnNextPressed()
    {
        if (_currentChain == null)
            return;

        // Presses during a slide are ignored, so a page cannot be skipped partway through a
        // transition.
        if (_currentState == DialogueState.MOVING_IN || _currentState == DialogueState.MOVING_OUT)
            return;

        PlaySoundGUINext();
        // When the panel is already out, the next page is shown directly without another outgoing
        // slide.
        if (_currentState == DialogueState.OUT)
        {
            OnDialogueMovedOut();
        }
        else
        {
            MoveCurrentDialogueOut();
        }
    }

    private void OnDialogueComplete()
    {
        _currentChain = null;
        SetElementsEnabled(false);
        _leftImageLabel.enabled = false;
        _rightImageLabel.enabled = false;
        if (Screen_HUD.Instance != null)
        {
            Screen_HUD.Instance.EnableAllButtons(this);
        }
        if (_onStoryComplete != null)
        {
            // Cleared before the call so a callback set with setOnComplete fires at most once,
            // and one that the callback sets for a follow-up story is kept.
            System.Action onStoryComplete = _onStoryComplete;
            _onStoryComplete = null;
            onStoryComplete();
        }
        if (_navigateOnComplete != null)
        {
            Navigate(_navigateOnComplete);
        }
    }

    public void HideElements()
    {
        SetElementsEnabled(false);
        _leftImageLabel.enabled = false;
        _rightImageLabel.enabled = false;
    }

    public void SelectDialoguePage(int index)
    {
        // Out-of-range indexes are ignored. A valid index jumps straight to that page and runs its
        // in transition.
        if (index < 0 || index >= _currentChain._chain.Length)
            return;

        _currentChainIndex = index;
        SetDialogue(_currentChain._chain[_currentChainIndex]);
    }

    public void SetElementsEnabled(bool enable)
    {
        _elementsEnabled = enable;
        if (_panelBackground != null)
        {
            _panelBackground.enabled = enable;
        }

        if (_panelBackgroundTextures != null)
        {
            for (int i = 0; i < _panelBackgroundTextures.Length; i++)
            {
                if (_panelBackgroundTextures[i] == null)
                    continue;

                _panelBackgroundTextures[i].enabled = enable;
            }
        }

        _leftNameLabel.enabled = enable;
        _rightNameLabel.enabled = enable;
        _leftDialogueLabel.enabled = enable;
        _rightDialogueLabel.enabled = enable;
        //Continue button
        if (!enable)
        {
            hideContinueButton();
        }
        else
        {
            showContinueButton();
        }
    }

    private void MoveCurrentDialogueOut()
    {
        // LEFT and RIGHT slide to the x of the matching side anchor. Any other direction keeps the
        // resting x, so BOTTOM moves only vertically.
        _outXPos = _currentEntry._outTransition == TransitionDirection.LEFT ? leftSideAnchor.localPosition.x
                    : _currentEntry._outTransition == TransitionDirection.RIGHT ? rightSideAnchor.localPosition.x
                    : _inXPos;
        // BOTTOM drops the panel by its background height, so a height of 200 gives y -200. Other
        // directions keep the resting y.
        _outYPos = _currentEntry._outTransition == TransitionDirection.BOTTOM ? -_panelBackground.height : _inYPos;
        _transitionTimer = _currentEntry._outTransitionTime;
        _currentState = DialogueState.MOVING_OUT;
    }

    private void OnDialogueMovedOut()
    {
        // Completes only after the last page; with 3 pages, that is when the index is 2.
        if (_currentChain._chain.Length - 1 == _currentChainIndex)
        {
            OnDialogueComplete();
        }
        else
        {
            ShowNextDialogue();
        }
    }

    private void ShowNextDialogue()
    {
        _currentChainIndex++;
        SetDialogue(_currentChain._chain[_currentChainIndex]);
    }

    private void SetDialogue(DialogueEntry nextEntry)
    {
        // A null page is skipped without changing state, and the index the caller already advanced
        // stays as it is.
        if (nextEntry == null)
            return;

        if (_onStoryPageChanged != null)
        {
            // Listeners receive the incoming page before it becomes current.
            _onStoryPageChanged(nextEntry);
        }

        _currentEntry = nextEntry;

        // A page with a left portrait shows only the left side. Any other page shows the right
        // side, even when it has no right portrait.
        bool isLeft = nextEntry._leftDialogueImage != null;

        _leftImageLabel.enabled = isLeft;
        _rightImageLabel.enabled = !isLeft;

        _leftNameLabel.enabled = isLeft;
        _rightNameLabel.enabled = !isLeft;
        _leftDialogueLabel.enabled = isLeft;
        _rightDialogueLabel.enabled = !isLeft;
        if (_flipBackgroundOnDirection && _panelBackground != null)
        {
            _panelBackground.flip = isLeft ? UISprite.Flip.Nothing : UISprite.Flip.Horizontally;
        }

        if (nextEntry._leftDialogueImage != null)
        {
            DialogueManager.Instance.SetDialogueImage(ref _leftImageLabel, nextEntry._leftDialogueImage, atlasList);
            _leftNameLabel.text = DialogueManager.Instance.GetDialogueName(nextEntry._leftDialogueImage);
        }

        if (nextEntry._rightDialogueImage != null)
        {
            DialogueManager.Instance.SetDialogueImage(ref _rightImageLabel, nextEntry._rightDialogueImage, atlasList);
            _rightNameLabel.text = DialogueManager.Instance.GetDialogueName(nextEntry._rightDialogueImage);
        }
        
        // When the lookup returns null or empty, the raw localisation id is shown instead.
        string localisation = LocalisationFacade.Instance.GetString(nextEntry._localisationId);
        if( localisation == null || localisation == string.Empty )
        {
            _localisedStringToDisplay = nextEntry._localisationId;
        }
        else
        {
            _localisedStringToDisplay = localisation;
        }

        // Both labels get the text, but only the side enabled above is visible.
        _leftDialogueLabel.text = _localisedStringToDisplay;
        _rightDialogueLabel.text = _localisedStringToDisplay;

        _panelWiget.bottomAnchor.absolute = _adjustedY;

        // CENTRE pages appear at rest with no animation.
        if (nextEntry._inTransition == TransitionDirection.CENTRE)
        {
            movePanelHorizontally(_inXPos);
            movePanelVertically(_inYPos);
            _currentState = DialogueState.IN;
        }
        else
        {
            // The start position follows the same side rules as moving out, and the panel jumps
            // there before sliding in.
            _outXPos = nextEntry._inTransition == TransitionDirection.LEFT ? leftSideAnchor.localPosition.x
                        : nextEntry._inTransition == TransitionDirection.RIGHT ? rightSideAnchor.localPosition.x
                        : _inXPos;
            _outYPos = nextEntry._inTransition == TransitionDirection.BOTTOM ? -_panelBackground.height : _inYPos;
            _transitionTimer = nextEntry._inTransitionTime;
            movePanelHorizontally(_outXPos);
            movePanelVertically(_outYPos);
            _currentState = DialogueState.MOVING_IN;
        }
    }

    private void movePanelHorizontally(float newXPos)
    {
        // Only the given axis changes and the other keeps its current value, so Update can apply
        // the horizontal and vertical moves one after the other each frame.
        Vector3 newPos = panelMovableElement.transform.localPosition;
        newPos.x = newXPos;
        panelMovableElement.localPosition = newPos;
    }

    private void movePanelVertically(float newYPos)
    {
        Vector3 newPos = panelMovableElement.transform.localPosition;
        newPos.y = newYPos;
        panelMovableElement.localPosition = newPos;
    }
}
