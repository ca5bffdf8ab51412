/*
 * Plays full screen movies named in the game's location flow, and finds, downloads and configures
 * those movies during initialisation. startInitialising reads a JSON config into MovieInfo entries
 * through the ConfigData.ITarget methods. It merges those entries with the inspector entries into
 * a dictionary keyed by name, then asks the DLC facade for every movie that has a download name,
 * and marks initialisation finished once every request has reported back. On each location change,
 * a movie name taken from the location or link data is stored as a pending action, which Update
 * runs once no screen is tweening. Playing the movie mutes the audio and logs tracking metrics;
 * when it completes, the audio is restored and a completion link may be followed.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Facade for playing full screen movies
/// </summary>
public class FullScreenMovieFacade : InitialisationObject, ConfigData.ITarget, ILocationHandler
{
    private const string	LOG_TAG	= "[FullScreenMovieFacade] ";

    public	enum EMovieControlMode
    {
        HIDDEN,             // no controls
        CANCEL_ON_INPUT,    // user tap to cancel
        MINIMAL,            // pause and close controls
        FULL                // pause, volume and close controls
    }

    public	enum EMovieScalingMode
    {
        NONE,
        FILL,               // stretch to fill
        ASPECT_FILL,        // scale to fill, maintain aspect ratio, possibly crop
        ASPECT_FIT          // scale to fit, maintain aspect ratio, possibly letter/pillar box
    }

    /// <summary>
    /// One movie entry, filled either from the inspector or from an element of the config's
    /// "movies" array; _assetPath is replaced by the local file path when a download succeeds.
    /// </summary>
    [Serializable]
    private class MovieInfo : ConfigData.TargetBase
    {
        public string			_movieName;
        public string			_assetPath;
        public string			_downloadName;

        public override string	ToString()
        {
            return string.Format("MovieInfo {{ movieName: {0}, assetPath: {1} }}", _movieName, _assetPath);
        }

        protected override void	SetConfigValue(ConfigData.IPath path, JsonData valueData)
        {
            // Keys not listed are ignored, and read problems are logged as warnings under this
            // class's tag.
            switch (path._pFullPath) {
                
            case "movieName":
                ConfigData.ReadString(valueData, value => _movieName = value, msg => Debug.LogWarning(LOG_TAG + msg));
                break;

            case "assetPath":
                ConfigData.ReadString(valueData, value => _assetPath = value, msg => Debug.LogWarning(LOG_TAG + msg));
                break;

            case "downloadName":
                ConfigData.ReadString(valueData, value => _downloadName = value, msg => Debug.LogWarning(LOG_TAG + msg));
                break;

            default:
                break;
            }
        }
    }

    /// <summary>
    /// Movie settings taken from a "movie" entry in location or link JSON, read once from each
    /// source.
    /// </summary>
    private class FlowData : ConfigData.TargetBase
    {
        public	string			_movieName;
        public	string			_onCompleteLink;

        public void	ReadJson(JsonData flowJson)
        {
            ConfigData.ReadConfig(this, flowJson);
        }

        protected override void	SetConfigValue(ConfigData.IPath path, JsonData valueData)
        {
            switch (path._pFullPath)
            {
            // An empty full path sends the root value itself to the movie name, beside the
            // explicit movieName key.
            case "":   ConfigData.ReadString(valueData, value => _movieName = value, msg => Debug.LogWarning(LOG_TAG + msg));     break;
            case "movieName":   ConfigData.ReadString(valueData, value => _movieName = value, msg => Debug.LogWarning(LOG_TAG + msg));     break;
            case "onCompleteLink":  ConfigData.ReadString(valueData, value => _onCompleteLink = value, msg => Debug.LogWarning(LOG_TAG + msg));     break;
            default:            break;
            }
        }
    }

    /// <summary>
    /// True only while a movie muted the audio through this class, so RestoreAudio leaves a mute
    /// set elsewhere in place.
    /// </summary>
    private bool _didMuteAudio = false;

    public	Color					_backgroundColour = Color.black;
    public	EMovieControlMode		_controlMode = EMovieControlMode.FULL;
    public	EMovieScalingMode		_scalingMode = EMovieScalingMode.ASPECT_FIT;
    public	TextAsset			    _config;

    /// <summary>
    /// Queue of actions that run after a set number of frames; Update advances it once per frame.
    /// </summary>
    private	MirevexEngine.FrameDelayedActions	_delayedActions = new MirevexEngine.FrameDelayedActions();

    /// <summary>
    /// Entries set in the inspector; CreateDict lets config entries with the same name replace
    /// them.
    /// </summary>
    [SerializeField]
    private	MovieInfo[]					_movies;

    /// <summary>
    /// Entries built from the config file by SetArrayLength and filled through GetTarget.
    /// </summary>
    private	MovieInfo[]					_configMovies;
    private	Dictionary<string, MovieInfo>	_movieDict;

    /// <summary>
    /// Counts downloads still outstanding during initialisation; when the count completes, the
    /// facade is marked initialised.
    /// </summary>
    private	MirevexEngine.JobCounter			_downloadJobCounter;

    /// <summary>
    /// Pending playback for the latest location change, run and then cleared by Update once no
    /// screen is tweening.
    /// </summary>
    private	System.Action			_onScreensStoppedTweening;

    /// <summary>
    /// Frames between the play call returning and onComplete running.
    /// </summary>
    const int	ON_COMPLETE_FRAME_DELAY = 1;
    /// <summary>
    /// Frames between screens finishing their tweens and playback starting.
    /// </summary>
    const int	PLAY_MOVIE_FRAME_DELAY = 2;

    /// <summary>
    /// Values at the root level are not stored; from the config, only the movies array is kept.
    /// </summary>
    void	ConfigData.ITarget.SetValue(ConfigData.IPath path, JsonData valueData)          {   }
    JsonData	ConfigData.ITarget.GetValue(ConfigData.IPath path)                                  {   return null;    }

    /// <summary>
    /// Allocating fresh entries for "movies" discards any earlier config entries, and GetTarget
    /// then routes each element's fields to these new objects.
    /// </summary>
    void ConfigData.ITarget.SetArrayLength(ConfigData.IPath path, int length)
    {
        switch (path._pFullPath)
        {
        case "movies":
            _configMovies = new MovieInfo[length];
            for (int i = 0; i < length; ++i) {
                _configMovies[i] = new MovieInfo();
            }
            break;

        default:
            break;
        }
    }

    int ConfigData.ITarget.GetArrayLength(ConfigData.IPath path)
    {
        int length = 0;
        switch (path._pFullPath)
        {
        case "movies":
            length = (_configMovies != null) ? _configMovies.Length : 0;
            break;

        default:
            break;
        }
        return length;
    }

    void ConfigData.ITarget.BeginRead(ConfigData.IPath path)   {   }
    void ConfigData.ITarget.EndRead(ConfigData.IPath path) {   }

    /// <summary>
    /// Routes a two-element path whose first element is "movies" and whose second index is i to
    /// _configMovies[i]. For example, with three entries, index 1 returns _configMovies[1], while
    /// index 3, a negative or missing index, or a null array falls back to this facade, whose
    /// SetValue ignores the value.
    /// </summary>
    ConfigData.ITarget ConfigData.ITarget.GetTarget(ConfigData.IPath path)
    {
        ConfigData.ITarget	target = this;
        if (path._pElements.Count == 2)
        {
            int? index = path._pIndices[1];
            if (index.HasValue)
            {
                int	i = index.Value;
                if (i >= 0)
                {
                    switch (path._pElements[0])
                    {
                        case "movies":
                            if (_configMovies == null) {
                                break;
                            }
                            if (i >= _configMovies.Length) {
                                break;
                            }
                            target = _configMovies[i];
                            break;

                        default:
                            break;
                    }
                }
            }
        }
        return target;
    }

    /// <summary>
    /// Reads the current location's data first and the link's data second, so link values override
    /// location values; a change with no movie name cancels any pending playback.
    /// </summary>
    void	ILocationHandler.ChangeLocation(
                        string previous, ref string current, string linkName, JsonData linkData, JsonData currentLocationData)
    {
        FlowData	flowData = new FlowData();
        {
            JsonData		flowJson = currentLocationData.TryGet("movie");
            if (flowJson != null) {
                flowData.ReadJson(flowJson);
            }
        }
        {
            JsonData		flowJson = linkData.TryGet("movie");
            if (flowJson != null) {
                flowData.ReadJson(flowJson);
            }
        }

        // Playback is deferred until no screen is tweening, then by a further
        // PLAY_MOVIE_FRAME_DELAY frames. A later location change before that point replaces or
        // drops the pending action, so only the latest location's movie plays.
        _onScreensStoppedTweening = null;
        if (flowData._movieName != null && flowData._movieName.Length > 0) {
            // The lambda captures flowData, so the names read here are the ones used when playback
            // finally runs.
            _onScreensStoppedTweening = () =>
            {
                _delayedActions.AddAction(() =>
                {
                    string  movieName = flowData._movieName;
                    string  onCompleteLink = flowData._onCompleteLink;

                    // Tracking is optional; the metric is skipped when no tracking facade exists.
                    if (Facades<TrackingFacade>.Instance != null) {
                        Facades<TrackingFacade>.Instance.LogMetric(movieName, "Video", true);
                    }
                    CheckMuteAudio();
					// Every path of PlayMovie calls back, errors included, so the mute set just
					// before is undone and the completion link is still followed.
					PlayMovie(movieName, delegate()
                    {
                        RestoreAudio();
                        if (Facades<TrackingFacade>.Instance != null) {
                            Facades<TrackingFacade>.Instance.StopTimerMetric("Video: " + movieName);
                        }
                        if (!string.IsNullOrEmpty(onCompleteLink)) {
                            Facades<FlowFacade>.Instance.FollowLink(onCompleteLink);
                        }
                    });
                }, PLAY_MOVIE_FRAME_DELAY);
            };
        }
    }

    int ILocationHandler.locationChangePriority
    {
        get {   return 102;  }
    }

    # region MonoBehaviour

    /// <summary>
    /// Kept across scene loads, and registered as the facade instance and as a location handler
    /// when it wakes.
    /// </summary>
    protected override void	Awake()
    {
        DontDestroyOnLoad(gameObject);
        base.Awake();

        Facades<FullScreenMovieFacade>.Register(this);
        FlowFacade.AddLocationHandler(this);
    }

    /// <summary>
    /// Unregisters from the flow facade only if that facade still exists, then clears this facade's
    /// registration.
    /// </summary>
    protected override void	OnDestroy()
    {
        if (Facades<FlowFacade>.Instance != null) {
            Facades<FlowFacade>.Instance.RemoveLocationChangeTarget(this);
        }
        Facades<FullScreenMovieFacade>.Register(null);

        base.OnDestroy();
    }

    /// <summary>
    /// Delayed actions advance before the pending check, so the playback action queued this frame
    /// waits its full frame count.
    /// </summary>
    private void	Update()
    {
        _delayedActions.OnFrame();

        if (_onScreensStoppedTweening != null && (Facades<ScreenFacade>.Instance._pIsAnyScreenTweening == false))
        {
            _onScreensStoppedTweening();
            _onScreensStoppedTweening = null;
        }
    }

    # endregion

    #region InitialisationObject
    /// <summary>
    /// ReadConfig must run before CreateDict, which merges _configMovies. The state stays
    /// INITIALISING until DownloadMovies calls back, which it does at once when there is no
    /// dictionary or no DLC facade.
    /// </summary>
    public override void	startInitialising()
    {
        _currentState = InitialisationState.INITIALISING;

        ReadConfig();
        CreateDict();

        DownloadMovies
        (
            delegate()
            {
                _currentState = InitialisationState.FINISHED;
            }
        );            
    }
    # endregion

    /// <summary>
    /// Public entry point by name; each failure is logged and still calls onComplete, so callers
    /// carry on as if the movie had finished.
    /// </summary>
    public void	PlayMovie(string movieName, System.Action onComplete = null)
    {
        if (movieName == null) {
            Debug.LogError(LOG_TAG + "Null movie name");
            if (onComplete != null) {
                onComplete();
            }
            return;
        }
        if (movieName.Length == 0) {
            Debug.LogError(LOG_TAG + "Empty movie name");
            if (onComplete != null) {
                onComplete();
            }
            return;
        }
        if (_movieDict == null) {
            Debug.LogError(LOG_TAG + "No movie dict");
            if (onComplete != null) {
                onComplete();
            }
            return;
        }
        if (_movieDict.ContainsKey(movieName) == false) {
            Debug.LogError(LOG_TAG + "Movie '" + movieName + "' not in movie dict");
            if (onComplete != null) {
                onComplete();
            }
            return;
        }

        MovieInfo   movie = _movieDict[movieName];
        PlayMovie(movie, onComplete);
    }

    private void ReadConfig()
    {
        // The asset's name is the JsonLoader key; without data, the config movies stay unset and
        // only inspector entries reach the dictionary.
        JsonData        config = JsonLoader.data(_config.name);
        if (config == null)
        {
            Debug.LogError(LOG_TAG + "No config data");
            return;
        }

        ConfigData.ReadConfig(this, config);
    }

    /// <summary>
    /// Builds the name lookup from inspector entries first and config entries second, so a config
    /// entry with the same name wins; entries with a null or empty name are skipped.
    /// </summary>
    private void	CreateDict()
    {
        _movieDict = new Dictionary<string, MovieInfo>();

        if (_movies != null) {
            for (int i = 0; i < _movies.Length; ++i) {
                if (_movies[i] == null) {
                    continue;
                }
                if (_movies[i]._movieName == null) {
                    continue;
                }
                if (_movies[i]._movieName.Length == 0) {
                    continue;
                }
                _movieDict[_movies[i]._movieName] = _movies[i];
            }
        }

        if (_configMovies != null) {
            for (int i = 0; i < _configMovies.Length; ++i) {
                if (_configMovies[i] == null) {
                    continue;
                }
                if (_configMovies[i]._movieName == null) {
                    continue;
                }
                if (_configMovies[i]._movieName.Length == 0) {
                    continue;
                }
                _movieDict[_configMovies[i]._movieName] = _configMovies[i];
            }
        }
    }

    /// <summary>
    /// Starts a download for each entry with a non-empty download name, and calls onComplete once
    /// all of them have reported.
    /// </summary>
    private void	DownloadMovies(System.Action onComplete)
    {
        if (_movieDict == null) {
            Debug.LogError(LOG_TAG + "No movie dict");
            if (onComplete != null) {
                onComplete();
            }
            return;
        }
        if (Facades<DLCFacade>.Instance == null) {
            Debug.LogError(LOG_TAG + "No DLC facade");
            if (onComplete != null) {
                onComplete();
            }
            return;
        }

        // This BeginJob and the EndJob after the loop keep the count above zero while requests are
        // still being started, so onComplete still runs when no entry needs downloading. With two
        // downloads, for example, the count goes 1, then 3, then 2 after the loop, then 0 after
        // both results.
        _downloadJobCounter = new MirevexEngine.JobCounter(onComplete);
        _downloadJobCounter.BeginJob();

        foreach (KeyValuePair<string, MovieInfo> pair in _movieDict)
        {
            MovieInfo   movieInfo = pair.Value;
            if (movieInfo == null) {
                continue;
            }
            if (movieInfo._downloadName == null) {
                continue;
            }
            if (movieInfo._downloadName.Length == 0) {
                continue;
            }

            _downloadJobCounter.BeginJob();

            Facades<DLCFacade>.Instance.downloadAsset(movieInfo._downloadName, AssetType.VIDEO,
                (request) => OnDownloadResult(movieInfo, request, true), (request) => OnDownloadResult(movieInfo, request, false));
        }

        _downloadJobCounter.EndJob();
    }

    /// <summary>
    /// Success points the entry at the downloaded file, while a failure keeps whatever asset path
    /// the config or inspector gave; either way the job ends.
    /// </summary>
    private void	OnDownloadResult(MovieInfo movieInfo, DownloadRequest request, bool success)
    {
        if (success) {
            movieInfo._assetPath = request.localFilePath;
        }
        else {
            Debug.LogError(LOG_TAG + "Failed to download movie '" + movieInfo._downloadName + "'");
        }
        _downloadJobCounter.EndJob();
    }

    private void PlayMovie(MovieInfo movie, System.Action onComplete)
    {
        if (movie == null) {
            Debug.LogError(LOG_TAG + "Null movie");
            if (onComplete != null) {
                onComplete();
            }
            return;
        }
        if (movie._assetPath == null) {
            Debug.LogError(LOG_TAG + "Null movie asset path");
            if (onComplete != null) {
                onComplete();
            }
            return;
        }
        if (movie._assetPath.Length == 0) {
            Debug.LogError(LOG_TAG + "Empty movie asset path");
            if (onComplete != null) {
                onComplete();
            }
            return;
        }

        bool    playingOnDevice = false;

        if (playingOnDevice == false)
        {
            Handheld.PlayFullScreenMovie("file://" + movie._assetPath, _backgroundColour, GetUnityMovieControlMode(_controlMode), GetUnityMovieScalingMode(_scalingMode));
        }
        
        // onComplete is queued rather than called directly, so it runs from Update
        // ON_COMPLETE_FRAME_DELAY frame after the play call returns.
        if (playingOnDevice == false && onComplete != null) {
            _delayedActions.AddAction(onComplete, ON_COMPLETE_FRAME_DELAY);
        }
    }

    /// <summary>
    /// Maps to Unity's control modes; any value not listed gives Hidden.
    /// </summary>
    private FullScreenMovieControlMode	GetUnityMovieControlMode(EMovieControlMode mode)
    {
        switch (mode)
        {
            case EMovieControlMode.CANCEL_ON_INPUT:     return FullScreenMovieControlMode.CancelOnInput;
            case EMovieControlMode.MINIMAL:             return FullScreenMovieControlMode.Minimal;
            case EMovieControlMode.FULL:                return FullScreenMovieControlMode.Full;
            case EMovieControlMode.HIDDEN:
            default:                                    return FullScreenMovieControlMode.Hidden;
        }
    }

    /// <summary>
    /// Maps to Unity's scaling modes; any value not listed gives None.
    /// </summary>
    private FullScreenMovieScalingMode	GetUnityMovieScalingMode(EMovieScalingMode mode)
    {
        switch (mode)
        {
            case EMovieScalingMode.FILL:                return FullScreenMovieScalingMode.Fill;
            case EMovieScalingMode.ASPECT_FILL:         return FullScreenMovieScalingMode.AspectFill;
            case EMovieScalingMode.ASPECT_FIT:          return FullScreenMovieScalingMode.AspectFit;
            case EMovieScalingMode.NONE:
            default:                                    return FullScreenMovieScalingMode.None;
        }
    }

    /// <summary>
    /// Mutes only when sound is on, and then records that this class did it; if sound is already
    /// muted, the flag is left as it was.
    /// </summary>
    private void    CheckMuteAudio()
    {
        if (GameDefines.GlobalDefines.IS_MUTE == false)
        {
            GameDefines.GlobalDefines.IS_MUTE = true;
            _didMuteAudio = GameDefines.GlobalDefines.IS_MUTE;
        }
    }

    private void RestoreAudio()
    {
        // The flag is reset here, so a later movie unmutes only the sound that it muted itself.
        if (_didMuteAudio == true)
        {
            GameDefines.GlobalDefines.IS_MUTE = false;
            _didMuteAudio = false;
        }
    }
}
