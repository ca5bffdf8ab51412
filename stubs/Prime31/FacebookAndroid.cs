// Stand-in for the Prime31 Facebook plug-in for Android (Prime31.FacebookAndroid): a sign-in service for
// one local user. Login opens a session for the user named by the environment variables
// FACEBOOK_USER_ID and FACEBOOK_USER_NAME (defaults below); the session is kept in a file in the save
// folder, so it survives a restart as the plug-in's does, until logout. Share and dialog calls succeed.
// Every result is raised through FacebookManager a frame later, on the game's thread.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Prime31
{
	/// <summary>
	/// The plug-in's calls into the (stand-in) Facebook app: session and dialogs.
	/// </summary>
	public static class FacebookAndroid
	{
		const string LOG_TAG = "[FacebookAndroid] ";
		const string SESSION_FILE = "facebook_session.txt";
		const string DEFAULT_USER_ID = "10000000001";
		const string DEFAULT_USER_NAME = "Local Player";

		static string SessionPath { get { return Path.Combine(Application.persistentDataPath, SESSION_FILE); } }

		public static void init(bool printDebugOutput)
		{
			Debug.Log(LOG_TAG + "init");
		}

		public static void setSessionLoginBehavior(FacebookSessionLoginBehavior loginBehavior)
		{
			Debug.Log(LOG_TAG + "Session login behaviour: " + loginBehavior);
		}

		public static bool isSessionValid()
		{
			return ReadSession() != null;
		}

		public static void loginWithReadPermissions(string[] permissions)
		{
			if (ReadSession() == null)
			{
				string id = Environment.GetEnvironmentVariable("FACEBOOK_USER_ID");
				string name = Environment.GetEnvironmentVariable("FACEBOOK_USER_NAME");
				string[] session = new string[]
				{
					string.IsNullOrEmpty(id) ? DEFAULT_USER_ID : id,
					string.IsNullOrEmpty(name) ? DEFAULT_USER_NAME : name,
					Guid.NewGuid().ToString("N"),
				};
				File.WriteAllLines(SessionPath, session);
			}

			Debug.Log(LOG_TAG + "Session opened for " + ReadSession()[0]
				+ (permissions != null ? " (" + string.Join(",", permissions) + ")" : string.Empty));
			ServiceReplies.Post(FacebookManager.RaiseSessionOpened);
		}

		public static void logout()
		{
			Debug.Log(LOG_TAG + "Session closed");
			File.Delete(SessionPath);
		}

		public static void showFacebookShareDialog(Dictionary<string, object> parameters)
		{
			Debug.Log(LOG_TAG + "Share dialog posted: " + Describe(parameters));

			// The plug-in's result keys carry the Facebook package name before the key.
			Dictionary<string, object> result = new Dictionary<string, object>()
			{
				{ "com.facebook.platform.extra.DID_COMPLETE", true },
				{ "com.facebook.platform.extra.COMPLETION_GESTURE", "post" },
			};
			ServiceReplies.Post(() => FacebookManager.RaiseShareDialogSucceeded(result));
		}

		public static void showDialog(string dialogType, Dictionary<string, string> parameters)
		{
			Debug.Log(LOG_TAG + "Dialog '" + dialogType + "' sent: " + Describe(parameters));
			ServiceReplies.Post(() => FacebookManager.RaiseDialogCompleted("fbconnect://success?dialog=" + dialogType));
		}

		/// <summary>
		/// The open session as { user id, user name, access token }, or null when none is open.
		/// </summary>
		internal static string[] ReadSession()
		{
			string path = SessionPath;
			if (!File.Exists(path))
			{
				return null;
			}
			string[] session = File.ReadAllLines(path);
			return session.Length >= 3 ? session : null;
		}

		static string Describe<T>(Dictionary<string, T> parameters)
		{
			List<string> pairs = new List<string>();
			if (parameters != null)
			{
				foreach (KeyValuePair<string, T> p in parameters)
				{
					pairs.Add(p.Key + "=" + p.Value);
				}
			}
			return string.Join(", ", pairs.ToArray());
		}
	}
}
