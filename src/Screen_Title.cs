/*
 * Runs the title screen: each time it is shown it handles interstitial ads, hides social buttons
 * already used, refreshes the login labels and may start a Facebook-backed game login
 * automatically. DoLogin and DoLogout both finish by calling OnShowScreen again, so that method is
 * the refresh path for the whole screen. While a login is in flight, _isWaitingForLogin makes the
 * button handlers and the game-services auto sign-in return early. The static _isBlockAutoLogin
 * carries across these re-shows so that a logout or failed login does not at once trigger another
 * automatic login.
 */
using System.Text;
using UnityEngine;

public class Screen_Title : ProjectScreenBase
{
	private const string PROFILE_PICTURE_TYPE = "square";
	
	
	/// <summary>
	/// Cached in OnInitialise; OnShowScreen and OnStartPressed read the tutorial level from it.
	/// </summary>
	private playerProgressionFacade _ppf;
	private bool _flashStartBtn;
	private float _flashTimer;
	/// <summary>
	/// Static so it survives re-showing the screen; DoLogout sets it, and DoLogin's completion sets
	/// it after a failed login, to suppress the next auto-login in OnShowScreen, which clears it at
	/// its end.
	/// </summary>
	private static bool _isBlockAutoLogin;
	
	public static Texture2D _profilePic;
	public float _flashFrequency = 1f;
	
	public UIButton _googlePlayServicesSignIn;
	public UILabel _gameServicesButtonLabel;
	
	public GameObject _faceBookLoginButton;
	public UILabel _loginButtonLabel;
	public UIButton _optionsButton;
	
	/// <summary>
	/// True from DoLogin until its completion callback runs; the press handlers and the auto
	/// sign-in check it and ignore input in the meantime.
	/// </summary>
	private bool _isWaitingForLogin;
	
	public GameObject _tutorialBtn;
	
	public GameObject _likeButtonRef;
	public GameObject _tweetButtonRef;
	
	public UILabel _likeRewardLabel;
	public UILabel _followRewardLabel;
	private ScreenButton _tutorialButtonInterface;
	/// <summary>
	/// Assigned in OnRegisterScreen, so _pInstance stays null until this screen has registered.
	/// </summary>
	private static Screen_Title _instance = null;
	
	public static Screen_Title _pInstance
	{
		get
		{
			return _instance;
		}
	}
	
	// Return true if twitter has been followed.
	private bool _pHasDoneTwitter
	{
		get
		{
			// With no progression facade this reads as not done, so OnShowScreen leaves the button
			// visible.
			return playerProgressionFacade.Instance != null && playerProgressionFacade.Instance._pHasFollowed;
		}
	}
	
		
	// Return true if facebook has been liked.
	private bool _pHasDoneFacebook
	{
		get
		{
			return playerProgressionFacade.Instance != null && playerProgressionFacade.Instance._pHasLiked;
		}
	}
	
	
	protected override void Awake()
	{
		base.Awake();
		
		// Destroy the options button, because it is now on the nav overlay.
		if (_optionsButton != null)
		{
			DestroyObject(_optionsButton.gameObject);
			_optionsButton = null;
		}
	}
	
	
	protected override void OnRegisterScreen()
	{
		base.OnRegisterScreen();
		
		if (_tutorialBtn != null)
		{
			// ShowTutorialButton and HideTutorialButton act through this ScreenButton; without a
			// _tutorialBtn those calls do nothing.
			_tutorialButtonInterface = _tutorialBtn.EnsureComponent<ScreenButton>();
		}
		
		_instance = this;
		
		// Keeps the login label in step with login changes made from anywhere; OnDestroy removes
		// this same handler from the static event.
		DatabaseManager._pOnLoginStatusChanged += OnLoginStatusChanged;
	}

	private void OnLoginStatusChanged(DatabaseManager.ELoginStatusChange changeType, DatabaseManager.LoginResponseData data)
	{
		RefreshLoginButtonAppearance();
	}

