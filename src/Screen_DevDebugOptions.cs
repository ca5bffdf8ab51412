/*
 * Lists the Screen_BoolBar children, each tied to a DebugGameButton.Id, and maps each id to a flag
 * in a game system. Awake collects the bars and registers the static Instance, and OnDestroy
 * clears it. OnShowScreen resets each bar, which rereads its flag through GetDesiredToggleState. A
 * bar press calls flipBool, which finds the bar, inverts its shown state and writes it through
 * setBool to the matching system. setBool and GetDesiredToggleState are paired switches, so a new
 * id needs a case in both.
 */
using UnityEngine;

public class Screen_DevDebugOptions : ScreenBase
{
	public Screen_BoolBar[] _boolBars;
	
	/// <summary>
	/// There is a single static slot. The latest Awake overwrites it, and any instance's OnDestroy
	/// clears it.
	/// </summary>
	static Screen_DevDebugOptions _instance;
	public static Screen_DevDebugOptions Instance
	{
		get{
			return _instance;
		}
	}
	
	// Unity override functions
	//--------------------------------------
	
	void OnDestroy()
	{
		_instance = null;
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// This replaces any inspector-assigned array. GetComponentsInChildren skips inactive
		// children by default, so bars that are inactive at Awake are not collected.
		_boolBars = gameObject.GetComponentsInChildren<Screen_BoolBar>();
		
		// Until this is set, Screen_BoolBar.OnPress returns without effect.
		_instance = this;
	}
	
	
	// Button callbacks
	//--------------------------------------
	
