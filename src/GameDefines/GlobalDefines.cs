using UnityEngine;

namespace GameDefines
{
	public class LevelData
	{		
		public int _xpRequiredToReachLevel;
		public int _boostSlots;
		public bool _thirdBoostAvailable;
		public float _mowerVortexRadius;
		public float _mowerPerformance;
		
		public LevelData(int xp, int slots, bool thirdBoost, float vortex, float performance)
		{			
			_xpRequiredToReachLevel = xp;
			_boostSlots = slots;
			_thirdBoostAvailable = thirdBoost;
			_mowerVortexRadius = vortex;
			_mowerPerformance = performance;
		}		
	}
	
	
	public class ZoneData
	{
		/// <summary>
		/// 9898989 marks a zone that has not been filled in yet.
		/// </summary>
		public int _numMissions = 9898989;
		public int _zoneIndex = 9898989;
		public string _nameScene = GlobalDefines._cInvalidString;
		public string _nameDataFile = GlobalDefines._cInvalidString;
		public bool _initialised;
		public System.Collections.Generic.List<string> _namesMissions;
		public System.Collections.Generic.List<int> _missionsIDs;
		public LitJson.JsonData _zoneJson = null;
		public LitJson.JsonData _missionJson = null;
		public System.Collections.Generic.List<MissionDefinition> _missionDefs;
		
		public int GetMissionIndex(int missionId)
		{
			// Returns -1 when there are no mission ids or the id is absent.
			return (_missionsIDs != null ? _missionsIDs.FindIndex(id => id == missionId) : -1);
		}
	}
	
	public class ZoneMissionPair
	{
		public int zoneIndex;
		public int missionId;
	}

	public class DamageTypeUtil
	{
		#region " Public methods "
		public static int GetDamageTypeFromCollider(MirevexPhysics.Collider2d collider)
		{
			// 3 is the result for any collider not recognised as part of the mower, including when
			// there is no mower.
			int damageType = 3;

			if (Facades<MowerFacade>.Instance != null)
			{
				// Checked in order: body, then tail, then blade. The first match wins.
				if (Facades<MowerFacade>.Instance.IsMowerBodyCollider(collider))
				{
					damageType = 4;
				}
				else if (Facades<MowerFacade>.Instance.IsMowerTailCollider(collider))
				{
					damageType = 5;
				}
				else if (Facades<MowerFacade>.Instance.IsMowerBladeCollider(collider))
				{
					damageType = 6;
				}
			}

			return damageType;
		}
		#endregion
	}

	/// <summary>
	/// The game's globals: the zones and their missions (read from the Zones resource), the mission
	/// being played, the player's boost slots (kept by Screen_BoostSelect), the XP table (the player
	/// levels data), the shop amounts, the NPC rivals of the leaderboards, and the game's switches.
	/// </summary>
	public static class GlobalDefines
	{
		private const string LOG_TAG = "[GlobalDefines] ";
		private const string ZONES_RESOURCE = "Zones";
		private const string LOGGED_IN_PREPEND = "lin_";
		private const string MOOLAH_PRODUCT_PREFIX = "MOOLAH";

		public const string _cInvalidString = "<invalid>";

		// The tutorial levels at which the results screen unlocks each part of the game.
		public const int TUTORIAL_UNLOCK_STEERING = 0;
		public const int TUTORIAL_UNLOCK_BOOST_SLOT = 1;
		public const int TUTORIAL_UNLOCK_RADIATOR = 2;
		public const int TUTORIAL_UNLOCK_VEG = 3;

		/// <summary>
		/// The moolah of each shop pack: index n-1 is what product "MOOLAHn" gives.
		/// </summary>
		public static readonly int[] SHOPMOOLAH = { 100, 500, 1100, 2500, 7500 };

		/// <summary>
		/// The NPC rivals of the leaderboards: their ids, which stand where a Facebook id would, and
		/// the sprites of their pictures in the NPC atlas.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<string, string> NPC_PROFILE_PICS = new System.Collections.Generic.Dictionary<string, string>
		{
			{ "npc_farmer", "npc_farmer" },
			{ "npc_gran", "npc_gran" },
			{ "npc_gardener", "npc_gardener" },
		};

