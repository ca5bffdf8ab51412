// Stand-in for the UnityHTTP library (HTTP.Response): the answer to a web request, its status code and
// text.
namespace HTTP
{
	/// <summary>
	/// A web request's answer.
	/// </summary>
	public class Response
	{
		public int status;
		public string Text;

		public Response(int status, string text)
		{
			this.status = status;
			Text = text;
		}
	}
}
