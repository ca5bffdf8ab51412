/*
 * Loads a list of mission definitions, either from the serialized list or from a config file at
 * startup, and runs one mission session at a time from them. Flow location changes carry "mission"
 * JSON whose "state" goes to the session and whose "event" enters or leaves the mission flow;
 * entering may start a mission by its global id. Each LateUpdate advances the session, and when it
 * finishes an orbit camera (if available) plays before the results screen and the "Finish" link.
 * Gameplay events for grass and game changers feed the session while it exists, and static events
 * announce every mission start and finalize.
 */
using System;
using System.Collections.Generic;
using MirevexEngine;
using LitJson;
using UnityEngine;
using GameDefines;

public class MissionManager : InitialisationObject, ConfigData.ITarget, ILocationHandler {

    // Constants //
    private const string LOG_TAG = "[MissionManager] ";

    // Singleton //
    private static Singleton<MissionManager> _singleton = new Singleton<MissionManager>();
    /// <summary>
    /// Access goes through the shared singleton holder, which OnEnable and OnDisable claim and
    /// release.
    /// </summary>
    public static MissionManager _pInstance {
        get { return _singleton._pInstance; }

        set { _singleton._pInstance = value; }
    }

    // Static-state context object //
    private static object _staticContext = null;
    /// <summary>
    /// Created lazily on first read and then reused for the rest of the run, so every caller gets
    /// the same context object.
    /// </summary>
    public static object _pStaticContext {
        get {
            if (_staticContext == null) {
                _staticContext = new BooleanStateRequests.Context("Mission");
            }

            return _staticContext;
        }
    }

    // Static events //
    private static event Action _onMissionInitialized;
    public static event Action _pOnMissionInitialized {
        add { _onMissionInitialized += value; }
        remove { _onMissionInitialized -= value; }
    }

    private static event Action _onMissionFinalized;
    public static event Action _pOnMissionFinalized {
        add { _onMissionFinalized += value; }
        remove { _onMissionFinalized -= value; }
    }

    public string _sceneName;

    // Serialised fields //
    [SerializeField] private bool _isForceNoConfigAtRuntime = false;
    /// <summary>
    /// Inverts the serialized flag: runtime config is used unless the inspector forces it off.
    /// </summary>
    public bool _pIsConfigAtRuntime { get { return _isForceNoConfigAtRuntime == false; } }

    /// <summary>
    /// When runtime config is on, Awake replaces this with an empty list, and config reading then
    /// refills it through SetArrayLength.
    /// </summary>
    [SerializeField] private List<MissionDefinition> _missions = null;


    // State //
    private ConfigFiles _configFiles;

    // Mission playing state //
    private MissionSession _session;
    public MissionSession _pCurrentSession { get { return _session; } }
    public bool _pIsMissionPlaying { get { return (_session != null) && _session._pIsPlaying; } }

    // Mission intro //
    public bool _pIsRequestEndIntro {
        // Setter only; the request is dropped if no MissionIntroManager sits on the same
        // GameObject.
        set {
            if (_introManager != null) {
                _introManager._pIsRequestEndIntro = value;
            }
        }
    }

    // State for mission flow interjection (dodgy!)
    private bool _isInMissionFlow = false;
    /// <summary>
    /// Gates ForceExitMissionFlow and DebugRestartMission, which do nothing outside the mission
    /// flow; set and cleared by the ENTERFLOW and EXITFLOW flow events.
    /// </summary>
    private MissionIntroManager _introManager;

    // Unity notes //

    public override void startInitialising()
    {
        // Runs synchronously, so the state goes from INITIALISING to FINISHED within this one
        // call, once the config has been read.
        _currentState = InitialisationState.INITIALISING;

        InitializeManager();

        _currentState = InitialisationState.FINISHED;
    }

    protected override void Awake()
    {
        base.Awake();

        _introManager = GetComponent<MissionIntroManager>();
        // Both components must be on this GameObject; the config step below uses _configFiles
        // without a null check.
        _configFiles = GetComponent<ConfigFiles>();

        if (_pIsConfigAtRuntime)
        {
            // Throws away any serialized missions so that only config-file entries remain after
            // ReadConfig.
            _missions = new List<MissionDefinition>();

            // Ensure the config files have been initialised
            _configFiles.Initialise();
        }
    }