		public static bool SHOW_LEVEL_SELECT_AD { get; set; }
		public static bool SHOW_TITLE_SCREEN_AD { get; set; }
		private static bool _isMute;

		/// <summary>
		/// The player's sound switch: while it is set no effect starts and the music is muted.
		/// </summary>
		public static bool IS_MUTE
		{
			get { return _isMute; }
			set
			{
				_isMute = value;
				SoundManager.SetMuteMusic(value);
			}
		}
		public static bool _levelUnlocked;

		private static System.Collections.Generic.List<ZoneData> _zones = new System.Collections.Generic.List<ZoneData>();
		private static System.Collections.Generic.List<ZoneMissionPair> _progressionOrder = new System.Collections.Generic.List<ZoneMissionPair>();
		private static string _zoneDataError;
		private static int _currentMissionIndex;
		private static int _currentZoneIndex;
		private static int _currentMissionId = -1;
		private static bool _hasMissionToLoad;

		public static event System.Action _pOnSetCurrentMission;

		#region Properties

		/// <summary>
		/// The prefix of the player's saves: none while logged out, "lin_" while logged in.
		/// </summary>
		public static string _prePend
		{
			get { return DatabaseManager.Instance != null && DatabaseManager.Instance._pIsLoggedIn ? LOGGED_IN_PREPEND : string.Empty; }
		}

		public static EBoostType _pBoostLeft
		{
			get { return GetBoostSlot(0); }
			set { SetBoostSlot(0, value); }
		}

		public static EBoostType _pBoostRight
		{
			get { return GetBoostSlot(1); }
			set { SetBoostSlot(1, value); }
		}

		public static EBoostType _pBoostRight2
		{
			get { return GetBoostSlot(2); }
			set { SetBoostSlot(2, value); }
		}

		/// <summary>
		/// The current mission's place in the progression order.
		/// </summary>
		public static int _pCurrentMissionIndex { get { return _currentMissionIndex; } }

		public static int _pCurrentMissionId { get { return _currentMissionId; } }

		public static int _pCurrentZoneIndex { get { return _currentZoneIndex; } }

		/// <summary>
		/// True once a mission has been chosen, so the mission flow loads it on entry.
		/// </summary>
		public static bool _pHasImmediateMissionToLoad { get { return _hasMissionToLoad; } }

		/// <summary>
		/// The current mission's definition, or null when there is none.
		/// </summary>
		public static MissionDefinition _pCurrentMission
		{
			get
			{
				ZoneData zone = GetZoneData(_currentZoneIndex);
				int index = zone != null ? zone.GetMissionIndex(_currentMissionId) : -1;
				return index >= 0 && zone._missionDefs != null && index < zone._missionDefs.Count ? zone._missionDefs[index] : null;
			}
		}

		/// <summary>
		/// The missions config (a JSON array) of the current zone.
		/// </summary>
		public static LitJson.JsonData _pCurrentMissionData
		{
			get
			{
				ZoneData zone = GetZoneData(_currentZoneIndex);
				return zone != null ? zone._missionJson : null;
			}
		}

		/// <summary>
		/// The name and brief of the mission being played, set by its session.
		/// </summary>
		public static string _pBriefGameName { get; set; }

		public static string _pBriefGoalDest { get; set; }

		public static int _pNumElementsInProgressionOrder { get { return _progressionOrder.Count; } }

		/// <summary>
		/// What went wrong reading the zones, or null when they were read.
		/// </summary>
		public static string _pZoneDataError { get { return _zoneDataError; } }

		#endregion

		#region Zones and missions

