using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// HTTP GET requests. The answer, or the exception when there is none, is handed to the callbacks
/// on the game's thread, from the Update of a hidden object made on first use.
/// </summary>
public static class WebRequest
{
	private static readonly HttpClient _client = new HttpClient();
	private static readonly ConcurrentQueue<Action> _completed = new ConcurrentQueue<Action>();
	private static Pump _pump;

	/// <summary>
	/// Delivers the finished requests' callbacks every frame.
	/// </summary>
	private class Pump : MonoBehaviour
	{
		private void Update()
		{
			Action callback;
			while (_completed.TryDequeue(out callback))
			{
				callback();
			}
		}
	}

	/// <summary>
	/// Sends a GET with the given headers. onResponse gets the status and text of any answer,
	/// whatever its status; onError gets the exception when the request fails, a failed host lookup
	/// worded "No such host is known" on every platform, as the game's callers read it.
	/// </summary>
	public static void Get(Uri uri, Hashtable headers, Action<HTTP.Response> onResponse, Action<Exception> onError)
	{
		if (_pump == null)
		{
			GameObject host = new GameObject("WebRequest");
			UnityEngine.Object.DontDestroyOnLoad(host);
			_pump = host.AddComponent<Pump>();
		}

		HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
		if (headers != null)
		{
			foreach (DictionaryEntry header in headers)
			{
				request.Headers.TryAddWithoutValidation(header.Key.ToString(), header.Value != null ? header.Value.ToString() : "");
			}
		}
		Task.Run(async () =>
		{
			try
			{
				using (HttpResponseMessage response = await _client.SendAsync(request))
				{
					HTTP.Response answer = new HTTP.Response((int)response.StatusCode, await response.Content.ReadAsStringAsync());
					_completed.Enqueue(() => { if (onResponse != null) { onResponse(answer); } });
				}
			}
			catch (Exception e)
			{
				HttpRequestException http = e as HttpRequestException;
				Exception error = http != null && http.HttpRequestError == HttpRequestError.NameResolutionError
					? new Exception("No such host is known (" + uri.Host + ")", e) : e;
				_completed.Enqueue(() => { if (onError != null) { onError(error); } });
			}
			finally
			{
				request.Dispose();
			}
		});
	}
}
