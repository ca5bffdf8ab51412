/*
 * Runs a level-select map screen. On Awake it clones one mission button under each map node and
 * builds a hidden grid of sheep sprites. On show it refreshes the buttons, picks a mission to
 * scroll to, and parks a mower sprite at the current node, facing the next one. Update drives
 * three pieces of shared state: a one-shot sheep reveal flag, an eased scroll tween clamped
 * between _maxScrolly and 192, and a mower lerp that moves one node per leg toward the current
 * mission index. SelectMission sets the global current mission, swaps the selected button and
 * starts the mower. OnNextPressed locks that choice in, and later selections are then ignored.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;



//attach to UIPanel that is used to manage navigation among screens
public class Screen_Map : ProjectScreenBase
{
  private const float FLASH_FREQUENCY = 0.5f;

  /// <summary>
  /// Each value is an angle in degrees that FaceObject subtracts from the direction angle, so it
  /// names the way the sprite's art points when its rotation is zero.
  /// </summary>
  public enum FacingDirection{
		UP = 270,
		DOWN = 90,
		LEFT = 180,
		RIGHT = 0
	}

	#region UI components
	/// <summary>
	/// Parallel to _missionButtons: Awake parents button i under node i, so the same index
	/// addresses a node's position and its button.
	/// </summary>
	public UIWidget[] _missionNodes;
	private MissionButton[] _missionButtons;

	/// <summary>
	/// Awake applies this uniform scale to every node, while each button keeps local scale one and
	/// so inherits it.
	/// </summary>
	public float _mapIconScale = 1.8f;

	public UILabel _errorLabel;

	public MissionButton _missonButton;

	public UIButton _boostBtn;
	public UIButton _shedBtn;

	public UIScrollView _scrollRef;
	public UIPanel _panelRef;

	public UIScrollView _scrollViewRef;

	public UITexture _mowSpriteRef;

	public UISprite _sheep01Ref;
	public UISprite _sheep02Ref;

	public UnityEngine.Transform _sheepParent;
	public UnityEngine.Transform _sheepAnchorPoint;
	/// <summary>
	/// Awake and toggleSheep both walk these counts in the same nested order, so index k in
	/// _sheepRefs and _sheepPos means the same sheep in both; the default 14 by 10 gives 140
	/// sprites.
	/// </summary>
	private int _sheepRowCount = 14;
	private int _sheepColumnCount = 10;

	/// <summary>
	/// _sheepPos[k] is the unscaled layout position for _sheepRefs[k]; toggleSheep applies the
	/// aspect scaling and anchor offset later.
	/// </summary>
	private List<UISprite> _sheepRefs = new List<UISprite>();
	private List<Vector3> _sheepPos = new List<Vector3>();

	/// <summary>
	/// Assigned in OnRegisterScreen rather than Awake, so Instance stays null until the screen is
	/// registered.
	/// </summary>
	private static Screen_Map _instance;

	private MissionButton _currentButton;
	public static Screen_Map Instance
	{
		get
		{
			return _instance;
		}
	}
	#endregion

	#region private variables

	private playerProgressionFacade _ppf;
	private float _flashingTimer = 0f;
	private bool _flash = false;
	/// <summary>
	/// Node the mower currently sits at, or the node it is leaving while a leg runs.
	/// </summary>
	private int _mowButtonIndex = 0;

	private bool _mowerMoving = false;
	private float _mowTimer = 0.0f;
	/// <summary>
	/// World Y of the scroll view when the current mower leg began; Update adds any scroll since
	/// then to both endpoints so the mower stays on its path while the map moves.
	/// </summary>
	private float _mowStartScrollY = 0.0f;

	private Vector3 _mowStartPos = new Vector3();
	private Vector3 _mowEndPos = new Vector3();

	private bool _tweeningScroll;
	/// <summary>
	/// Local Y of the scroll transform captured the first time it is resolved; ScrollToButton
	/// returns to it before measuring a button.
	/// </summary>
	private float _baseY = 0.0f;
	private Transform _scrollTransform;
	private float _targetY;
	private float _scrollStartTime;
	private bool _scrollingMap;
	private MissionButton _scrollMissionButton;

	/// <summary>
	/// Lower clamp for the scroll Y, set on every show; 192 is the hard-coded upper clamp.
	/// </summary>
	private float _maxScrolly;

	private bool _generateSheep = false;

	private bool _hasShownLoginCTA = false;

	/// <summary>
	/// Mission index to scroll to on the next show; -1 means use the last unlocked button instead.
	/// </summary>
	private int _lastLevelLookedAt = -1;

	/// <summary>
	/// Set by OnNextPressed so SelectMission ignores clicks after a level is chosen; cleared on
	/// each show.
	/// </summary>
	private bool _isLevelLockedIn = false;

	#endregion

	/// <summary>
	/// Converts the start-to-target vector to degrees with Atan2, e.g. (0,0) to (0,-1) gives -90,
	/// then subtracts the facing, so DOWN (90) yields a -180 degree turn about Z.
	/// </summary>
	public static Quaternion FaceObject(Vector2 startingPosition, Vector2 targetPosition, Screen_Map.FacingDirection facing)
	{
		Vector2 distanceVector = targetPosition - startingPosition;
	  float angle = Mathf.Atan2(distanceVector.y, distanceVector.x) * (180 / Mathf.PI);
		angle -= (int) facing;

		return Quaternion.AngleAxis(angle, Vector3.forward);
	}

  protected override void Awake ()
	{
		_sheepRefs.Clear();
		_sheepPos.Clear();

		base.Awake();

		Vector3 iconScale = new Vector3( _mapIconScale, _mapIconScale, _mapIconScale );

		// Each node gets its own clone of the template button, named with a _i suffix and given a
		// back-reference to this map.
		_missionButtons = new MissionButton[_missionNodes.Length];
		int i = 0;
		foreach( UIWidget node in _missionNodes )
		{
			MissionButton button = (MissionButton)Instantiate(_missonButton);
			button.name += "_"+i;
			button._map = this;
			node.transform.localScale = iconScale;
			button.transform.parent = node.transform;
			button.transform.localPosition = Vector3.zero;
			button.transform.localScale = Vector3.one;

			_missionButtons[i] = button;
			++i;
		}

		UISprite sheepRef;

		float posY = 0.0f;
		float sheepWidth;
		// Row spacing uses half the height of the second template for both sheep types.
		float sheepHeight = _sheep02Ref.height * 0.5f;
		// The outer loop, named col, moves down in Y and the inner loop, named row, moves right in
		// X.
		for( int col = 0; col < _sheepColumnCount; ++col )
		{
			float posX = 0.0f;
			for( int row = 0; row < _sheepRowCount; ++row )
			{
				// Each sheep picks either template with even odds.
				float sheepType = UnityEngine.Random.value;
				bool shadowFlipped = false;
				if( UnityEngine.Random.value > 0.5f )
				{
					shadowFlipped = true;
				}

				if( sheepType < 0.5f )
				{
					sheepRef = (UISprite)Instantiate(_sheep01Ref);
				}
				else
				{
					sheepRef = (UISprite)Instantiate(_sheep02Ref);
				}
				sheepWidth = sheepRef.width;

				// Jitter: X shifts by up to half a sheep width either way, and Y shifts by up to a
				// quarter of the half-height.
				float localRandomX = UnityEngine.Random.Range(-0.5f,0.5f)*sheepWidth;
				float localRandomY = UnityEngine.Random.Range(0.0f,0.25f)*sheepHeight;

				// Drops the clone's depth by one relative to the template it was cloned from.
				sheepRef.depth = sheepRef.depth - 1;

				sheepRef.transform.parent = _sheepParent;
				sheepRef.transform.localScale = Vector3.one;

				Vector3 sheepPos = new Vector3( posX + localRandomX, posY + localRandomY, 0.0f );

				_sheepPos.Add( sheepPos );

				// Clones stay hidden until toggleSheep positions and enables them.
				sheepRef.enabled = false;

				_sheepRefs.Add( sheepRef );

				// Horizontal gap of 1 to 1.5 widths, so a 30-wide sheep advances X by 30 to 45.
				float fudgeGap = UnityEngine.Random.Range(1.0f, 1.5f);
				posX += sheepWidth*fudgeGap;
			}
			// With a template height of 40, sheepHeight is 20 and each outer step moves the row
			// down by 10 to 15.
			posY -= sheepHeight*UnityEngine.Random.Range(0.5f, 0.75f);
		}

		_sheep01Ref.enabled = false;
		_sheep02Ref.enabled = false;
  }

	protected override void Update()
	{
		base.Update();

		// Sheep are shown at most once per show, on the first frame after OnShowScreen sets the
		// flag.
		if(_generateSheep)
		{
			toggleSheep();
			_generateSheep = false;
		}

		if(_scrollingMap)
		{
			float time = RealTime.time - _scrollStartTime;
			float duration = 0.5f;

			if(time < duration)
			{
				// Eases over 0.5 real seconds with an OutCubic curve and clamps each frame into
				// the scroll range.
				float newY = Mathf.Lerp(_baseY, _targetY, Easing.Ease(Easing.EaseType.OutCubic, time, duration, 0, 1));
				if(newY < _maxScrolly) newY = _maxScrolly;
				if(newY > 192) newY = 192;
				Vector3 scrollPos = _scrollTransform.localPosition;
				scrollPos.y = newY;
				_scrollTransform.localPosition = scrollPos;
			}
			else
			{
				// At the end it snaps to the exact target, still clamped, and then stops the
				// tween.
				Vector3 scrollPos = _scrollTransform.localPosition;
				scrollPos.y = _targetY;
				if(scrollPos.y < _maxScrolly) scrollPos.y = _maxScrolly;
				if(scrollPos.y > 192) scrollPos.y = 192;
				_scrollTransform.localPosition = scrollPos;
				_scrollingMap = false;

				//re-select the button that we're scrolling to un-select the prevous button after tween is complete
				_scrollMissionButton.OnSelect();
				_scrollMissionButton.OnSelect();//hack to refresh sprite after the tween is over
			}
		}
		else
		{
			// The scroll transform is resolved lazily here or in ScrollToButton, whichever runs
			// first, and that call captures _baseY.
			if(_scrollTransform == null)
			{
				_scrollTransform = _scrollRef.transform;
				_baseY = _scrollRef.transform.localPosition.y;
			}

			// While not tweening, user drags are clamped back into the same range the tween uses.
			if(_scrollTransform.localPosition.y > 192)
			{
				Vector3 scrollPos = _scrollTransform.localPosition;
				scrollPos.y = 192;
				_scrollTransform.localPosition = scrollPos;
			}
			else if(_scrollTransform.localPosition.y < _maxScrolly)
			{
				Vector3 scrollPos = _scrollTransform.localPosition;
				scrollPos.y = _maxScrolly;
				_scrollTransform.localPosition = scrollPos;
			}
		}

		if(_mowerMoving)
		{
			// Offset is how far the scroll view has moved in world Y since this leg started.
			float ofset = _scrollViewRef.transform.position.y-_mowStartScrollY;
			Vector3 tempMowStartPos = new Vector3(_mowStartPos.x, _mowStartPos.y+ofset, _mowStartPos.z);
			Vector3 tempMowEndPos = new Vector3(_mowEndPos.x, _mowEndPos.y+ofset, _mowEndPos.z);

			_mowSpriteRef.transform.position = Vector3.Lerp(tempMowStartPos, tempMowEndPos, _mowTimer);

			// The timer advances by real delta time and is the lerp fraction, so every leg takes
			// about one second whatever its length.
			_mowTimer+=RealTime.deltaTime;
			// At the end of a leg it chains another one-node leg toward the global current
			// mission, and it stops only when the two indices match.
			if(_mowTimer>=1.0f){
				if(_mowButtonIndex > GameDefines.GlobalDefines._pCurrentMissionIndex){
					mowerToNextMission(-1);
					_mowButtonIndex--;
				}else if(_mowButtonIndex < GameDefines.GlobalDefines._pCurrentMissionIndex){
					mowerToNextMission(1);
					_mowButtonIndex++;
				}else if(_mowButtonIndex == GameDefines.GlobalDefines._pCurrentMissionIndex){
					_mowerMoving = false;
				}
			}
		}
	}

	protected override void OnRegisterScreen()
	{
		base.OnRegisterScreen();
		_instance=this;

		// This subscription is removed in OnDestroy.
		DatabaseManager._pOnLoginStatusChanged += OnLoginStatusChanged;
	}

	private void OnLoginStatusChanged(DatabaseManager.ELoginStatusChange changeType, DatabaseManager.LoginResponseData loginResponseData)
	{
  		// Any login change lets the login popup appear again on the next show.
  		ResetLoginCTA();
	}

	void OnDestroy()
	{
		DatabaseManager._pOnLoginStatusChanged -= OnLoginStatusChanged;
	}

	protected override void OnShowScreen()
	{
		TryChangeWidgetSets( gameObject, "Default" );

		if ( AdFacade.Instance != null && AdFacade.Instance._pDoesSupportInterstitial )
		{
			// pre-load new ad for later use
			AdFacade.Instance.cacheInterstitial( "TitleScreen", new SupportedAdManagers[] { SupportedAdManagers.CHARTBOOST } );
		}

		Screen_NavigationOverlay.Instance.SetMap();

		base.OnShowScreen();

		_ppf = playerProgressionFacade.Instance;

		_generateSheep = false;
		// The default scroll limit is -1958; if the last progression mission's main goal is met,
		// the map scrolls further, to -2108, and the sheep are revealed.
		_maxScrolly = -1958.0f;

		playerProgressionFacade.MissionStats ms = playerProgressionFacade.Instance.getMissionStats(GameDefines.GlobalDefines._pNumElementsInProgressionOrder-1);
		if(ms!= null && ms._mainGoal){
			_maxScrolly = -2108.0f;
			_generateSheep = true;
		}

		int bestIndex = refreshMapButtons();

		// A remembered level, set when the leaderboard was opened, overrides the best unlocked
		// index.
		if(_lastLevelLookedAt >= 0)
		{
			bestIndex = _lastLevelLookedAt;
		}

		_isLevelLockedIn = false;

		if (_ppf != null)
		{
			// Tutorial levels 1 and 2 return here, skipping the scroll, the mower setup and the
			// login prompt.
			if (_ppf._pTutorialLevel == 1)
			{
				TutorialManager.Instance.tutorial2MapScreen_Start();
				return;
			}
			if (_ppf._pTutorialLevel == 2)
			{
				TutorialManager.Instance.tutorial3MapScreen_Start();
				return;
			}
			if (_ppf._pTutorialLevel == 3)
			{
				// Tutorial level 3 lets the tutorial choose the index to scroll to.
				TutorialManager.Instance.tutorial3MapScreen3_Start(out bestIndex);
			}

			if ( AdFacade.Instance != null && AdFacade.Instance._pDoesSupportInterstitial )
			{
				if ( GameDefines.GlobalDefines.SHOW_LEVEL_SELECT_AD && _ppf._pTutorialLevel > 3 )
				{
					AdFacade.Instance.showInterstitial( "LevelSelect", new SupportedAdManagers[] { SupportedAdManagers.ADMOB, SupportedAdManagers.IAD } );
				}
				// The flag is cleared whenever interstitials are supported, so a level-select ad
				// is tried at most once per setting.
				GameDefines.GlobalDefines.SHOW_LEVEL_SELECT_AD = false;
			}
		}

		ScrollToButton(bestIndex);

		if(_currentButton==null)
		{
			_mowButtonIndex = GameDefines.GlobalDefines._pCurrentMissionIndex;
		}else{
			_mowButtonIndex = GameDefines.GlobalDefines._pCurrentMissionIndex;
			// After an unlock, if the next mission exists and is unlocked, it is selected
			// silently; otherwise the current button stays selected.
			if(GameDefines.GlobalDefines._levelUnlocked)
			{
				ms = playerProgressionFacade.Instance.getMissionStats(GameDefines.GlobalDefines._pCurrentMissionIndex+1);
				if (ms == null || !ms._unlocked)
				{
					_currentButton._pSelected = true;
				}
				else
				{
					SelectMission( GameDefines.GlobalDefines._pCurrentMissionIndex + 1, false);
				}
			}else{
				_currentButton._pSelected = true;
			}
		}

		_mowerMoving = false;
		_mowSpriteRef.enabled = false;
		// The mower is parked at the current node, facing the next one, only when a next node
		// exists; it stays hidden.
		if( GameDefines.GlobalDefines._pCurrentMissionIndex + 1 < _missionNodes.Length )
		{
			Vector3 startPos = _missionNodes[GameDefines.GlobalDefines._pCurrentMissionIndex].transform.position;
			Vector3 endPos = _missionNodes[GameDefines.GlobalDefines._pCurrentMissionIndex+1].transform.position;

			_mowSpriteRef.transform.position=startPos;

			Vector2 moverStart = new Vector2(startPos.x,startPos.y);
			Vector2 moverEnd = new Vector2(endPos.x,endPos.y);

			_mowSpriteRef.transform.rotation = FaceObject(moverStart, moverEnd, Screen_Map.FacingDirection.DOWN);
		}

		if(GameDefines.GlobalDefines._levelUnlocked)
		{
			GameDefines.GlobalDefines._levelUnlocked = false;
		}

		CheckShowLoginCTA();
	}

	/// <summary>
	/// Resets the scroll to _baseY, then measures the button in the scroll transform's local space;
	/// with base 0 and a button at local Y -800 the target is 800, which Update clamps to 192.
	/// bestIndex must be a valid index into _missionButtons.
	/// </summary>
	public void ScrollToButton(int bestIndex)
	{
		if(_scrollTransform == null)
		{
			_scrollTransform = _scrollRef.transform;
			_baseY = _scrollRef.transform.localPosition.y;
		}

		Vector3 currentPos = _scrollTransform.localPosition;
		currentPos.y = _baseY;
		_scrollTransform.localPosition = currentPos;

		Vector3 buttonPos = _missionButtons[bestIndex].transform.position;
		Vector3 localPos = _scrollTransform.InverseTransformPoint(buttonPos);

		_targetY = currentPos.y - localPos.y;
		_scrollStartTime = RealTime.time;
		_scrollingMap = true;
		_scrollMissionButton = _missionButtons[bestIndex];
	}

	private void toggleSheep(){

		_sheep01Ref.enabled = true;
		_sheep02Ref.enabled = true;

		float fudgeDelta = 0.2f;
		// Stored X positions are scaled by the screen aspect minus 0.2; at 1920x1080 that is about
		// 1.578, so a stored X of 100 becomes about 157.8 before the anchor offset is added.
		float	cameraWidth = (float)Screen.width;
		float	cameraHeight = (float)Screen.height;

		float currentAspectRatio = cameraWidth/cameraHeight;
		currentAspectRatio -= fudgeDelta;

		float xPlus = _sheepAnchorPoint.localPosition.x;
		float yPlus = _sheepAnchorPoint.localPosition.y;

		int sheepIndex = 0;

		for( int col = 0; col < _sheepColumnCount; ++col )
		{
			for( int row = 0; row < _sheepRowCount; ++row )
			{
				UISprite shp = _sheepRefs[sheepIndex];
				Vector3 tempPos = _sheepPos[sheepIndex];
				tempPos.x*=currentAspectRatio;
				tempPos.x+=xPlus;
				tempPos.y+=yPlus;
				shp.transform.localPosition = tempPos;
				shp.enabled = true;
				sheepIndex++;
			}
		}
	}

	/// <summary>
	/// Starts a leg from the node before the current mission to the current one, so the current
	/// mission index must be at least 1.
	/// </summary>
	private void mowerToUnlockedLevel(){
		_mowerMoving = true;
		_mowTimer = 0.0f;

		_mowStartScrollY= _scrollViewRef.transform.position.y;

		Vector3 startPos = _missionNodes[GameDefines.GlobalDefines._pCurrentMissionIndex-1].transform.position;
		Vector3 endPos =_missionNodes[GameDefines.GlobalDefines._pCurrentMissionIndex].transform.position;

		_mowStartPos = startPos;
		_mowEndPos = endPos;

		_mowSpriteRef.transform.position=startPos;

		Vector2 moverStart = new Vector2(startPos.x,startPos.y);
		Vector2 moverEnd = new Vector2(endPos.x,endPos.y);

		_mowSpriteRef.transform.rotation = FaceObject(moverStart, moverEnd, Screen_Map.FacingDirection.DOWN);
	}

	/// <summary>
	/// ofset is +1 or -1; the leg runs from _mowButtonIndex to its neighbour, and the caller
	/// updates _mowButtonIndex afterwards.
	/// </summary>
	private void mowerToNextMission( int ofset ){
		_mowerMoving = true;
		_mowTimer = 0.0f;

		_mowStartScrollY= _scrollViewRef.transform.position.y;

		Vector3 startPos = _missionNodes[_mowButtonIndex].transform.position;
		Vector3 endPos =_missionNodes[_mowButtonIndex + ofset].transform.position;

		_mowStartPos = startPos;
		_mowEndPos = endPos;

		_mowSpriteRef.transform.position=startPos;
		Vector2 moverStart = new Vector2(startPos.x,startPos.y);
		Vector2 moverEnd = new Vector2(endPos.x,endPos.y);

		_mowSpriteRef.transform.rotation = FaceObject(moverStart, moverEnd, Screen_Map.FacingDirection.DOWN);
	}

	private void OnFriendsProgress( List<FormDataEntry[]> response )
	{
		if( response == null )
		{
			Debug.LogWarning( "Empty response getting friends progress from db" );
			return;
		}

		// Groups friend IDs by progression index; bucket i later maps to button i, so every parsed
		// index must be below both array lengths.
		List<string>[] friendsProgress = new List<string>[GameDefines.GlobalDefines._pNumElementsInProgressionOrder];

		for( int i=0; i < response.Count; ++i )
		{
			FormDataEntry[] entry = response[i];

			string facebookID = null;
			int progressIndex = -1;
			for( int j=0; j < entry.Length; ++j )
			{
				if( entry[j] == null )
					continue;

				switch( entry[j].key )
				{
					case "progression":
						// int.Parse throws on a non-numeric value; entries missing either key are
						// skipped below.
						progressIndex = int.Parse( entry[j].value );
						break;
					case "facebookID":
						facebookID = entry[j].value;
						break;
				}
			}

			if( facebookID != null && progressIndex > -1 )
			{
				if( friendsProgress[progressIndex] == null )
				{
					friendsProgress[progressIndex] = new List<string>();
				}

				friendsProgress[progressIndex].Add( facebookID );
			}
		}

		int buttonIndex = 0;
		foreach( List<string> friends in friendsProgress )
		{
			if( friends != null && friends.Count > 0 )
			{
				int friendIndex = 0;
				if( friends.Count > 1 )
				{
					// With several friends on one mission, a random one is shown.
					friendIndex = UnityEngine.Random.Range(0,friends.Count);
				}

				_missionButtons[buttonIndex].ShowFacebookProfile( friends[friendIndex] );
			}

			++buttonIndex;
		}
	}

	private void OnFriendsProgressError( List<FormDataEntry[]> response )
	{
		Debug.LogWarning( "Something went wrong getting friends progress from db" );
	}

	public void disableDrag()
	{
		_scrollRef.enabled = false;
	}

	public void enableDrag()
	{
		_scrollRef.enabled = true;
	}

	public void disableMapButtons(object context)
	{
		this.RequestDisableInput(true, context);
	}

	public void enableMapButtons(object context)
	{
		this.RequestDisableInput(false, context);
	}

	public void HideButtonTutorialArrows()
	{
		foreach(MissionButton btn in _missionButtons)
		{
			if(btn._tutorialArrow != null)
			{
				btn._tutorialArrow.enabled = false;
			}
		}
	}

	public void enablePlay(int idx, object context)
	{
		_missionButtons[idx]._pPlayButton.RequestDisableInput(false, context);
	}

	public MissionButton getCurrentButton(){
		return _currentButton;
	}

	public void OnBackPressed()
	{
		PlaySoundGUIBack();
		Navigate("TitleScreen", false);

		_lastLevelLookedAt = -1;
	}

	public void OnBoostPressed()
	{
		PlaySoundGUINext();
		Navigate("BoostSelect", false);
		_lastLevelLookedAt = -1;
	}

	public void OnNextPressed()
	{
		if( GameDefines.GlobalDefines._pZoneDataError != null )
			return;

		if (playerProgressionFacade.Instance != null)
		{
			// make sure this mission is really unlocked
			playerProgressionFacade.MissionStats ms = playerProgressionFacade.Instance.getMissionStats(GameDefines.GlobalDefines._pCurrentMissionIndex);
			// A locked mission blocks the press, but index 0 is always allowed through.
			if (ms != null && !ms._unlocked && GameDefines.GlobalDefines._pCurrentMissionIndex > 0)
			{
				return;
			}
		}

		// With no fuel manager the press is ignored; with no fuel the fuel screen opens instead.
		if(fuelManager.Instance != null)
		{
			if(!fuelManager.Instance.hasFuel())
			{
				PromptFuelEmpty();
				return;
			}
		}
		else
		{
			Debug.LogWarning("no fuel manager found");
			return;
		}

		_currentButton._tutorialArrow.enabled = false;
		PlaySoundGUINext();
		if(GameDefines.GlobalDefines._pCurrentMissionIndex > 2)
		{
			Screen_Brief._pInstance._pDoFadeIn = true;
		}

		Facades< FlowFacade >.Instance.FollowLink("SelectLevel");

		_lastLevelLookedAt = -1;

		// From here on SelectMission returns early until the screen is shown again.
		_isLevelLockedIn = true;
	}

	public void PromptFuelEmpty()
	{
		Navigate("Fuel", false);
		_lastLevelLookedAt = -1;
	}

	private MissionButton GetMissionButton( int missionIndex )
	{
		// Returns the first button with a matching mission index, or null if none matches.
		return System.Array.Find( _missionButtons, b => b._missionIndex == missionIndex );
	}

	public void SelectMission( int missionIndex, bool playSound = true, MissionButton mb = null )
	{
		if (_isLevelLockedIn)
		{
			Debug.LogWarning("[Screen_Map] Level already locked in, ignoring SelectMission( " + missionIndex + ")");
			return;
		}

		// The global current mission changes before the button lookup, so it changes even when no
		// button is found.
		GameDefines.GlobalDefines.SetCurrentMission( missionIndex );

		if( mb == null )
		{
			mb = GetMissionButton( missionIndex );
		}

		if( _currentButton != null )
		{
			// Choosing the already current button only reasserts its selection; it skips the
			// refresh, the sound and the mower.
			if( _currentButton == mb )
			{
				mb._pSelected = true;
				return;
			}else{
				_currentButton._pSelected = false;
			}
		}

		if( mb == null )
		{
			Debug.LogError("Could not find button for mission " + missionIndex );
		}
		else
		{
			mb._pSelected = true;
		}

		_currentButton = mb;

		refreshMapButtons();

		if( playSound )
		{
			PlaySoundGUINext();
		}

		// Only one leg starts here, and Update chains the rest. From node 2, selecting 5 runs 2 to
		// 3 now, then 3 to 4 and 4 to 5, about one second each.
		if(_mowButtonIndex != missionIndex)
		{
			_mowerMoving = true;
			if(_mowButtonIndex > missionIndex)
			{
				mowerToNextMission(-1);
				_mowButtonIndex--;
			}else{
				mowerToNextMission(1);
				_mowButtonIndex++;
			}
		}
	}

	public void OnLeaderBoardPressed()
	{
		Navigate( "LeaderBoard", false );
		_lastLevelLookedAt = GameDefines.GlobalDefines._pCurrentMissionIndex;
	}

	public int refreshMapButtons()
	{
		// Returns the index of the last button whose lock is hidden, or 0 if none is or the zone
		// data has an error.
		int bestIndex = 0;

		if( GameDefines.GlobalDefines._pZoneDataError == null )
		{
			var dbManager = DatabaseManager.Instance;
			// Friends' progress is requested only when logged in and the user has friends; it
			// arrives later through OnFriendsProgress.
			if( dbManager._pIsLoggedInAndReady && Facades< FacebookFacade >.Instance._pFriendsCount > 0 )
			{
				dbManager.makeFriendsProgressRequest( OnFriendsProgress, OnFriendsProgressError );
			}
			_errorLabel.gameObject.SetActive(false);

			int buttonIndex = 0;
			foreach( MissionButton button in _missionButtons )
			{
				button.OnShow(buttonIndex);
				if(!button._lock.enabled)
				{
					bestIndex = buttonIndex;
				}
				++buttonIndex;
			}
		}
		else
		{
			_errorLabel.text = GameDefines.GlobalDefines._pZoneDataError;
			_errorLabel.gameObject.SetActive(true);

			foreach( MissionButton button in _missionButtons )
			{
				button.OnHide();
			}
		}
		return bestIndex;
	}

	/// <summary>
	/// Shows the login popup at most once until ResetLoginCTA runs, and never while logged in or at
	/// tutorial level 3 or below.
	/// </summary>
	private void CheckShowLoginCTA()
	{
		if( DatabaseManager.Instance == null )
			return;

		if( DatabaseManager.Instance._pIsLoggedIn == true )
			return;

		if( this._hasShownLoginCTA == true )
			return;

		if( playerProgressionFacade.Instance != null
		    && playerProgressionFacade.Instance._pTutorialLevel <= 3 )
			return;

		Screen_LoginCTA.DisplayPopup( () =>
		{
			// If the user logged in during the popup as a returning user, following ResetTitle
			// reloads everything for that account.
			if( DatabaseManager.Instance._pIsLoggedIn == true
			   && DatabaseManager.Instance._pIsReturningUser == true
			   && Facades< FlowFacade >.Instance != null)
			{
            	// was not logged in but logged in since popup dialogue, so re-load all with your new user
                Facades< FlowFacade >.Instance.FollowLink("ResetTitle");
			}
		});

		this._hasShownLoginCTA = true;
	}

	private void ResetLoginCTA()
	{
		this._hasShownLoginCTA = false;
	}

  }
