// Stand-in for the UnityHTTP library's HTTP.Response: the status and text of an HTTP answer.
namespace HTTP
{
	public class Response
	{
		public int status;

		public Response(int status, string text)
		{
			this.status = status;
			Text = text;
		}

		public string Text { get; private set; }
	}
}
