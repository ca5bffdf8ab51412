using UnityEngine;

/// <summary>
/// Logs kept under one developer's name, so they can be told apart in the log.
/// </summary>
public static class PersonalLogs
{
	public static void MelnelioLog(string message)
	{
		Debug.Log("[Melnelio] " + message);
	}
}
