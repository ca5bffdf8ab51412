// Stand-in for the Prime31 Facebook plug-in (Prime31.FacebookMeResult): the user of a getMe request.
namespace Prime31
{
	/// <summary>
	/// The fields of the session's user.
	/// </summary>
	public class FacebookMeResult
	{
		public string id;
		public string name;
		public string first_name;
		public string last_name;
		public string email;
	}
}
