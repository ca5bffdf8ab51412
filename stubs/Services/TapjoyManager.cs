// Stand-in for the Tapjoy rewarded-video network (TapjoyManager): no video is ever available; a request
// to show one answers, a frame later, that none was watched.
using System;
using UnityEngine;

/// <summary>
/// Rewarded direct-play videos.
/// </summary>
public class TapjoyManager
{
	const string LOG_TAG = "[TapjoyManager] ";

	static readonly TapjoyManager _instance = new TapjoyManager();

	public static TapjoyManager Instance { get { return _instance; } }

	public bool _pIsDirectPlayVideoAvalible { get { return false; } }

	public void showDirectPlayVideoAd(Action<bool> onFinished)
	{
		Debug.Log(LOG_TAG + "No video available");
		ServiceReplies.Post(() => { if (onFinished != null) { onFinished(false); } });
	}
}
