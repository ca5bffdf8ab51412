/*
 * A MonoBehaviour that persists across scenes, fronts an IFacebookBackend (by default the Prime31
 * one) and keeps the session state the game reads: access token, user id, user info and friend
 * ids. Awake registers it and sets up the downloader and picture cache. Start loads the default
 * JSON config and can initialise, and Update drives both the backend timer and the downloader each
 * frame. InitFacade must run before the backend calls work; Share, ShareAction, Invite, Login and
 * the refresh methods still invoke the caller's callback when no backend exists. Login can chain
 * RefreshUserInfo and RefreshFriends, and the current user's pictures depend on the id that
 * RefreshUserInfo stores.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FacebookFacade : MonoBehaviour {
	/// <summary>
	/// Pairs a build id with a JSON config asset so SetConfig(string) can choose per-build
	/// settings.
	/// </summary>
	[Serializable]
	public class BuildConfig
	{
		public string _buildId;
		public TextAsset _config;
	}
	
	/// <summary>
	/// Set by InitFacade; a second call is refused, so the backend cannot be swapped.
	/// </summary>
	IFacebookBackend _backend = null;
	
	public TextAsset _defaultConfig = null;
	public BuildConfig[] _buildConfigs = null;
	/// <summary>
	/// Parsed from a TextAsset by SetConfig. InitFacebook reads "initArgs_android" from it when no
	/// arguments are passed.
	/// </summary>
	JsonData _configData = null;
	
	public string[] _extendedPermissions;
	
	private string _accessToken = null;
	private string _userId = null;
	private JsonData _userInfo = null;
	private List<string> _friends = null;
	
	DownloadManager _profilePicDownloader = null;
	public bool _redirectProfilePics = false;
	
	public bool _initOnStart = false;
	
	/// <summary>
	/// Keyed by picture type only, so it holds the current user's pictures; Logout clears it.
	/// </summary>
	Dictionary<string, Texture2D> _cachedProfilePics = null;
	
	/// <summary>
	/// Login state comes from the backend, while the other values are copies kept here and cleared
	/// by Logout.
	/// </summary>
	public bool _pIsLoggedIn { get { return _backend != null && _backend._pIsLoggedIn; } }
	public string _pAccessToken { get { return _accessToken; } }
	public string _pUserId { get { return _userId; } }
	public bool _pIsUserInfoValid { get { return _userInfo != null; } }
	public string _pUserName { get { return GetUserInfo("name", "no user"); } }
	public bool _pIsFriendsListValid { get { return _friends != null; } }
	public int _pFriendsCount { get { return _friends != null ? _friends.Count : 0; } }
	public List<string> _pFriendsList { get { return _friends; } }
	/// <summary>
	/// With friends "1" and "2" this gives "1,2"; an unloaded list gives an empty string.
	/// </summary>
	public string _pFriendsListCsv { get { return _pIsFriendsListValid ? string.Join(",", _friends.ToArray()) : string.Empty; } }
	
	void Awake()
	{
		Facades<FacebookFacade>.Register(this);
	
		_profilePicDownloader = new DownloadManager();
		
		_cachedProfilePics = new Dictionary<string, Texture2D>();
		
		// Kept across scene loads so the registered facade and its cached state survive.
		DontDestroyOnLoad(gameObject);
	}
	
	void Start()
	{
		if (_defaultConfig != null)
		{
			SetConfig(_defaultConfig);
		}
		
		if (_initOnStart)
		{
			Initialise();
		}
	}
	
	void Update()
	{
		if (_backend != null)
		{
			// The backend needs the frame time to count down its dialog timeout.
			_backend.OnUpdate(Time.deltaTime);
		}
	
		_profilePicDownloader.Update();
	}
	
	/// <summary>
	/// A null or empty build id changes nothing. Otherwise the first entry with a matching _buildId
	/// supplies the config; with no match, the current config stays and a warning is logged.
	/// </summary>
	void SetConfig(string buildId)
	{
		if (buildId != null && buildId.Length > 0)
		{
			Debug.Log("Setting config for build '" + buildId + "'");
		
			if (_buildConfigs != null)
			{
				BuildConfig buildConfig = Array.Find(_buildConfigs, (c) => { return c._buildId == buildId; });
				
				if (buildConfig != null && buildConfig._config != null)
				{
					SetConfig(buildConfig._config);
				}
				else
				{
					Debug.LogWarning("No config for build '" + buildId + "'");
				}
			}
			else
			{
				Debug.LogWarning("No build configs");
			}
		}
	}
	
	void SetConfig(TextAsset config)
	{
		// Replaces the whole config. config must not be null, since its text is read directly.
		_configData = Extensions.LoadJson(config.text);
	}
	
	void OnSignal_Init()
	{
		Initialise();
	}

	/// <summary>
	/// Uses the Prime31 backend and, through a null argument, the config's Android init arguments.
	/// </summary>
	public void Initialise()
	{
		InitFacade(new FacebookBackend_Prime31());
		InitFacebook(null);
	}
	
	public void InitFacade(IFacebookBackend backend)
	{
		if (_backend != null)
		{
			Debug.LogError("[FacebookFacade] Already initialized", gameObject);
			return;
		}
		
		if (backend == null)
		{
			Debug.LogError("[FacebookFacade] Must specify backend", gameObject);
			return;
		}
		
		_backend = backend;
		_backend.InitBackend();
	}
	
	public void InitFacebook(JsonData initArgs)
	{
		if (_backend == null)
		{
			Debug.LogError("[FacebookFacade] No backend", gameObject);
			return;
		}
		
		// Explicit arguments win. Only a null initArgs falls back to the config, and with no
		// config the backend receives null and uses its defaults.
		if (initArgs == null && _configData != null)
		{
			initArgs = _configData.TryGet("initArgs_android");
		}
		
		_backend.InitFacebook(initArgs);
	}
	
	/// <summary>
	/// Each path ends in callback: right after a failed login, or after the optional refreshes,
	/// which run one after the other with user info first.
	/// </summary>
	public void Login(Action callback, bool isRefreshUserInfo = false, bool isRefreshFriends = false)
	{
		Action doCallback = () => { if (callback != null) { callback(); } };
		
		Action onLoginSuccess = () =>
		{
			if (isRefreshUserInfo)
			{
				RefreshUserInfo(() =>
				{
					if (isRefreshFriends)
					{
						RefreshFriends(() => { doCallback(); });
					}
					else
					{
						doCallback();
					}
				});
			}
			else if (isRefreshFriends)
			{
				RefreshFriends(() => { doCallback(); });
			}
			else
			{
				doCallback();
			}
		};
		
		if (_backend == null)
		{
			Debug.LogError("[FacebookFacade] No backend", gameObject);
			doCallback();
			return;
		}
		
		_backend.Login(_extendedPermissions, () =>
		{
			// Read before the success check, so a failed login still overwrites the token with
			// whatever the backend reports.
			_accessToken = _backend._pAccessToken;
			
			if (!_backend._pIsLoggedIn)
			{
				Debug.LogWarning("[FacebookFacade] Login failed", gameObject);
				doCallback();
			}
			else
			{
				onLoginSuccess();
			}
		});
	}
	
	public void Logout()
	{
		// Cleared before the backend check, so the user's pictures, token, id, info and friends are
		// dropped even when no backend exists.
		_cachedProfilePics.Clear();
		_accessToken = null;
		_userId = null;
		_userInfo = null;
		_friends = null;
		if (_backend == null)
		{
			Debug.LogError("[FacebookFacade] No backend", gameObject);
			return;
		}
		
		_backend.Logout();
	}
	
	public void Share(string name, string caption, string summary, string url, string image, Action<bool> callback)
	{
		if (_backend == null)
		{
			Debug.LogWarning("Initialise Facebook facade before sharing.");
			
			if (callback != null)
			{
				callback(false);
			}
			
			return;
		}
		
		// If the backend already has a dialog open, it drops the request without calling callback.
		_backend.Share(name, caption, summary, url, image, callback);
	}
	
	public void ShareAction(string action, Dictionary<string,string> actionProperties, Action<bool> callback)
	{
		if (_backend == null)
		{
			Debug.LogWarning("Initialise Facebook facade before sharing victory.");
			
			if (callback != null)
			{
				callback(false);
			}
			
			return;
		}
		
		_backend.ShareAction(action, actionProperties, callback);
	}
	
	public void Invite(string title, string message, Action<bool> callback)
	{
		if (_backend == null)
		{
			Debug.LogWarning("Initialise Facebook facade before inviting.");
			
			if (callback != null)
			{
				callback(false);
			}
			
			return;
		}
		
		_backend.Invite(title, message, callback);
	}
	
	public void RefreshUserInfo(Action callback)
	{
		// Cleared first, so _pIsUserInfoValid is false while the request runs and stays false if
		// it fails; _userId keeps its previous value on failure.
		_userInfo = null;

		if (_backend == null)
		{
			Debug.LogError("[FacebookFacade] No backend", gameObject);
			
			if (callback != null)
			{
				callback();
			}

			return;
		}
		
		_backend.GetUserInfo((responseData) =>
		{
			JsonData responseError = responseData.TryGet("error");
			JsonData responseUserInfo = responseData.TryGet("data");
		
			if (responseError != null)
			{
				Debug.LogError((string)responseError, gameObject);
			}
			else if (responseUserInfo != null)
			{
				_userInfo = responseUserInfo;
				// Stores the id, or an empty string when it is absent or not a string;
				// DownloadProfilePic relies on it.
				_userId = GetUserInfo("id", string.Empty);
			}
			else
			{
				Debug.LogWarning("[FacebookFacade] Unexpected response data", gameObject);
			}
			
			if (callback != null)
			{
				callback();
			}
		});
	}
	
	/// <summary>
	/// Returns defaultValue when no info is loaded, the key is missing or the value is not a
	/// string.
	/// </summary>
	public string GetUserInfo(string infoKey, string defaultValue = null)
	{
		if (_userInfo != null)
		{
			JsonData infoValue = _userInfo.TryGet(infoKey);
			if (infoValue != null && infoValue.IsString)
			{
				return (string)infoValue;
			}
		}
		
		return defaultValue;
	}
	
	public void RefreshFriends(Action callback)
	{
		// Cleared first, so the friend count reads 0 until the response arrives and after any
		// failure.
		_friends = null;

		if (_backend == null)
		{
			Debug.LogError("[FacebookFacade] No backend", gameObject);
			
			if (callback != null)
			{
				callback();
			}
		
			return;
		}
		
		_backend.GetFriends((responseData) =>
		{
			JsonData responseError = responseData.TryGet("error");
			JsonData responseFriends = responseData.TryGet("data");
			
			if (responseError != null)
			{
				Debug.LogError((string)responseError, gameObject);
			}
			else if (responseFriends != null)
			{
				if (responseFriends.IsArray)
				{
					_friends = new List<string>(responseFriends.Count);
					for (int i = 0; i < responseFriends.Count; ++i)
					{
						// Non-string entries are skipped, so the list can be shorter than the
						// array; from ["1", 2] only "1" is kept.
						if (responseFriends[i] != null && responseFriends[i].IsString)
						{
							_friends.Add((string)responseFriends[i]);
						}
						else
						{
							Debug.LogWarning("[FacebookFacade] Not adding friend[" + i + "]", gameObject);
						}
					}
				}
				else
				{
					Debug.LogWarning("[FacebookFacade] Unexpected friends data", gameObject);
				}
			}
			else
			{
				Debug.LogWarning("[FacebookFacade] Unexpected response data", gameObject);
			}
			
			if (callback != null)
			{
				callback();
			}
		});
	}
	
	/// <summary>
	/// For id "123", type "large" and isRedirect false, the query part is
	/// ?type=large&amp;redirect=False, because a bool formats as False or True.
	/// </summary>
	public static string GetProfilePicUrl(string facebookId, string type = "normal", bool isRedirect = false)
	{
		const string FACEBOOK_BASE_TMPL = "http://graph.facebook.com/{0}/picture";
		
		string url = string.Format(FACEBOOK_BASE_TMPL, facebookId);
		url += "?type=" + type + "&redirect=" + isRedirect;
		
		return url;
	}
	
	/// <summary>
	/// Serves a cached non-null texture for this type at once. Otherwise it downloads the current
	/// user's picture and caches the result, null included. The check above ignores a cached null,
	/// so a failed download is retried next time.
	/// </summary>
	public void GetProfilePic(string type, Action<Texture2D> onResult, Func<float, bool> onProgress = null)
	{
		if (_cachedProfilePics != null &&
			_cachedProfilePics.ContainsKey(type) &&
			_cachedProfilePics[type] != null)
		{
			if (onResult != null)
			{
				onResult(_cachedProfilePics[type]);
			}
			
			return;
		}
		
		DownloadProfilePic(type, (tex) =>
			{
				if (_cachedProfilePics != null)
				{
					_cachedProfilePics[type] = tex;
				}
				
				if (onResult != null)
				{
					onResult(tex);
				}
			}, onProgress);
	}
	
	/// <summary>
	/// Fetches any user's picture without reading or filling the cache.
	/// </summary>
	public void GetProfilePic(string facebookID, string type, Action<Texture2D> onResult, Func<float, bool> onProgress = null)
	{
		DownloadProfilePic(facebookID, type, onResult, onProgress);
	}
	
	void DownloadProfilePic(string facebookID, string type, Action<Texture2D> onResult, Func<float, bool> onProgress)
	{
		// A backend URL takes priority; the Prime31 backend returns null, so the standard URL is
		// built here.
		string url = _backend != null ? _backend.OverrideProfilePicUrl(facebookID, type, _redirectProfilePics) : null;
		
		if (url == null)
		{
			url = GetProfilePicUrl(facebookID, type, _redirectProfilePics);
		}
		
		int? download = null;
		
		download = _profilePicDownloader.BeginDownload(
		url,
		(dl) =>
		{
			// With redirect on, the response is the image itself.
			if (_redirectProfilePics)
			{
				if (onResult != null) { onResult(dl._pTexture); }
			}
			else
			{
				// Becomes true only if the second download starts; otherwise onResult gets null
				// once the metadata yields no image URL.
				bool hackIsAnyResult = false;
				
				// Without redirect, the response is JSON whose data.url holds the image address,
				// which a second download then fetches.
				JsonData metaData = Extensions.LoadJson(dl._pText);
				
				if (metaData != null && metaData.IsObject)
				{
					metaData = metaData.TryGet("data");
				
					if (metaData != null && metaData.IsObject)
					{
						metaData = metaData.TryGet("url");
					
						if (metaData != null && metaData.IsString)
						{
							hackIsAnyResult = (_profilePicDownloader.BeginDownload(
							(string)metaData,
							(dl2) =>
							{
								if (onResult != null) { onResult(dl2._pTexture); }
							},
							(dl2) =>
							{
								// Returning false from onProgress cancels the download in
								// progress.
								if (onProgress != null && !onProgress(dl2._pProgress))
								{
									dl2.Cancel();
								}
							}) != null);
						}
						else
						{
							Debug.LogWarning("no url in image metadata");
						}
					}
					else
					{
						Debug.LogWarning("no data in image metadata");
					}
				}
				else
				{
					Debug.LogWarning("no image metadata");
				}
				
				if (!hackIsAnyResult)
				{
					if (onResult != null) { onResult(null); }
				}
			}
		},
		(dl) =>
		{
			if (onProgress != null && !onProgress(dl._pProgress))
			{
				dl.Cancel();
			}
		});
		
		// A null id from BeginDownload means the download did not start, so the caller gets null
		// at once.
		if (download == null)
		{
			if (onResult != null) { onResult(null); }
		}
	}
	
	void DownloadProfilePic(string type, Action<Texture2D> onResult, Func<float, bool> onProgress)
	{
		// Needs the id stored by RefreshUserInfo.
		if (_userId == null || _userId.Length == 0)
		{
			Debug.LogError("Cannot download profile pic because no facebook ID!");

			if (onResult != null)
			{
				onResult(null);
			}

			return;
		}

		DownloadProfilePic(_userId, type, onResult, onProgress);
	}
}
