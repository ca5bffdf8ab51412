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
}