		/// <summary>
		/// Reads the zones (their scenes, data files and mission ids) and the progression order, then
		/// each zone's missions from its data file.
		/// </summary>
		public static void SetUpZoneData()
		{
			_zones.Clear();
			_progressionOrder.Clear();
			_zoneDataError = null;

			LitJson.JsonData zonesData = JsonLoader.data(ZONES_RESOURCE);
			LitJson.JsonData zones = zonesData.TryGet("zones", LitJson.JsonType.Array);
			LitJson.JsonData order = zonesData.TryGet("progression", LitJson.JsonType.Array);
			if (zones == null || order == null)
			{
				SetZoneDataError("no zones or progression order in " + ZONES_RESOURCE);
				return;
			}

			for (int i = 0; i < zones.Count; i++)
			{
				ZoneData zone = new ZoneData();
				zone._zoneIndex = i;
				zone._nameScene = zones[i].TryGetString("scene", _cInvalidString);
				zone._nameDataFile = zones[i].TryGetString("dataFile", _cInvalidString);
				zone._missionsIDs = new System.Collections.Generic.List<int>();
				LitJson.JsonData ids = zones[i].TryGet("missions", LitJson.JsonType.Array);
				for (int j = 0; ids != null && j < ids.Count; j++)
				{
					zone._missionsIDs.Add((int)ids[j]);
				}
				zone._numMissions = zone._missionsIDs.Count;
				ReadZoneMissions(zone);
				_zones.Add(zone);
			}

			for (int i = 0; i < order.Count; i++)
			{
				ZoneMissionPair pair = new ZoneMissionPair();
				pair.zoneIndex = order[i].TryGetInt("zone", -1);
				pair.missionId = order[i].TryGetInt("mission", -1);
				if (GetZoneData(pair.zoneIndex) == null || GetZoneData(pair.zoneIndex).GetMissionIndex(pair.missionId) < 0)
				{
					SetZoneDataError("progression entry " + i + " names no mission of a zone");
					return;
				}
				_progressionOrder.Add(pair);
			}
		}

		private static void ReadZoneMissions(ZoneData zone)
		{
			zone._zoneJson = JsonLoader.data(zone._nameDataFile);
			zone._missionJson = zone._zoneJson.TryGet("missions", LitJson.JsonType.Array);
			zone._missionDefs = new System.Collections.Generic.List<MissionDefinition>();
			zone._namesMissions = new System.Collections.Generic.List<string>();
			if (zone._missionJson == null || zone._missionJson.Count < zone._numMissions)
			{
				SetZoneDataError("zone " + zone._zoneIndex + " has fewer missions in " + zone._nameDataFile + " than ids");
				return;
			}
			for (int i = 0; i < zone._numMissions; i++)
			{
				MissionDefinition def = MissionDefinition.CreateInstance(null);
				ConfigData.ReadConfig(def, zone._missionJson[i]);
				zone._missionDefs.Add(def);
				zone._namesMissions.Add(def._pMissionName);
			}
			zone._initialised = true;
		}

		private static void SetZoneDataError(string error)
		{
			_zoneDataError = "Zone data error: " + error;
			Debug.LogError(LOG_TAG + _zoneDataError);
		}

		public static ZoneData GetZoneData(int zoneIndex)
		{
			return zoneIndex >= 0 && zoneIndex < _zones.Count ? _zones[zoneIndex] : null;
		}

		/// <summary>
		/// The zone and mission at that place of the progression order, or null past its ends.
		/// </summary>
		public static ZoneMissionPair GetZoneAndMissionAtProgressionOrderIndex(int index)
		{
			return index >= 0 && index < _progressionOrder.Count ? _progressionOrder[index] : null;
		}

		public static void SetCurrentMission(int progressionIndex)
		{
			ZoneMissionPair pair = GetZoneAndMissionAtProgressionOrderIndex(progressionIndex);
			SetCurrentMission(progressionIndex, pair != null ? pair.missionId : -1);
		}

