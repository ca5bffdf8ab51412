/// <summary>
/// A downloadable asset that DLCFacade has been asked for: where its local copy is.
/// </summary>
public class DownloadRequest
{
	public string localFilePath;
}
