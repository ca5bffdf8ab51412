using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// Keeps the screens: registers each once, shows and exits the screens of each flow location (and the
/// ones shown by hand, such as pop-ups), and gives a screen the flow arguments it was shown with.
/// </summary>
public class ScreenFacade : MonoBehaviour
{
	private const string LOG_TAG = "[ScreenFacade] ";

	private readonly Dictionary<string, ScreenBase> _screens = new Dictionary<string, ScreenBase>();
	private readonly List<ScreenBase> _flowScreens = new List<ScreenBase>();
	private readonly Dictionary<ScreenBase, float> _exitTimes = new Dictionary<ScreenBase, float>();
	private JsonData _showArgs;

	public bool _pIsAnyScreenTweening
	{
		get
		{
			foreach (ScreenBase screen in _screens.Values)
				if (screen != null && screen._pIsTweening)
					return true;
			return false;
		}
	}

	public bool _pIsAnyManualScreenShowing
	{
		get
		{
			foreach (ScreenBase screen in _screens.Values)
				if (screen != null && screen._pIsShowing && screen._pIsManualShow)
					return true;
			return false;
		}
	}

	/// <summary>
	/// The screens now showing, in the order they were registered.
	/// </summary>
	public IEnumerable<ScreenBase> _pShowingScreens
	{
		get
		{
			foreach (ScreenBase screen in _screens.Values)
				if (screen != null && screen._pIsShowing)
					yield return screen;
		}
	}

	/// <summary>
	/// The screens that the flow's location shows.
	/// </summary>
	public ScreenBase[] _pFlowScreens
	{
		get { return _flowScreens.ToArray(); }
	}

	void Awake()
	{
		Facades<ScreenFacade>.Register(this);
	}

	void OnDestroy()
	{
		if (Facades<ScreenFacade>.Instance == this)
			Facades<ScreenFacade>.Register(null);
	}

	void Start()
	{
		RegisterNewScreens();
	}

	void Update()
	{
		foreach (KeyValuePair<ScreenBase, float> pair in new List<KeyValuePair<ScreenBase, float>>(_exitTimes))
		{
			if (RealTime.time < pair.Value)
				continue;
			_exitTimes.Remove(pair.Key);
			if (pair.Key != null)
				pair.Key.ExitScreen();
		}
	}

	/// <summary>
	/// Registers the screens not yet known (OnRegisterScreen for each, then OnInitialise for each) and
	/// hides them.
	/// </summary>
	private void RegisterNewScreens()
	{
		List<ScreenBase> added = new List<ScreenBase>();
		foreach (ScreenBase screen in FindObjectsOfType<ScreenBase>())
		{
			ScreenBase known;
			if (_screens.TryGetValue(screen.name, out known) && known == screen)
				continue;
			_screens[screen.name] = screen;
			added.Add(screen);
		}
		foreach (ScreenBase screen in added)
			screen.RegisterScreen();
		foreach (ScreenBase screen in added)
			screen.InitialiseScreen();
		foreach (ScreenBase screen in added)
			if (!screen._pIsShowing)
				screen.gameObject.SetActive(false);
	}

	private ScreenBase FindScreen(string screenName)
	{
		ScreenBase screen;
		if (!_screens.TryGetValue(screenName, out screen) || screen == null)
		{
			RegisterNewScreens();
			_screens.TryGetValue(screenName, out screen);
		}
		return screen;
	}

	public void ManualShowScreen(ScreenBase screen)
	{
		if (screen == null)
			return;
		if (!_screens.ContainsValue(screen))
			RegisterNewScreens();
		_showArgs = null;
		screen.ShowScreen(true);
	}

	public void ManualExitScreen(ScreenBase screen)
	{
		if (screen != null)
			screen.ExitScreen();
	}

	/// <summary>
	/// The argument of that name given to the screen being shown by the flow, or null.
	/// </summary>
	public string GetShowScreenFlowArg(string argName)
	{
		JsonData arg = _showArgs.TryGet(argName);
		return arg != null && arg.IsString ? (string)arg : null;
	}

	/// <summary>
	/// Shows a location's screens: each entry is a screen name, or an object with its "name", its
	/// "args" and "exitAfter" (seconds after which it exits by itself). Screens of the previous location
	/// that the new one does not list are exited; the ones it lists again stay.
	/// </summary>
	public void ShowFlowScreens(JsonData screenList)
	{
		List<ScreenBase> wanted = new List<ScreenBase>();
		List<JsonData> entries = new List<JsonData>();
		if (screenList != null && screenList.IsArray)
		{
			for (int i = 0; i < screenList.Count; i++)
			{
				JsonData entry = screenList[i];
				string screenName = entry.IsString ? (string)entry : entry.TryGetString("name", "");
				ScreenBase screen = FindScreen(screenName);
				if (screen == null)
				{
					Debug.LogWarning(LOG_TAG + "No screen named " + screenName);
					continue;
				}
				wanted.Add(screen);
				entries.Add(entry);
			}
		}

		foreach (ScreenBase screen in _flowScreens)
			if (screen != null && !wanted.Contains(screen))
				screen.ExitScreen();
		_flowScreens.Clear();

		for (int i = 0; i < wanted.Count; i++)
		{
			ScreenBase screen = wanted[i];
			_flowScreens.Add(screen);
			_showArgs = entries[i].IsObject ? entries[i].TryGet("args") : null;
			screen.ShowScreen(false);
			_showArgs = null;

			JsonData exitAfter = entries[i].IsObject ? entries[i].TryGet("exitAfter") : null;
			if (exitAfter != null)
				_exitTimes[screen] = RealTime.time + (exitAfter.IsInt ? (int)exitAfter : (float)(double)exitAfter);
		}
	}
}
