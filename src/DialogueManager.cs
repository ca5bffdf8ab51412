using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// The story and tutorial dialogues, read from the Dialogue resource: each chain by its id, and the
/// characters who speak (their picture's sprite and the localisation id of their name). Each page
/// slides in from its speaker's side and out the same way.
/// </summary>
public class DialogueManager : MonoBehaviour
{
	private const string LOG_TAG = "[DialogueManager] ";
	private const string DIALOGUE_RESOURCE = "Dialogue";
	private const float TRANSITION_TIME = 0.3f;

	private static DialogueManager _instance;

	private Dictionary<string, DialogueChain> _chains = new Dictionary<string, DialogueChain>();
	private JsonData _characters;

	public static DialogueManager Instance
	{
		get { return _instance; }
	}

	private void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
		ReadDialogues();
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// The chain of that id, or null when there is none.
	/// </summary>
	public DialogueChain GetDialogueChain(string id)
	{
		DialogueChain chain;
		if (id == null || !_chains.TryGetValue(id, out chain))
		{
			Debug.LogWarning(LOG_TAG + "No dialogue " + id);
			return null;
		}
		return chain;
	}

	/// <summary>
	/// Shows the character's picture on the sprite (the atlases hold every character's picture).
	/// </summary>
	public void SetDialogueImage(ref UISprite sprite, string character, DialogueManagerAtlasList[] atlases)
	{
		sprite.spriteName = _characters.TryGet(character).TryGetString("sprite", string.Empty);
	}

	/// <summary>
	/// The character's name in the player's language.
	/// </summary>
	public string GetDialogueName(string character)
	{
		string nameId = _characters.TryGet(character).TryGetString("name", character);
		return LocalisationFacade.Instance.GetString(nameId) ?? nameId;
	}

	private void ReadDialogues()
	{
		JsonData data = JsonLoader.data(DIALOGUE_RESOURCE);
		_characters = data.TryGet("characters");
		JsonData chains = data.TryGet("chains");
		if (chains == null)
		{
			Debug.LogError(LOG_TAG + "No dialogues in " + DIALOGUE_RESOURCE);
			return;
		}

		foreach (string id in chains.Keys)
		{
			JsonData pages = chains[id];
			DialogueChain chain = new DialogueChain();
			chain._chain = new DialogueEntry[pages.Count];
			for (int i = 0; i < pages.Count; i++)
			{
				DialogueEntry entry = new DialogueEntry();
				entry._leftDialogueImage = pages[i].TryGetString("left", null);
				entry._rightDialogueImage = pages[i].TryGetString("right", null);
				entry._localisationId = pages[i].TryGetString("text", string.Empty);
				entry._inTransition = entry._leftDialogueImage != null ? TransitionDirection.LEFT : TransitionDirection.RIGHT;
				entry._outTransition = entry._inTransition;
				entry._inTransitionTime = TRANSITION_TIME;
				entry._outTransitionTime = TRANSITION_TIME;
				chain._chain[i] = entry;
			}
			_chains[id] = chain;
		}
	}
}
