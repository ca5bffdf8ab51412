/*
 * Contract for handlers that react to a location change and may change the current location.
 */
using LitJson;

public interface ILocationHandler 
{
	/// <summary>
	/// current is passed by ref, so a handler can redirect where the change leads.
	/// </summary>
	void ChangeLocation (string previous, ref string current, string linkName, JsonData linkData, JsonData currentLocationData);

	int locationChangePriority
	{
		get;
	}
}
