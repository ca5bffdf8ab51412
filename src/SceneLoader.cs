using UnityEngine;

/// <summary>
/// Loads a level on request: the named one, or the current one again when given none.
/// </summary>
public class SceneLoader : MonoBehaviour
{
	public void AttemptLoadLevel(string levelName)
	{
		Application.LoadLevel(levelName ?? Application.loadedLevelName);
	}
}
