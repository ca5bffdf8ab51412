using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The device's back button: while no context has disabled it, the back key does what the back
/// button of the location's screens does (one screen of a location has one); nothing where none has
/// one or a pop-up is up.
/// </summary>
public class BackButtonHandler : MonoBehaviour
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

	/// <summary>
	/// A run starts with the key enabled.
	/// </summary>
	private void Awake()
	{
		_disablingContexts.Clear();
	}

	private void Update()
	{
		ScreenFacade screens = Facades<ScreenFacade>.Instance;
		if (_disablingContexts.Count > 0 || !Input.GetKeyDown(KeyCode.Escape) || screens == null || screens._pIsAnyManualScreenShowing)
		{
			return;
		}
		foreach (ScreenBase screen in screens._pFlowScreens)
		{
			screen.SendMessage("OnBackPressed");
			screen.SendMessage("OnPressedBack");
		}
	}
}
