/// <summary>
/// Shared enums for quality level, resource sets, transitions and downloads; Count sits after the
/// three real levels, so it equals 3.
/// </summary>
public enum Fidelity
{
	High,
	Normal,
	Low,
	Count,
	None
}

/// <summary>
/// FrontEnd and Game are single bits and All is 3, their bitwise union, so the values work as
/// flags.
/// </summary>
public enum ResourceSet
{
	FrontEnd = 1,
	Game = 2,
	All = 3
}

/// <summary>
/// The same values as plain ints, for use where a constant int is needed.
/// </summary>
public static class ResourceSetFlags
{
	public const int FRONT_END = (int)ResourceSet.FrontEnd;
	public const int GAME = (int)ResourceSet.Game;
	public const int ALL = (int)ResourceSet.All;
}

public enum TransitionDirection
{
	NO_TRANSITION,
	BOTTOM,
	LEFT,
	RIGHT,
	CENTRE
}

public enum DownloadLocation
{
	REMOTE,
	LOCAL_PERSISTANT,
	LOCAL_STREAMING
}

public enum DownloadStatus
{
	NOT_DOWNLOADING,
	DOWNLOADING,
	FAILED,
	SUCCEEDED,
	ERROR
}

public enum EDownloadLibrary
{
	UNITY,
	UNIWEB
}

public enum PreviewType{
	TEXTURE,
	VIDEO,
	GAME_OBJECT,
	TEXT,
	AUDIO,
	ASSET_BUNDLE
}