	void OnDestroy()
	{
		DatabaseManager._pOnLoginStatusChanged -= OnLoginStatusChanged;
	}
	
	
	protected override void OnInitialise()
	{
		_ppf = playerProgressionFacade.Instance;
	}
	
	
	protected override void OnShowScreen()
	{
		// Ad handling runs before base.OnShowScreen. SHOW_TITLE_SCREEN_AD is cleared on every show
		// that has an ad facade, whether or not the ad played: with _pTutorialLevel at 3 the ad is
		// skipped and the flag still goes false.
		if (AdFacade.Instance != null)
		{
			if (AdFacade.Instance._pDoesSupportInterstitial)
			{
				// Caches the level-select interstitial ahead of time and raises
				// SHOW_LEVEL_SELECT_AD to match.
				AdFacade.Instance.cacheInterstitial("LevelSelect", new SupportedAdManagers[]{ SupportedAdManagers.ADMOB, SupportedAdManagers.IAD});
				GameDefines.GlobalDefines.SHOW_LEVEL_SELECT_AD = true;
			}
			
			if (GameDefines.GlobalDefines.SHOW_TITLE_SCREEN_AD && _ppf._pTutorialLevel > 3)
			{
				AdFacade.Instance.showInterstitial("TitleScreen", new SupportedAdManagers[]{SupportedAdManagers.CHARTBOOST});
			}
			GameDefines.GlobalDefines.SHOW_TITLE_SCREEN_AD = false; 
				
		}
		
		Screen_NavigationOverlay.Instance.setShed();
		
		base.OnShowScreen();
		
		
		// Apply Twitter/Facebook data.
		if (_tweetButtonRef != null)
			_tweetButtonRef.SetActive(!_pHasDoneTwitter);
		
		if (_likeButtonRef != null)
			_likeButtonRef.SetActive(!_pHasDoneFacebook);
		
		// Both reward labels show the same fixed 30 that OnFacebookPressed and OnTwitterPressed
		// pass to showCongratsPanel, so these values move together.
		if (_likeRewardLabel != null)
			_likeRewardLabel.text = "+" + 30;
		
		if (_followRewardLabel != null)
			_followRewardLabel.text = "+" + 30;
		
		
		if (TutorialManager.Instance != null)
		{
			TutorialManager.Instance.OnShowTitleScreen();
		}
		
		RefreshLoginButtonAppearance();
		
		// Auto-login happens only when Facebook already reports a session but the game database is
		// not ready, and not on the show right after a logout or failed login. If the login fails,
		// DoLogin's callback sets the block flag before re-showing, so the screen does not loop
		// into another attempt.
		if (!_isBlockAutoLogin && Facades<FacebookFacade>.Instance._pIsLoggedIn && !DatabaseManager.Instance._pIsLoggedInAndReady)
		{
			Debug.Log("[Screen_Title] Already logged in to Facebook, so auto logging in to game!");
			DoLogin();
		}



		RefreshGameServicesButtonAppearance();
		
		
		// Cleared last, so the block covers only the one show that follows a logout or failed
		// login.
		_isBlockAutoLogin = false;
	}


	/// <summary>
	/// Toggles game-services sign-in, and is ignored while a Facebook login or a game-services
	/// sign-in is still pending. Both paths refresh the button from their completion callback.
	/// </summary>
	public void OnGooglePlayServicesLoginPressed()
	{
		if (_isWaitingForLogin || GameServicesFacade.Instance._pIsSigningIn)
			return;
		
		if (GameServicesFacade.Instance._pIsSignedIn)
		{
			GameServicesFacade.Instance.signOut(() => { RefreshGameServicesButtonAppearance(); });
		}
		else
		{
			GameServicesFacade.Instance.signIn(() => { RefreshGameServicesButtonAppearance(); });
		}
	}


