// Stand-in for the Prime31 Facebook plug-in (Prime31.FacebookFriend): one friend in a getFriends answer.
namespace Prime31
{
	/// <summary>
	/// A friend's id and name.
	/// </summary>
	public class FacebookFriend
	{
		public string id;
		public string name;
	}
}