    private void OnEnable()
    {
        // Event subscriptions and location handlers are added only when this instance is accepted
        // as the singleton; OnDisable undoes them under the matching Unset check.
        if(_singleton.Set(this))
        {
            GameplayEvents._pGrassCollected._pCallbacks += OnGrassCollected;
            GameplayEvents._pGameChangerActivated._pCallbacks += OnGameChangerActivated;

            // Location handlers are only registered in play mode, and OnDisable only removes them
            // under the same condition.
            if (Application.isPlaying) {
                 FlowFacade.AddLocationHandler(this);
                // Also add the inner handler
                 if (_introManager != null) {
                     FlowFacade.AddLocationHandler(_introManager);
                 }
            }
        }
    }

    private void OnDisable()
    {
        if(_singleton.Unset(this))
        {

            if (Facades<FlowFacade>.Instance != null && Application.isPlaying)
            {
                Facades<FlowFacade>.Instance.RemoveLocationChangeTarget(this);
                // And the inner handler
                if (_introManager != null) {
                    Facades<FlowFacade>.Instance.RemoveLocationChangeTarget(_introManager);
                }
            }

            GameplayEvents._pGrassCollected._pCallbacks -= OnGrassCollected;
            GameplayEvents._pGameChangerActivated._pCallbacks -= OnGameChangerActivated;
        }
    }

    private void OnApplicationFocus(bool isFocused)
    {
        // Losing focus while a mission plays sends the flow to the "Pause" link.
        if (_pIsMissionPlaying && !isFocused && (Facades<FlowFacade>.Instance != null))
        {
            Facades<FlowFacade>.Instance.FollowLink("Pause");
        }
    }

    private void Start()
    {
        // Damage starts disabled; it stays off until EnableDamage is called.
        DisableDamage();
    }

    private void LateUpdate()
    {
        float dt = Time.deltaTime;
        // Running in LateUpdate means the session advances after the frame's Update calls.
        UpdateMission(dt);
    }

    // Location handler //

    int ILocationHandler.locationChangePriority
    {
        get { return 3; }
    }

    void ILocationHandler.ChangeLocation(string previous, ref string current, string linkName, JsonData linkData, JsonData currentLocationData)
    {
        // Data on the current location is applied first, then data on the link, so a link's state
        // or event takes effect after the location's.
        JsonData missionData = currentLocationData.TryGet("mission");
        ProcessMissionFlowData(missionData);

        missionData = linkData.TryGet("mission");
        ProcessMissionFlowData(missionData);
    }

    // Public functions //

    public MissionDefinition FindMissionById(int missionId)
    {
        if (_missions == null)
            return null;

        // Null entries are skipped; with duplicate ids the first matching mission in list order
        // wins.
        return _missions.Find(m => (m != null) && (m._pMissionId == missionId));
    }

    // Config data! //
    void ConfigData.ITarget.SetValue(ConfigData.IPath path, JsonData valueData)
    {
        // No setters! This should never be called.
    }

    JsonData ConfigData.ITarget.GetValue(ConfigData.IPath path)
    {
        // No getters! This object is a container. It has no global values.
        return null;
    }

    void ConfigData.ITarget.SetArrayLength(ConfigData.IPath path, int length)
    {

        switch (path._pFullPath)
        {
            case "missions":
                // Replaces the whole list with length fresh definitions owned by this manager; a
                // length of 0 leaves an empty list.
                _missions = new List<MissionDefinition>(length);
                for (int i = 0; i < length; i++)
                {
                    _missions.Add(MissionDefinition.CreateInstance(this));
                }
                break;
        }
    }

    int ConfigData.ITarget.GetArrayLength(ConfigData.IPath path)
    {
        int arrayLength = 0;

        switch (path._pFullPath)
        {
            case "missions":
                // Reports 0 when no list exists yet.
                arrayLength = ((_missions != null) ? _missions.Count : 0);
                break;
        }

        return arrayLength;
    }
    
    void ConfigData.ITarget.BeginRead(ConfigData.IPath path)
    {
        switch(path._pFullPath)
        {
        }
    }

    void ConfigData.ITarget.EndRead(ConfigData.IPath path)
    {
        switch(path._pFullPath)
        {
        }
    }

    ConfigData.ITarget ConfigData.ITarget.GetTarget(ConfigData.IPath path)
	{
        // '+1' since this method is given the FULL path

		if (path._pElements.Count == 0)
		{
			return this;
		}
		
        ConfigData.ITarget target = this;		
        // Only a path of exactly two elements under "missions" whose second element has an index
        // resolves to a single mission; other shapes fall through and return this manager itself.
        switch(path._pElements[0])
        {
            case "missions":
                if (path._pElements.Count == (0 + 1 + 1))
                {
                    if (path._pIndices[(0 + 1)].HasValue == true)
                    {
                        // This is an array element
                        int arrayIndex = path._pIndices[(0 + 1)].Value;
                        // Out-of-range indices return null rather than a target, e.g. index 3 with
                        // 3 missions gives null.
                        if ((0 <= arrayIndex) && (arrayIndex < _missions.Count))
                        {
                            target = _missions[arrayIndex];
                        }
                        else
                        {
                            target = null;
                        }
                    }
                }
                break;
        }

        return target;
    }