	/// <summary>
	/// Polled from Update while no daily reward is pending; it waits until no login, overlay or
	/// screen tween is in progress before asking the game-services facade to try its automatic
	/// sign-in.
	/// </summary>
	private void CheckGameServicesAutoSignIn()
	{
		if (_isWaitingForLogin)
			return;

		if (ScreenBase._pIsOverlayShowing)
			return;
		
		if (Facades<ScreenFacade>.Instance != null && Facades<ScreenFacade>.Instance._pIsAnyScreenTweening)
			return;
		
		if (GameServicesFacade.Instance == null)
			return;

		GameServicesFacade.Instance.CheckAutoSignIn(() => { RefreshGameServicesButtonAppearance(); });
	}


	/// <summary>
	/// The button shows Log Out when signed in with sign-out supported, is hidden when signed in
	/// without that support, and shows Log In otherwise. In the hidden case the text stays null, so
	/// the label keeps its previous text.
	/// </summary>
	private void RefreshGameServicesButtonAppearance()
	{
		bool showButton;
		string gameServicesButtonText = null;

		if (GameServicesFacade.Instance._pIsSignedIn)
		{
			if (GameServicesFacade.Instance._pIsSignOutSupported)
			{
				showButton = true;
				gameServicesButtonText = Facades<LocalisationFacade>.Instance.GetString("Title.LogOut");
			}
			else
			{
				showButton = false;
			}
		}
		else
		{
			showButton = true;
			gameServicesButtonText = Facades<LocalisationFacade>.Instance.GetString("Title.LogIn");
		}

		if (_googlePlayServicesSignIn != null)
			_googlePlayServicesSignIn.gameObject.SetActive(showButton);

		if (gameServicesButtonText != null && _gameServicesButtonLabel != null)
			_gameServicesButtonLabel.text = gameServicesButtonText;
	}
	
	
	/// <summary>
	/// Chooses between login and logout from the DatabaseManager's login state, not from Facebook's
	/// own; with no database manager it goes to DoLogin, which logs a warning and returns.
	/// </summary>
	public void OnFacebookLoginPressed()
	{
		if (_isWaitingForLogin)
			return;
		
		if (DatabaseManager.Instance != null && DatabaseManager.Instance._pIsLoggedIn)
		{
			DoLogout();
		}
		else
		{
		    DoLogin();
		}
    }
	
	
	
