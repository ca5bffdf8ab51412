/// <summary>
/// Small general helpers.
/// </summary>
public static class Utils
{
	/// <summary>
	/// Hands out a new id on each read of _pNew: 0, 1, 2, ...
	/// </summary>
	public class SimpleIntegerIdGenerator
	{
		private int _next;

		public int _pNew
		{
			get { return _next++; }
		}
	}
}
