using UnityEngine;

/// <summary>
/// Gives its label the localised text of its key, at start and whenever Refresh is called; with
/// LocalisationFacade.DO_OVERRIDE_TEXT_COLOUR the label is tinted so localised text stands out.
/// </summary>
public class MirevexNGUILocalize : MonoBehaviour
{
	public static readonly Color OVERRIDE_TEXT_COLOUR = Color.yellow;

	public string key;

	private Color _originalColour;
	private bool _isColourKept;

	void Start()
	{
		AssignTextFromKey();
	}

	public void AssignTextFromKey()
	{
		UILabel label = GetComponent<UILabel>();
		LocalisationFacade localisation = Facades<LocalisationFacade>.Instance;
		if (label == null || localisation == null || string.IsNullOrEmpty(key))
			return;

		string text = localisation.GetString(key);
		if (text != null)
			label.text = text;

		if (!_isColourKept)
		{
			_originalColour = label.color;
			_isColourKept = true;
		}
		label.color = LocalisationFacade.DO_OVERRIDE_TEXT_COLOUR ? OVERRIDE_TEXT_COLOUR : _originalColour;
	}

	/// <summary>
	/// Gives every active localised label its text again.
	/// </summary>
	public static void Refresh()
	{
		foreach (MirevexNGUILocalize localize in FindObjectsOfType<MirevexNGUILocalize>())
			localize.AssignTextFromKey();
	}
}
