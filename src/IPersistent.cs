/*
 * Contract for objects saved as strings and loaded back from JSON.
 */
using LitJson;

public interface IPersistent {
    void Load(JsonData data);
    string Save();
    MirevexEncryption encryption { get; }
    bool isGlobal { get; }
    string persistenceKey { get; }
    /// <summary>
    /// Flags that this object needs to be saved.
    /// </summary>
    bool markedForSave { get; set; }
}
