/*
 * Loads every player level from the default JSON config at start-up and serves them by level id.
 * ConfigData drives the read through ITarget. SetArrayLength creates fresh level assets, and
 * GetTarget routes each indexed element to its level. EndRead on the root path converts attribute
 * scales and, on reloads, rebuilds the lookup and notifies listeners. The instance survives scene
 * loads and is published as a singleton while enabled.
 */
using System.Collections.Generic;
using System;

using Debug = UnityEngine.Debug;

using UnityEngine;
using LitJson;

public class PlayerLevelsDataManager : InitialisationObject, ConfigData.ITarget
{

    #region Fields

    private const string LOG_TAG = "[PlayerLevelsDataManager] ";

    private const string CONFIG_ID = "PlayerLevels";

    /// <summary>
    /// The level whose mower attribute scale divides every other level's.
    /// </summary>
    private const int MIN_LEVEL_ID = 0;

    private static MirevexEngine.Singleton<PlayerLevelsDataManager> _singleton;

    private ConfigFiles _configFiles;

    [SerializeField] private PlayerLevelData[] _levelData;
    /// <summary>
    /// Built from _levelData by RefreshDict; it is null until the first build, and lookups and the
    /// count treat that as empty.
    /// </summary>
    private Dictionary<int, PlayerLevelData> _levelDataDict;

    private bool _isInitialized;

    #endregion // Fields

    #region ITarget Implementation

    /// <summary>
    /// The root holds no scalar values; level fields are set on the per-level targets returned by
    /// GetTarget.
    /// </summary>
    void ConfigData.ITarget.SetValue(ConfigData.IPath path, JsonData valueData)
    {

    }

    JsonData ConfigData.ITarget.GetValue(ConfigData.IPath path)
    {
        return null;
    }

    /// <summary>
    /// Each read replaces the whole array with new instances, dropping the earlier level objects
    /// and their converted scales; a length of 0 gives an empty array.
    /// </summary>
    void ConfigData.ITarget.SetArrayLength(ConfigData.IPath path, int length)
    {
        switch (path._pFullPath)
        {
            case "levels":
                _levelData = new PlayerLevelData[length];
                for (int i = 0; i < length; ++i)
                    _levelData[i] = PlayerLevelData.CreateInstance<PlayerLevelData>();
                break;

            default:
                Debug.LogWarning(LOG_TAG + "Unexpected data path: " + path._pFullPath, this);
                break;
        }
    }

    int ConfigData.ITarget.GetArrayLength(ConfigData.IPath path)
    {
        int length = 0;

        switch (path._pFullPath)
        {
            case "levels":
                length = _levelData != null ? _levelData.Length : 0;
                break;

            default:
                Debug.LogWarning(LOG_TAG + "Unexpected data path: " + path._pFullPath, this);
                break;
        }

        return length;
    }

    void ConfigData.ITarget.BeginRead(ConfigData.IPath path)
    {

    }

    void ConfigData.ITarget.EndRead(ConfigData.IPath path)
    {
        // An empty path marks the root, so this runs once each time a whole config read finishes.
        if (path._pFullPath == string.Empty) OnEndConfig();
    }

    ConfigData.ITarget ConfigData.ITarget.GetTarget(ConfigData.IPath path)
    {
        ConfigData.ITarget target = this;

        // Only a two-element path starting with "levels" with an index at position 1 reaches a
        // level. With 5 levels, index 3 returns _levelData[3], while index 5 logs a warning and
        // returns null. Every other path stays on this manager.
        if (path._pElements.Count == 2 && path._pElements[0] == "levels")
        {
            if (path._pIndices[1].HasValue)
            {
                if (_levelData != null)
                {
                    int index = path._pIndices[1].Value;
                    if (index >= 0 && index < _levelData.Length)
                    {
                        target = _levelData[index];
                    }
                    else
                    {
                        Debug.LogWarning(LOG_TAG + "Level index (" + index + ") out of range (0.." + _levelData.Length + ")", this);
                        target = null;
                    }
                }
                else
                {
                    Debug.LogWarning(LOG_TAG + "Null level data array", this);
                    target = null;
                }
            }
        }

        return target;
    }

