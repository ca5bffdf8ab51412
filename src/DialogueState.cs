/// <summary>
/// Four stages of a dialogue moving in and out of view.
/// </summary>
public enum DialogueState
{
	IN,
	MOVING_OUT,
	OUT,
	MOVING_IN
}
