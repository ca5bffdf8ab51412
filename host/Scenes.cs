using System;
using System.Collections.Generic;
using System.Reflection;
using MirevexVehicle;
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
	public const string GARDEN = "Garden";

	public static void RegisterAll()
	{
		StandInPlayer.RegisterScene(FRONT_END, BuildFrontEnd);
		StandInPlayer.RegisterScene(MENU, delegate() { });
		StandInPlayer.RegisterScene(GARDEN, BuildGarden);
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
		Place<BackButtonHandler>(managers);
		Place<FlowSceneLoader>(managers);
		PlaceProgressionManagers(managers);
		// Missions: the score keeper lives beside the front end's managers.
		Place<ManagerPoints>(managers);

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
		WireHud(uiRoot.GetComponentInChildren<Screen_HUD>());
		WireGameOver(uiRoot.GetComponentInChildren<Screen_GameOver>());
		WireDevMenusAndUiParts(uiRoot);
		WireTutorial(uiRoot);
		WireSocial(managers, uiRoot);
		WireButtons(uiRoot);

		Place<FlowFacade>(managers);
	}

	static T Place<T>(GameObject parent) where T : Component
	{
		return StandInPlayer.Place<T>(typeof(T).Name, parent.transform);
	}

	static Component Place(Type type, GameObject parent, string name = null)
	{
		MethodInfo place = typeof(StandInPlayer).GetMethod("Place").MakeGenericMethod(type);
		return (Component)place.Invoke(null, new object[] { name ?? type.Name, parent.transform });
	}

	#region Missions: the in-game screens' parts and the garden

	/// <summary>
	/// The HUD's parts, which its scene held as child objects.
	/// </summary>
	static void WireHud(Screen_HUD hud)
	{
		WireGameFields(hud, 0);
		hud._mowBar.gameObject.AddComponent<ConfigFiles>()._defaultConfigName = "PowerPlay";
		hud._timer._flashTime = 10.0f;
		hud._timer._flashPeriod = 1.0f;
		hud._timer._flashSplit = 0.5f;
		hud._message._onScreenTime = 2.0f;
		hud._message._tweenOutGroup = 1;
		foreach (int group in new[] { hud._message._tweenInGroup, hud._message._tweenOutGroup })
		{
			TweenColor tween = hud._message._messageWidget.gameObject.AddComponent<TweenColor>();
			tween.tweenGroup = group;
			tween.duration = 0.25f;
		}
		hud._goalProgressDisplayTime = 2.0f;
	}

	/// <summary>
	/// The results screen's panels and its four goal rows; the score labels inside the pop-ups that
	/// scale them.
	/// </summary>
	static void WireGameOver(Screen_GameOver gameOver)
	{
		WireGameFields(gameOver, 0, "_inviteButton");
		gameOver.goalUIInfo = new Screen_GameOver.GoalUIInfo[4];
		for (int i = 0; i < gameOver.goalUIInfo.Length; i++)
		{
			gameOver.goalUIInfo[i] = new Screen_GameOver.GoalUIInfo();
			Transform row = new GameObject("Goal" + (i + 1)).transform;
			row.SetParent(gameOver.transform, false);
			WireGameFields(gameOver.goalUIInfo[i], row, 0);
			gameOver.goalUIInfo[i]._scoreLabel.transform.SetParent(gameOver.goalUIInfo[i]._scoreIconDisplay.transform, false);
			gameOver.goalUIInfo[i]._xpLabel.transform.SetParent(gameOver.goalUIInfo[i]._xpIconDisplay.transform, false);
		}
		gameOver._goldenMowerScoreLabel.transform.SetParent(gameOver._goldenMowerScoreIcon.transform, false);
	}

	/// <summary>
	/// Fills the target's null fields of a component type with a child object holding one, placed
	/// as a scene object is (so its own fields are filled too), except the fields named.
	/// </summary>
	static void WireGameFields(Component target, int depth, params string[] except)
	{
		WireGameFields(target, target.transform, depth, except);
	}

	static void WireGameFields(object target, Transform parent, int depth, params string[] except)
	{
		if (depth > 2)
			return;
		foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			Type type = field.FieldType;
			if (field.GetValue(target) != null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || Array.IndexOf(except, field.Name) >= 0)
				continue;
			Component part = Place(type, parent.gameObject, field.Name);
			field.SetValue(target, part);
			if (type.Assembly == typeof(ScreenBase).Assembly && type.Namespace == null)
				WireGameFields(part, part.transform, depth + 1);
		}
	}

	/// <summary>
	/// The garden: the plainest one that lets every mission's goals run. A fenced lawn with its
	/// grass, the mower (dynamics, wheels, body on a spring, tail, actor, facade) at its start marker,
	/// weeds to mow down, cowbells to collect, a gate to leave by, a washing line in the way, the
	/// object groups the missions name, the mission managers reading the zone's missions, and a camera
	/// with its intro path.
	/// </summary>
	static void BuildGarden()
	{
		GameObject root = new GameObject("Garden");

		GardenInfo garden = StandInPlayer.Place<GardenInfo>("GardenInfo", root.transform);
		garden._gardenRoot = root;
		garden._groundMaterialId = GardenMaterialId.Grass;
		Place<GardenMaterialManager>(garden.gameObject).gameObject.AddComponent<ConfigFiles>()._defaultConfigName = "GardenMaterials";

		GameArea lawn = StandInPlayer.Place<GameArea>("Lawn", root.transform);
		lawn._points = new List<Vector3> { new Vector3(-12, 0, -8), new Vector3(12, 0, -8), new Vector3(12, 0, 8), new Vector3(-12, 0, 8) };
		lawn.gameObject.AddComponent<GrassManager>();
		garden._defaultGameArea = lawn;

		GardenCollider fence = StandInPlayer.Place<GardenCollider>("Fence", root.transform);
		LinePath fencePath = fence.gameObject.AddComponent<LinePath>();
		fencePath._points = new List<Vector3>(lawn._points);
		fencePath._points.Add(lawn._points[0]);
		fencePath._isClosed = false;
		fencePath._radius = 0.1f;

		Camera camera = StandInPlayer.Place<Camera>("GameCamera", root.transform);
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 12, -16);
		camera.transform.rotation = Quaternion.Euler(40, 0, 0);

		Transform start = new GameObject("MowerStart").transform;
		start.SetParent(root.transform, false);
		start.position = new Vector3(-10, 0, -6);
		start.rotation = Quaternion.Euler(0, 90, 0);
		MowerFacade mower = BuildMower(root.transform, start, camera);

		List<GameObject> weeds = new List<GameObject>();
		foreach (Vector3 pos in new[] { new Vector3(-4, 0, -6), new Vector3(2, 0, -6), new Vector3(8, 0, -6) })
		{
			GardenItem weed = PlaceAt<GardenItem>("Weed", root.transform, pos, new Vector3(0.4f, 0.4f, 0.4f));
			weed.gameObject.AddComponent<GardenCollider>();
			weeds.Add(weed.gameObject);
		}

		List<GameObject> cowbells = new List<GameObject>();
		foreach (Vector3 pos in new[] { new Vector3(-6, 0, -6), new Vector3(0, 0, -6), new Vector3(6, 0, -6), new Vector3(6, 0, 0) })
		{
			CollectableItem cowbell = PlaceAt<CollectableItem>("Cowbell", root.transform, pos, Vector3.one);
			cowbell._gameCurrencyValue = 5;
			cowbells.Add(cowbell.gameObject);
		}

		GardenItem gate = PlaceAt<GardenItem>("GardenGate", root.transform, new Vector3(10, 0, 6), new Vector3(2, 1, 2));
		gate._damageReceiveType = GardenItem.EDamageReceiveType.None;
		gate.gameObject.AddComponent<GardenCollider>()._isTrigger = true;
		gate.gameObject.AddComponent<MowerCheckpoint>();

		GardenItem washingLine = PlaceAt<GardenItem>("WashingLine", root.transform, new Vector3(0, 0, 5), new Vector3(0.3f, 2, 0.3f));
		washingLine._damageReceiveType = GardenItem.EDamageReceiveType.None;
		washingLine.gameObject.AddComponent<GardenCollider>()._shape = MirevexPhysics.ColliderShape.Sphere;
		RotaryWashingLine spinner = washingLine.gameObject.AddComponent<RotaryWashingLine>();
		spinner._animation = washingLine.gameObject.AddComponent<Animation>();
		spinner._spinLeftAnim = "SpinLeft";
		spinner._spinRightAnim = "SpinRight";

		SplineCameraFacade cameras = StandInPlayer.Place<SplineCameraFacade>("CameraPaths", root.transform);
		cameras._camera = camera;
		LinePath introPath = StandInPlayer.Place<LinePath>("IntroCam", cameras.transform);
		introPath._points = new List<Vector3> { new Vector3(-16, 10, 12), new Vector3(0, 14, 0), new Vector3(0, 12, -16) };

		ExposedObjects exposed = StandInPlayer.Place<ExposedObjects>("ExposedObjects", root.transform);
		exposed._groups = new[]
		{
			Group("Lawn", lawn.gameObject),
			Group("MowerStart", start.gameObject),
			Group("Weeds", weeds.ToArray()),
			Group("Cowbells", cowbells.ToArray()),
			Group("ExitGate", gate.gameObject)
		};
		// The missions' boost pick-up groups: this garden has none.
		List<ExposedObjects.ObjectGroup> groups = new List<ExposedObjects.ObjectGroup>(exposed._groups);
		for (int i = 0; i < 11; i++)
			groups.Add(Group("Mission" + i + "BoostPickups"));
		exposed._groups = groups.ToArray();

		MissionManager missions = StandInPlayer.Place<MissionManager>("MissionManager", root.transform);
		missions._sceneName = GARDEN;
		missions.gameObject.AddComponent<MissionIntroManager>();
		missions.gameObject.AddComponent<ConfigFiles>()._defaultConfigName = "Zone0";

		PlaceGardenParts(root.transform);
	}

	/// <summary>
	/// The mower with its inspector values: about 8 mph flat out, turning on 3 m at speed, with a
	/// wall-collision radius of 0.6 m, four wheels, a body on a spring and a tail of three items.
	/// </summary>
	static MowerFacade BuildMower(Transform parent, Transform start, Camera camera)
	{
		MowerDynamics dynamics = StandInPlayer.Place<MowerDynamics>("Mower", parent);
		GameObject go = dynamics.gameObject;
		go.layer = MowerFacade._pMowerLayer;
		go.transform.position = start.position;
		go.transform.rotation = start.rotation;
		dynamics._mass = 150.0f;
		dynamics._wheelBase = 1.2f;
		dynamics._maxSpeedMph = 8.0f;
		dynamics._maxReverseSpeedMph = 4.0f;
		dynamics._accelFromStopSpeedTimeSample = new Vector2(8.0f, 1.5f);
		dynamics._brakeToStopSpeedTimeSample = new Vector2(8.0f, 0.8f);
		dynamics._coastToStopSpeedTimeSample = new Vector2(8.0f, 3.0f);
		dynamics._forwardReverseDelayTime = 0.3f;
		dynamics._turnSpeedRadiusSample = new Vector2(8.0f, 3.0f);
		dynamics._minTurnRadius = 1.5f;
		dynamics._turnAccelSpeedTimeSample = new Vector2(180.0f, 0.3f);
		dynamics._turnDecelSpeedTimeSample = new Vector2(180.0f, 0.2f);
		dynamics._brakeTurnExtra = 0.5f;
		dynamics._steerFullLockTime = 0.2f;
		dynamics._frictionScaleCoeff = 0.5f;
		dynamics._startSlipSpeed = 1.0f;
		dynamics._stopSlipSpeed = 0.5f;
		dynamics._onGroundTolerance = 0.05f;
		dynamics._wallCollisionParams._radius = 0.6f;
		dynamics._wallCollisionTorqueArmLengthFull = 0.5f;
		dynamics._wallCollisionTorqueArmLengthMin = 0.1f;
		dynamics._groundBumpTorqueArmLength = 0.2f;
		dynamics._wheelBumpImpulseScale = 1.0f;
		dynamics._tailBumpImpulseScale = 0.5f;

		CarWheels wheels = go.AddComponent<CarWheels>();
		wheels._wheels = new Transform[4];
		Vector3[] wheelPlaces = { new Vector3(-0.5f, 0.2f, 0.6f), new Vector3(0.5f, 0.2f, 0.6f), new Vector3(-0.5f, 0.2f, -0.6f), new Vector3(0.5f, 0.2f, -0.6f) };
		for (int i = 0; i < 4; i++)
		{
			wheels._wheels[i] = new GameObject("Wheel" + i).transform;
			wheels._wheels[i].SetParent(go.transform, false);
			wheels._wheels[i].localPosition = wheelPlaces[i];
		}
		go.AddComponent<MowerActor>();
		MowerFacade facade = go.AddComponent<MowerFacade>();
		facade._unityCamera = camera;
		StandInPlayer.Place<SpringAttach>("Body", go.transform);

		// The tail's nodes come before the tail, which lines them up once they have started.
		for (int i = 0; i < 3; i++)
		{
			MowerTailItem item = StandInPlayer.Place<MowerTailItem>("TailItem" + i, go.transform);
			item.gameObject.layer = MowerFacade._pMowerLayer;
		}
		go.AddComponent<MowerTail>();
		return facade;
	}

	static T PlaceAt<T>(string name, Transform parent, Vector3 position, Vector3 scale) where T : Component
	{
		T component = StandInPlayer.Place<T>(name, parent);
		component.transform.position = position;
		component.transform.localScale = scale;
		return component;
	}

	static ExposedObjects.ObjectGroup Group(string id, params GameObject[] objects)
	{
		ExposedObjects.ObjectGroup group = new ExposedObjects.ObjectGroup();
		group._id = id;
		group._objects = objects;
		return group;
	}

	#endregion
}