    public JsonData WriteConfig()
    {
        // Write out the mission info to a file we can check in to VCS
        if (_configFiles == null)
        {
            return null;
        }

        // Note! MUST pass _configFiles as the IFileSystemService! NOT _configFiles._pFileSystemService!
        return ConfigData.WriteConfig(this, _configFiles);
    }

    // Creates the mission raw data, and inits mission
    public bool InitializeMissionById(int missionId)
    {

        // Returns false without touching the current session when the id is unknown.
        MissionDefinition missionDef = FindMissionById(missionId);
        if (missionDef == null)
            return false;

        InitializeMission(missionDef);
        return true;
    }

    public ExposedObjects.IObjectList FindObjectGroup(string groupName)
    {
        if (ExposedObjects._pInstance == null)
        {
            // Each failure logs a warning and returns null, so callers only need a null check.
            Debug.LogWarning(LOG_TAG + "No ExposedObjects instance, so can't resolve object groups");
            return null;
        }

        ExposedObjects.IObjectList objectRefs = ExposedObjects._pInstance.FindObjects(groupName);
        if (objectRefs == null)
        {
            Debug.LogWarning(LOG_TAG + "Failed to find object group '" + groupName + "'");
            return null;
        }

        return objectRefs;
    }

    public List<GameObject> GetObjectGroupObjects(string groupId, Predicate<GameObject> filter)
    {
        // Null or empty ids return null without logging, unlike a missing group.
        if ((groupId == null) || (groupId.Length == 0))
            return null;

        ExposedObjects.IObjectList objectRefs = FindObjectGroup(groupId);
        if (objectRefs == null)
            return null;

        // We know how many objects the group contains
        List<GameObject> objectList = new List<GameObject>(objectRefs._pCount);

        // Add objects!
        for (int i = 0; i < objectRefs._pCount; i++)
        {
            if (objectRefs[i] == null)
            {
                Debug.LogWarning(LOG_TAG + "Object " + i + " is null");
                continue;
            }

            // A null filter accepts every non-null object.
            if ((filter != null) && (filter(objectRefs[i]) == false))
                continue;

            objectList.Add(objectRefs[i]);
        }

        return objectList;
    }

    public void GetObjectGroupComponents<T>(List<T> outComponents, string groupId, Predicate<T> filter) where T : Component
    {
        // Results are appended to the caller's list, which is never cleared here.
        if (outComponents == null)
            return;

        if ((groupId == null) || (groupId.Length == 0))
            return;

        ExposedObjects.IObjectList objectRefs = FindObjectGroup(groupId);
        if (objectRefs == null)
            return;

        // Add objects!
        T component;
        for (int i = 0; i < objectRefs._pCount; i++)
        {
            if (objectRefs[i] == null)
            {
                Debug.LogWarning(LOG_TAG + "Object " + i + " is null");
                continue;
            }

            // Objects lacking a T component are logged with the object as context and skipped.
            component = objectRefs[i].GetComponent<T>();
            if (component == null)
            {
                Debug.LogWarning(LOG_TAG + "Object " + i + " (" + objectRefs[i].gameObject.name + ") is not a " + typeof(T).ToString(), objectRefs[i].gameObject);
                continue;
            }

            if ((filter != null) && (filter(component) == false))
                continue;

            outComponents.Add(component);
        }
    }

    public void EnableDamage()
    {
        // Damage requests are made with this manager as the requester, and only when GardenInfo
        // exists.
        if (GardenInfo.Exists)
            GardenInfo.Instance.RequestDisableDamage(false, this);
    }

    public void DisableDamage()
    {
        if (GardenInfo.Exists)
            GardenInfo.Instance.RequestDisableDamage(true, this);
    }

    // Private functions //

    void InitializeManager()
    {
        // With runtime config off, the serialized mission list is used as is.
        if (_pIsConfigAtRuntime)
        {
            // Retrieve mission info from config file at runtime
            ReadConfig();
        }
    }

