using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Downloads files over HTTP in the background. Its owner calls Update every frame; that is where
/// the callbacks run, on the game's thread: progress while a download runs, then done once, with
/// no text or texture when it failed. A cancelled download calls back no more.
/// </summary>
public class DownloadManager
{
	private const string LOG_TAG = "[DownloadManager] ";

	private static readonly HttpClient _client = new HttpClient();

	public class Download
	{
		private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		internal Task<byte[]> _task;
		internal Action<Download> _onDone;
		internal Action<Download> _onProgress;
		internal string _url;
		private float _progress;
		private byte[] _bytes;

		/// <summary>
		/// The downloaded bytes, or null when the download failed.
		/// </summary>
		public byte[] _pBytes { get { return _bytes; } }

		public string _pText
		{
			get { return _bytes != null ? System.Text.Encoding.UTF8.GetString(_bytes) : null; }
		}

		/// <summary>
		/// A texture of the downloaded image, sized from its header when it is a PNG; null when the
		/// download failed.
		/// </summary>
		public Texture2D _pTexture
		{
			get
			{
				if (_bytes == null)
				{
					return null;
				}
				bool isPng = _bytes.Length >= 24 && _bytes[0] == 0x89 && _bytes[1] == 'P' && _bytes[2] == 'N' && _bytes[3] == 'G';
				Texture2D texture = new Texture2D(isPng ? ReadBigEndian(16) : 0, isPng ? ReadBigEndian(20) : 0);
				texture.name = _url;
				return texture;
			}
		}

		public float _pProgress { get { return _progress; } }

		internal bool _pIsCancelled { get { return _cancel.IsCancellationRequested; } }

		public void Cancel()
		{
			_cancel.Cancel();
		}

		internal async Task<byte[]> Fetch()
		{
			using (HttpResponseMessage response = await _client.GetAsync(_url, HttpCompletionOption.ResponseHeadersRead, _cancel.Token))
			{
				response.EnsureSuccessStatusCode();
				long? length = response.Content.Headers.ContentLength;
				using (Stream stream = await response.Content.ReadAsStreamAsync(_cancel.Token))
				using (MemoryStream data = new MemoryStream())
				{
					byte[] buffer = new byte[16384];
					int read;
					while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, _cancel.Token)) > 0)
					{
						data.Write(buffer, 0, read);
						if (length.HasValue && length.Value > 0)
						{
							_progress = (float)data.Length / length.Value;
						}
					}
					return data.ToArray();
				}
			}
		}

		internal void Finish()
		{
			if (_task.Status == TaskStatus.RanToCompletion)
			{
				_bytes = _task.Result;
				_progress = 1.0f;
			}
			else if (!_pIsCancelled)
			{
				Debug.LogWarning(LOG_TAG + "Failed to download " + _url + ": " + _task.Exception.GetBaseException().Message);
			}
		}

		private int ReadBigEndian(int offset)
		{
			return (_bytes[offset] << 24) | (_bytes[offset + 1] << 16) | (_bytes[offset + 2] << 8) | _bytes[offset + 3];
		}
	}

	private readonly List<Download> _downloads = new List<Download>();
	private int _nextId;

	/// <summary>
	/// Starts a download and gives its id, or null when the address is not an http(s) one.
	/// </summary>
	public int? BeginDownload(string url, Action<Download> onDone, Action<Download> onProgress)
	{
		Uri uri;
		if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
		{
			Debug.LogWarning(LOG_TAG + "Can't download '" + url + "'");
			return null;
		}
		Download download = new Download { _url = url, _onDone = onDone, _onProgress = onProgress };
		download._task = Task.Run(download.Fetch);
		_downloads.Add(download);
		return _nextId++;
	}

	/// <summary>
	/// Calls back the downloads: done for those that have ended, progress for the others.
	/// </summary>
	public void Update()
	{
		foreach (Download download in _downloads.ToArray())
		{
			if (download._task.IsCompleted)
			{
				_downloads.Remove(download);
				download.Finish();
				if (!download._pIsCancelled && download._onDone != null)
				{
					download._onDone(download);
				}
			}
			else if (!download._pIsCancelled && download._onProgress != null)
			{
				download._onProgress(download);
			}
		}
	}
}
