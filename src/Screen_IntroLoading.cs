/*
 * A loading screen that fills a bar with progress, stores the stage number, spins a widget and
 * switches its status label between default and updating text. The updating flag is static and set
 * through a BooleanStateRequests keyed by context. The DLC facade is polled every frame as one
 * such requester.
 */
using UnityEngine;

public class Screen_IntroLoading : ScreenBase, FlowSceneLoader.ILoadingScreen
{
	public UISprite _loadingBarFiller;
	public UILabel _statusLabel;
	public string _defaultStatusText;
	public string _updatingStatusText;
	public UIWidget _spinner;
	public float _spinSpeed;
	int _loadingStage;
	bool _isShowUpdating;

	/// <summary>
	/// Static, so every instance of this screen shares one flag and one request set.
	/// </summary>
	static bool _isUpdating;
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
		// Created lazily on the first request, with delegates bound to _isUpdating and an initial
		// value of false.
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
			
			// Keeps z in [-180, 180). For example, 190 becomes -170.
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
            // The label is rewritten only when the shown mode changes, or when forced from Awake,
            // so the text is not looked up every frame.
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
                if(_statusLabel != null && !string.IsNullOrEmpty(_defaultStatusText))
                {
                    _statusLabel.text = LocalisationFacade.Instance.GetString(_defaultStatusText);
                }

                _isShowUpdating = false;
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
		
		// The facade itself is the context, so its request is tracked apart from SetUpdating
		// callers.
		RequestUpdating(dlcFacade._pIsDownloadingRemoteAsset, dlcFacade);
	}
}
