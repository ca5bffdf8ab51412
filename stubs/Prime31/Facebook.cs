// Stand-in for the Prime31 Facebook plug-in (Prime31.Facebook): the Graph requests of the open session.
// getMe answers with the session's user; getFriends answers with the other users that the game-server
// stand-in (ServerStore) has stored. Answers come a frame later, on the game's thread.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Prime31
{
	/// <summary>
	/// Graph requests made with the session's access token.
	/// </summary>
	public class Facebook
	{
		static readonly Facebook _instance = new Facebook();

		public static Facebook instance { get { return _instance; } }

		public string accessToken
		{
			get
			{
				string[] session = FacebookAndroid.ReadSession();
				return session != null ? session[2] : null;
			}
		}

		public void getMe(Action<string, FacebookMeResult> completionHandler)
		{
			ServiceReplies.Post(() =>
			{
				string[] session = FacebookAndroid.ReadSession();
				if (session == null)
				{
					completionHandler("no open session", null);
					return;
				}

				string name = session[1];
				int space = name.IndexOf(' ');
				FacebookMeResult me = new FacebookMeResult();
				me.id = session[0];
				me.name = name;
				me.first_name = space < 0 ? name : name.Substring(0, space);
				me.last_name = space < 0 ? string.Empty : name.Substring(space + 1);
				me.email = string.Empty;
				completionHandler(null, me);
			});
		}

		public void getFriends(Action<string, FacebookFriendsResult> completionHandler)
		{
			ServiceReplies.Post(() =>
			{
				string[] session = FacebookAndroid.ReadSession();
				if (session == null)
				{
					completionHandler("no open session", null);
					return;
				}

				FacebookFriendsResult friends = new FacebookFriendsResult();
				foreach (KeyValuePair<string, JsonNode> user in ServerStore.Load())
				{
					if (user.Key != session[0])
					{
						FacebookFriend friend = new FacebookFriend();
						friend.id = user.Key;
						friend.name = (string)user.Value["name"];
						friends.data.Add(friend);
					}
				}
				completionHandler(null, friends);
			});
		}
	}
}
