/*
 * Runs the steps shown before a mission starts: an optional spline camera fly-through, an optional
 * story dialogue, the HUD countdown, and an outro wait. Which step runs is set by the location
 * system: ChangeLocation reads a state name from the location data's "missionIntro" section. Each
 * step, once finished or skipped, follows the flow's "Continue" link, so the next location can set
 * the next state. Per-frame work goes through a SimpleStates machine wired up in Awake. The
 * instance is exposed through a singleton that is registered in Awake and removed in OnDestroy.
 */
using UnityEngine;

public class MissionIntroManager : MonoBehaviour, ILocationHandler
{
	private const string LOG_TAG = "[MissionIntroManager] ";
	
	private enum EState
	{
		NULL, 
		CAMERA,
		STORY,
		COUNTDOWN,
		OUTRO
	}

	private static EnumUtils.FromStringMap<EState> _stateFromStringMap = new EnumUtils.FromStringMap<EState>(
			EState.NULL
	);

	/// <summary>
	/// Static, so it can be set before this manager exists. OnBeginStory uses it once and then
	/// clears it.
	/// </summary>
	private static string _overrideStoryId = null;

	void ILocationHandler.ChangeLocation( string previous, ref string current, string linkName, LitJson.JsonData linkData, LitJson.JsonData currentLocationData )
	{
		OnChangeLocation(currentLocationData);
	}

	int ILocationHandler.locationChangePriority
	{
		get { return 4; }
	}

	private const string INTRO_FLOW_SECTION_NAME = "missionIntro";
	
	public static MissionIntroManager _pInstance {
		get {
			return _singleton._pInstance;
		}
	}
	
	public static string _pOverrideStoryId {
		set {
			_overrideStoryId = value;
		}
	}
	
	public bool _pIsRequestEndIntro {
		set {
			// The request is sticky: assigning false never clears an earlier true. Only
			// OnBeginCamera resets it.
			_isRequestEndIntro = _isRequestEndIntro || value; 
		}
	}

	/// <summary>
	/// Returns null when there is no mission manager or no current session. The camera and story
	/// handlers use the result directly, so they need a running session.
	/// </summary>
	private MissionDefinition _pMissionDef {
		get {
			if (MissionManager._pInstance == null)
				return null;
			if (MissionManager._pInstance._pCurrentSession == null)
				return null;
			return MissionManager._pInstance._pCurrentSession._pMissionDef;
		}
	}
	
	public bool _pHasFinishedStory {
		get {
			// True once the countdown is reached, or when no intro state is active. The camera,
			// story and outro steps all count as not finished.
			return (_states._pState == EState.COUNTDOWN || _states._pState == EState.NULL); 
		}
	}

	private void Awake()
	{
		_states = new MirevexEngine.SimpleStates<EState>(EState.NULL);
		_states._pOnBeginState[EState.CAMERA] = OnBeginCamera;
		_states._pOnBeginState[EState.STORY] = OnBeginStory;
		_states._pOnBeginState[EState.COUNTDOWN] = OnBeginCountdown;
		_states._pOnBeginState[EState.OUTRO] = OnBeginOutro;

		_states._pOnUpdateState[EState.CAMERA] = OnUpdateCamera;
		_states._pOnUpdateState[EState.STORY] = OnUpdateStory;
		_states._pOnUpdateState[EState.COUNTDOWN] = OnUpdateCountdown;
		_states._pOnUpdateState[EState.OUTRO] = OnUpdateOutro;
		
		_states._pOnStateChanged += delegate(EState oldState, EState newState) 
		{
			//Do nothing special here
		};

		_states.ResetState();
		
		_singleton.Set(this);
	}

	private void OnDestroy()
	{
		_singleton.Unset(this);
	}

	private void Update()
	{
		OnUpdate(Time.deltaTime);
	}

	private void OnUpdate( float dt )
	{
		_states.OnUpdate(dt);
	}
	
	private void SetState( EState newState )
	{
		_states._pState = newState;
    }

	private void SetState(string stateString)
	{
		if(stateString == null)
			return;
		if(_stateFromStringMap == null)
			return;
		
		SetState(_stateFromStringMap.Lookup(stateString));
	}

	
	private void OnBeginCamera()
	{
		_isRequestEndIntro = false;
		// Without an intro camera or a camera facade, the step is skipped straight away by
		// following "Continue".
		if(_pMissionDef._pHasIntroCamera && SplineCameraFacade.Instance != null)
		{
			string cameraId = _pMissionDef._pIntroCameraId;
			SplineCameraFacade.Instance.SetCurrentSpline(cameraId);	
			SplineCameraFacade.Instance.PlayIntroCam();
		}
		else
		{
			Facades<FlowFacade>.Instance.FollowLink("Continue");
		}	
	}

