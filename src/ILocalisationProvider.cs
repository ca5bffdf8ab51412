/// <summary>
/// Contract that turns a string path into localised text.
/// </summary>
public interface ILocalisationProvider
{
	string GetString (string path);
}
