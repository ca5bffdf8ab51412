/// <summary>
/// Kind of message a mission goal is asked for, to show on the HUD.
/// </summary>
public enum EMessageType
{
	WARNING
}