	private void OnUpdateCamera(float dt)
	{
		bool endState = false;
		if(_pMissionDef._pHasIntroCamera)
		{
			if(SplineCameraFacade.Instance != null && SplineCameraFacade.Instance.IsFinished())
			{
				SplineCameraFacade.Instance.StopIntroCam();
				endState = true;
			}
		}
		else
		{
			endState = true;	
		}
		
		// A skip request ends the camera step even if the spline has not finished playing.
		if(_isRequestEndIntro)
		{
			SplineCameraFacade.Instance.StopIntroCam();
			endState = true;
		}
		
		if(endState)
		{
			Facades<FlowFacade>.Instance.FollowLink("Continue");
		}
	}
	
	private void OnBeginStory()
	{
		// An override story takes priority over the mission's own story and is used only once.
		if(_overrideStoryId != null && _overrideStoryId.Length > 0)
		{
			_storyToShow = _overrideStoryId;
			_overrideStoryId = null;
		}
		else if(_pMissionDef._pHasIntroStory)
		{
			_storyToShow = _pMissionDef._pIntroStoryId;
		}
		else
		{
			_storyToShow = null;
			Facades<FlowFacade>.Instance.FollowLink("Continue");
		}
	}
	
	private void OnUpdateStory(float dt)
	{
		if(_storyToShow != null)
		{
			// The story starts on the first update rather than in OnBeginStory. Clearing it
			// afterwards stops the story from starting again on later frames. "Continue" is passed
			// along, the same link every other step follows.
			Screen_DialogueOverlay._pInstance.BeginStory(_storyToShow, "Continue", true);	
			_storyToShow = null;
		}
    }

	private void OnBeginOutro()
	{
		// A destroyed mower (health at or below zero) keeps the outro running for up to 3 seconds.
		// Otherwise the outro is skipped immediately.
		if(Facades<MowerFacade>.Instance._pMowerHealth <= 0.0f)
		{
			_waitTime = 3.0f;
		}
		else
		{
			_waitTime = 0.0f;
			Facades<FlowFacade>.Instance.FollowLink("Continue");
		}
	}

	private void OnBeginCountdown()
	{
		if(Screen_HUD.Instance == null)
		{
			Facades<FlowFacade>.Instance.FollowLink("Continue");
			return;
		}
		Screen_HUD.Instance.StartCountdown();
	}

	private void OnUpdateCountdown(float dt)
	{
		if(Screen_HUD.Instance == null || !Screen_HUD.Instance._pIsCountingDown)
		{
			Facades<FlowFacade>.Instance.FollowLink("Continue");
			return;
		}
		//else Let the Update() Function keep polling us
	}

	private void OnUpdateOutro(float dt)
	{
		// The check runs before the decrement. With a 3 second wait, "Continue" is followed on the
		// first update after the timer reaches zero, or at once if the session has been won.
		if(MissionManager._pInstance._pCurrentSession._pHasWon || _waitTime <= 0.0f)
		{
			Facades<FlowFacade>.Instance.FollowLink("Continue");
		}

		_waitTime -= Time.deltaTime;
	}

	private void OnChangeLocation(LitJson.JsonData locationData)
	{
		if(locationData == null)
			return;
		if(!locationData.IsObject)
			return;
		
		// Example: location data of {"missionIntro": {"state": "STORY"}} selects the story step.
		// Data that is not an object, a missing section, or a state that is not a string leaves
		// the current state unchanged.
		LitJson.JsonData introData = locationData.TryGet(INTRO_FLOW_SECTION_NAME);
		if(introData == null)
			return;
		if(!introData.IsObject)
			return;
		
		LitJson.JsonData state = introData.TryGet("state", LitJson.JsonType.String);
		if(state != null)
			SetState((string)state);
	}

	private bool _isRequestEndIntro;
	private string _storyToShow;
	private float _waitTime;

	private static MirevexEngine.Singleton<MissionIntroManager> _singleton;
	private MirevexEngine.SimpleStates<EState> _states;
}
