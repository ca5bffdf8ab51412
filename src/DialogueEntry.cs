using System;

/// <summary>
/// One page of a dialogue: who speaks (the character on the left or the one on the right), the
/// localisation id of the words, and how the panel slides in and out.
/// </summary>
[Serializable]
public class DialogueEntry
{
	public float _inTransitionTime;
	public float _outTransitionTime;
	public TransitionDirection _inTransition;
	public TransitionDirection _outTransition;

	/// <summary>
	/// The id of the character speaking from that side (DialogueManager's characters), or null.
	/// </summary>
	public string _leftDialogueImage;
	public string _rightDialogueImage;

	public string _localisationId;
}
