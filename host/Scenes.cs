using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The scene builders: what Unity's scene files held, created with StandInPlayer.Place. The front end
/// (managers, facades, the UI root with every screen) is built once and kept across scene loads;
/// the menu scene is empty, and each garden is its own scene.
/// </summary>
public static partial class Scenes
{
	public const string FRONT_END = "FrontEnd";
	public const string MENU = "Menu";

	public static void RegisterAll()
	{
		StandInPlayer.RegisterScene(FRONT_END, BuildFrontEnd);
		StandInPlayer.RegisterScene(MENU, delegate() { });
	}

	static void BuildFrontEnd()
	{
		GameObject managers = new GameObject("Managers");
		Object.DontDestroyOnLoad(managers);
		Place<InitialisationRunner>(managers);
		Place<LocalisationFacade>(managers);
		Place<SFXTriggerManager>(managers);
		Place<DLCFacade>(managers);
		Place<TrackingFacade>(managers);
		Place<DatabaseManager>(managers);
		Place<AdFacade>(managers);
		FacebookFacade facebook = Place<FacebookFacade>(managers);
		facebook._defaultConfig = Resources.Load<TextAsset>("FacebookConfig");
		facebook._initOnStart = true;
		Place<ScreenFacade>(managers);
		Place<FlowSceneLoader>(managers);
		PlaceProgressionManagers(managers);

		GameObject uiRoot = StandInPlayer.Place<UIRoot>("UI Root").gameObject;
		Object.DontDestroyOnLoad(uiRoot);
		Camera uiCamera = StandInPlayer.Place<Camera>("UI Camera", uiRoot.transform);
		uiCamera.gameObject.AddComponent<UICamera>();
		uiCamera.orthographic = true;
		foreach (Type type in typeof(ScreenBase).Assembly.GetTypes())
			if (type.IsSubclassOf(typeof(ScreenBase)) && !type.IsAbstract)
				Place(type, uiRoot);
		foreach (Screen_IntroLoading loading in uiRoot.GetComponentsInChildren<Screen_IntroLoading>())
		{
			loading._defaultStatusText = "Loading.Default";
			loading._updatingStatusText = "Loading.Updating";
		}
		foreach (Screen_Loading loading in uiRoot.GetComponentsInChildren<Screen_Loading>())
		{
			loading._defaultStatusText = "Loading.Default";
			loading._updatingStatusText = "Loading.Updating";
		}

		WireProgressionScreens(uiRoot);

		Place<FlowFacade>(managers);
	}

	static T Place<T>(GameObject parent) where T : Component
	{
		return StandInPlayer.Place<T>(typeof(T).Name, parent.transform);
	}

	static Component Place(Type type, GameObject parent)
	{
		MethodInfo place = typeof(StandInPlayer).GetMethod("Place").MakeGenericMethod(type);
		return (Component)place.Invoke(null, new object[] { type.Name, parent.transform });
	}
}
