/*
 * Implements IFacebookBackend on top of the Prime31 Android plugin. InitBackend subscribes to
 * FacebookManager events. InitFacebook initialises the plugin, applies the session login behaviour
 * and seeds the login flag from any existing session. Share, ShareAction and Invite open a native
 * dialog and then record one pending result handler; dialog events, or a 120-second timeout
 * counted down by OnUpdate, reach that handler through OnDialogResult. Login uses per-call event
 * handlers that unsubscribe themselves, and user and friend queries reshape plugin results into
 * LitJson objects holding either "data" or "error".
 */
using LitJson;
using Prime31;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FacebookBackend_Prime31 : IFacebookBackend
{
	const string LOG_TAG = "[FacebookBackend_Prime31] ";
	
	/// <summary>
	/// Receives true only when the pending dialog reported success; error events and the timeout
	/// both give false.
	/// </summary>
	public delegate void DOnDialogResult(bool isSuccess);
	
	/// <summary>
	/// UpdateDialog counts this down from the moment a dialog opens; once the frame times passed to
	/// OnUpdate add up to it, the dialog is reported as failed.
	/// </summary>
	const float DIALOG_TIMEOUT_SECONDS = 120f;
	
	/// <summary>
	/// Set from the plugin's session state by InitLoginBehaviour, set and cleared by the Login
	/// handlers and cleared by Logout; the facade reads it through _pIsLoggedIn.
	/// </summary>
	bool _hasLoggedIn = false;
	
	/// <summary>
	/// These three fields hold the single pending dialog. While the flag is set, Share, ShareAction
	/// and Invite refuse to open another dialog.
	/// </summary>
	bool _isWaitingForDialog = false;
	DOnDialogResult _onDialogResult = null;
	float _dialogTimer = 0.0f;
	
	/// <summary>
	/// Dialog, share and graph events all funnel into the private handlers below. Without this call
	/// no dialog result reaches OnDialogResult, and only the timeout can end a wait.
	/// </summary>
	void IFacebookBackend.InitBackend()
	{
		FacebookManager.dialogCompletedWithUrlEvent += OnDialogCompleted;
		FacebookManager.dialogFailedEvent += OnDialogFailed;
		FacebookManager.graphRequestCompletedEvent += OnGraphRequestCompleted;
		FacebookManager.graphRequestFailedEvent += OnGraphRequestFailed;
		FacebookManager.shareDialogSucceededEvent += OnShareDialogSucceeded;
		FacebookManager.shareDialogFailedEvent += OnShareDialogFailed;
		
	}
	
	/// <summary>
	/// The plugin is initialised before the login behaviour is set and before the check for an
	/// existing valid session.
	/// </summary>
	void IFacebookBackend.InitFacebook(JsonData args)
	{
		FacebookAndroid.init(true);
		InitLoginBehaviour(args);
	}
	
	void IFacebookBackend.Share(string name, string caption, string summary, string url, string image,
		Action<bool> callback)
	{
		// A request made while a dialog is pending is logged and dropped without calling callback,
		// so the caller hears nothing back for it.
		if (_isWaitingForDialog)
		{
			Debug.LogError(LOG_TAG + "Cannot share because already waiting for dialog");
			return;
		}
		
		Dictionary<string,object> parameters = new Dictionary<string, object>()
		{
			{ "link", url },
			{ "name", name },
			{ "picture", image},
			{ "caption", caption},
			{ "description", summary},
		};
		
		FacebookAndroid.showFacebookShareDialog(parameters);
		
		// The handler is armed after the dialog is shown. The wrapper lets a null callback go
		// through the same OnDialogResult path.
		SetWaitingForDialog((bool isSuccess) => { if (callback != null) {callback(isSuccess);} } );
	}
	
	void IFacebookBackend.ShareAction(string action, Dictionary<string,string> actionProperties, Action<bool> callback)
	{
		if (_isWaitingForDialog)
		{
			Debug.LogError(LOG_TAG + "Cannot share because already waiting for dialog");
			return;
		}
		
		FacebookAndroid.showDialog(action, actionProperties);
		
		SetWaitingForDialog((bool isSuccess) => { if (callback != null) {callback(isSuccess);} } );
	}
	
	void IFacebookBackend.Invite(string title, string message, Action<bool> callback)
	{
		if (_isWaitingForDialog)
		{
			Debug.LogError(LOG_TAG + "Cannot invite because already waiting for dialog");
			return;
		}
		
		// The filter limits the request dialog to people who do not use the app yet.
		Dictionary<string, string> args = new Dictionary<string, string>()
		{
			{ "app_id", "YOUR_FACEBOOK_APP_ID" },
			{ "filters", "['app_non_users']"},
			{ "title", title },
			{ "message", message },
		};
		
		FacebookAndroid.showDialog("apprequests", args);
		
		SetWaitingForDialog((bool isSuccess) => { if (callback != null) {callback(isSuccess);} } );
	}
	
	/// <summary>
	/// Subscribes closures for this one call. Whichever of session-opened or login-failed fires
	/// first sets _hasLoggedIn, calls callback and unsubscribes both closures. callback takes no
	/// arguments, so callers check _pIsLoggedIn afterwards.
	/// </summary>
	void IFacebookBackend.Login(string[] extPerms, Action callback)
	{
		_hasLoggedIn = false;
		
		// Declared first so both closures can capture it; it is assigned before the events are
		// subscribed, so it is set by the time either closure runs.
		Action cleanUpEvents = null;
		
		Action onSessionOpened = () =>
		{
			_hasLoggedIn = true;
			
			if (callback != null)
			{
				callback();
			}
			
			cleanUpEvents();
		};
		
		Action<P31Error> onLoginFailed = (error) =>
		{
			_hasLoggedIn = false;
			
			Debug.LogWarning("Login failed: " + error.ToString());
			
			if (callback != null)
			{
				callback();
			}
			
			cleanUpEvents();
		};
		
		cleanUpEvents = () =>
		{
			FacebookManager.sessionOpenedEvent -= onSessionOpened;
			FacebookManager.loginFailedEvent -= onLoginFailed;
		};
		
		FacebookManager.sessionOpenedEvent += onSessionOpened;
		FacebookManager.loginFailedEvent += onLoginFailed;
		
		FacebookAndroid.loginWithReadPermissions(extPerms);
	}
	
	void IFacebookBackend.Logout()
	{
		FacebookAndroid.logout();
		_hasLoggedIn = false;
	}
	
	bool IFacebookBackend._pIsLoggedIn { get { return _hasLoggedIn; } }
	
	string IFacebookBackend._pAccessToken
	{
		get
		{
			// Gives an empty string rather than null when the plugin has no Facebook instance.
			return Facebook.instance != null ? Facebook.instance.accessToken : string.Empty;
		}
	}
	
	/// <summary>
	/// Answers through callback, when one is given, with an object holding either "data" (id, names
	/// and email) or "error". The error reads "no instance" when there is no Facebook instance, and
	/// "no result" when the request returned nothing.
	/// </summary>
	void IFacebookBackend.GetUserInfo(Action<JsonData> callback)
	{
		if (Facebook.instance != null)
		{
			Facebook.instance.getMe((error, result) =>
			{
				if (callback != null)
				{
					JsonData responseData = new JsonData();
					if (error != null)
					{
						responseData["error"] = new JsonData(error);
					}
					else if (result != null)
					{
						JsonData data = new JsonData();
						data["id"] = new JsonData(result.id);
						data["name"] = new JsonData(result.name);
						data["first_name"] = new JsonData(result.first_name);
						data["last_name"] = new JsonData(result.last_name);
						data["email"] = new JsonData(result.email);
						responseData["data"] = data;
					}
					else
					{
						responseData["error"] = new JsonData("no result");
					}
					
					callback(responseData);
				}
			});
		}
		else if (callback != null)
		{
			JsonData responseData = new JsonData();
			responseData["error"] = new JsonData("no instance");
			callback(responseData);
		}
	}
	
	void IFacebookBackend.GetFriends(Action<JsonData> callback)
	{
		if (Facebook.instance != null)
		{
			Facebook.instance.getFriends((error, result) =>
			{
				if (callback != null)
				{
					JsonData responseData = new JsonData();
					if (error != null)
					{
						responseData["error"] = new JsonData(error);
					}
					else if (result != null && result.data != null)
					{
						JsonData data = new JsonData();
						// Setting the type first means that with zero friends the facade's IsArray
						// check still passes and yields an empty list.
						data.SetJsonType(JsonType.Array);
						// Only each friend's id is kept.
						for (int i = 0; i < result.data.Count; ++i)
						{
							data.Add(new JsonData(result.data[i].id));
						}
						responseData["data"] = data;
					}
					else
					{
						responseData["error"] = new JsonData("no result");
					}
					
					callback(responseData);
				}
			});
		}
		else if (callback != null)
		{
			JsonData responseData = new JsonData();
			responseData["error"] = new JsonData("no instance");
			callback(responseData);
		}
	}
	
	string IFacebookBackend.OverrideProfilePicUrl(string facebookId, string type, bool isRedirect)
	{
		// Null tells the facade to build its own picture URL.
		return null;
	}
	
	void IFacebookBackend.OnUpdate(float dt)
	{
		UpdateDialog(dt);
	}
	
	/// <summary>
	/// Defaults to SSO_WITH_FALLBACK. A string "sessionLoginBehaviour" in initArgs must exactly
	/// name a FacebookSessionLoginBehavior member, because Enum.Parse throws for any other name.
	/// </summary>
	void InitLoginBehaviour(JsonData initArgs)
	{
		FacebookSessionLoginBehavior behaviour = FacebookSessionLoginBehavior.SSO_WITH_FALLBACK;
		
		if (initArgs != null && initArgs.IsObject)
		{
			JsonData raw = initArgs.TryGet("sessionLoginBehaviour");
			if (raw != null && raw.IsString)
			{
				behaviour = (FacebookSessionLoginBehavior)Enum.Parse(typeof(FacebookSessionLoginBehavior), (string)raw);
			}
		}
		
		Debug.Log(LOG_TAG + "Setting session login behaviour: " + behaviour);
		FacebookAndroid.setSessionLoginBehavior(behaviour);
		
		_hasLoggedIn = FacebookAndroid.isSessionValid();
	}
	
	/// <summary>
	/// Resets the timer to the full timeout and replaces any stored handler.
	/// </summary>
	void SetWaitingForDialog(DOnDialogResult onDialogResult)
	{
		_isWaitingForDialog = true;
		_dialogTimer = DIALOG_TIMEOUT_SECONDS;
		_onDialogResult = onDialogResult;
	}
	
	void OnDialogResult(bool isSuccess)
	{
		// Cleared before the callback runs, so the callback may start a new dialog; the handler is
		// nulled before it runs too, so a late second event or the timeout finds no handler and
		// does nothing, and a dialog that the callback starts keeps its own handler.
		_isWaitingForDialog = false;
		
		if (_onDialogResult != null)
		{
			DOnDialogResult onDialogResult = _onDialogResult;
			_onDialogResult = null;
			onDialogResult(isSuccess);
		}
	}
	
	void UpdateDialog(float dt)
	{
		if (_isWaitingForDialog)
		{
			_dialogTimer -= dt;
			// With a dt of 0.5 every frame, the 240th update brings 120 down to 0 and reports
			// failure.
			if (_dialogTimer <= 0.0f)
			{
				Debug.LogWarning(LOG_TAG + "Wait for dialog has timed out!");
				OnDialogResult(false);
			}
		}
	}
	
	void OnDialogCompleted(string url)
	{
		// A null or empty URL counts as a failed or cancelled dialog.
		OnDialogResult(url != null && url.Length > 0);
	}
	
	void OnDialogFailed(P31Error e)
	{
		Debug.LogWarning("Facebook dialog failed. Error=" + e.ToString());
		
		OnDialogResult(false);
	}
	
	/// <summary>
	/// Graph results are not used here; user and friend queries get their results through their own
	/// callbacks.
	/// </summary>
	void OnGraphRequestCompleted(object o)
	{
	}
	
	void OnGraphRequestFailed(P31Error e)
	{
		Debug.LogWarning("Facebook graph request failed. Error=" + e.ToString());
	}
	
	/// <summary>
	/// Success needs a true DID_COMPLETE and a COMPLETION_GESTURE of exactly "post". A missing key
	/// yields false or null through the default value, so the result is then false.
	/// </summary>
	void OnShareDialogSucceeded(Dictionary<string,object> d)
	{
		bool isSuccess = false;
		
		if (d != null)
		{
			const string DID_COMPLETE_KEY = "DID_COMPLETE";
			const string COMPLETION_GESTURE_KEY = "COMPLETION_GESTURE";

			bool didComplete = GetShareDialogResponseValue<bool>(d, DID_COMPLETE_KEY);
			string completionGesture = GetShareDialogResponseValue<string>(d, COMPLETION_GESTURE_KEY);
			
			if (didComplete && String.Equals(completionGesture, "post"))
			{
				isSuccess = true;
			}
		}
		
		OnDialogResult(isSuccess);
	}
	
	void OnShareDialogFailed(P31Error e)
	{
		Debug.LogWarning("Facebook share dialog failed. Error=" + e.ToString());
		OnDialogResult(false);
	}
	
	/// <summary>
	/// Returns the value of the first entry found whose key contains partKey, so a key such as
	/// "pkg.DID_COMPLETE" matches "DID_COMPLETE". The cast throws if that value is not a ValueT.
	/// </summary>
	ValueT GetShareDialogResponseValue<ValueT>(Dictionary<string,object> d, string partKey)
	{
		if (d == null) { return default(ValueT); }
		
		// Facebook prepends package name to key. We then need to search for the key we want
		foreach (var e in d)
		{
			if (e.Key.Contains(partKey))
			{
				return (ValueT)e.Value;
			}
		}
		
		return default(ValueT);
	}
}
