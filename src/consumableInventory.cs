/*
 * Keeps three consumable flags, one per Consumable value, and persists them as a JSON object in
 * player prefs under a key carrying the global prefix. setSlot and clearSlots save at once, and a
 * save also goes online when the progression facade exists. loadInventory reads the stored string
 * back and passes the three flags to GameChangers.
 */
using UnityEngine;
using System.Text;
using LitJson;


public class consumableInventory
{    
    public const int MAX_SLOTS = 3;
    public const string CONSUMABLE_KEY = "coninv";
    /// <summary>
    /// Prefix of each slot's JSON key, followed by the slot index.
    /// </summary>
    private const string CONSUMABLE_STATE = "cistate";
    public enum Consumable
    {
        GRASS,
        POINTS,
        TIME,
    }

    public bool[] _slots = new bool[MAX_SLOTS];

    /// <summary>
    /// Only ever sets a slot, never clears it; GRASS, POINTS and TIME use slots 0, 1 and 2.
    /// </summary>
    public void setSlot(Consumable consumable)
    {
        switch (consumable)
        {
            case Consumable.GRASS:
                _slots[0] = true;
                break;
            case Consumable.POINTS:
                _slots[1] = true;
                break;
            case Consumable.TIME:
                _slots[2] = true;
                break;
        }
        saveInventory();
    }

    public void clearSlots()
    {
        for (int i = 0; i < MAX_SLOTS; ++i)
        {
            _slots[i] = false;
        }
        saveInventory();
    }

    public void loadInventory()
    {        
        string data = PlayerPrefsFacade.GetString(GameDefines.GlobalDefines._prePend + CONSUMABLE_KEY);
        
        // An empty stored string leaves every slot false and saved, and the GameChangers call is
        // then skipped.
        if (data == string.Empty)
        {
            UnityEngine.Debug.LogWarning("consumable inventory NOT found");
            clearSlots();
            saveInventory();
            return;
        }

        parseSerialisedConsumableInventory(data);
        GameChangers.LoadGameChangerStates(_slots[0], _slots[1], _slots[2]);
    }

    public string serializeConsumableInventory()
    {
        StringBuilder sb = new StringBuilder();
        JsonWriter writer = new JsonWriter(sb);

        // For example, slots {true, false, true} are written as
        // {"cistate0":true,"cistate1":false,"cistate2":true}.
        writer.WriteObjectStart();

        // Loops to MAX_SLOTS, as do the loops in both parse methods.
        for (int i = 0; i < MAX_SLOTS; ++i)
        {
            writer.WritePropertyName(CONSUMABLE_STATE + i);
            writer.Write(_slots[i]);
        }        

        writer.WriteObjectEnd();

        return sb.ToString();
    }

    /// <summary>
    /// A key missing from the data leaves that slot's current value unchanged.
    /// </summary>
    public void parseSerialisedConsumableInventory(LitJson.JsonData jData)
    {        
        JsonData consumableData;

        for (int i = 0; i < MAX_SLOTS; ++i)
        {
            consumableData = jData.TryGet(CONSUMABLE_STATE + i);
            if (consumableData != null)
            {
                _slots[i] = (bool)consumableData;
            }
        }
    }

    /// <summary>
    /// Always writes locally; passing false for saveOnline skips only the online save.
    /// </summary>
    public void saveInventory(bool saveOnline = true)
    {
        PlayerPrefsFacade.SetString(GameDefines.GlobalDefines._prePend + CONSUMABLE_KEY, serializeConsumableInventory());
        if (playerProgressionFacade.Instance != null && saveOnline)
        {
            playerProgressionFacade.Instance.SavePlayerDataOnline();
        }
    }

    private void parseSerialisedConsumableInventory(string consumableData)
    {
        JsonReader reader = new JsonReader(consumableData);
        JsonData jsonConsumable = JsonMapper.ToObject(reader);        
        JsonData data;

        for (int i = 0; i < MAX_SLOTS; ++i)
        {
            data = jsonConsumable.TryGet(CONSUMABLE_STATE + i);
            if (data != null)
            {
                _slots[i] = (bool)data;
            }
        }        
    }
}