		/// <summary>
		/// Makes the mission of that id, in the zone of that place of the progression order, the one
		/// played, and tells the flow its zone's scene.
		/// </summary>
		public static void SetCurrentMission(int progressionIndex, int missionId)
		{
			ZoneMissionPair pair = GetZoneAndMissionAtProgressionOrderIndex(progressionIndex);
			if (pair == null)
			{
				Debug.LogError(LOG_TAG + "No mission at progression index " + progressionIndex);
				return;
			}

			_currentMissionIndex = progressionIndex;
			_currentZoneIndex = pair.zoneIndex;
			_currentMissionId = missionId;
			_hasMissionToLoad = true;
			FlowFacade.SetFlowVariable("ZONE_SCENE", new LitJson.JsonData(GetZoneData(pair.zoneIndex)._nameScene));

			if (_pOnSetCurrentMission != null)
			{
				_pOnSetCurrentMission();
			}
		}

		#endregion

		#region Player

		/// <summary>
		/// The XP that takes the player from this level to the next, from the player levels data; the
		/// last level's figure past its end. Without the data no XP is enough.
		/// </summary>
		public static int GetXpRequiredForNextLevel(int level)
		{
			PlayerLevelsDataManager levels = PlayerLevelsDataManager._pInstance;
			PlayerLevelData next = levels != null ? levels.GetLevelData(Mathf.Min(level + 1, levels._pLevelsCount - 1)) : null;
			return next != null && next._pXpRequired > 0 ? next._pXpRequired : int.MaxValue;
		}

		/// <summary>
		/// Any moolah pack bought takes the ads away.
		/// </summary>
		public static bool DoesPurchaseRemoveAds(string productId)
		{
			return productId != null && productId.StartsWith(MOOLAH_PRODUCT_PREFIX);
		}

		/// <summary>
		/// The boost of that name (as in the config data), or NUM_BOOST_TYPES for none.
		/// </summary>
		public static EBoostType GetBoostTypeFromString(string boostName)
		{
			EBoostType boostType;
			if (System.Enum.TryParse(boostName, true, out boostType) && boostType < EBoostType.NUM_BOOST_TYPES)
			{
				return boostType;
			}
			return EBoostType.NUM_BOOST_TYPES;
		}

		/// <summary>
		/// The boost slots are the boost select screen's; with no such screen they are empty.
		/// </summary>
		private static EBoostType GetBoostSlot(int slot)
		{
			return Screen_BoostSelect.Instance != null ? Screen_BoostSelect.Instance.GetBoostType(slot) : EBoostType.NUM_BOOST_TYPES;
		}

		private static void SetBoostSlot(int slot, EBoostType boostType)
		{
			if (Screen_BoostSelect.Instance != null)
			{
				Screen_BoostSelect.Instance.SetBoostType(slot, boostType);
			}
		}

		#endregion

		#region NPC rivals

		public static bool IsNpcFacebookId(string facebookId)
		{
			return facebookId != null && NPC_PROFILE_PICS.ContainsKey(facebookId);
		}

		/// <summary>
		/// The sprite of the NPC's picture in the NPC atlas, or null for an id that is no NPC's.
		/// </summary>
		public static string GetNpcProfilePicFromFacebookId(string facebookId)
		{
			string spriteName;
			return facebookId != null && NPC_PROFILE_PICS.TryGetValue(facebookId, out spriteName) ? spriteName : null;
		}

		/// <summary>
		/// Shows the NPC's picture, the part of the NPC atlas that its sprite covers, on the texture.
		/// </summary>
		public static void SetNpcProfilePic(UITexture texture, string facebookId, UIAtlas npcAtlas)
		{
			UISpriteData sprite = npcAtlas != null ? npcAtlas.GetSprite(GetNpcProfilePicFromFacebookId(facebookId)) : null;
			if (texture == null || sprite == null)
			{
				Debug.LogWarning(LOG_TAG + "No NPC picture for " + facebookId);
				return;
			}
			texture.mainTexture = npcAtlas.texture;
			texture.uvRect = NGUIMath.ConvertToTexCoords(new Rect(sprite.x, sprite.y, sprite.width, sprite.height), npcAtlas.texture.width, npcAtlas.texture.height);
		}

		#endregion
	}
}
