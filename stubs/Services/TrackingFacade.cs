// Stand-in for the analytics service behind TrackingFacade: each metric is written to the log
// (Debug.Log); a timed metric, keyed category + ": " + name, logs its duration on the stand-in's clock
// when stopped. As a flow location handler it keeps the current and previous flow location.
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// Metrics, timed metrics and the flow location they are reported from.
/// </summary>
public class TrackingFacade : MonoBehaviour, ILocationHandler
{
	const string LOG_TAG = "[TrackingFacade] ";

	/// <summary>
	/// After the game's own handlers, so the location is the one the change ends at.
	/// </summary>
	const int LOCATION_CHANGE_PRIORITY = 1000;

	readonly Dictionary<string, float> _timerStarts = new Dictionary<string, float>();

	public string _pCurrentLocation { get; private set; }
	public string _pPreviousLocation { get; private set; }

	void Awake()
	{
		Facades<TrackingFacade>.Register(this);
		FlowFacade.AddLocationHandler(this);
	}

	public void LogMetric(string name, string category, bool timed = false)
	{
		string key = category + ": " + name;
		if (timed)
		{
			_timerStarts[key] = Time.realtimeSinceStartup;
		}
		Debug.Log(LOG_TAG + key + (timed ? " (timed)" : string.Empty));
	}

	public void LogParameterMetric(string name, Dictionary<string, string> parameters)
	{
		List<string> pairs = new List<string>();
		foreach (KeyValuePair<string, string> p in parameters)
		{
			pairs.Add(p.Key + "=" + p.Value);
		}
		Debug.Log(LOG_TAG + name + " {" + string.Join(", ", pairs.ToArray()) + "}");
	}

	public void StopTimerMetric(string key)
	{
		float start;
		if (!_timerStarts.TryGetValue(key, out start))
		{
			Debug.LogWarning(LOG_TAG + "No timed metric " + key);
			return;
		}
		_timerStarts.Remove(key);
		Debug.Log(LOG_TAG + key + " took " + (Time.realtimeSinceStartup - start).ToString("0.00") + " s");
	}

	void ILocationHandler.ChangeLocation(string previous, ref string current, string linkName, JsonData linkData, JsonData currentLocationData)
	{
		_pPreviousLocation = previous;
		_pCurrentLocation = current;
	}

	int ILocationHandler.locationChangePriority { get { return LOCATION_CHANGE_PRIORITY; } }
}