    void InitializeMission(MissionDefinition missionDef)
    {

        // First - ensure that the previous mission has been finalized! (if there was one)
        if (_session != null) {
            // Finalizing here also raises the finalized event before the new mission's initialized
            // event.
            Debug.LogWarning(LOG_TAG + "Finalizing existing mission", this.gameObject);
            FinalizeMission("Starting new mission");
        }

        // ...now initialize the new mission
        
        // Reset the bugs
        if (GardenInfo.Instance != null) {
            GardenInfo.Instance.ResetItems();
        }

        if (GrassManager.Instance != null) {
            // Reset any destroyed (or grown) grass
            GrassManager.Instance.ResetGrass();
        }

        // These level-start resets happen before the new session exists, so they see neither the
        // old session nor the new one.
        ManagerBoost._pInstance.OnLevelStart();
        ManagerPoints._pInstance.OnLevelStart();
        Screen_HUD.OnLevelStart();
        Screen_GameOver._pInstance.OnLevelStart();

        // Initialize the new mission!
        _session = new MissionSession(missionDef);

        // Populate the 'Brief' screen
        InitMissionBrief();

        // Subscribers run after the session and brief screen are set up, so _pCurrentSession is
        // already the new mission.
        if (_onMissionInitialized != null) {
            _onMissionInitialized();
        }
    }

    void FinalizeMission(string context)
    {
        if (_session != null)
        {
            _session.CleanUp();
            _session = null;
        }

        // Raised even when there was no session to clean up.
        if (_onMissionFinalized != null) {
            _onMissionFinalized();
        }
    }

    void UpdateMission(float dt)
    {
        if (_session == null)
            return;

        // Captured before Update so the finish handling below only reacts when the session was
        // playing at the start of this frame.
        bool wasAlreadyPlaying = _session._pIsPlaying;
        _session.Update(dt);

        // Finish orbit camera?
        SplineCameraFacade splineCamFacade = SplineCameraFacade.Instance;
        // The orbit started by the block below is checked here on later frames; once it ends,
        // results show and the flow follows "Finish".
        if ((splineCamFacade != null) && splineCamFacade.isOrbiting() && splineCamFacade.isOrbitFinished()) {
            // Finished!
            splineCamFacade.stopOrbitCam();

            // Show the mission results
            InitMissionResults();

            // Transition to the review flow
            if (Facades<FlowFacade>.Instance != null) {
                Facades<FlowFacade>.Instance.FollowLink("Finish");
            }
        }

        // Starts the orbit at most once, since it only starts while no orbit is running; without a
        // spline camera facade the results and "Finish" link happen at once.
        if (wasAlreadyPlaying && _session._pIsFinished)
        {
            // Set up a dramatic orbit camera
            if (splineCamFacade != null) {
                // Begin?
                if (splineCamFacade.isOrbiting() == false) {
                    // Start orbiting around the mower
                    Vector3 mowerPos = Facades<MowerFacade>.Instance._pMowerPosition;
                    splineCamFacade.playOrbitCam(mowerPos, 10.0f, 0.25f, 1, Facades<MowerFacade>.Instance._pUnityCamera);
                }
            } else {
                // Show the results
                InitMissionResults();

                // At any rate, transition to the review flow
                if (Facades<FlowFacade>.Instance != null) {
                    Facades<FlowFacade>.Instance.FollowLink("Finish");
                }
            }
        }
    }

    void InitMissionBrief()
    {
        if (_session != null) {
            _session.InitGameBriefScreen();
        }
    }

    void InitMissionResults()
    {
        if (_session != null) {
            _session.InitGameResultScreen();
        }
    }

    // Activators //

    void OnGrassCollected(float grassCollected, float dt) {
        // Grass events before a mission starts or after it ends are ignored; the dt argument is
        // not used.
        if (_session == null)
            return;

        _session.OnGrassCollected(grassCollected);
    }

    void OnGameChangerActivated(GameDefines.EGameChangerType type) {
        bool isActivationAccepted = false;

        // GRASS and SCORE mark the activation accepted; together with a finished session that
        // triggers RefinalizeSession below, while TIME only extends the clock.
        switch (type) {
            case GameDefines.EGameChangerType.GRASS:
                // Adds a quarter of the mow goal's target, e.g. a target of 200 passes 50 to the
                // session.
                AddGrassCollected(0.25f);
                isActivationAccepted = true;
                break;

            case GameDefines.EGameChangerType.TIME:
                ApplyExtraTime(1.5f);
                break;

            case GameDefines.EGameChangerType.SCORE:
                ManagerPoints._pInstance.MultiplyPointsScored(1.25f);
                isActivationAccepted = true;
                break;
        }

        // Re-finalize the mission session?
        if ((_session != null) && _session._pIsFinished && isActivationAccepted) {
            _session.RefinalizeSession();
        }
    }

