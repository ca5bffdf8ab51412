// Stand-in for the Prime31 Facebook plug-in (Prime31.FacebookFriendsResult): the answer to getFriends.
using System.Collections.Generic;

namespace Prime31
{
	/// <summary>
	/// The user's friends who use the game.
	/// </summary>
	public class FacebookFriendsResult
	{
		public List<FacebookFriend> data = new List<FacebookFriend>();
	}
}
