/*
 * Skipping the video clears the garage door's show flag, then follows Complete.
 */
using UnityEngine;

public class Screen_Video : ScreenBase
{
	public void onSkipPressed()
	{
		if (Screen_GarageDoor.Instance != null)
			Screen_GarageDoor.Instance._doShow = false;

		Navigate("Complete");
	}
}