	// Go back to the previous screen
	public void OnBackPressed()
	{
		Navigate("<<");
	}
	
	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		
		for(int i = 0; i < _boolBars.Length; i++)
		{
			if(_boolBars[i] == null)
			{
				continue;
			}
			
			// Bars reread their flags on every show, so changes made elsewhere appear here.
			_boolBars[i].Reset();
		}
	}
	
	Screen_BoolBar getBoolBar(DebugGameButton.Id button)
	{
		if(_boolBars.Length == 0)
		{
			return null;
		}
		
		for(int i = 0; i < _boolBars.Length; i++)
		{
			// The first bar with a matching type wins, and later duplicates are never found.
			if(_boolBars[i] == null || _boolBars[i]._barType != button)
			{
				continue;
			}
			
			return _boolBars[i];
		}
		return null;
	}
	
	public void flipBool(DebugGameButton.Id button)
	{
		Screen_BoolBar boolBar = getBoolBar(button);
		if(boolBar == null)
		{
			return;
		}
		// The flip is based on the bar's shown state, not on the underlying flag. A bar showing
		// off is set to true.
		setBool(boolBar, !boolBar._currentValue);
	}
	
	void setBool(DebugGameButton.Id button, bool value)
	{
		setBool(getBoolBar(button), value);
	}
	
	void setBool(Screen_BoolBar boolBar, bool value)
	{
		if(boolBar == null)
		{
			return;
		}
		
		// The display is updated first. If the target instance is null, or the id has no case
		// below, only the display changes.
		boolBar._currentValue = value;
		
		switch(boolBar._barType)
		{
		case DebugGameButton.Id.STATIC_COLLISION:
			if(GardenInfo.Instance != null)
			{
				GardenInfo.Instance.IsStaticCollisionEnabled = value;
			}
			break;
		case DebugGameButton.Id.LARGE_DYNAMIC_COLLISION:
			if(GardenInfo.Instance != null)
			{
				GardenInfo.Instance.IsLargeDynamicCollisionEnabled = value;
			}
			break;
		case DebugGameButton.Id.SMALL_DYNAMIC_COLLISION:
			if(GardenInfo.Instance != null)
			{
				GardenInfo.Instance.IsSmallDynamicCollisionEnabled = value;
			}
			break;
		case DebugGameButton.Id.TAIL_COLLECTION:
			if(Facades<MowerFacade>.Instance != null)
			{
				Facades<MowerFacade>.Instance._pIsMowerTailItemCollectionEnabled = value;
			}
			break;
		case DebugGameButton.Id.TAIL_EJECTION:
			if(Facades<MowerFacade>.Instance != null)
			{
				Facades<MowerFacade>.Instance._pIsTailEjectionEnabled = value;
			}
			break;
		case DebugGameButton.Id.GRASS_UPDATE:
			GrassManager.DoUpdates = value;
			break;
		case DebugGameButton.Id.COLLISION_PROFILER:
			CollisionProfiler.IsEnabled = value;
			break;
		case DebugGameButton.Id.SHOW_PROFILER:			
			MirevexEngine.MainProfiler._pInstance._pIsEnabled = value;
			break;
		case DebugGameButton.Id.COLLISION_TEST:
			if(GardenInfo.Instance != null)
			{
				GardenInfo.Instance.IsCollisionTestEnabled = value;
			}
			break;
		case DebugGameButton.Id.CONTACT_CULLING:
			if(GardenInfo.Instance != null)
			{
				GardenInfo.Instance.IsContactOcclusionCullingEnabled = value;
			}
			break;
		case DebugGameButton.Id.AUTO_DRIVE:
			if(Facades<MowerFacade>.Instance != null)
			{
				Facades<MowerFacade>.Instance._pIsMowerAutoDriveEnabled = value;
			}
			break;
		case DebugGameButton.Id.SHOW_HIERARCHY:
			DebugHierarchyViewer.IsEnabled = value;
			break;
		case DebugGameButton.Id.DYNAMIC_ITEMS_UPDATE:
			GardenItemDynamics.IsEnabled = value;
			break;
		case DebugGameButton.Id.COLLECTABLE_ITEMS_UPDATE:
			CollectableItem._pDoUpdates = value;
			break;
		case DebugGameButton.Id.TEST_TOGGLE:
			GardenItemDynamics.IsForceFastFindGroundMaterial = value;
			break;
		case DebugGameButton.Id.MOWER_SHAKE:
			if(Facades<MowerFacade>.Instance != null)
			{
				Facades<MowerFacade>.Instance._pIsMowerShaking = value;
			}
			break;
			
		case DebugGameButton.Id.MOWER_FLICK:
			if(Facades<MowerFacade>.Instance != null)
			{
				Facades<MowerFacade>.Instance._pIsMowerFlickEnabled = value;
			}
			break;
		}
	}
	
	/// <summary>
	/// Static so bars can read their state without the screen's Instance.
	/// </summary>
	public static bool GetDesiredToggleState(DebugGameButton.Id button)
	{
		// Stays false when the target instance is null or the id has no case, so the bar shows
		// off.
		bool result = false;
		switch(button)
		{
		case DebugGameButton.Id.STATIC_COLLISION:
			if(GardenInfo.Instance != null)
			{
				result = GardenInfo.Instance.IsStaticCollisionEnabled;
			}
			break;
		case DebugGameButton.Id.LARGE_DYNAMIC_COLLISION:
			if(GardenInfo.Instance != null)
			{
				result = GardenInfo.Instance.IsLargeDynamicCollisionEnabled;
			}
			break;
		case DebugGameButton.Id.SMALL_DYNAMIC_COLLISION:
			if(GardenInfo.Instance != null)
			{
				result = GardenInfo.Instance.IsSmallDynamicCollisionEnabled;
			}
			break;
		case DebugGameButton.Id.TAIL_COLLECTION:
			if(Facades<MowerFacade>.Instance != null)
			{
				result = Facades<MowerFacade>.Instance._pIsMowerTailItemCollectionEnabled;
			}
			break;
		case DebugGameButton.Id.TAIL_EJECTION:
			if(Facades<MowerFacade>.Instance != null)
			{
				result = Facades<MowerFacade>.Instance._pIsTailEjectionEnabled;
			}
			break;
		case DebugGameButton.Id.GRASS_UPDATE:
			result = GrassManager.DoUpdates;
			break;
		case DebugGameButton.Id.COLLISION_PROFILER:
			result = CollisionProfiler.IsEnabled;
			break;
		case DebugGameButton.Id.SHOW_PROFILER:
			result = MirevexEngine.MainProfiler._pInstance._pIsEnabled;
			break;
		case DebugGameButton.Id.COLLISION_TEST:
			if(GardenInfo.Instance != null)
			{
				result = GardenInfo.Instance.IsCollisionTestEnabled;
			}
			break;
		case DebugGameButton.Id.CONTACT_CULLING:
			if(GardenInfo.Instance != null)
			{
				result = GardenInfo.Instance.IsContactOcclusionCullingEnabled;
			}
			break;
		case DebugGameButton.Id.AUTO_DRIVE:
			if(Facades<MowerFacade>.Instance != null)
			{
				result = Facades<MowerFacade>.Instance._pIsMowerAutoDriveEnabled;
			}
			break;
		case DebugGameButton.Id.SHOW_HIERARCHY:
			result = DebugHierarchyViewer.IsEnabled;
			break;
		case DebugGameButton.Id.DYNAMIC_ITEMS_UPDATE:
			result = GardenItemDynamics.IsEnabled;
			break;
		case DebugGameButton.Id.COLLECTABLE_ITEMS_UPDATE:
			result = CollectableItem._pDoUpdates;
			break;
		case DebugGameButton.Id.TEST_TOGGLE:
			result = GardenItemDynamics.IsForceFastFindGroundMaterial;
			break;
		case DebugGameButton.Id.MOWER_SHAKE:
			if(Facades<MowerFacade>.Instance != null)
			{
				result = Facades<MowerFacade>.Instance._pIsMowerShaking;
			}
			break;
		
		case DebugGameButton.Id.MOWER_FLICK:
			if(Facades<MowerFacade>.Instance != null)
			{
				result = Facades<MowerFacade>.Instance._pIsMowerFlickEnabled;
			}
			break;
		}
		return result;
	}
}
