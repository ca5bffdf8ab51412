using System.Collections.Generic;

/// <summary>
/// SafeClear: clears a list, doing nothing for a null one.
/// </summary>
public static class ListExtensions
{
	public static void SafeClear<T>(this List<T> list)
	{
		if (list != null)
		{
			list.Clear();
		}
	}
}
