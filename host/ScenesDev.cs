using System;
using System.Collections.Generic;
using MirevexPhysics;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The developer menus (reached when the setting GAME_DEV_MENUS is 1: the flow's start then leads to
/// "Dev", and the HUD's pause to "DevPause"), and the scene parts that only their scenes held: the
/// front end's scalers, colour copiers, scrolling textures, level bar and screen selector, and the
/// garden's furniture, debris, particles and debug objects.
/// </summary>
public static partial class Scenes
{
	public const string DEV_MENUS_SETTING = "GAME_DEV_MENUS";
	public const string DEV_MENUS_CONDITION = "DEV_MENUS";

	/// <summary>
	/// The flow condition that the dev links test, one row for each debug toggle, the boost options'
	/// drop-downs calling their handlers on a change, and the UI parts of the front-end screens.
	/// </summary>
	static void WireDevMenusAndUiParts(GameObject uiRoot)
	{
		FlowFacade.SetFlowCondition(DEV_MENUS_CONDITION, Environment.GetEnvironmentVariable(DEV_MENUS_SETTING) == "1");

		Screen_DevDebugOptions options = uiRoot.GetComponentInChildren<Screen_DevDebugOptions>();
		foreach (DebugGameButton.Id id in Enum.GetValues(typeof(DebugGameButton.Id)))
			if (id != DebugGameButton.Id.NULL)
				Child<Screen_BoolBar>(options.transform, id.ToString())._barType = id;

		Screen_DevBoostOptions boosts = uiRoot.GetComponentInChildren<Screen_DevBoostOptions>();
		OnChange(boosts._dropDownBoostLeft, boosts.OnChangeBoostLeft);
		OnChange(boosts._dropDownBoostRight, boosts.OnChangeBoostRight);
		OnChange(boosts._dropDownLevelLeft, boosts.OnChangeLevelLeft);
		OnChange(boosts._dropDownLevelRight, boosts.OnChangeLevelRight);

		// The title's logo scales with the width of its background; its start button's shadow, label
		// and icon take the colour of its face; its clouds scroll.
		Transform title = uiRoot.GetComponentInChildren<Screen_Title>().transform;
		Child<UIScaler>(title, "Logo")._scalingWidget.width = 1024;
		GameObject button = Child<UIButton>(title, "StartButton").gameObject;
		UISprite face = Child<UISprite>(button.transform, "Face");
		ColourCopier shadow = button.AddComponent<ColourCopier>();
		shadow._copyFrom = face;
		shadow._copyTo = Child<UISprite>(button.transform, "Shadow");
		ColourCopierText label = button.AddComponent<ColourCopierText>();
		label._copyFrom = face;
		label._copyTo = Child<UILabel>(button.transform, "Label");
		ColourCopierTexture icon = button.AddComponent<ColourCopierTexture>();
		icon._copyFrom = face;
		icon._copyTo = Child<UITexture>(button.transform, "Icon");
		Child<UITexture>(title, "Clouds").gameObject.AddComponent<NGUITextureScroller>()._scrollingSpeed = 0.05f;

		foreach (ScreenBase loading in new ScreenBase[] { uiRoot.GetComponentInChildren<Screen_Loading>(), uiRoot.GetComponentInChildren<Screen_IntroLoading>() })
			Child<UITexture>(loading.transform, "Grass").gameObject.AddComponent<LoadingGrassMover>();

		Child<Screen_LevelBar>(uiRoot.GetComponentInChildren<Screen_Map>().transform, "LevelBar");

		NGUIScreenSelector selector = StandInPlayer.Place<NGUIScreenSelector>("ScreenSelector");
		Object.DontDestroyOnLoad(selector.gameObject);
		NGUIScreenSelector.ScreenGroup group = new NGUIScreenSelector.ScreenGroup();
		group._name = "Game";
		group._screens = new List<UIRoot> { uiRoot.GetComponent<UIRoot>() };
		selector._groups = new List<NGUIScreenSelector.ScreenGroup> { group };
	}

	static void OnChange(UIPopupList list, EventDelegate.Callback handler)
	{
		EventDelegate.Add(list.onChange, new EventDelegate(handler), false);
	}

	/// <summary>
	/// The garden's furniture (the item prefabs its manager spawns from, outside the fence), leaves
	/// on the first row that the mower's blades knock about, a particle burst, and the debug objects:
	/// the particle counter and a GJK test between two paths.
	/// </summary>
	static void PlaceGardenParts(Transform root)
	{
		FurnitureManager furniture = StandInPlayer.Place<FurnitureManager>("FurnitureManager", root);
		PlaceAt<MowerTailItem>("GardenChair", furniture.transform, new Vector3(14, 0, 10), Vector3.one);
		PlaceAt<MowerTailItem>("Wheelbarrow", furniture.transform, new Vector3(16, 0, 10), Vector3.one);

		foreach (Vector3 pos in new[] { new Vector3(-8, 0.05f, -5.7f), new Vector3(-2, 0.05f, -6.3f) })
		{
			DebrisItem leaf = PlaceAt<DebrisItem>("Leaf", root, pos, Vector3.one);
			leaf._groundCollider = StandInPlayer.Place<GardenCollider3d>("GroundCollider", leaf.transform);
			leaf._groundCollider._shape = ColliderShape.Box;
			leaf._groundCollider._extents = new Vector3(0.1f, 0.02f, 0.1f);
			leaf._groundCollisionQuality = 2;
			leaf._mass = 0.05f;
		}

		StandInPlayer.Place<SpawnedParticles>("GrassBurst", root);
		StandInPlayer.Place<particleStats>("ParticleStats", root);

		GjkTest gjk = StandInPlayer.Place<GjkTest>("GjkTest", root);
		gjk._shape1 = Square(gjk.transform, "Shape1", new Vector3(-16, 0, 0));
		gjk._shape2 = Square(gjk.transform, "Shape2", new Vector3(-14, 0, 1));
	}

	static LinePath Square(Transform parent, string name, Vector3 centre)
	{
		LinePath path = StandInPlayer.Place<LinePath>(name, parent);
		path.transform.position = centre;
		path._points = new List<Vector3> { new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(-0.5f, 0, 0.5f) };
		path._isClosed = true;
		return path;
	}
}
