// Stand-in for the game-server client's reply field (FormDataEntry): one key and value of a reply row.
/// <summary>
/// One field of a server reply row.
/// </summary>
public class FormDataEntry
{
	public string key;
	public string value;

	public FormDataEntry(string key, string value)
	{
		this.key = key;
		this.value = value;
	}
}
