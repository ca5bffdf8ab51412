using System;

/// <summary>
/// A dialogue: its pages, shown one after the other by the dialogue overlay.
/// </summary>
[Serializable]
public class DialogueChain
{
	public DialogueEntry[] _chain;
}
