using System.Collections.Generic;

/// <summary>
/// The device's back button: it works while no context has disabled it.
/// </summary>
public static class BackButtonHandler
{
	private static readonly HashSet<object> _disablingContexts = new HashSet<object>();

	public static void EnableBackButton(object context)
	{
		_disablingContexts.Remove(context);
	}

	public static void DisableBackButton(object context)
	{
		_disablingContexts.Add(context);
	}
}
