using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// The flow of the game: named locations read from the flow data (src/Resources), each with the screens
/// it shows, its data for the location handlers and its named links. Following a link calls every
/// location handler in order of priority, then shows the new location's screens; "<<" goes back.
/// A link can have several targets, each with "when" conditions on the flow variables; the first that
/// holds is taken. A location marked "transient" (a purchase under way) is not gone back to.
/// </summary>
public class FlowFacade : MonoBehaviour, IFlowManager
{
	private const string LOG_TAG = "[FlowFacade] ";
	public const string BACK_LINK = "<<";

	private static readonly List<ILocationHandler> _handlers = new List<ILocationHandler>();
	private static readonly Dictionary<string, JsonData> _variables = new Dictionary<string, JsonData>();

	public string _flowDataName = "Flow";

	private JsonData _locations;
	private string _startLocation;
	private string _currentLocation;
	private readonly List<string> _history = new List<string>();
	private readonly Queue<string> _queuedLinks = new Queue<string>();
	private bool _isChanging;

	public string _pCurrentLocation { get { return _currentLocation; } }

	void Awake()
	{
		Facades<FlowFacade>.Register(this);
		JsonData flow = JsonMapper.ToObject(Resources.Load<TextAsset>(_flowDataName).text);
		_locations = flow["locations"];
		_startLocation = (string)flow["start"];
	}

	void OnDestroy()
	{
		if (Facades<FlowFacade>.Instance == this)
			Facades<FlowFacade>.Register(null);
	}

	void Start()
	{
		if (_currentLocation == null)
			ChangeLocation(null, _startLocation, null, false);
	}

	#region Handlers, conditions and variables

	public static void AddLocationHandler(ILocationHandler handler)
	{
		if (!_handlers.Contains(handler))
			_handlers.Add(handler);
	}

	public void RemoveLocationChangeTarget(ILocationHandler handler)
	{
		_handlers.Remove(handler);
	}

	public static void SetFlowCondition(string conditionName, bool value)
	{
		_variables[conditionName] = new JsonData(value);
	}

	public static void SetFlowVariable(string variableName, JsonData value)
	{
		_variables[variableName] = value;
	}

	/// <summary>
	/// A flow variable's value, or null when it was never set.
	/// </summary>
	public static JsonData GetFlowVariable(string variableName)
	{
		JsonData value;
		return _variables.TryGetValue(variableName, out value) ? value : null;
	}

	#endregion

	#region Links

	public JsonData FindFlowData(string flowId)
	{
		return flowId != null ? _locations.TryGet(flowId) : null;
	}

	public void GoBack()
	{
		FollowLink(BACK_LINK);
	}

	/// <summary>
	/// Follows a link of the current location; a link asked for while a change is under way is
	/// followed once it is done.
	/// </summary>
	public void FollowLink(string linkName)
	{
		if (_isChanging)
		{
			_queuedLinks.Enqueue(linkName);
			return;
		}

		if (linkName == BACK_LINK)
		{
			if (_history.Count == 0)
			{
				Debug.LogWarning(LOG_TAG + "Nowhere to go back to from " + _currentLocation);
				return;
			}
			string previous = _history[_history.Count - 1];
			_history.RemoveAt(_history.Count - 1);
			ChangeLocation(linkName, previous, null, true);
			return;
		}

		JsonData linkData = ResolveLink(_currentLocation, linkName);
		if (linkData == null)
		{
			Debug.LogWarning(LOG_TAG + "Location " + _currentLocation + " has no link " + linkName);
			return;
		}

		string target = linkData.TryGetString("to", null);
		if (target == BACK_LINK)
		{
			FollowLink(BACK_LINK);
			return;
		}
		ChangeLocation(linkName, target, linkData, false);
	}

	/// <summary>
	/// A screen follows the links of the location that shows it (or of any location when shown by hand),
	/// so a screen on its way out cannot move the flow on twice.
	/// </summary>
	public void NavigateFromScreen(ScreenBase screen, string linkName)
	{
		if (screen._pIsManualShow || IsScreenOfLocation(screen.name, _currentLocation))
			FollowLink(linkName);
	}

	private bool IsScreenOfLocation(string screenName, string location)
	{
		JsonData screens = FindFlowData(location).TryGet("screens");
		for (int i = 0; screens != null && i < screens.Count; i++)
		{
			JsonData entry = screens[i];
			if ((entry.IsString ? (string)entry : entry.TryGetString("name", "")) == screenName)
				return true;
		}
		return false;
	}

	/// <summary>
	/// The link's chosen target as an object with "to" and the link's data, or null if the location has
	/// no such link or none of its targets' conditions hold.
	/// </summary>
	private JsonData ResolveLink(string location, string linkName)
	{
		JsonData link = FindFlowData(location).TryGet("links").TryGet(linkName);
		if (link == null)
			return null;
		if (link.IsString)
		{
			JsonData data = new JsonData();
			data["to"] = (string)link;
			return data;
		}
		if (link.IsObject)
			return AreConditionsMet(link.TryGet("when")) ? link : null;
		for (int i = 0; i < link.Count; i++)
			if (AreConditionsMet(link[i].TryGet("when")))
				return link[i];
		return null;
	}

	private static bool AreConditionsMet(JsonData conditions)
	{
		if (conditions == null)
			return true;
		foreach (string key in conditions.Keys)
		{
			JsonData value = GetFlowVariable(key);
			if (value == null || value.ToJson() != conditions[key].ToJson())
				return false;
		}
		return true;
	}

	#endregion

	private void ChangeLocation(string linkName, string target, JsonData linkData, bool isBack)
	{
		if (FindFlowData(target) == null)
		{
			Debug.LogError(LOG_TAG + "No location named " + target);
			return;
		}

		_isChanging = true;
		string previous = _currentLocation;
		string current = target;
		JsonData link = linkData ?? EmptyObject();

		List<ILocationHandler> handlers = new List<ILocationHandler>(_handlers);
		handlers.RemoveAll(h => h is Object && (Object)h == null);
		handlers.Sort((a, b) => a.locationChangePriority.CompareTo(b.locationChangePriority));
		foreach (ILocationHandler handler in handlers)
			handler.ChangeLocation(previous, ref current, linkName, link, FindFlowData(current) ?? EmptyObject());

		if (!isBack && previous != null && !FindFlowData(previous).TryGetBool("transient", false))
			_history.Add(previous);
		_currentLocation = current;
		Debug.Log(LOG_TAG + (previous ?? "(start)") + " -" + (linkName ?? "") + "-> " + current);

		if (Facades<ScreenFacade>.Instance != null)
			Facades<ScreenFacade>.Instance.ShowFlowScreens(FindFlowData(current).TryGet("screens"));

		_isChanging = false;
		while (_queuedLinks.Count > 0 && !_isChanging)
			FollowLink(_queuedLinks.Dequeue());
	}

	private static JsonData EmptyObject()
	{
		JsonData data = new JsonData();
		data.SetJsonType(JsonType.Object);
		return data;
	}
}
