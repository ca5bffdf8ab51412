/*
 * Works like the intro loading screen: progress sets the fill, the stage is stored, a widget
 * spins, and the status label follows an updating flag. The flag is fed by BooleanStateRequests
 * keyed by context and polled from the DLC facade. Its static flag and request set belong to this
 * class and are separate from Screen_IntroLoading's.
 */
using UnityEngine;

public class Screen_Loading : ScreenBase, FlowSceneLoader.ILoadingScreen
{
	public UISprite _loadingBarFiller;
	public UILabel _statusLabel;
	public string _defaultStatusText;
	public string _updatingStatusText;
	public UIWidget _spinner;
	public float _spinSpeed;
	int _loadingStage;
	bool _isShowUpdating;

	static bool _isUpdating;
	/// <summary>
	/// Created on the first RequestUpdating call and shared by all instances of this screen.
	/// </summary>
	static BooleanStateRequests _isUpdatingRequests;

	void FlowSceneLoader.ILoadingScreen.SetLoadingProgress(float progress)
	{
		SetLoadingProgress(progress);
	}

	int FlowSceneLoader.ILoadingScreen._pLoadingStage
	{
		get { return _loadingStage; }
		set { SetLoadingStage(value); }
	}

	public static void SetUpdating(bool wantUpdating, object context)
	{
		RequestUpdating(wantUpdating, context);
	}

	static void RequestUpdating(bool wantUpdating, object context)
	{
		if(_isUpdatingRequests == null)
		{
			_isUpdatingRequests = new BooleanStateRequests
			(
				delegate(bool state) { _isUpdating = state; },
				delegate() { return _isUpdating; },
				false
			);
		}
		
		_isUpdatingRequests.RequestState(wantUpdating, context);
	}

	protected override void Awake()
	{
		base.Awake();
		UpdateStatus(true);
	}

	protected override void Update()
	{
		base.Update();
		UpdateStatus(false);
		
		if(_spinner != null)
		{
			Vector3 rotation = _spinner.transform.eulerAngles;
			rotation.z += _spinSpeed * Time.deltaTime;
			
			// Wraps z into [-180, 180). For example, 200 becomes -160.
			while(rotation.z >= 180)
			{
				rotation.z -= 360;
			}
			
			_spinner.transform.eulerAngles = rotation;
		}
	}
	
	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		SetLoadingStage(0);
		SetLoadingProgress(0.0f);
	}

	protected override void OnExitScreen()
	{
		base.OnExitScreen();
	}

	void SetLoadingStage(int stage)
	{
		_loadingStage = stage;
	}

	void SetLoadingProgress(float progress)
	{
		if(_loadingBarFiller == null)
		{
			return;
		}

		_loadingBarFiller.fillAmount = progress;
	}

	void UpdateStatus(bool isForceRefresh)
	{
		QueryDLCStatus();

		if(_isUpdating)
		{
            // The label changes only on a mode switch, or when forced from Awake.
            if( !_isShowUpdating || isForceRefresh )
            {
                if(_statusLabel != null && !string.IsNullOrEmpty(_updatingStatusText))
                {
                    _statusLabel.text = LocalisationFacade.Instance.GetString(_updatingStatusText);
                }
    
                _isShowUpdating = true;
            }
		}
		else
		{
            if( _isShowUpdating || isForceRefresh )
            {
                if(!_isUpdating)
                {
                    if(_statusLabel != null && !string.IsNullOrEmpty(_defaultStatusText))
                    {
                        _statusLabel.text = LocalisationFacade.Instance.GetString(_defaultStatusText);
                    }
                    _isShowUpdating = false;
                }
            }
		}
	}

	void QueryDLCStatus()
	{
		DLCFacade dlcFacade = Facades<DLCFacade>.Instance;
		
		if(dlcFacade == null)
		{
			return;
		}
		
		// The DLC facade is passed as its own context, so its download state is one request among
		// any SetUpdating callers.
		RequestUpdating(dlcFacade._pIsDownloadingRemoteAsset, dlcFacade);
	}
}
