/*
 * Splash screen that follows the Continue link on every frame it spends tweening out.
 */
using UnityEngine;

public class Screen_Splash2 : ScreenBase
{
	public Screen_Splash2()
	{
	}

	protected override void Update()
	{
		base.Update();

		if (_pCurrentTweenType == ScreenTweenType.TweenOut)
		{
			Navigate("Continue");
		}
	}
}
