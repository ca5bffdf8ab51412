/// <summary>
/// Stages of a message from waiting, through moving in and showing, to moving out.
/// </summary>
public enum EMessageState{
	WAITING_FOR_MESSAGE,
	MOVING_IN,
	IN,
	MOVING_OUT
}