    #endregion // ITarget Implementation

    #region Properties

    public static PlayerLevelsDataManager _pInstance
    {
        get { return _singleton._pInstance; }
    }

    public int _pLevelsCount
    {
        get { return _levelDataDict != null ? _levelDataDict.Count : 0; }
    }

    #endregion // Properties

    #region Component Methods

    /// <summary>
    /// DontDestroyOnLoad comes first, and Compose looks for a ConfigFiles component on the same
    /// GameObject.
    /// </summary>
    protected override void Awake()
    {
        DontDestroyOnLoad(gameObject);
        base.Awake();
        Compose();
    }

    private void OnEnable()
    {
        _singleton.Set(this);
    }

    private void OnDisable()
    {
        _singleton.Unset(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (_isInitialized) Deinitialize();
    }

    #endregion // Component Methods

    #region Public

    /// <summary>
    /// The work is synchronous, so the state is finished on return.
    /// </summary>
    public override void startInitialising()
    {
        Initialize();
        _currentState = InitialisationState.FINISHED;
    }

    public PlayerLevelData GetLevelData(int levelId)
    {
        // Null before the first build and for unknown ids.
        if (_levelDataDict == null) return null;
        if (!_levelDataDict.ContainsKey(levelId)) return null;
        return _levelDataDict[levelId];
    }

    #endregion // Public

    #region Private

    private void Compose()
    {
        _configFiles = GetComponent<ConfigFiles>();
    }

    private void Decompose()
    {
        _configFiles = null;
    }

    private void Initialize()
    {
        if (_configFiles != null) _configFiles.Initialise();
        ReadConfig();
        RefreshDict();
        // Set after the first read, so OnEndConfig only converts the scales of that read. Only
        // later reloads rebuild the dictionary and notify the mower facade and boost manager.
        _isInitialized = true;
    }

    private void Deinitialize()
    {
        if (!_isInitialized) return;
    }

    private void OnEndConfig()
    {
        // Runs on every read, including the first, because each read brings unconverted percentage
        // values.
        ConvertMowerAttributeScales();
        if (!_isInitialized) return;

        RefreshDict();

        if (Facades<MowerFacade>.Instance != null)
            Facades<MowerFacade>.Instance.OnPlayerLevelsDataChanged();

        if (ManagerBoost._pExists)
            ManagerBoost._pInstance.OnPlayerLevelsDataChanged();
    }

    private void ConvertMowerAttributeScales()
    {
        if (_levelData == null) return;

        // Uses the first entry with id 0; without one, a warning is logged and no scale is
        // converted. minValue is taken before the loop, so level 0 ends at 1: base 0.8 and another
        // level's 1.2 become 1 and 1.5.
        PlayerLevelData baseLevelData = Array.Find(_levelData, d => d._pLevelId == MIN_LEVEL_ID);
        if (baseLevelData == null)
        {
            Debug.LogWarning(LOG_TAG + "Failed to find data for level " + MIN_LEVEL_ID, gameObject);
            return;
        }
        float minValue = baseLevelData._pMowerAttributeScale;

        for (int i = 0; i < _levelData.Length; ++i)
        {
            if (_levelData[i] == null) continue;
            _levelData[i].ConvertMowerAttributeScale(minValue);
        }
    }

    private void RefreshDict()
    {
        int itemsCount = _levelData != null ? _levelData.Length : 0;
        _levelDataDict = new Dictionary<int, PlayerLevelData>(itemsCount);
        for (int i = 0; i < itemsCount; ++i)
        {
            if (_levelData[i] == null) continue;
            // Null entries are skipped; Dictionary.Add throws ArgumentException on a repeated
            // level id.
            _levelDataDict.Add(_levelData[i]._pLevelId, _levelData[i]);
        }
    }

    private void ReadConfig()
    {
        // Without ConfigFiles or default data no read starts, and Initialize then indexes the
        // serialized array as it stands.
        if (_configFiles == null) return;
        if (_configFiles._pDefaultConfigData == null) return;

        JsonData configData = _configFiles._pDefaultConfigData;
        ConfigData.ReadConfig(this, configData);
    }

    #endregion // Private

}
