/// <summary>
/// Names the currencies the game tracks.
/// </summary>
public enum Currencies
{
	FUEL,
	COW_BELLS,
	POUND_NOTES,
	KEYS
}
