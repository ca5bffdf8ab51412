/// <summary>
/// How a ManagedInitTarget is initialised: fully, or reset to its start state.
/// </summary>
public enum EManagedInitType
{
	FULL,
	RESET
}
