/*
 * Holds one mission's settings and goals, filled from JSON through the ConfigData.ITarget
 * callbacks and then used at runtime to set up and tear down the mission. A config read starts
 * with BeginRead on the root path, which calls OnPreConfig to allocate fresh goal and boost lists.
 * SetArrayLength and BeginRead then create goal instances, GetTarget routes nested paths to those
 * goals, and SetValue stores the scalar fields. EndRead on the root runs OnPostConfig, which
 * resolves scene objects, sorts goals by uid, parses boost names and may generate a brief. At play
 * time OnPrepareMission and OnCleanUpMission bracket a mission, entering the game area, toggling
 * objects and driving every goal's lifecycle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class MissionDefinition : ScriptableObject, ConfigData.ITarget
{
	private const string LOG_TAG = "[MissionDefinition] ";
	private const int DEFAULT_TROPHY_POINTS_WORTH = 1000;    // default value: if the json has no value for this field, the mission will give this amount of points.
	/// <summary>
	/// Filled with the mission id by FindAutoActivateObjects, so mission 7 looks up the group
	/// "Mission7BoostPickups".
	/// </summary>
	private const string BOOST_PICKUP_OBJECT_GROUP_ID_FORMAT = "Mission{0}BoostPickups";

	/// <summary>
	/// Stays -1 until config supplies missionId, and that value also feeds the boost pickup group
	/// id.
	/// </summary>
	[SerializeField] private int _missionId = -1;
	/// <summary>
	/// Used as a localisation key by _pMissionName and as the mission label in the log tag.
	/// </summary>
	[SerializeField] private string _missionName = "<uninitialized>";
	[SerializeField] private string _missionBrief = string.Empty;
	[SerializeField] private float _timeLimit = 0f;
	[SerializeField] private float _startHealth = 0f;
	/// <summary>
	/// These id strings come from config; the object fields below are resolved from them in
	/// OnPostConfig through FindObjects.
	/// </summary>
	[SerializeField] private string _gameAreaId = null;
	[SerializeField] private string _startMarkerId = null;
	[SerializeField] private string _introCameraId = null;
	[SerializeField] private string _introStoryId = null;
	[SerializeField] private string _outroStoryId = null;
	[SerializeField] private string _autoActivateObjectsGroupId = null;
	/// <summary>
	/// Resolved references; each one is left null when its id is empty or the lookup fails.
	/// </summary>
	[SerializeField] private GameArea _gameArea = null;
	[SerializeField] private Transform _startMarker = null;
	[SerializeField] private List<GameObject> _autoActivateObjects = null;
	[SerializeField] private bool _isAutoDrive = false;
	[SerializeField] private bool _isEndAsap = false;
	[SerializeField] private List<MissionGoal> _goals = null;
	[SerializeField] private List<string> _recommendedBoostStrs = null;
	[SerializeField] private int _trophyPointsWorth = -1; // -1 = not specified, use default

	/// <summary>
	/// Built in OnPostConfig from _recommendedBoostStrs, one entry per string at the same index.
	/// </summary>
	private GameDefines.EBoostType[] _recommendedBoosts;
	/// <summary>
	/// Holder for the goal passed by ref to Screen_GameOver.AddGoalReport in
	/// ReportGoalsOnMissionEnd.
	/// </summary>
	private MissionGoal _dummyGoal;
	private MissionGoal_Mow _mowGoal;
	/// <summary>
	/// Set when the instance is made without a MissionManager; OnPostConfig then skips all scene
	/// object lookups.
	/// </summary>
	private bool _isOutOfContext;

	// Fields read in from config data:
	//	missionId					missionId
	//	name						missionName
	//	startMarker					startMarker
	//	timeLimit					timeLimit
	//	startHealth					startHealth
	//	gameArea					gameArea
	//	brief						missionBrief (not required; will be generated if has zero-length brief)
	//	introCamera					introCamera
	//	introStory					introStory
	//	outroStory					outroStory
	//	autoActivateObjects			autoActivateObjectsGroupId
	//	autoDrive					isAutoDrive
	//	endAsap						isEndAsap
	//	trophyPointsWorth			trophyPointsWorth
	//	recommendedBoosts			_recommendedBoostStrs[]
	void ConfigData.ITarget.SetValue(ConfigData.IPath path, LitJson.JsonData valueData)
	{
		// Plain fields match on the whole path; indexed array entries fall through to the default
		// branch, which looks at the split path elements instead.
		switch (path._pFullPath)
		{
			case	"missionId":
				// On a failed read only a warning is logged and the field keeps its previous
				// value.
				ConfigData.ReadInt(valueData, (value) =>
				{
					_missionId = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read mission id: " + msg);
				});
				break;

			case	"name":
				ConfigData.ReadString(valueData, (value) =>
				{
					_missionName = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read mission name: " + msg);
				});
				break;

			case	"brief":
				ConfigData.ReadString(valueData, (value) =>
				{
					_missionBrief = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read mission brief: " + msg);
				});
				break;

			case	"timeLimit":
				ConfigData.ReadFloat(valueData, (value) =>
				{
					_timeLimit = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read mission time limit: " + msg);
				});
				break;

			case	"startHealth":
				ConfigData.ReadFloat(valueData, (value) =>
				{
					_startHealth = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read mission start health: " + msg);
				});
				break;

			case	"gameArea":
				ConfigData.ReadString(valueData, (value) =>
				{
					_gameAreaId = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read game area id: " + msg);
				});
				break;

			case	"startMarker":
				ConfigData.ReadString(valueData, (value) =>
				{
					_startMarkerId = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read mission start marker id: " + msg);
				});
				break;

			case	"introCamera":
				ConfigData.ReadString(valueData, (value) =>
				{
					_introCameraId = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read mission intro camera id: " + msg);
				});
				break;

			case	"introStory":
				ConfigData.ReadString(valueData, (value) =>
				{
					_introStoryId = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read mission intro story id: " + msg);
				});
				break;

			case	"outroStory":
				ConfigData.ReadString(valueData, (value) =>
				{
					_outroStoryId = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read mission outro story id: " + msg);
				});
				break;

			case	"autoActivateObjects":
				ConfigData.ReadString(valueData, (value) =>
				{
					_autoActivateObjectsGroupId = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read mission owned items list id: " + msg);
				});
				break;

			case	"autoDrive":
				ConfigData.ReadBool(valueData, (value) =>
				{
					_isAutoDrive = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read mission auto-drive setting: " + msg);
				});
				break;

			case	"endAsap":
				ConfigData.ReadBool(valueData, (value) =>
				{
					_isEndAsap = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read mission end-asap setting: " + msg);
				});
				break;

			case	"trophyPointsWorth":
				ConfigData.ReadInt(valueData, (value) =>
				{
					_trophyPointsWorth = value;
				}, (msg) =>
				{
					Debug.LogWarning("Failed to read mission trophy points worth: " + msg);
				});
				break;

			default:
				// Only a two-element path whose second element carries an index, such as an entry
				// of recommendedBoosts, is accepted here.
				if (path._pElements.Count > 0)
				{
					switch (path._pElements[0])
					{
						case	"recommendedBoosts":
							if (path._pElements.Count == 2 &&
								path._pIndices[1].HasValue)		// [INDEX] of recommendedBoosts
							{
								int boostIndex = path._pIndices[1].Value;
								// The slot must already exist from SetArrayLength, because nothing
								// grows the list here. After a length of 3, indices 0 to 2 are
								// stored and index 3 logs an error.
								if (0 <= boostIndex && boostIndex < _pRecommendedBoostStrCount)
								{
									ConfigData.ReadString(valueData, (value) =>
									{
										_recommendedBoostStrs[boostIndex] = value;
									}, (msg) =>
									{
										Debug.LogWarning("Failed to read game owned items list id: " + msg);
									});
								}
								else
								{
									Debug.LogError("[MissionDefinition] Recommended boost index out of range: " + boostIndex);
								}
							}
							else
							{
								Debug.LogError("[MissionDefinition] Unexpected game config data: " + path._pFullPath);
							}
							break;

						default:
							Debug.LogError("[MissionDefinition] Unexpected game config data: " + path._pFullPath);
							break;
					}
				}
				else
				{
					Debug.LogError("[MissionDefinition] Unexpected game config data: " + path._pFullPath);
				}
				break;
		}
	}

	LitJson.JsonData ConfigData.ITarget.GetValue(ConfigData.IPath path)
	{
		// Stays null for unknown paths and out-of-range indices, after the error has been logged.
		LitJson.JsonData value = null;

		switch (path._pFullPath)
		{
			case	"missionId":
				value = new LitJson.JsonData(_missionId);
				break;

			case	"name":
				value = new LitJson.JsonData(_missionName);
				break;

			case	"brief":
				value = new LitJson.JsonData(_missionBrief);
				break;

			case	"timeLimit":
				value = new LitJson.JsonData(_timeLimit);
				break;

			case	"startHealth":
				value = new LitJson.JsonData(_startHealth);
				break;

			case	"gameArea":
				// Writes back the id strings, not the scene objects resolved from them.
				value = new LitJson.JsonData(_gameAreaId);
				break;

			case	"startMarker":
				value = new LitJson.JsonData(_startMarkerId);
				break;

			case	"introCamera":
				value = new LitJson.JsonData(_introCameraId);
				break;

			case	"introStory":
				value = new LitJson.JsonData(_introStoryId);
				break;

			case	"outroStory":
				value = new LitJson.JsonData(_outroStoryId);
				break;

			case	"autoActivateObjects":
				value = new LitJson.JsonData(_autoActivateObjectsGroupId);
				break;

			case	"autoDrive":
				value = new LitJson.JsonData(_isAutoDrive);
				break;

			case	"endAsap":
				value = new LitJson.JsonData(_isEndAsap);
				break;

			case	"trophyPointsWorth":
				// Writes the raw field, so an unspecified value comes out as -1 rather than the
				// default from _pTrophyPointsWorth.
				value = new LitJson.JsonData(_trophyPointsWorth);
				break;

			default:
				if (path._pElements.Count > 0)
				{
					switch (path._pElements[0])
					{
						case	"recommendedBoosts":
							if (path._pElements.Count == 2 &&
								path._pIndices[1].HasValue)		// [INDEX] of recommendedBoosts
							{
								int boostIndex = path._pIndices[1].Value;
								if (0 <= boostIndex && boostIndex < _pRecommendedBoostStrCount)
								{
									value = new LitJson.JsonData(_recommendedBoostStrs[boostIndex]);
								}
								else
								{
									Debug.LogError("[MissionDefinition] Recommended boost index out of range: " + boostIndex);
								}
							}
							else
							{
								Debug.LogError("[MissionDefinition] Unexpected game config data: " + path._pFullPath);
							}
							break;

						default:
							Debug.LogError("[MissionDefinition] Unexpected game config data: " + path._pFullPath);
							break;
					}
				}
				else
				{
					Debug.LogError("[MissionDefinition] Unexpected game config data: " + path._pFullPath);
				}
				break;
		}

		return value;
	}

	/// <summary>
	/// Appends length new entries instead of resizing, so it relies on the lists being fresh from
	/// OnPreConfig. For example, destroyGoals with length 2 adds two MissionGoal_Destroy instances.
	/// While the lists are null, nothing is added and nothing is logged.
	/// </summary>
	void ConfigData.ITarget.SetArrayLength(ConfigData.IPath path, int length)
	{
		switch (path._pFullPath)
		{
			case	"destroyGoals":
				if (_goals != null)
				{
					for (int i = 0; i < length; ++i)
					{
						_goals.Add(MissionGoal.CreateInstance<MissionGoal_Destroy>(this));
					}
				}
				break;

			case	"collectGoals":
				if (_goals != null)
				{
					for (int i = 0; i < length; ++i)
					{
						_goals.Add(MissionGoal.CreateInstance<MissionGoal_Collect>(this));
					}
				}
				break;

			case	"recommendedBoosts":
				if (_recommendedBoostStrs != null)
				{
					for (int i = 0; i < length; ++i)
					{
						_recommendedBoostStrs.Add(string.Empty);
					}
				}
				break;

			default:
				Debug.LogError("[MissionDefinition] Unexpected game config data: " + path._pFullPath);
				break;
		}
	}

	/// <summary>
	/// Mirrors SetArrayLength for writing out: goal arrays report how many goals of their type
	/// exist, and boosts report the string count.
	/// </summary>
	int ConfigData.ITarget.GetArrayLength(ConfigData.IPath path)
	{
		int length = 0;

		switch (path._pFullPath)
		{
			case	"destroyGoals":
				length = GetGoalCount(EMissionGoal.Destroy);
				break;

			case	"collectGoals":
				length = GetGoalCount(EMissionGoal.Collect);
				break;

			case	"recommendedBoosts":
				length = _pRecommendedBoostStrCount;
				break;

			default:
				Debug.LogError("[MissionDefinition] Unexpected game config data: " + path._pFullPath);
				break;
		}

		return length;
	}

	/// <summary>
	/// The empty path is the root of the mission object. Each single-goal section creates its one
	/// goal as reading begins, so GetTarget can find it as the first goal of that type.
	/// </summary>
	void ConfigData.ITarget.BeginRead(ConfigData.IPath path)
	{
		switch (path._pFullPath)
		{
			case	"":
				OnPreConfig();
				break;

			case	"mowGoal":
				if (_goals != null)
				{
					_goals.Add(MissionGoal.CreateInstance<MissionGoal_Mow>(this));
				}
				break;

			case	"pointsGoal":
				if (_goals != null)
				{
					_goals.Add(MissionGoal.CreateInstance<MissionGoal_Points>(this));
				}
				break;

			case	"comboGoal":
				if (_goals != null)
				{
					_goals.Add(MissionGoal.CreateInstance<MissionGoal_Combo>(this));
				}
				break;

			case	"boostGoal":
				if (_goals != null)
				{
					_goals.Add(MissionGoal.CreateInstance<MissionGoal_Boost>(this));
				}
				break;

			case	"healthGoal":
				if (_goals != null)
				{
					_goals.Add(MissionGoal.CreateInstance<MissionGoal_Health>(this));
				}
				break;

			case	"timeGoal":
				if (_goals != null)
				{
					_goals.Add(MissionGoal.CreateInstance<MissionGoal_Time>(this));
				}
				break;

			case	"exitGoal":
				if (_goals != null)
				{
					_goals.Add(MissionGoal.CreateInstance<MissionGoal_Exit>(this));
				}
				break;
		}
	}

	/// <summary>
	/// Only the end of the root object triggers post-configuration; the end of any other section is
	/// ignored.
	/// </summary>
	void ConfigData.ITarget.EndRead(ConfigData.IPath path)
	{
		switch (path._pFullPath)
		{
			case	"":
				OnPostConfig();
				break;
		}
	}

	/// <summary>
	/// Returns this for the mission's own fields and the matching goal for goal sections, so the
	/// reader sends those fields to the goal. Single-goal sections always take the first goal of
	/// their type. Indexed goal paths pick by index and return null when out of range.
	/// </summary>
	ConfigData.ITarget ConfigData.ITarget.GetTarget(ConfigData.IPath path)
	{
		ConfigData.ITarget target = this;

		switch (path._pFullPath)
		{
			case	"mowGoal":
				target = GetGoal(EMissionGoal.Mow, 0);
				break;

			case	"pointsGoal":
				target = GetGoal(EMissionGoal.Points, 0);
				break;

			case	"comboGoal":
				target = GetGoal(EMissionGoal.Combo, 0);
				break;

			case	"boostGoal":
				target = GetGoal(EMissionGoal.Boost, 0);
				break;

			case	"healthGoal":
				target = GetGoal(EMissionGoal.Health, 0);
				break;

			case	"timeGoal":
				target = GetGoal(EMissionGoal.Time, 0);
				break;

			case	"exitGoal":
				target = GetGoal(EMissionGoal.Exit, 0);
				break;

			default:
				if (path._pElements.Count > 0)
				{
					switch (path._pElements[0])
					{
						case	"destroyGoals":
							if (path._pElements.Count == 2 &&
								path._pIndices[1].HasValue)		// [INDEX] of destroyGoals
							{
								int goalIndex = path._pIndices[1].Value;
								int goalCount = GetGoalCount(EMissionGoal.Destroy);
								// With two destroy goals, index 1 selects the second one in list
								// order and index 2 gives a null target.
								if (0 <= goalIndex && goalIndex < goalCount)
								{
									target = GetGoal(EMissionGoal.Destroy, goalIndex);
								}
								else
								{
									target = null;
								}
							}
							break;

						case	"collectGoals":
							if (path._pElements.Count == 2 &&
								path._pIndices[1].HasValue)		// [INDEX] of collectGoals
							{
								int goalIndex = path._pIndices[1].Value;
								int goalCount = GetGoalCount(EMissionGoal.Collect);
								if (0 <= goalIndex && goalIndex < goalCount)
								{
									target = GetGoal(EMissionGoal.Collect, goalIndex);
								}
								else
								{
									target = null;
								}
							}
							break;
					}
				}
				break;
		}

		return target;
	}

	/// <summary>
	/// Prefix for warnings from object lookups, built from the raw name field rather than the
	/// localised one.
	/// </summary>
	private string _pLogTag
	{
		get
		{
			return "[GameDefinition:" + _missionName + "] ";
		}
	}

	public int _pMissionId
	{
		get
		{
			return _missionId;
		}
	}

	public string _pMissionName
	{
		get
		{
			// The stored name serves as the localisation key, and the raw key is returned when the
			// lookup gives null.
			string name = LocalisationFacade.Instance.GetString(_missionName);
			return (name != null) ? name : _missionName;
		}
	}

	public string _pMissionBrief
	{
		get
		{
			// Same fallback as the name, so a brief with no localisation entry is shown exactly as
			// stored or generated.
			string brief = LocalisationFacade.Instance.GetString(_missionBrief);
			return (brief != null) ? brief : _missionBrief;
		}
	}

	public GameArea _pGameArea
	{
		get
		{
			return _gameArea;
		}
	}

	public float _pTimeLimit
	{
		get
		{
			return _timeLimit;
		}
	}

	/// <summary>
	/// The timer is on only when the time limit is strictly positive, so a config that omits it is
	/// untimed.
	/// </summary>
	public bool _pIsTimerEnabled
	{
		get
		{
			return (_timeLimit > 0);
		}
	}

	public float _pStartHealth
	{
		get
		{
			return _startHealth;
		}
	}

	public bool _pIsHealthEnabled
	{
		get
		{
			// As with the timer, health is active only for a start health above zero, so the
			// default of 0 turns it off.
			return (_startHealth > 0);
		}
	}

	public Transform _pStartMarker
	{
		get
		{
			return _startMarker;
		}
	}

	public bool _pHasIntroCamera
	{
		get
		{
			// Both null and an empty string count as having no intro camera; the story checks
			// below follow the same rule.
			return _introCameraId != null && _introCameraId.Length > 0;
		}
	}

	public string _pIntroCameraId
	{
		get
		{
			return _introCameraId;
		}
	}

	public bool _pHasIntroStory
	{
		get
		{
			return _introStoryId != null && _introStoryId.Length > 0;
		}
	}

	public string _pIntroStoryId
	{
		get
		{
			return _introStoryId;
		}
	}

	public bool _pHasOutroStory
	{
		get
		{
			return _outroStoryId != null && _outroStoryId.Length > 0;
		}
	}

	public string _pOutroStoryId
	{
		get
		{
			return _outroStoryId;
		}
	}

	public bool _pIsAutoDrive
	{
		get
		{
			return _isAutoDrive;
		}
	}

	public bool _pIsEndAsap
	{
		get
		{
			return _isEndAsap;
		}
	}

	/// <summary>
	/// Same list instance as _pGoalList, and null until OnPreConfig has run.
	/// </summary>
	public IEnumerable<MissionGoal> _pGoals
	{
		get
		{
			return _goals;
		}
	}

	public List<MissionGoal> _pGoalList
	{
		get
		{
			return _goals;
		}
	}

	private int _pRecommendedBoostStrCount
	{
		get
		{
			// Null-safe count used for the bounds checks in SetValue and GetValue and for
			// GetArrayLength.
			return (_recommendedBoostStrs != null) ? _recommendedBoostStrs.Count : 0;
		}
	}

	public int _pTrophyPointsWorth
	{
		get
		{
			// Any negative value falls back to the default, not only -1: -5 gives 1000, while 0
			// gives 0.
			return (_trophyPointsWorth < 0) ? DEFAULT_TROPHY_POINTS_WORTH : _trophyPointsWorth;
		}
	}

	public bool _pIsOutOfContext
	{
		get
		{
			return _isOutOfContext;
		}
	}

	// Convenient property for fast mowgoal access
	public MissionGoal_Mow _pMowGoal
	{
		get
		{
			// Filled on first access. If the mission has no mow goal, the cache stays null and the
			// search repeats on each call.
			if (_mowGoal == null)
			{
				_mowGoal = GetGoal(EMissionGoal.Mow, 0) as MissionGoal_Mow;
			}
			return _mowGoal;
		}
	}

	/// <summary>
	/// ScriptableObjects must be created through ScriptableObject.CreateInstance. Omitting the
	/// manager marks the instance out of context, so configuring it later does not touch the scene.
	/// </summary>
	public static MissionDefinition CreateInstance(MissionManager missionManager = null)
	{
		var missionDefinition = ScriptableObject.CreateInstance<MissionDefinition>();
		missionDefinition._isOutOfContext = missionManager == null;
		return missionDefinition;
	}
		
	/// <summary>
	/// Enters the game area and activates objects before the goals start. Every non-null goal runs
	/// InitializeGoal before any goal runs CheckActivateGoal, because the two steps are separate
	/// loops.
	/// </summary>
	public void OnPrepareMission()
	{
		if (_gameArea != null && GardenInfo.Exists)
		{
			GardenInfo.Instance.SetGameArea(_gameArea);
		}

		AutoActivateObjects();

		if (_goals != null)
		{
			for (int i = 0; i < _goals.Count; ++i)
			{
				if (_goals[i] == null)
				{
					continue;
				}

				_goals[i].InitializeGoal();
			}

			for (int i = 0; i < _goals.Count; ++i)
			{
				if (_goals[i] == null)
				{
					continue;
				}

				_goals[i].CheckActivateGoal(false);
			}
		}
	}

	/// <summary>
	/// Undoes OnPrepareMission in reverse order: goals first, then objects, then the game area.
	/// </summary>
	public void OnCleanUpMission()
	{
		if (_goals != null)
		{
			for (int i = 0; i < _goals.Count; ++i)
			{
				if (_goals[i] == null)
				{
					continue;
				}

				_goals[i].CleanUpGoal();
			}
		}

		AutoDeactivateObjects();

		// Leaves current game area
		if (_gameArea != null && GardenInfo.Exists)
		{
			GardenInfo.Instance.UnsetGameArea(_gameArea);
		}
	}

	/// <summary>
	/// With no game area the whole scene counts as local. An object whose IOwner component has
	/// colliders is tested by those colliders; any other object is tested by its transform
	/// position.
	/// </summary>
	public bool IsLocalAreaObject(GameObject obj)
	{
		if (_gameArea == null)
		{
			return true;
		}
		GardenCollider.IOwner owner = obj.GetComponent(typeof (GardenCollider.IOwner)) as GardenCollider.IOwner;
		if (owner != null &&
		    owner._pColliderCount > 0)
		{
			return _gameArea.DoesContainGardenColliders(owner, true);
		}
		else
		{
			return _gameArea.DoesContainScenePoint(obj.transform.position);
		}
	}

	/// <summary>
	/// Checks run in priority order: win, out of time, destroyed mower, then generic failure. With
	/// the timer enabled, 0 seconds left and mower health 0, the result is out of time because that
	/// check comes first.
	/// </summary>
	public string GetMissionResultMessage(MissionSession session)
	{
		if (session == null)
		{
			return string.Empty;
		}

		string messageLKey;
		if (session._pHasWon)
		{
			messageLKey = "Results.SubtitleWin";
		}
		else if (_pIsTimerEnabled && session._pTimeRemaining <= 0f)
		{
			messageLKey = "Results.SubtitleOutOfTime";
		}
		else if (_pIsHealthEnabled && Facades<MowerFacade>.Instance._pMowerHealth <= 0f)
		{
			messageLKey = "Results.SubtitleDestroyedMower";
		}
		else
		{
			messageLKey = "Results.SubtitleGenericFail";
		}

		return LocalisationFacade.Instance.GetString(messageLKey);
	}

	/// <summary>
	/// Reports each goal flagged to show its result, in list order, which after configuration is
	/// ascending uid.
	/// </summary>
	public void ReportGoalsOnMissionEnd()
	{
		if (Screen_GameChangerPopUp.Instance != null)
		{
			Screen_GameChangerPopUp.Instance.OnBeginMissionGoalReports();
		}

		for (int i = 0; i < _goals.Count; ++i)
		{
			if (_goals[i]._pIsShowResult)
			{
				_dummyGoal = _goals[i];
				// Passed by ref, so whatever AddGoalReport leaves in _dummyGoal is the goal the
				// pop-up then receives.
				Screen_GameOver.AddGoalReport(ref _dummyGoal);

				if (Screen_GameChangerPopUp.Instance != null)
				{
					Screen_GameChangerPopUp.Instance.OnMissionGoalReport(_dummyGoal);
				}
			}
		}
	}

	public MissionGoal FindGoal(int goalId)
	{
		if (_goals == null)
		{
			return null;
		}

		// Returns the first goal with that uid, or null when none matches.
		return _goals.Find((g) => g._pUid == goalId);
	}

	/// <summary>
	/// goalIndex counts only goals of the given type, not positions in the whole list.
	/// </summary>
	public MissionGoal FindGoal(EMissionGoal goalType, int goalIndex = 0)
	{
		return GetGoal(goalType, goalIndex);
	}

	public void ForEachGoal(System.Action<MissionGoal> action)
	{
		if (_goals == null || action == null)
		{
			return;
		}

		for (int i = 0; i < _goals.Count; ++i)
		{
			if (_goals[i] == null)
			{
				continue;
			}
			action(_goals[i]);
		}
	}

	/// <summary>
	/// NUM_BOOST_TYPES serves as the no-boost result when nothing was parsed or the index is out of
	/// range.
	/// </summary>
	public GameDefines.EBoostType GetRecommendedBoost(int i)
	{
		if (_recommendedBoosts == null)
		{
			return GameDefines.EBoostType.NUM_BOOST_TYPES;
		}

		if (i < 0 || i >= _recommendedBoosts.Length)
		{
			return GameDefines.EBoostType.NUM_BOOST_TYPES;
		}

		return _recommendedBoosts[i];
	}

	/// <summary>
	/// Builds up to two sentences, first from required goals that show in the brief, then from
	/// optional ones. With a 60 second limit, required goals A and B, and optional goal C, the
	/// result is "You have 60 seconds to A, and B.\nTry to C." The limit is formatted with F0, so
	/// 90.4 prints as 90.
	/// </summary>
	private void GenerateMissionBrief()
	{
		string briefStart = "You must ";
		if (_pIsTimerEnabled)
		{
			briefStart = "You have " + _pTimeLimit.ToString("F0") + " seconds to ";
		}

		var brief = new StringBuilder();
		bool isNextGoal = true;

		for (int i = 0; i < _goals.Count; ++i)
		{
			if (_goals[i] == null)
			{
				continue;
			}

			if (_goals[i]._pIsRequiredForWin &&
				_goals[i]._pIsShowBrief)
			{
				if (isNextGoal)
				{
					brief.Append(briefStart);
					isNextGoal = false;
				}
				else
				{
					brief.Append(", and ");
				}
				brief.Append(_goals[i].GetBriefText());
			}
		}
		// The full stop is added only if at least one required goal was written.
		if (!isNextGoal)
		{
			brief.Append(".");
		}

		isNextGoal = true;
		for (int i = 0; i < _goals.Count; ++i)
		{
			if (_goals[i] == null)
			{
				continue;
			}

			// Optional goals with dependencies are left out of the brief, while required goals are
			// listed whether or not they have dependencies.
			if (_goals[i]._pHasDependencies)
			{
				continue;
			}

			if (!_goals[i]._pIsRequiredForWin &&
				_goals[i]._pIsShowBrief)
			{
				if (isNextGoal)
				{
					brief.Append("\nTry to ");
					isNextGoal = false;
				}
				else
				{
					brief.Append(", and ");
				}
				brief.Append(_goals[i].GetBriefText());
			}
		}
		if (!isNextGoal)
		{
			brief.Append(".");
		}

		// Replaces the stored brief, which OnPostConfig only allows when config left it empty.
		_missionBrief = brief.ToString();
	}

	private void AutoActivateObjects()
	{
		if (_autoActivateObjects == null)
		{
			return;
		}

		for (int i = 0; i < _autoActivateObjects.Count; ++i)
		{
			_autoActivateObjects[i].gameObject.SetActive(true);
		}
	}

	private void AutoDeactivateObjects()
	{
		if (_autoActivateObjects == null)
		{
			return;
		}

		for (int i = 0; i < _autoActivateObjects.Count; ++i)
		{
			_autoActivateObjects[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Each lookup below clears its field first, so one that fails leaves null rather than a
	/// reference from an earlier configuration.
	/// </summary>
	private void FindObjects()
	{
		FindGameArea();

		FindStartMarker();

		FindAutoActivateObjects();
	}

	private void FindGameArea()
	{
		_gameArea = null;

		if (_gameAreaId == null ||
			_gameAreaId.Length == 0)
		{
			return;
		}

		var objectGroup = FindObjectGroup(_gameAreaId);
		if (objectGroup == null)
		{
			return;
		}

		// The group must hold exactly one object; with 0, or with 2 or more, a warning is logged
		// and the field stays null.
		if (objectGroup._pCount != 1)
		{
			Debug.LogWarning(_pLogTag + "Unexpected object count: " + objectGroup._pCount);
			return;
		}

		if (objectGroup[0] == null)
		{
			Debug.LogWarning(_pLogTag + "Object is null");
			return;
		}

		// A found object without a GameArea component still leaves _gameArea null, with only a
		// warning.
		_gameArea = objectGroup[0].GetComponent<GameArea>();
		if (_gameArea == null)
		{
			Debug.LogWarning(_pLogTag + "Object is not a GameArea");
		}
	}

	private void FindStartMarker()
	{
		_startMarker = null;

		if (_startMarkerId == null ||
			_startMarkerId.Length == 0)
		{
			return;
		}

		var objectGroup = FindObjectGroup(_startMarkerId);
		if (objectGroup == null)
		{
			return;
		}

		if (objectGroup._pCount != 1)
		{
			Debug.LogWarning(_pLogTag + "Unexpected object count: " + objectGroup._pCount);
			return;
		}

		if (objectGroup[0] == null)
		{
			Debug.LogWarning(_pLogTag + "Object is null");
			return;
		}

		_startMarker = objectGroup[0].transform;
	}

	private void FindAutoActivateObjects()
	{
		_autoActivateObjects = null;

		if (_autoActivateObjectsGroupId != null &&
			_autoActivateObjectsGroupId.Length > 0)
		{
			_autoActivateObjects = GetObjectGroupObjects(_autoActivateObjectsGroupId, null);
		}

		// The boost pickup group is looked up for every mission, even when no auto-activate group
		// id was given.
		var boostPickupObjectGroupId = string.Format(BOOST_PICKUP_OBJECT_GROUP_ID_FORMAT, _missionId);
		// The filter keeps only non-null objects that are inactive themselves, so pickups already
		// active in the scene are not toggled by this mission.
		var boostPickupObjects = GetObjectGroupObjects(boostPickupObjectGroupId, (obj) => obj != null && !obj.activeSelf);
		if (boostPickupObjects != null) {
			if (_autoActivateObjects == null) {
				// When only pickups were found, their list is used directly as the auto-activate
				// list.
				_autoActivateObjects = boostPickupObjects;
			} else {
				for (int i = 0; i < boostPickupObjects.Count; ++i) {
					_autoActivateObjects.Add(boostPickupObjects[i]);
				}
			}
		}
	}

	/// <summary>
	/// Scene-group lookup for the single-object fields; it returns null with a warning when
	/// ExposedObjects is missing or has no such group.
	/// </summary>
	private ExposedObjects.IObjectList FindObjectGroup(string groupId)
	{
		if (ExposedObjects._pInstance == null)
		{
			Debug.LogWarning(_pLogTag + "No ExposedObjects instance, so can't resolve object groups");
			return null;
		}

		var objectGroup = ExposedObjects._pInstance.FindObjects(groupId);
		if (objectGroup == null)
		{
			Debug.LogWarning(_pLogTag + "Failed to find object group '" + groupId + "'");
			return null;
		}

		return objectGroup;
	}

	/// <summary>
	/// Multi-object lookup through MissionManager rather than ExposedObjects. An empty id returns
	/// null without any warning.
	/// </summary>
	private List<GameObject> GetObjectGroupObjects(string groupId, System.Predicate<GameObject> filter)
	{
		if (groupId == null ||
			groupId.Length == 0)
		{
			return null;
		}

		if (MissionManager._pInstance == null)
		{
			Debug.LogWarning(_pLogTag + "No MissionManager instance, so can't resolve object groups");
			return null;
		}

		return MissionManager._pInstance.GetObjectGroupObjects(groupId, filter);
	}

	private int GetGoalCount(EMissionGoal goalType)
	{
		if (_goals == null)
		{
			return 0;
		}

		int count = 0;
		for (int i = 0; i < _goals.Count; ++i)
		{
			if (_goals[i] == null)
			{
				continue;
			}

			if (_goals[i]._pType != goalType)
			{
				continue;
			}

			count += 1;
		}
		return count;
	}

	/// <summary>
	/// The index counts matching, non-null goals only. In the list [Mow, Destroy, Collect,
	/// Destroy], asking for Destroy index 1 returns the fourth entry; any negative index returns
	/// null.
	/// </summary>
	private MissionGoal GetGoal(EMissionGoal goalType, int goalIndex)
	{
		if (_goals == null)
		{
			return null;
		}

		int count = 0;
		for (int i = 0; i < _goals.Count; ++i)
		{
			if (_goals[i] == null)
			{
				continue;
			}

			if (_goals[i]._pType != goalType)
			{
				continue;
			}

			if (count == goalIndex)
			{
				return _goals[i];
			}

			count += 1;
		}
		return null;
	}

	//----------------------------------------------------------------------------
	// Config II
	//----------------------------------------------------------------------------

	private void OnPreConfig()
	{
		// Fresh lists on every root read drop any earlier goals and boosts. Goal creation in
		// BeginRead and SetArrayLength only works after this has run.
		_goals = new List<MissionGoal>();
		_recommendedBoostStrs = new List<string>();
	}

	private void OnPostConfig()
	{
		// Scene lookups need the live scene, so an instance made without a MissionManager skips
		// them.
		if (!_pIsOutOfContext)
		{
			FindObjects();
		}

		// Sorts goals by ascending uid, so the brief, goal reports and per-type goal indices all
		// follow uid order rather than the order in the config.
		_goals.Sort((a, b) => a._pUid - b._pUid);

		for (int i = 0; i < _goals.Count; ++i)
		{
			// Each goal finishes its own configuration only after the sort, when its final
			// position in the list is known.
			_goals[i].PostConfig();
		}

		if (_recommendedBoostStrs != null)
		{
			// The parsed array has the same length as the strings, with each boost name converted
			// at the same index.
			_recommendedBoosts = new GameDefines.EBoostType[_recommendedBoostStrs.Count];
			for (int i = 0; i < _recommendedBoostStrs.Count; ++i)
			{
				_recommendedBoosts[i] = GameDefines.GlobalDefines.GetBoostTypeFromString(_recommendedBoostStrs[i]);
			}
		}
		else
		{
			_recommendedBoosts = null;
		}

		// A brief is generated only when config left it empty, and it is built from the already
		// sorted goals.
		if (_missionBrief == null ||
			_missionBrief.Length == 0)
		{
			GenerateMissionBrief();
		}
	}
}
