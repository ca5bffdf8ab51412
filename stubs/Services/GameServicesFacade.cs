// Stand-in for the platform game services (Google Play Games / Game Center) behind GameServicesFacade:
// the local player signs in (answered a frame later); the scores and achievements reported while signed
// in are kept for the run and logged, and the leaderboard and achievement screens print what is kept.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Platform sign-in, leaderboards and achievements. Awake calls init(), where a subclass sets its own
/// Instance.
/// </summary>
public class GameServicesFacade : MonoBehaviour
{
	const string LOG_TAG = "[GameServicesFacade] ";

	public static GameServicesFacade Instance { get; private set; }

	readonly Dictionary<string, int> _scores = new Dictionary<string, int>();
	readonly Dictionary<string, float> _achievements = new Dictionary<string, float>();
	bool _hasCheckedAutoSignIn = false;

	public bool _pIsSigningIn { get; private set; }
	public bool _pIsSignedIn { get; private set; }
	public bool _pIsSignOutSupported { get { return true; } }

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		init();
	}

	protected virtual void init()
	{
		Instance = this;
	}

	public void signIn(Action onComplete = null)
	{
		if (_pIsSignedIn)
		{
			if (onComplete != null) { onComplete(); }
			return;
		}

		_pIsSigningIn = true;
		Debug.Log(LOG_TAG + "Signing in");
		ServiceReplies.Post(() =>
		{
			onSignInToServiceFinished(true);
			if (onComplete != null) { onComplete(); }
		});
	}

	public void signOut(Action onComplete)
	{
		_pIsSignedIn = false;
		Debug.Log(LOG_TAG + "Signed out");
		if (onComplete != null) { onComplete(); }
	}

	/// <summary>
	/// Signs in once per run, as the platform does on the game's first check.
	/// </summary>
	public void CheckAutoSignIn(Action onComplete)
	{
		if (_hasCheckedAutoSignIn)
		{
			return;
		}
		_hasCheckedAutoSignIn = true;
		signIn(onComplete);
	}

	public virtual void onSignInToServiceFinished(bool didSucceed)
	{
		_pIsSigningIn = false;
		_pIsSignedIn = didSucceed;
		Debug.Log(LOG_TAG + (didSucceed ? "Signed in" : "Sign-in failed"));
	}

	public void reportNewScore(string leaderboardId, int score)
	{
		if (!_pIsSignedIn)
		{
			Debug.Log(LOG_TAG + "Not signed in: score for " + leaderboardId + " dropped");
			return;
		}
		int best;
		_scores[leaderboardId] = _scores.TryGetValue(leaderboardId, out best) ? Math.Max(best, score) : score;
		Debug.Log(LOG_TAG + "Score " + score + " reported to " + leaderboardId + " (best " + _scores[leaderboardId] + ")");
	}

	public void reportAchievement(string achievementId, float progress)
	{
		if (!_pIsSignedIn)
		{
			Debug.Log(LOG_TAG + "Not signed in: achievement " + achievementId + " dropped");
			return;
		}
		float kept;
		_achievements[achievementId] = _achievements.TryGetValue(achievementId, out kept) ? Mathf.Max(kept, progress) : progress;
		Debug.Log(LOG_TAG + "Achievement " + achievementId + " at " + _achievements[achievementId]);
	}

	public void showLeaderboardUI(string leaderboardId)
	{
		int best;
		Debug.Log(LOG_TAG + "Leaderboard " + leaderboardId + ": "
			+ (_scores.TryGetValue(leaderboardId, out best) ? "best " + best : "no score"));
	}

	public void showAchievementUI()
	{
		List<string> lines = new List<string>();
		foreach (KeyValuePair<string, float> a in _achievements)
		{
			lines.Add(a.Key + " " + a.Value);
		}
		Debug.Log(LOG_TAG + "Achievements: " + (lines.Count > 0 ? string.Join(", ", lines.ToArray()) : "none"));
	}
}
