using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One leaderboard entry filled from database form entries; the row hides itself when its position,
/// score or picture data is missing.
/// </summary>
public class LeaderboardRow : MonoBehaviour
{
	private const string PROFILE_PICTURE_TYPE = "square";
	private const string POINTS_LABEL_TEMPLATE = "{0} pts.";
	private const string NUMBER_LABEL_TEMPLATE = "# {0}";
	
	// Form keys for user data returned by the database.
	private const string FACEBOOK_KEY	= "facebookID";
	private const string SCORE_KEY		= "score";
	private const string POSITION_KEY	= "position";
	private const string NAME_KEY		= "name";

	public UILabel	_numberLabel;
	public UITexture _imageLabel;
	public UILabel 	_nameLabel;
	public UILabel 	_scoreLabel;
	public UIAtlas _npcAtlas;
	public int _position;
	
	private Dictionary<string, string> _variables = new Dictionary<string, string>();
	
	
	public void populateBar(FormDataEntry[] rawData)
	{
		populateVariables(rawData);
		
		// Initialise all widgets.
		bool isSuccess = true;
		// The && chain stops at the first failure, so later setters are not called and their
		// widgets keep their previous state.
		isSuccess = isSuccess && setPosition();
		isSuccess = isSuccess && setScore();
		// The name is outside the chain, so a missing name hides only its label and never the
		// whole row.
		setName();
		isSuccess = isSuccess && setProfilePic();
		
		// Hide self if critical data not available.
		if (!isSuccess)
		{
			gameObject.SetActive(false);
		}
	}
	
	private void populateVariables(FormDataEntry[] rawData)
	{
		// Cleared first so a reused row cannot keep values from its previous player; the picture
		// callback depends on this.
		_variables.Clear();
		
		if (rawData == null || rawData.Length == 0)
			return;
		
		// Add variables from raw data.
		for (int i=0; i < rawData.Length; i++)
		{
			if (rawData[i] == null)
				continue;
			
			// Dictionary.Add throws on a repeated or null key, which stops the rest of the entries
			// from being added.
			_variables.Add(rawData[i].key, rawData[i].value);
		}
	}
	
	
	// Sets position and returns success result.
	private bool setPosition()
	{
		// Check for position data.
		if (!hasVariable(POSITION_KEY))
		{
			_numberLabel.gameObject.SetActive(false);
			return false;
		}
		
		int pos = -1;
		bool isParsed = int.TryParse(_variables[POSITION_KEY], NumberStyles.Integer, CultureInfo.InvariantCulture, out pos);
		
		
		// Check for parsable position.
		if (!isParsed)
		{
			// An unparsable position leaves the number label in whatever state it already had.
			return false;
		}

		// Store position.
		_position = pos;
		
		// Show widget.
		_numberLabel.gameObject.SetActive(true);
		
		// Refresh appearance.
		_numberLabel.text = _position.ToString();
		
		return true;
	}
	
	
	// Sets points and returns success result.
	private bool setScore()
	{
		// Check for score data.
		if (!hasVariable(SCORE_KEY))
		{
			_scoreLabel.gameObject.SetActive(false);
			return false;
		}
		

		// Show widget.
		_scoreLabel.gameObject.SetActive(true);
		
		// Refresh appearance.
		_scoreLabel.text = _variables[SCORE_KEY];
		
		return true;
	}
	
	private bool setName()
	{
		// Check for name data.
		if (!hasVariable(NAME_KEY))
		{
			_nameLabel.gameObject.SetActive(false);
			return false;
		}
		
		
		// Show widget.
		_nameLabel.gameObject.SetActive(true);
		
		// Refresh appearance.
		_nameLabel.text = _variables[NAME_KEY];
		
		return true;
	
	}
	
	
	// Fetches profile picture and sets it and returns success result.
	private bool setProfilePic()
	{
		// Hide image.
		_imageLabel.gameObject.SetActive(false);
		
		
		// Check if facebook ID exists.
		if (!hasVariable(FACEBOOK_KEY))
			return false;
		
		string facebookAccountID = _variables[FACEBOOK_KEY];
		if (GameDefines.GlobalDefines.IsNpcFacebookId(facebookAccountID))
		{
			// NPC - always available locally.
			GameDefines.GlobalDefines.SetNpcProfilePic(_imageLabel, facebookAccountID, _npcAtlas);
			_imageLabel.gameObject.SetActive(true);
		}
		else
		{
			// Get a download of the player's profile picture; a picture that comes after the row
			// has moved on to another player is not shown.
			Facades<FacebookFacade>.Instance.GetProfilePic(facebookAccountID, PROFILE_PICTURE_TYPE, (picture) =>
			{
				if (hasVariable(FACEBOOK_KEY) && _variables[FACEBOOK_KEY] == facebookAccountID)
					OnProfilePictureDownloaded(picture);
			}, null);
		}
		
		// Returns true before any download finishes, so a failed or null picture leaves the image
		// hidden while the row stays shown.
		return true;
	}
	
	
	// Callback for when database has sent a user's profile picture.
	private void OnProfilePictureDownloaded(Texture profilePicture)
	{
		if (profilePicture == null)
			return;
		
		
		// Show image.
		_imageLabel.gameObject.SetActive(true);
		
		
		// Apply profile picture.
		_imageLabel.mainTexture = profilePicture;
		// Uses the whole texture, replacing any UV offset or scale left from an NPC atlas sprite.
		_imageLabel.uvRect = new Rect(0, 0, 1, 1);
	}
	
	
	
	private bool hasVariable(string key)
	{
		// An empty value counts as missing, the same as an absent key.
		return _variables.ContainsKey(key) && !string.IsNullOrEmpty(_variables[key]);
	}
}
