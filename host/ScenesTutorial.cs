using UnityEngine;

/// <summary>
/// The front end's part for the tutorial: the tutorial strip's page, shown before the first
/// tutorial mission (the page of progression index 0, the only one the flow reaches, at tutorial
/// level 0).
/// </summary>
public static partial class Scenes
{
	static void WireTutorial(GameObject uiRoot)
	{
		Screen_TutorialStrip strip = uiRoot.GetComponentInChildren<Screen_TutorialStrip>();
		Screen_TutorialStrip.PageData page = new Screen_TutorialStrip.PageData();
		page._titleText = "TutorialStrip.Title1";
		page._captionText = "TutorialStrip.Caption1";
		page._content = Child<UIWidget>(strip.transform, "Page1");
		strip._pageData = new[] { page };
	}
}
