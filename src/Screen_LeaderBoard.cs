/*
 * Runs the leaderboard screen. While it is open, the map behind it is dimmed and its buttons are
 * locked. A logged-in player gets friends' scores loaded into a fixed set of slot objects; anyone
 * else gets a login panel and their local high score. Data flows from OnShowScreen through
 * FacebookFacade.RefreshFriends into setupHighScorePanel, which requests up to _entries rows.
 * OnFriendsScore fills each slot through setHighScoreEntry and sizes the scroll range through
 * finishSetup. Update spins the busy indicators and clamps the vertical drag to [0, _maxScrollY],
 * or runs the scroll-to animation. _isWaitingForLogin blocks each public button handler while a
 * Facebook login runs.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;




public class Screen_LeaderBoard : ProjectScreenBase
{
	public UISprite	_busySpinner;

	public GameObject _fbPanelRef;
	public GameObject _HSPanelRef;
	public GameObject _noScoresRef;

	public UILabel 	_scoreLabel;
	public GameObject[] _scoreSlots;

	public UISprite _scrollBarBG;
	public UISprite _scrollBar;
	public UIDragObject _dragRef;
	public FacebookInviteButton _inviteButton;

	public UISprite  _FB_Spinner;
	public UITexture _profilePic;
	public Texture   _defaultProfilePic;

	public UIButton _googleAchievementsButton;
	public UIButton _googleLeaderboardsButton;
	public UIButton _gameCenterAchievementsButton;
	public UIButton _gameCenterLeaderboardsButton;

	public UIAtlas _npcAtlas;

	/// <summary>
	/// _maxScrollY is the upper drag bound; _sbMin and _sbMax are the scrollbar's end positions.
	/// setupHighScorePanel and finishSetup set them.
	/// </summary>
	private float _maxScrollY;
	private float _sbMin;
	private float _sbMax;

	private bool _isWaitingForLogin;
	/// <summary>
	/// OnFriendsScore drops any response that arrives while this is false.
	/// </summary>
	private bool _isWaitingForScores;

	private int _startIndex;
	/// <summary>
	/// Friend rows requested starting at index 0. _scoreSlots needs a slot for each returned row,
	/// because the slots are indexed by row number.
	/// </summary>
	private int _entries = 10;
	private int _yourPos;

	private float _scrollToPos;
	/// <summary>
	/// While true, Update moves the drag toward _scrollToPos instead of clamping it.
	/// </summary>
	private bool _scrollTo;


	protected override void Update ()
	{
		base.Update();
		
		Vector3 pos = _dragRef.transform.localPosition;
		
		if (_isWaitingForLogin)
		{
			// Each spinner turns one degree about z per frame while its wait flag is set.
			_FB_Spinner.transform.Rotate(0,0,1);
		}

		if (_isWaitingForScores)
			_busySpinner.transform.Rotate(0,0,1);

		// Clamping only happens while the scores panel is visible, dragging is on and no scroll-to
		// is running.
		if (_HSPanelRef.activeSelf && _dragRef.enabled && !_scrollTo)
		{
			if (pos.y <= 0)
			{
				pos.y = 0;
				_dragRef.CancelMovement();
			}
			else if (pos.y >= _maxScrollY)
			{
				pos.y = _maxScrollY;
				_dragRef.CancelMovement();
			}
			
			_dragRef.transform.localPosition = pos;
			
			// Update scrollbar
			Vector3 sbPos = _scrollBar.transform.localPosition;
			sbPos.y = MathHelper.Lerp(0, _sbMin, _maxScrollY, _sbMax, pos.y);
			// The whole vector is negated on write, so x and z change sign as well as y.
			_scrollBar.transform.localPosition = -sbPos;
		}

		if (_scrollTo)
		{
			// Moves at 1000 units per real second; a 0.016 s frame moves 16 units. Overshoot snaps
			// to the target, so the equality test below can end the animation.
			var dTime = 1000f* RealTime.deltaTime;
			
			if (pos.y > _scrollToPos)
			{
				pos.y -=dTime;
				if (pos.y < _scrollToPos)
				{
					pos.y = _scrollToPos;
				}
			}
			else
			{
				pos.y +=dTime;
				if (pos.y > _scrollToPos)
				{
					pos.y = _scrollToPos;
				}
			}
			
			
			if (pos.y == _scrollToPos)
			{
				_scrollTo = false;
				// Dragging is turned back on only after the target has been reached exactly.
				_dragRef.enabled = true;
			}
			
			_dragRef.transform.localPosition = pos;
			Vector3 sbPos = _scrollBar.transform.localPosition;
			sbPos.y = MathHelper.Lerp(0, _sbMin, _maxScrollY, _sbMax, pos.y);
			_scrollBar.transform.localPosition = -sbPos;
			
		}

		// Refreshed every frame so a change in sign-in state shows without reopening the screen.
		refreshGameServicesButtons();
	}


	#region Screen Navigation Callbacks

	protected override void OnShowScreen ()
	{
		base.OnShowScreen ();

		// Dims the map to half alpha and disables its buttons, with this screen as the requester.
		// OnExitScreen and OnBackPressed undo both.
		Screen_Map.Instance._panelRef.alpha = 0.5f;
		Screen_Map.Instance.disableMapButtons(this);

		_busySpinner.enabled = false;
		_FB_Spinner.enabled = false;

		//Hide all
		_noScoresRef.SetActive(false);

		_scoreLabel.text = "------";
		for (int i=0; i<_scoreSlots.Length; i++)
		{
			_scoreSlots[i].SetActive(false);
		}
		
		
		if (DatabaseManager.Instance != null && DatabaseManager.Instance._pIsLoggedIn)
		{
			// The profile-picture callback also asks for the player's own score. The invite button
			// stays hidden until the friends refresh finishes.
			Facades<FacebookFacade>.Instance.GetProfilePic("square", onGotOwnProfilePic);
			if (_inviteButton != null)
				_inviteButton.gameObject.SetActive(false);

			Facades<FacebookFacade>.Instance.RefreshFriends(() =>
			{
				// Processing profile
				setupHighScorePanel();

				if (_inviteButton != null)
				{
					_inviteButton.gameObject.SetActive(true);
					_inviteButton.RefreshReward();
				}
			});
		}
		else
		{
			if (_profilePic != null)
				_profilePic.mainTexture = _defaultProfilePic;

			if (playerProgressionFacade.Instance != null)
			{
				float highScore = playerProgressionFacade.Instance._pCurrentMissionHighScore;
				if (_scoreLabel != null)
					_scoreLabel.text = highScore.ToString ("N0", CultureInfo.InvariantCulture);
			}

			_fbPanelRef.SetActive(true);
			_HSPanelRef.SetActive(false);

			if (_inviteButton != null)
				_inviteButton.gameObject.SetActive(false);
		}

		refreshGameServicesButtons();
	}

	protected override void OnExitScreen ()
	{
		// Restores the map before the base exit, and only when a map instance exists.
		if (Screen_Map.Instance != null)
		{
			Screen_Map.Instance._panelRef.alpha = 1;
			Screen_Map.Instance.enableMapButtons(this);
		}

		base.OnExitScreen ();
	}

	private void refreshGameServicesButtons()
	{
		bool isSignedIn = GameServicesFacade.Instance._pIsSignedIn;
		setBtnVisible(_googleAchievementsButton, isSignedIn);
		setBtnVisible(_googleLeaderboardsButton, isSignedIn);
		// The Game Center buttons are always hidden; the Google buttons follow the sign-in state.
		setBtnVisible(_gameCenterAchievementsButton, false);
		setBtnVisible(_gameCenterLeaderboardsButton, false);
	}

	private void setBtnVisible(UIButton btnObject, bool isEnabled)
	{
		// Null buttons are ignored. The check compares against activeInHierarchy, so a button
		// under an inactive parent gets SetActive again on every call.
		if (btnObject == null || btnObject.gameObject.activeInHierarchy == isEnabled)
			return;

		btnObject.gameObject.SetActive(isEnabled);
	}

	#endregion

	public void OnSignInPressed()
	{
		if (_isWaitingForLogin)
			return;

		GameServicesFacade.Instance.signIn();
	}

	public void OnLeaderboardServicePressed()
	{
		if (_isWaitingForLogin)
			return;
		// Passes the current mission index so the service opens the matching leaderboard.
		GameServicesFacade_OURMOW.Instance.showLeaderboardUI(GameDefines.GlobalDefines._pCurrentMissionIndex);
	}
	public void OnAchievementsServicePressed()
	{
		if (_isWaitingForLogin)
			return;

		GameServicesFacade.Instance.showAchievementUI();
	}

	private void setupHighScorePanel()
	{
		// Resets the drag to the top and sets the scrollbar range to ±70 with a 40-unit scroll.
		// Both panels stay hidden until scores arrive.
		Vector3 pos = _dragRef.transform.localPosition;
		pos.y = 0;
		_dragRef.transform.localPosition = pos;

		_sbMin = - 70;
		_sbMax = 70;
		_maxScrollY = 40;

		_fbPanelRef.SetActive(false);
		_HSPanelRef.SetActive(false);


		// With a zone data error, no request is made and both panels remain hidden.
		if (GameDefines.GlobalDefines._pZoneDataError == null)
		{
			DatabaseManager DBM = DatabaseManager.Instance;
			if (DBM._pIsLoggedIn)
			{

				_busySpinner.enabled = true;
				_isWaitingForScores = true;
				DBM.makeFriendsScoresRequest(0, _entries, OnFriendsScore, OnScoreError);
			}
			else
			{
				Debug.LogError("NO LOGGED IN!");
				return;
			}
		}
	}

	/// <summary>
	/// Activates one slot per row. Fewer than 4 rows turn scrolling off. Otherwise the range grows
	/// by 80 per extra row: 10 rows give 40 + 6 × 80 = 520.
	/// </summary>
	void finishSetup(int hsCount)
	{
		for (int i = 0 ; i<hsCount; i++)
		{
			_scoreSlots[i].SetActive(true);
		}

		if (hsCount < 4)
		{
			_scrollBarBG.enabled = false;
			_scrollBar.enabled = false;
			_dragRef.enabled = false;
			return;
		}

		_dragRef.enabled = true;
		_scrollBarBG.enabled = true;
		_scrollBar.enabled = true;

		_maxScrollY = 40;

		hsCount -= 4;
		_maxScrollY += hsCount * 80;
	}
	
	/// <summary>
	/// Finds the slot's labels and textures by child name, including inactive children.
	/// </summary>
	void setHighScoreEntry(int index, string fbid,string name, string pos, int score)
	{
		// Set texts entries
		UILabel[] labels = _scoreSlots[index].GetComponentsInChildren<UILabel>(true);
		UITexture[] uiTexs = _scoreSlots[index].GetComponentsInChildren<UITexture>(true);

		for (int i = 0; i < labels.Length; ++i)
		{			
			if (labels[i].name == "NameLabel")
			{
				labels[i].text = name;
			}
			else if (labels[i].name == "ScoreLabel")
			{
				labels[i].text = score.ToString("N0", CultureInfo.InvariantCulture);
			}
			else if (labels[i].name == "PosLabel")
			{
				labels[i].text = pos + ".";
			}
		}

		// Facebook image
		if (GameDefines.GlobalDefines.IsNpcFacebookId(fbid))
		{
			// It's NPC, not facebook friend, get image from NPC atlas
			if (_npcAtlas != null)
			{
				// NPC ids take their picture from the atlas. The sprite's pixel rect is converted
				// into UVs of the atlas texture, and the first FBPic texture receives them.
				string spriteName = GameDefines.GlobalDefines.GetNpcProfilePicFromFacebookId(fbid);
				if (null != spriteName && spriteName.Length > 0)
				{
					UISpriteData sprite = _npcAtlas.GetSprite(spriteName);
					if (null != sprite)
					{
						Rect  pixelRect  = new Rect(sprite.x, sprite.y, sprite.width, sprite.height);
       					Rect  coordinates = NGUIMath.ConvertToTexCoords(pixelRect, _npcAtlas.texture.width,  _npcAtlas.texture.height);
						for (int i = 0; i < uiTexs.Length; ++i)
						{
							if (uiTexs[i].name == "FBPic")
							{
								uiTexs[i].mainTexture = _npcAtlas.texture;
								uiTexs[i].uvRect = coordinates;
								return;
							}
						}
					}
				}
			}
		}
		else
		{
			// The picture arrives asynchronously and is written into this slot's textures whenever
			// it lands.
			Facades<FacebookFacade>.Instance.GetProfilePic(fbid, "square", (texture) =>
			{
				// A failed download gives no texture, and the slot keeps its picture.
				if (texture == null)
					return;
				SetFacebookProfilePic(uiTexs, texture, 0, 0, texture.width, texture.height);
			}, (deltaTime) => {
				return true;
			});
		}
	}

	/// <summary>
	/// Turns a pixel region into normalized UVs. A full 100×100 texture from (0, 0) gives (0, 0, 1,
	/// 1). Only the first FBPic texture is changed.
	/// </summary>
	void SetFacebookProfilePic(UITexture[] uiTextures, Texture srcTexture, int x, int y, int width, int height)
	{
		for (int i = 0; i < uiTextures.Length; ++i)
		{
			if (uiTextures[i].name == "FBPic")
			{
				uiTextures[i].mainTexture = srcTexture; 
				float scaleX = 1f/srcTexture.width;
				float scaleY = 1f/srcTexture.height;
				
				uiTextures[i].uvRect = new Rect(scaleX*x, scaleY*y, scaleX*width, scaleY*height);
				break;
			}
		}
	}

	#region UI event handlers


	/// <summary>
	/// Restores the map itself before going back; unlike OnExitScreen, it does not check for null.
	/// </summary>
	public void OnBackPressed()
	{
		if (_isWaitingForLogin)
			return;

		Screen_Map.Instance._panelRef.alpha = 1;
		Screen_Map.Instance.enableMapButtons(this);

		Facades<FlowFacade>.Instance.GoBack();
	}

	public void OnLoginFBPressed()
	{
		if (_isWaitingForLogin)
			return;

		if (DatabaseManager.Instance == null)
		{
			Debug.LogWarning("[Screen_LeaderBoard] Cannot log in because no database manager!", gameObject);
			return;
		}

		PlaySoundGUINext();

		// Input on the resource bar and navigation overlay is disabled with this screen as
		// requester. The second login callback undoes each step.
		_isWaitingForLogin = true;
		_FB_Spinner.enabled = true;
		Screen_ResourceBar.Instance.RequestDisableInput(true, this);
		Screen_NavigationOverlay.Instance.RequestDisableInput(true, this);
		Screen_WaitingForLogin.ManualShow();


		DatabaseManager.Instance.FacebookLogin(() =>
		{
			if (Facades<FacebookFacade>.Instance._pIsLoggedIn)
			{

			}
		},
		() =>
		{
			Screen_WaitingForLogin.ManualHide();
			_isWaitingForLogin = false;
			_FB_Spinner.enabled = false;
			Screen_ResourceBar.Instance.RequestDisableInput(false, this);
			Screen_NavigationOverlay.Instance.RequestDisableInput(false, this);
			
			// A returning user is sent to "ResetTitle" with the map restored. Any other logged-in
			// user gets OnShowScreen run again, which loads the logged-in view. Without a login,
			// the screen stays as it was.
			if (DatabaseManager.Instance._pIsLoggedIn)
			{
				// Reset screen
				if (DatabaseManager.Instance._pIsReturningUser)
				{
					Screen_Map.Instance._panelRef.alpha = 1;
					Screen_Map.Instance.enableMapButtons(this);
					Facades<FlowFacade>.Instance.FollowLink("ResetTitle");
				}
				else
				{
					OnShowScreen();
				}
			}
		});
	}

	public void OnInvitePressed()
	{
		if (_isWaitingForLogin)
			return;

		PlaySoundGUINext();

		if (_inviteButton != null)
		{
			// The invite uses the localised share title.
			_inviteButton.DoInvite(LocalisationFacade.Instance.GetString("Share.Title"));
		}

	}

	#endregion

	#region Service callbacks

	/// <summary>
	/// Fills slots from the friends-score rows. Rows with fewer than two entries are skipped, but
	/// length still counts them, so finishSetup activates their slots too.
	/// </summary>
	private void OnFriendsScore(List<FormDataEntry[]> response)
	{
		// Drops a response that arrives after the wait has ended, for example after OnScoreError.
		if (!_isWaitingForScores)
			return;
		_isWaitingForScores = false;
		_busySpinner.enabled = false;

		if (response == null)
		{
			Debug.LogWarning("Empty response getting friends progress from db");
			return;
		}

		bool next = false;

		int length = response.Count;
		
		
		string rName = Facades<FacebookFacade>.Instance._pUserName;
		
		// These are declared outside the loop, so a row missing a key reuses the previous row's
		// value for it. int.Parse throws on a non-numeric score.
		string name = null;
		string pos = null;
		string fbid = null;
		int score = -1;
		
		bool hasHighScores = false;

		for (int i = 0; i < length; ++i)
		{
			FormDataEntry[] queryData = response[i];

			int queryDataLength = queryData.Length;
			
			
			if (queryDataLength > 1)
			{
				
				
				for (int j = 0; j < queryDataLength; ++j)
				{	
					if (queryData[j].key == "name")
						name = queryData[j].value;
					else if (queryData[j].key == "position")
						pos = queryData[j].value;
					else if (queryData[j].key == "score")
						score = int.Parse(queryData[j].value);
					else if (queryData[j].key == "facebookID")
						fbid = queryData[j].value;
					else
					{
						
					}
				}
				
				hasHighScores = true;
				setHighScoreEntry(i, fbid, name, pos, score);
				
			}
			else
			{
				
			}
		}

		// The scores panel shows only when at least one row was parsed.
		if (hasHighScores)
		{
			finishSetup(length);
			_noScoresRef.SetActive(false);
			_HSPanelRef.SetActive(true);
		}
		else
		{
			_noScoresRef.SetActive(true);
			_HSPanelRef.SetActive(false);
		}
	}
	
	private void OnScoreError(List<FormDataEntry[]> response)
	{
		_isWaitingForScores = false;
		_busySpinner.enabled = false;
		Debug.LogWarning("Something went wrong getting friends scores from db");
	}

	/// <summary>
	/// Callback from OnShowScreen. The own-score request runs before the null check, so it happens
	/// even when no picture came back.
	/// </summary>
	private void onGotOwnProfilePic(Texture profilePicture)
	{
		DatabaseManager DBM = DatabaseManager.Instance;
		if (DBM._pIsLoggedInAndReady)
		{
			// Asks for the player's own top score as a single entry. onGotScore writes it into
			// _scoreLabel, and takes a failure too, which leaves the friends' request pending.
			DBM.makeFriendsScoresRequest(DatabaseManager.EMyScorePosition.TOP, 1, onGotScore, onGotScore);
		}
		
		if (profilePicture == null)
			return;
		
		_profilePic.mainTexture = profilePicture;
	}

	/// <summary>
	/// Serves both the success and error paths of the own-score request. It reads only the first
	/// row and its first "score" entry.
	/// </summary>
	private void onGotScore(List<FormDataEntry[]> response)
	{
		if (response == null)
		{
			Debug.LogWarning("Null response");
			return;
		}
		if (response.Count == 0)
		{
			Debug.LogWarning("Empty response");
			return;
		}

		// Find score in response
		int? score = null;
		FormDataEntry[] responseObject = response[0];
		for (int i = 0, length = responseObject.Length; i < length; ++i)
		{
			if (responseObject[i].key == "score")
			{
				score = int.Parse(responseObject[i].value);
				break;
			}
		}
		if (!score.HasValue)
		{
			Debug.LogWarning("No score in response");
			return;
		}

		_scoreLabel.text = score.Value.ToString("N0", CultureInfo.InvariantCulture);
	}
	#endregion
}
