/*
 * Holds one player level's settings as an asset that the config reader fills and reads back by key
 * through ConfigData.ITarget. SetValue and GetValue map each known key to one field. The array,
 * read-bracket and target hooks do nothing, so each level is a flat leaf target. The mower
 * attribute scale is stored as a fraction of the config's percentage and later divided by the base
 * level's value.
 */
using System.Diagnostics;

using Debug = UnityEngine.Debug;

using UnityEngine;
using LitJson;

public class PlayerLevelData : ScriptableObject, ConfigData.ITarget
{
    private const string LOG_TAG = "[PlayerLevelData] ";
    [SerializeField] private int _levelId;
    [SerializeField] private int _xpRequired;
    [SerializeField] private int _baseBoostSlots;
    [SerializeField] private bool _isExtraBoostSlotAllowed;
    [SerializeField] private float _vortexRadius;
    [SerializeField] private float _mowerAttributeScale;
    void ConfigData.ITarget.SetValue(ConfigData.IPath path, JsonData valueData) 
    {
        // Each reader gets a setter and a warning callback; an unknown key logs a warning and
        // changes nothing.
        switch (path._pFullPath)
        {
            case "levelId":
                ConfigData.ReadInt(valueData, value => _levelId = value, msg => Debug.LogWarning(LOG_TAG + "Failed to read level ID: " + msg)); break;
            case "xpRequired":
                ConfigData.ReadInt(valueData, value => _xpRequired = value, msg => Debug.LogWarning(LOG_TAG + "Failed to read XP required: " + msg)); break;
            case "boostSlots":
                ConfigData.ReadInt(valueData, value => _baseBoostSlots = value, msg => Debug.LogWarning(LOG_TAG + "Failed to read base boost slot count: " + msg)); break;
            case "extraBoostSlot":
                ConfigData.ReadBool(valueData, value => _isExtraBoostSlotAllowed = value, msg => Debug.LogWarning(LOG_TAG + "Failed to read extra boost slot setting: " + msg)); break;
            case "vortexRadius":
                ConfigData.ReadFloat(valueData, value => _vortexRadius = value, msg => Debug.LogWarning(LOG_TAG + "Failed to read vortex radius: " + msg)); break;
            case "mowerAttributeScale":
                // The config holds a percentage: 150 is stored as 1.5.
                ConfigData.ReadFloat(valueData, value => _mowerAttributeScale = 0.01f * value, msg => Debug.LogWarning(LOG_TAG + "Failed to read mower attribute scale: " + msg)); break;

            default:
                Debug.LogWarning(LOG_TAG + "Unexpected data path: " + path._pFullPath);
                break;
        }
    }

    JsonData ConfigData.ITarget.GetValue(ConfigData.IPath path)
    {
        // Stays null for an unknown key.
        JsonData valueData = null;

        switch (path._pFullPath)
        {
            case "levelId": valueData = new JsonData(_levelId); break;
            case "xpRequired": valueData = new JsonData(_xpRequired); break;
            case "boostSlots": valueData = new JsonData(_baseBoostSlots); break;
            case "extraBoostSlot": valueData = new JsonData(_isExtraBoostSlotAllowed); break;
            case "vortexRadius": valueData = new JsonData(_vortexRadius); break;
            // Multiplied back to percent form. After ConvertMowerAttributeScale this returns the
            // relative value times 100, not the original config number.
            case "mowerAttributeScale": valueData = new JsonData(100.0f * _mowerAttributeScale); break;

            default:
                Debug.LogWarning(LOG_TAG + "Unexpected data path: " + path._pFullPath);
                break;
        }

        return valueData;
    }

    void ConfigData.ITarget.SetArrayLength(ConfigData.IPath path, int length)
    {

    }

    int ConfigData.ITarget.GetArrayLength(ConfigData.IPath path)
    {
        return 0;
    }

    void ConfigData.ITarget.BeginRead(ConfigData.IPath path)
    {

    }

    void ConfigData.ITarget.EndRead(ConfigData.IPath path)
    {

    }

    /// <summary>
    /// Levels have no nested targets, so every path resolves to this object.
    /// </summary>
    ConfigData.ITarget ConfigData.ITarget.GetTarget(ConfigData.IPath path)
    {
        return this;
    }

    public int _pLevelId { get { return _levelId; } }

    public int _pXpRequired { get { return _xpRequired; } }

    public int _pBaseBoostSlots { get { return _baseBoostSlots; } }

    public bool _pIsExtraBoostSlotAllowed { get { return _isExtraBoostSlotAllowed; } }

    public float _pVortexRadius { get { return _vortexRadius; } }

    public float _pMowerAttributeScale { get { return _mowerAttributeScale; } }

    /// <summary>
    /// Makes the scale relative to minValue: 1.2 over a base of 0.8 gives 1.5. Each call divides
    /// again, and a minValue of 0 yields infinity or NaN under float rules.
    /// </summary>
    public void ConvertMowerAttributeScale(float minValue)
    {
        _mowerAttributeScale /= minValue;
    }
}
