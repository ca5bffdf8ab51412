// Stand-in plumbing for the outside services (the game server, Facebook, billing, game services, ads):
// their replies arrive as a network reply would, in a later frame, and on the game's thread. Nothing of
// the game's; a hidden object made on first use.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Delivers each posted reply in the first frame after the one it was posted in.
/// </summary>
public class ServiceReplies : MonoBehaviour
{
	static ServiceReplies _instance;

	readonly List<KeyValuePair<int, Action>> _pending = new List<KeyValuePair<int, Action>>();

	public static void Post(Action reply)
	{
		if (_instance == null)
		{
			GameObject go = new GameObject("ServiceReplies");
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<ServiceReplies>();
		}
		_instance._pending.Add(new KeyValuePair<int, Action>(Time.frameCount, reply));
	}

	void Update()
	{
		List<KeyValuePair<int, Action>> due = _pending.FindAll((p) => { return p.Key < Time.frameCount; });
		_pending.RemoveAll((p) => { return p.Key < Time.frameCount; });

		foreach (KeyValuePair<int, Action> reply in due)
		{
			try
			{
				reply.Value();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
