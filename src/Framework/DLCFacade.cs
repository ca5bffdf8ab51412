using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Downloadable content: assets fetched by name from the remote asset address and kept in the save
/// folder. An asset already kept there is answered at once; with no remote address set, an asset
/// not kept fails.
/// </summary>
public class DLCFacade : MonoBehaviour
{
	private const string LOG_TAG = "[DLCFacade] ";
	private const string FOLDER = "DLC";

	/// <summary>
	/// The address the asset names are appended to, e.g. "http://host/assets/"; empty for none.
	/// </summary>
	public string _remoteAssetUrl = "";

	private readonly DownloadManager _downloader = new DownloadManager();
	private int _downloadCount;

	public bool _pIsDownloadingRemoteAsset
	{
		get { return _downloadCount > 0; }
	}

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
		Facades<DLCFacade>.Register(this);
	}

	private void OnDestroy()
	{
		if (Facades<DLCFacade>.Instance == this)
		{
			Facades<DLCFacade>.Register(null);
		}
	}

	private void Update()
	{
		_downloader.Update();
	}

	public void downloadAsset(string assetName, AssetType assetType, Action<DownloadRequest> onSuccess, Action<DownloadRequest> onFail)
	{
		DownloadRequest request = new DownloadRequest();
		request.localFilePath = Path.Combine(Application.persistentDataPath, FOLDER, assetName);

		if (File.Exists(request.localFilePath))
		{
			Report(onSuccess, request);
			return;
		}
		if (string.IsNullOrEmpty(_remoteAssetUrl)
			|| _downloader.BeginDownload(_remoteAssetUrl + assetName, download => OnDownloaded(download, request, onSuccess, onFail), null) == null)
		{
			Debug.LogWarning(LOG_TAG + "Can't download asset '" + assetName + "'");
			Report(onFail, request);
			return;
		}
		_downloadCount++;
	}

	private void OnDownloaded(DownloadManager.Download download, DownloadRequest request, Action<DownloadRequest> onSuccess, Action<DownloadRequest> onFail)
	{
		_downloadCount--;
		if (download._pBytes == null)
		{
			Report(onFail, request);
			return;
		}
		Directory.CreateDirectory(Path.GetDirectoryName(request.localFilePath));
		File.WriteAllBytes(request.localFilePath, download._pBytes);
		Report(onSuccess, request);
	}

	private static void Report(Action<DownloadRequest> callback, DownloadRequest request)
	{
		if (callback != null)
		{
			callback(request);
		}
	}
}
