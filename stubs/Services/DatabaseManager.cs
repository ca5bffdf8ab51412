// Stand-in for the game's server and its client (DatabaseManager): a plain in-process server that keeps
// what the game sends (users, player blobs, missions, scores) in ServerStore's file in the save folder and
// answers from it. The Facebook login goes through the game's FacebookFacade (so it and the Prime31
// stand-in behind it hold the same login); the player's friends are the other stored users. Replies come a
// frame later, on the game's thread (ServiceReplies).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>
/// The game-server client: Facebook login, the player's online save, and friends' scores and progress
/// for the current mission.
/// </summary>
public class DatabaseManager : MonoBehaviour
{
	const string LOG_TAG = "[DatabaseManager] ";

	public enum ELoginStatusChange
	{
		LOGIN_NEW,
		LOGIN_RETURNING,
		LOGOUT_EXPLICIT,
		LOGOUT_PRE_LOGIN,
	}

	/// <summary>
	/// Where the player's own row is in the window of a scores request.
	/// </summary>
	public enum EMyScorePosition
	{
		TOP,
	}

	/// <summary>
	/// What the server holds for the user; the numbers are null until the user's data is first saved.
	/// </summary>
	public class LoginResponseData
	{
		public string _name;
		public string _facebookID;
		public string _data;
		public int? _level;
		public int? _xp;
		public int? _cowbells;
		public int? _premium;
	}

	public delegate void DOnLoginStatusChanged(ELoginStatusChange changeType, LoginResponseData loginResponseData);

	public static event DOnLoginStatusChanged _pOnLoginStatusChanged;
	public static event Action _pOnFailedLoggedInRequest;

	public static DatabaseManager Instance { get; private set; }

	string _userId = null;
	bool _isReady = false;
	bool _isLoginPending = false;
	int _loginExtensions = 0;
	Action _onLoginDone = null;

	public bool _pIsLoggedIn { get { return _userId != null; } }
	public bool _pIsLoggedInAndReady { get { return _pIsLoggedIn && _isReady; } }
	public bool _pIsReturningUser { get; private set; }