    void MultiplyGrassCollected(float multiplier)
    {
        if (_session == null)
            return;

        // Passes the difference needed to scale the current amount, e.g. 40 collected with
        // multiplier 1.5 passes 20 to OnGrassCollected.
        _session.OnGrassCollected((multiplier - 1.0f) * _session._pGrassCollected);
    }

    void AddGrassCollected(float fractionOfTarget)
    {
        if (_session == null)
            return;

        if (_session._pMissionDef == null)
            return;

        if (_session._pMissionDef._pMowGoal == null)
            return;

        // Missions without a mow goal get nothing from the GRASS game changer.
        float grassCollectedTarget = _session._pMissionDef._pMowGoal._pGrassCollectedTarget;
        _session.OnGrassCollected(fractionOfTarget * grassCollectedTarget);
    }

    void ApplyExtraTime(float multiplier)
    {
        if (_session == null)
            return;

        float timeLimit = _session._pMissionDef._pTimeLimit;
        float extra = (timeLimit * multiplier);
        // Example: a 60 s limit with multiplier 1.5 gives extra 90 and delta 30; the limit and
        // the remaining time both grow by 30.
        float delta = extra - timeLimit;

        // Update the state of the players exposed in the mission brief screen
        _session._pTimeLimit += delta;
        _session._pTimeRemaining += delta;
    }


    // Mission flow interjections //

    void ForceExitMissionFlow(string context)
    {

        // Does nothing unless the mission flow has been entered.
        if (_isInMissionFlow == false)
            return;

        // This is a total HACK!
        Facades<FlowFacade>.Instance.FollowLink("Exit");
    }

    void DebugRestartMission(string context)
    {

        if (_isInMissionFlow == false)
            return;

        // Like ForceExitMissionFlow, only follows the link while inside the mission flow.
        Facades<FlowFacade>.Instance.FollowLink("DebugRestart");
    }

    void ProcessMissionFlowData(JsonData missionData)
    {

        // Non-object mission data, such as a plain string or an array, is ignored.
        if ((missionData == null) || (missionData.IsObject == false))
            return;

        // Only string values are taken; "state" is applied before "event", so a state set here is
        // in place before a flow event is handled.
        JsonData stateData = missionData.TryGet("state", JsonType.String);
        if (stateData != null) {
            _session.SetState((string)stateData);
        }


        JsonData eventData = missionData.TryGet("event", JsonType.String);
        if (eventData != null) {
            ProcessMissionFlowEvent((string)eventData);
        }
    }

    void ProcessMissionFlowEvent(string eventName)
    {

        // Matching is case-insensitive, e.g. "enterFlow" and "EnterFlow" both become ENTERFLOW;
        // anything else is only logged.
        switch (eventName.ToUpper())
        {
            case "ENTERFLOW":
                OnMissionFlowEntered();
                break;

            case "EXITFLOW":
                OnMissionFlowExited();
                break;

            default:
                Debug.LogWarning(LOG_TAG + "Unexpected event: " + eventName, gameObject);
                break;
        }
    }

    void OnMissionFlowEntered()
    {

        _isInMissionFlow = true;

        // IMPROVEMENT!
        // If the player is avoiding the garden hazards, this should be loaded by default!
        if (GameDefines.GlobalDefines._pHasImmediateMissionToLoad) {
            // If the global mission id is not in the list, this returns false and no mission
            // starts, leaving selection to the player.
            InitializeMissionById(GameDefines.GlobalDefines._pCurrentMissionId);
        }

        // If there's no automatic mission to load, the player is expected to select one
        // (Or possibly there is another trigger to load the mission, none of which we care about)
    }

    void OnMissionFlowExited()
    {

        // Clearing the flag first stops the exit and debug-restart links from firing after the
        // flow has been left.
        _isInMissionFlow = false;

        // ALERT! Mission should ever be forcibly ended here. The user can end the mission via UI 'Continue' buttons,
        // but if the flow exits while missionSession is still in progress (eg. by shortcut), forcibly finalize it
        // and exit the mission.
        FinalizeMission("Mission flow exited");
    }

    void ReadConfig()
    {

        // Missing config files or default config data leave the mission list as Awake set it
        // (empty when runtime config is on).
        if (_configFiles == null)
            return;

        if (_configFiles._pDefaultConfigData == null)
            return;

        JsonData missionConfigData = _configFiles._pDefaultConfigData;
        if (missionConfigData != null)
        {
            // Passes this manager as the target, so the reader works through its
            // ConfigData.ITarget members to size and fill the mission list.
            ConfigData.ReadConfig(this, missionConfigData);
        }
    }


}   // End of class MissionManager
