public enum TransitionDirection
{
	NO_TRANSITION,
	BOTTOM,
	LEFT,
	RIGHT
}

/// <summary>
/// Source of a download: remote, persistent local storage, or streaming assets.
/// </summary>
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