	private void DoLogout()
	{
		if (DatabaseManager.Instance == null)
			return;

		if (Facades<TrackingFacade>.Instance != null)
			Facades<TrackingFacade>.Instance.LogMetric(name, "Facebook Logout");
		
		DatabaseManager.Instance.FacebookLogout();
		// Set before the re-show so that OnShowScreen does not start an auto-login even if
		// Facebook still reports being logged in.
		_isBlockAutoLogin = true;
		OnShowScreen();
	}
	
	
	private void DoLogin()
	{
		if (DatabaseManager.Instance == null)
		{
			Debug.LogWarning("[Screen_Title] Cannot log in because no database manager!", gameObject);
			return;
		}
		
		if (Facades<TrackingFacade>.Instance != null)
			Facades<TrackingFacade>.Instance.LogMetric(name, "Facebook Login");
		
		// From here until the completion callback, the screen ignores its own handlers, disables
		// navigation overlay input with this screen as context and shows the waiting screen; the
		// callback undoes all three.
		_isWaitingForLogin = true;
		Screen_NavigationOverlay.Instance.RequestDisableInput(true, this);
		Screen_WaitingForLogin.ManualShow();
		
		// Only the second callback does work here. Its ManualHide leads to
		// Screen_WaitingForLogin.OnScreenExitComplete, which shows the login-failed or the reward
		// pop-up. It then restores input and re-shows this screen.
		DatabaseManager.Instance.FacebookLogin(
			() =>
			{
			}, 
			() => 
			{
				Screen_WaitingForLogin.ManualHide();
				
				_isWaitingForLogin = false;
				Screen_NavigationOverlay.Instance.RequestDisableInput(false, this);
				_isBlockAutoLogin = !DatabaseManager.Instance._pIsLoggedIn;
				OnShowScreen();
			});
	}
	
	
	private void RefreshLoginButtonAppearance()
	{
		// Log in or out label
		if (DatabaseManager.Instance._pIsLoggedIn)
		{
			if (_loginButtonLabel != null)
				_loginButtonLabel.text = Facades<LocalisationFacade>.Instance.GetString("Title.LogOut");
		}
		else 
		{
			if (_loginButtonLabel != null)
				_loginButtonLabel.text = Facades<LocalisationFacade>.Instance.GetString("Title.LogIn");
		}
	}
	
	
	public void OnConfigPressed()
	{
		if (_isWaitingForLogin)
			return;

		Navigate("Config");
		PlaySoundGUINext();
	}
	
	
	public void OnStartPressed()
	{
		if (_isWaitingForLogin)
			return;

		// At tutorial level 0 the current mission is set to 0 before following the Start link.
		if (_ppf._pTutorialLevel==0){
			GameDefines.GlobalDefines.SetCurrentMission(0);
		}
		Navigate("Start");
		PlaySoundGUINext();
	}
	
	
	protected override void Update()
	{
		base.Update();
		
		// While a daily reward can be collected, every frame with no tween running navigates to
		// DailyReward; game-services auto sign-in is only tried once no reward is pending.
		if (DailyRewardFacade.Instance.canCollectReward())
		{
			if (_pCurrentTweenType == ScreenTweenType.NONE)
			{
				Navigate("DailyReward");
			}  
		}
		else
		{
			CheckGameServicesAutoSignIn();
		}
	}
	
	
	
	
	public void ShowTutorialButton(object context)
	{
		if(_tutorialButtonInterface != null)
		{
			// The context is handed on to RequestHide together with the hide flag.
			_tutorialButtonInterface.RequestHide(false, context);
		}
	}
	
	
	public void HideTutorialButton(object context)
	{
		if(_tutorialButtonInterface != null)
		{
			_tutorialButtonInterface.RequestHide(true, context);
		}
	}
	
	
	public void OnFacebookPressed()
	{
		// The like reward is granted before the button refresh, so _pHasDoneFacebook already holds
		// the new state; the congrats pop-up appears only while this screen is visible.
		Screen_FreeMoolah.Instance.openMowerWebpage();

		// Reward them
		if (playerProgressionFacade.Instance != null)
		{
			if (Facades<TrackingFacade>.Instance != null)
				Facades<TrackingFacade>.Instance.LogMetric("Like","TitleScreen");
			
			playerProgressionFacade.Instance.OnFacebookLike();
		}
		
		// Refresh button
		_likeButtonRef.SetActive(!_pHasDoneFacebook);
		
		// Show reward panel
		showCongratsPanel("Moolah", 30);
	}

	public void OnTwitterPressed()
	{
			// Same order as OnFacebookPressed: grant the follow reward, then hide the button from
			// the updated state.
			Screen_FreeMoolah.Instance.openMowerTwitter();

		// Reward them
		if (playerProgressionFacade.Instance != null)
		{
			if (Facades<TrackingFacade>.Instance != null)
				Facades<TrackingFacade>.Instance.LogMetric("Follow","TitleScreen");
			
			playerProgressionFacade.Instance.OnTwitterFollow();
		}
		
		// Refresh button
		_tweetButtonRef.SetActive(!_pHasDoneTwitter);
		
		// Show reward panel
		showCongratsPanel("Moolah", 30);
    }
	
	
	
	
	public void showCongratsPanel(string currencyName, int numMoolahReceived)
	{
		// Only Moolah rewards get a pop-up, and only while this screen is visible; other currency
		// names are ignored.
		if (!_isVisible || currencyName != "Moolah")
			return;
		
		Screen_RewardReceivedPopUp.ManualShow(numMoolahReceived);
    }
}
