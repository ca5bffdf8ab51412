using UnityEngine;

/// <summary>
/// The garage door that closes over the screen between the front end and a garden; it stays open
/// when _doShow is cleared (the intro video is skipped).
/// </summary>
public class Screen_GarageDoor : ScreenBase
{
	public bool _doShow = true;
	public UIWidget _door;

	private static Screen_GarageDoor _instance;

	public static Screen_GarageDoor Instance
	{
		get { return _instance; }
	}

	protected override void OnRegisterScreen()
	{
		base.OnRegisterScreen();
		_instance = this;
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		_door.gameObject.SetActive(_doShow);
	}
}