	void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// The listeners go with the client, so a new start (a test's) hears only its own objects.
	/// </summary>
	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
			_pOnLoginStatusChanged = null;
			_pOnFailedLoggedInRequest = null;
		}
	}

	#region Login

	/// <summary>
	/// onResult runs once Facebook has answered; onDone once the server has answered and every login
	/// extension has ended (or at once after onResult when Facebook login failed).
	/// </summary>
	public void FacebookLogin(Action onResult, Action onDone)
	{
		if (_pIsLoggedIn)
		{
			ClearLogin();
			RaiseLoginStatusChanged(ELoginStatusChange.LOGOUT_PRE_LOGIN, null);
		}

		FacebookFacade facebook = Facades<FacebookFacade>.Instance;
		if (facebook == null)
		{
			Debug.LogError(LOG_TAG + "No FacebookFacade to log in with");
			if (onResult != null) { onResult(); }
			if (onDone != null) { onDone(); }
			return;
		}

		Action onFacebookResult = () =>
		{
			if (onResult != null) { onResult(); }

			string id = facebook._pUserId;
			string name = facebook._pUserName;
			if (!facebook._pIsLoggedIn || string.IsNullOrEmpty(id))
			{
				Debug.LogWarning(LOG_TAG + "Facebook login failed");
				if (onDone != null) { onDone(); }
				return;
			}

			ServiceReplies.Post(() => AnswerLogin(id, name, onDone));
		};

		facebook.Login(onFacebookResult, true, true);
	}

	public void FacebookLogout()
	{
		if (Facades<FacebookFacade>.Instance != null)
		{
			Facades<FacebookFacade>.Instance.Logout();
		}

		Debug.Log(LOG_TAG + "Logged out " + _userId);
		ClearLogin();
		RaiseLoginStatusChanged(ELoginStatusChange.LOGOUT_EXPLICIT, null);
	}

	/// <summary>
	/// Holds back the end of the login (onDone, _pIsLoggedInAndReady) until EndLoginExtension.
	/// </summary>
	public void ExtendLogin()
	{
		++_loginExtensions;
	}

	public void EndLoginExtension()
	{
		if (_loginExtensions > 0)
		{
			--_loginExtensions;
		}
		TryFinishLogin();
	}

	void AnswerLogin(string id, string name, Action onDone)
	{
		JsonObject users = ServerStore.Load();
		bool isReturning = users.ContainsKey(id);
		if (!isReturning)
		{
			users[id] = new JsonObject();
		}
		JsonNode user = users[id];
		user["name"] = name;
		ServerStore.Save(users);

		_userId = id;
		_pIsReturningUser = isReturning;
		_isReady = false;
		_isLoginPending = true;
		_loginExtensions = 0;
		_onLoginDone = onDone;

		LoginResponseData data = new LoginResponseData();
		data._name = name;
		data._facebookID = id;
		data._data = (string)user["data"];
		data._level = (int?)user["level"];
		data._xp = (int?)user["xp"];
		data._cowbells = (int?)user["cowbells"];
		data._premium = (int?)user["premium"];

		Debug.Log(LOG_TAG + "Logged in " + id + " (" + name + ") as a " + (isReturning ? "returning" : "new") + " user");
		RaiseLoginStatusChanged(isReturning ? ELoginStatusChange.LOGIN_RETURNING : ELoginStatusChange.LOGIN_NEW, data);
		TryFinishLogin();
	}

	void TryFinishLogin()
	{
		if (!_isLoginPending || _loginExtensions > 0)
		{
			return;
		}

		_isLoginPending = false;
		_isReady = true;
		Action onDone = _onLoginDone;
		_onLoginDone = null;
		if (onDone != null)
		{
			onDone();
		}
	}

	void ClearLogin()
	{
		_userId = null;
		_pIsReturningUser = false;
		_isReady = false;
		_isLoginPending = false;
		_loginExtensions = 0;
		_onLoginDone = null;
	}

	static void RaiseLoginStatusChanged(ELoginStatusChange changeType, LoginResponseData data)
	{
		if (_pOnLoginStatusChanged != null)
		{
			_pOnLoginStatusChanged(changeType, data);
		}
	}

	#endregion

	#region Requests

	/// <summary>
	/// Returns whether the request was sent, which needs a login.
	/// </summary>
	public bool saveUserData(int level, int xp, int cowbells, int premium, int progression, string data,
		Action<List<FormDataEntry[]>> onSuccess, Action<List<FormDataEntry[]>> onFail)
	{
		Request("saveUserData", (users, user) =>
		{
			user["level"] = level;
			user["xp"] = xp;
			user["cowbells"] = cowbells;
			user["premium"] = premium;
			user["progression"] = progression;
			user["data"] = data;
			ServerStore.Save(users);
			return new List<FormDataEntry[]>();
		}, onSuccess, onFail);
		return _pIsLoggedIn;
	}

	/// <summary>
	/// Keeps the best score of the current mission, with the mission data sent with it.
	/// </summary>
	public void saveHiscore(int score, string data, Action<List<FormDataEntry[]>> onSuccess, Action<List<FormDataEntry[]>> onFail)
	{
		int mission = CurrentMissionIndex();
		Request("saveHiscore", (users, user) =>
		{
			JsonNode saved = Mission(user, mission);
			saved["score"] = Math.Max(score, (int?)saved["score"] ?? score);
			saved["data"] = data;
			ServerStore.Save(users);
			return new List<FormDataEntry[]>();
		}, onSuccess, onFail);
	}

	public void saveMission(int missionIndex, int score, string data, Action<List<FormDataEntry[]>> onSuccess, Action<List<FormDataEntry[]>> onFail)
	{
		Request("saveMission", (users, user) =>
		{
			JsonNode saved = Mission(user, missionIndex);
			saved["score"] = score;
			saved["data"] = data;
			ServerStore.Save(users);
			return new List<FormDataEntry[]>();
		}, onSuccess, onFail);
	}

	/// <summary>
	/// Answers the saved mission at that offset in mission order as one row (mission, data); past the
	/// last one, one row without them.
	/// </summary>
	public void getMissionData(Action<List<FormDataEntry[]>> onSuccess, Action<List<FormDataEntry[]>> onFail, int offset)
	{
		Request("getMissionData", (users, user) =>
		{
			List<int> indices = new List<int>();
			JsonObject missions = user["missions"] as JsonObject;
			if (missions != null)
			{
				foreach (KeyValuePair<string, JsonNode> m in missions)
				{
					indices.Add(int.Parse(m.Key));
				}
			}
			indices.Sort();

			List<FormDataEntry[]> rows = new List<FormDataEntry[]>();
			if (offset >= 0 && offset < indices.Count)
			{
				string index = indices[offset].ToString();
				rows.Add(new FormDataEntry[]
				{
					new FormDataEntry("mission", index),
					new FormDataEntry("data", (string)missions[index]["data"]),
				});
			}
			else
			{
				rows.Add(new FormDataEntry[0]);
			}
			return rows;
		}, onSuccess, onFail);
	}

	/// <summary>
	/// The current mission's scores of the player and friends, best first, from the 0-based start.
	/// </summary>
	public void makeFriendsScoresRequest(int start, int count, Action<List<FormDataEntry[]>> onSuccess, Action<List<FormDataEntry[]>> onFail)
	{
		int mission = CurrentMissionIndex();
		Request("makeFriendsScoresRequest", (users, user) =>
		{
			return ScoreRows(users, Ranking(users, mission), start, count);
		}, onSuccess, onFail);
	}

	/// <summary>
	/// As the other form, with the window starting at the player's own row (none when the player has no
	/// score for the current mission).
	/// </summary>
	public void makeFriendsScoresRequest(EMyScorePosition myPosition, int count, Action<List<FormDataEntry[]>> onSuccess, Action<List<FormDataEntry[]>> onFail)
	{
		int mission = CurrentMissionIndex();
		Request("makeFriendsScoresRequest", (users, user) =>
		{
			List<KeyValuePair<string, int>> ranking = Ranking(users, mission);
			int mine = ranking.FindIndex((r) => { return r.Key == _userId; });
			return mine < 0 ? new List<FormDataEntry[]>() : ScoreRows(users, ranking, mine, count);
		}, onSuccess, onFail);
	}

	/// <summary>
	/// The friend ranked just above the player on the current mission (the lowest ranked one when the
	/// player has no score); no row when the player is first.
	/// </summary>
	public void makeScoreToBeatRequest(Action<List<FormDataEntry[]>> onSuccess, Action<List<FormDataEntry[]>> onFail)
	{
		int mission = CurrentMissionIndex();
		Request("makeScoreToBeatRequest", (users, user) =>
		{
			List<KeyValuePair<string, int>> ranking = Ranking(users, mission);
			int mine = ranking.FindIndex((r) => { return r.Key == _userId; });
			if (mine < 0)
			{
				mine = ranking.Count;
			}
			return mine > 0 ? ScoreRows(users, ranking, mine - 1, 1) : new List<FormDataEntry[]>();
		}, onSuccess, onFail);
	}

	/// <summary>
	/// Each friend's progression (highest unlocked index) as last saved with saveUserData.
	/// </summary>
	public void makeFriendsProgressRequest(Action<List<FormDataEntry[]>> onSuccess, Action<List<FormDataEntry[]>> onFail)
	{
		Request("makeFriendsProgressRequest", (users, user) =>
		{
			List<FormDataEntry[]> rows = new List<FormDataEntry[]>();
			foreach (KeyValuePair<string, JsonNode> friend in users)
			{
				if (friend.Key != _userId && friend.Value["progression"] != null)
				{
					rows.Add(new FormDataEntry[]
					{
						new FormDataEntry("facebookID", friend.Key),
						new FormDataEntry("name", (string)friend.Value["name"]),
						new FormDataEntry("progression", ((int)friend.Value["progression"]).ToString()),
					});
				}
			}
			return rows;
		}, onSuccess, onFail);
	}

	/// <summary>
	/// Answers a frame later: refused when no user is logged in; otherwise the work runs on the stored
	/// users and the logged-in user's record, and a storage fault fails the request while logged in.
	/// </summary>
	void Request(string request, Func<JsonObject, JsonNode, List<FormDataEntry[]>> work,
		Action<List<FormDataEntry[]>> onSuccess, Action<List<FormDataEntry[]>> onFail)
	{
		string userId = _userId;
		ServiceReplies.Post(() =>
		{
			if (userId == null || userId != _userId)
			{
				Debug.LogWarning(LOG_TAG + request + " refused: not logged in");
				if (onFail != null) { onFail(null); }
				return;
			}

			List<FormDataEntry[]> rows;
			try
			{
				JsonObject users = ServerStore.Load();
				rows = work(users, users[userId]);
			}
			catch (IOException e)
			{
				Debug.LogError(LOG_TAG + request + " failed: " + e.Message);
				if (onFail != null) { onFail(null); }
				if (_pOnFailedLoggedInRequest != null) { _pOnFailedLoggedInRequest(); }
				return;
			}

			Debug.Log(LOG_TAG + request + ": " + rows.Count + " row(s)");
			if (onSuccess != null) { onSuccess(rows); }
		});
	}

	static JsonNode Mission(JsonNode user, int missionIndex)
	{
		if (user["missions"] == null)
		{
			user["missions"] = new JsonObject();
		}
		JsonNode missions = user["missions"];
		string key = missionIndex.ToString();
		if (missions[key] == null)
		{
			missions[key] = new JsonObject();
		}
		return missions[key];
	}

	/// <summary>
	/// The users with a score for the mission as (id, score), best first (ties by id).
	/// </summary>
	static List<KeyValuePair<string, int>> Ranking(JsonObject users, int missionIndex)
	{
		List<KeyValuePair<string, int>> ranking = new List<KeyValuePair<string, int>>();
		foreach (KeyValuePair<string, JsonNode> user in users)
		{
			int? score = (int?)user.Value["missions"]?[missionIndex.ToString()]?["score"];
			if (score.HasValue)
			{
				ranking.Add(new KeyValuePair<string, int>(user.Key, score.Value));
			}
		}
		ranking.Sort((a, b) => { return a.Value != b.Value ? b.Value.CompareTo(a.Value) : string.CompareOrdinal(a.Key, b.Key); });
		return ranking;
	}

	static List<FormDataEntry[]> ScoreRows(JsonObject users, List<KeyValuePair<string, int>> ranking, int start, int count)
	{
		List<FormDataEntry[]> rows = new List<FormDataEntry[]>();
		for (int i = Math.Max(0, start); i < ranking.Count && rows.Count < count; ++i)
		{
			rows.Add(new FormDataEntry[]
			{
				new FormDataEntry("name", (string)users[ranking[i].Key]["name"]),
				new FormDataEntry("position", (i + 1).ToString()),
				new FormDataEntry("score", ranking[i].Value.ToString()),
				new FormDataEntry("facebookID", ranking[i].Key),
			});
		}
		return rows;
	}

	/// <summary>
	/// The mission the game has selected (GlobalDefines._pCurrentMissionIndex), sent with each score
	/// request as the game's client did.
	/// </summary>
	static int CurrentMissionIndex()
	{
		return GameDefines.GlobalDefines._pCurrentMissionIndex;
	}

	#endregion
}
