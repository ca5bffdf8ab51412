/// <summary>
/// The four stages of the credits display as it fades in and out.
/// </summary>
public enum CreditsState
{
	FADING_IN,
	IN,
	FADING_OUT,
	OUT
}
