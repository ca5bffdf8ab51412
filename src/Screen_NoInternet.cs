/*
 * Shows a blocking no-connection screen and retries a connectivity check when asked.
 * setConnectionCallBack dims a given object's panels, turns off its buttons and locks the resource
 * bar. OnBackPressed starts one HTTP GET to the test URL, and onResponse marks the net as found
 * only when the reply contains the check string. Update sees that flag on a later frame, restores
 * the dimmed object and resource bar, runs the stored callback, clears the flag and exits the
 * screen. A spinner turns while the request is pending.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;

public class Screen_NoInternet : ScreenBase
{
	public GameObject		_screenRef				= null;
	public Screen_NoInternet _scriptRef             = null;
	public UISprite			_spinnerIcon			= null;
	public UILabel 			_connectionRequired 	= null;
	public UILabel 			_connectionLost 		= null;
	public delegate void	onConnectionCallBack();
	
	public string			_internetTestUrl			= "http://www.studio.example/access.txt";
	/// <summary>
	/// The test URL's reply must contain this text to count as a connection; see onResponse.
	/// </summary>
	public string			_checkString			= "Mirevex";
	
	private const float 	CONNECTION_TIMEOUT 		= 10.0f;
	private const int		MAX_RETRYS 			= 3;
	
	//database
	private const string QUERY_PROJECT				= "project";
	private const string QUERY_TABLE				= "table";
	private const string QUERY_ACTION				= "action";
	private const string EDIT_ACTION				= "edit";
	
	private onConnectionCallBack _onConnectionCallBack = null;
	/// <summary>
	/// Shared by every instance and passed with each test request.
	/// </summary>
	private static Hashtable _headers = null;
	
	private static Screen_NoInternet _instance = null;
	public static Screen_NoInternet Instance
	{
		get
		{
			return _instance;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// Starts hidden, with no request pending and no connection found.
		_screenRef.SetActive(false);
		_spinnerIcon.enabled = false;
		_hasNet = false;
		_isRequesting = false;
		
		// Built only on the first Awake; later instances reuse the static table.
		if (_headers == null)
		{
			_headers = new Hashtable();
			
			// HTTP Basic authentication: the user:password text is ASCII-encoded, then
			// Base64-encoded and placed after the word Basic.
			string base64 = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("USERNAME:PASSWORD"));
			_headers.Add("Authorization", base64);
		}
	}
	
	/// <summary>
	/// Once the net is found, this restores the screen, runs the callback once and exits.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		
		// The spinner is visible exactly while a request is pending, whatever state it was left in
		// elsewhere.
		_spinnerIcon.enabled = _isRequesting;
		
		if(_hasNet)
		{
			_screenRef.SetActive(false);
			// _gObj is the object dimmed by setConnectionCallBack, which must have run first or
			// this call receives null.
			showScreen(_gObj);
			Screen_ResourceBar.Instance.enableButtons(this);
			
			if(_onConnectionCallBack != null)
			{
				_onConnectionCallBack();
			}
			// Cleared after the callback so this block runs once per successful check, just before
			// the screen exits.
			_hasNet = false;
			Facades<ScreenFacade>.Instance.ManualExitScreen(this);
		}
		else
		{
			if(_isRequesting)
			{
				updateSpinner();
			}
		}
	}
	
	/// <summary>
	/// Each press starts a check unless one is already pending; the result arrives later through
	/// onResponse or onError.
	/// </summary>
	public void OnBackPressed()
	{
		Debug.LogError("CHECK NET");
		webGet();
	}
	
	/// <summary>
	/// lost picks the message: the connection-lost label when true, the connection-required one
	/// when false. It also resets _hasNet so a stale result cannot release the screen, stores the
	/// object to restore later and locks the resource bar under this screen's context.
	/// </summary>
	public void setConnectionCallBack(onConnectionCallBack onCB, GameObject gObj, bool lost)
	{
		if(lost)
		{
			_connectionLost.enabled = true;
			_connectionRequired.enabled = false;
		}
		else
		{
			_connectionLost.enabled = false;
			_connectionRequired.enabled = true;
		}
		_hasNet = false;
		_gObj = gObj;
		_onConnectionCallBack = onCB;
		hideScreen(gObj);
		Screen_ResourceBar.Instance.disableButtons(this);
	}
	
	protected override void OnRegisterScreen()
	{
		base.OnRegisterScreen();
		
		_instance = this;
	}
	
	/// <summary>
	/// Hides the spinner on show; Update turns it on again once a request is pending.
	/// </summary>
	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		
		Screen_ResourceBar.Instance.disableButtons(this);
		
		_spinnerIcon.enabled = false;
	}
	
	private Uri ConstructURL(string table, string action)
	{
		action = QUERY_ACTION;
		UriBuilder uriBuilder = new UriBuilder()
		{
			Host = "game-sync.example/database/sync.php",
			Port = 80,
		};
		
		return uriBuilder.Uri;
	}
	
	/// <summary>
	/// _hasNet is written by the response handlers and read by Update; _isRequesting blocks
	/// overlapping requests.
	/// </summary>
	private bool _hasNet;
	private bool _isRequesting;
	private GameObject _gObj;
	
	private void webGet()
	{
		// Ignores presses while a request is pending, so at most one request is in flight.
		if(_isRequesting)
		{
			return;
		}

		Uri url = new Uri(_internetTestUrl);
		WebRequest.Get(url, _headers, onResponse, onError);
		_isRequesting = true;
	}
	
	/// <summary>
	/// Any response, even one without the check string, ends the pending state so another check can
	/// start.
	/// </summary>
	private void onResponse(HTTP.Response response)
	{
		_isRequesting = false;
		Debug.LogError("ON WEBGET RESPONSE");
		
		// Only an answer that holds the check string counts as a connection, not an error page or
		// a captive portal's.
		_hasNet = response.Text.Contains(_checkString);
	}
	
	private void onError(Exception sysEx)
	{
		_isRequesting = false;
		Debug.LogError(sysEx.Message);
		
		// Any error counts as no connection, so the screen stays until a request succeeds; a failed
		// host lookup is logged as such.
		if(sysEx.Message.Contains("No such host is known"))
		{
			Debug.LogError("NO INTERNET FOUND");
			
			_hasNet = false;
		}
		else
		{
			_hasNet = false;
		}
	}
	
	/// <summary>
	/// Turns the spinner 3 degrees about z per frame, so its speed follows the frame rate: at 60
	/// frames per second that is 180 degrees per second.
	/// </summary>
	private void updateSpinner()
	{
		_spinnerIcon.transform.Rotate(0, 0, 3);
	}
	
	/// <summary>
	/// Includes inactive children through the true argument. Dims every panel to a quarter opacity
	/// and disables every button; showScreen reverses both, restoring full opacity.
	/// </summary>
	public void hideScreen(GameObject gObj)
	{
		UIButton[] childButtons;
		UIPanel[] childPanels = gObj.GetComponentsInChildren<UIPanel> (true);
		childButtons = gObj.GetComponentsInChildren<UIButton> (true);
		
		for (int i = 0; i < childPanels.Length; ++i) 
		{
			childPanels[i].alpha = 0.25f;
		}
		
		for (int i = 0; i < childButtons.Length; ++i) 
		{
			childButtons[i].enabled = false;
		}
	}
	
	public void showScreen(GameObject gObj)
	{
		UIButton[] childButtons;
		UIPanel[] childPanels = gObj.GetComponentsInChildren<UIPanel> (true);
		childButtons = gObj.GetComponentsInChildren<UIButton> (true);
		
		for (int i = 0; i < childPanels.Length; ++i) 
		{
			childPanels[i].alpha = 1.0f;
		}
		
		for (int i = 0; i < childButtons.Length; ++i) 
		{
			childButtons[i].enabled = true;
		}
	}
}
