// Stand-in for the Prime31 plug-ins' error (Prime31.P31Error): what a failed call reports. The sign-in
// stand-in's calls do not fail, so none is raised.
namespace Prime31
{
	/// <summary>
	/// A plug-in error; callers only print it.
	/// </summary>
	public class P31Error
	{
		public string message;

		public override string ToString()
		{
			return message;
		}
	}
}
