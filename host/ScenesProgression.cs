using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The front end's part for progression (GAPS H): the managers of the player's progress, money,
/// boosts, fuel, daily reward and dialogues, and the inspector fields of the front-end screens that
/// their code uses without checks (lists of slots, nodes, templates and the values a scene gave them).
/// </summary>
public static partial class Scenes
{
	static readonly string[] BOOST_ICONS =
	{
		"boostIcons_Magnet", "boostIcons_Shield", "boostIcons_Speed", "boostIcons_Maneuver", "boostIcons_DamageBlast",
		"boostIcons_MowingBoost", "boostIcons_TimeLapse", "boostIcons_Health", "boostIcons_TailBoost"
	};

	static readonly int[] DAILY_REWARDS = { 100, 150, 200, 250, 300, 10 };

	/// <summary>
	/// The map's nodes, one for each mission of the progression order.
	/// </summary>
	const int MAP_NODES = 10;

	/// <summary>
	/// In the order they depend on each other: the level data before the boosts and the player's
	/// progress, which loads its data into the others.
	/// </summary>
	static void PlaceProgressionManagers(GameObject managers)
	{
		PlayerLevelsDataManager levels = Place<PlayerLevelsDataManager>(managers);
		levels.gameObject.AddComponent<ConfigFiles>()._defaultConfigName = "PlayerLevels";
		Place<ManagerBoost>(managers);
		Place<fuelManager>(managers);
		Place<DailyRewardFacade>(managers);
		Place<DialogueManager>(managers);
		Place<ExternalMessageHandler>(managers);
		Place<GameServicesFacade_OURMOW>(managers);
		Place<StreetProgressManager>(managers);
		Place<playerProgressionFacade>(managers);
		Place<TutorialManager>(managers);
	}

	static void WireProgressionScreens(GameObject uiRoot)
	{
		WireMap(uiRoot.GetComponentInChildren<Screen_Map>());
		WireBoostSelect(uiRoot.GetComponentInChildren<Screen_BoostSelect>());
		WireBrief(uiRoot.GetComponentInChildren<Screen_Brief>());

		Screen_BoostOverlay overlay = uiRoot.GetComponentInChildren<Screen_BoostOverlay>();
		overlay._screenRef = overlay.gameObject;

		Screen_DailyReward daily = uiRoot.GetComponentInChildren<Screen_DailyReward>();
		daily._rewardSlots = new Screen_DailyReward.slotInfo[DAILY_REWARDS.Length];
		for (int i = 0; i < DAILY_REWARDS.Length; i++)
		{
			Transform slot = new GameObject("Day" + (i + 1)).transform;
			slot.SetParent(daily.transform, false);
			Screen_DailyReward.slotInfo info = new Screen_DailyReward.slotInfo();
			info._tickIcon = Child<UISprite>(slot, "Tick");
			info._lockIcon = Child<UISprite>(slot, "Lock");
			info._amountText = Child<UILabel>(slot, "Amount");
			info._rewardAmount = DAILY_REWARDS[i];
			info._currency = i < DAILY_REWARDS.Length - 1 ? Currencies.COW_BELLS : Currencies.POUND_NOTES;
			daily._rewardSlots[i] = info;
		}

		Screen_ResourceBar bar = uiRoot.GetComponentInChildren<Screen_ResourceBar>();
		bar._milkBottles = new Screen_ResourceBar.MilkBottle[5];
		for (int i = 0; i < bar._milkBottles.Length; i++)
		{
			bar._milkBottles[i] = new Screen_ResourceBar.MilkBottle();
			bar._milkBottles[i]._milkEmpty = Child<UISprite>(bar.transform, "MilkEmpty" + (i + 1));
			bar._milkBottles[i]._milkFull = Child<UISprite>(bar.transform, "MilkFull" + (i + 1));
		}

		Screen_InGameShop shop = uiRoot.GetComponentInChildren<Screen_InGameShop>();
		shop._shopSlotsRef = new ShopPanel[GameDefines.GlobalDefines.SHOPMOOLAH.Length];
		for (int i = 0; i < shop._shopSlotsRef.Length; i++)
			shop._shopSlotsRef[i] = Child<ShopPanel>(shop._dragRef.transform, "Pack" + (i + 1));

		Screen_Credits credits = uiRoot.GetComponentInChildren<Screen_Credits>();
		credits._logosToDisplay = new Screen_Credits.logosTextures[2];
		for (int i = 0; i < credits._logosToDisplay.Length; i++)
		{
			credits._logosToDisplay[i] = new Screen_Credits.logosTextures();
			credits._logosToDisplay[i]._logos = new[] { Child<UITexture>(credits.transform, "Logo" + (i + 1)) };
		}

		Screen_RecommendedBoostOverlay recommended = uiRoot.GetComponentInChildren<Screen_RecommendedBoostOverlay>();
		recommended._slots = new GameObject[3];
		for (int i = 0; i < recommended._slots.Length; i++)
		{
			recommended._slots[i] = new GameObject("Layout" + (i + 1));
			recommended._slots[i].transform.SetParent(recommended.transform, false);
			for (int j = 0; j <= i; j++)
				Child<UISprite>(recommended._slots[i].transform, "BoostTexture" + (j + 1));
		}
	}

	/// <summary>
	/// The map's mission nodes down its scroll view, the mission button that Awake copies onto each
	/// (a prefab: under an inactive root, so it never wakes itself), and its two sheep sprites.
	/// </summary>
	static void WireMap(Screen_Map map)
	{
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		Object.DontDestroyOnLoad(prefabs);
		MissionButton button = StandInPlayer.Place<MissionButton>("MissionButton", prefabs.transform);
		button._playWidget = button._playButton.AddComponent<ScreenObjectTransitionWidget>();
		button._leaderboardWidget = button._leaderboardButton.AddComponent<ScreenObjectTransitionWidget>();
		button._secGoals.transform.SetParent(button._goalPanel.transform, false);
		map._missonButton = button;

		map._missionNodes = new UIWidget[MAP_NODES];
		for (int i = 0; i < map._missionNodes.Length; i++)
		{
			map._missionNodes[i] = Child<UIWidget>(map._scrollRef.transform, "Node" + (i + 1));
			map._missionNodes[i].transform.localPosition = new Vector3(0.0f, -200.0f * i, 0.0f);
		}
	}

	/// <summary>
	/// The nine boosts' panels, under the screen's panel, with the buttons (wired to their handlers)
	/// and labels that the screen finds by name, and the boosts' icons.
	/// </summary>
	static void WireBoostSelect(Screen_BoostSelect boosts)
	{
		boosts._boostIconNames = BOOST_ICONS;
		boosts._boostBGName = "boostSlotBG";
		boosts._slotRefs = new GameObject[BOOST_ICONS.Length];
		for (int i = 0; i < BOOST_ICONS.Length; i++)
		{
			Transform slot = Child<UIWidget>(boosts._panelRef.transform, "Boost" + (i + 1)).transform;
			Child<UILabel>(slot, "BoostName").text = ((GameDefines.EBoostType)i).ToString();
			string[] handlers = { "OnSlot", "OnInfo", "OnUpgrade0", "OnUpgrade0" };
			string[] buttons = { "BoostBG", "BoostInfo", "UpgradeButton", "UnlockButton" };
			for (int b = 0; b < buttons.Length; b++)
				OnClick(Child<UIButton>(slot, buttons[b]).gameObject, boosts, handlers[b] + (i + 1) + "Pressed");
			foreach (string label in new[] { "UpgradeLabel", "UpgradeCost", "UnlockCost", "LevReq", "BoostLevelText" })
				Child<UILabel>(slot, label);
			Child<UISprite>(slot, "padLock");
			Child<UITexture>(slot, "Border");
			Child<UIWidget>(slot, "LevelBar");
			boosts._slotRefs[i] = slot.gameObject;
		}
	}

	static void WireBrief(Screen_Brief brief)
	{
		brief._boostBtns = Children<UIButton>(brief.transform, "BoostButton", 3);
		brief._boostIconRefs = Children<UISprite>(brief.transform, "BoostIcon", 3);
		brief._recomendedSprites = Children<UISprite>(brief.transform, "RecommendedBoost", 3);
		brief._changerButtons = Children<UIButton>(brief.transform, "ChangerButton", 3);
		brief._changerTicks = Array.ConvertAll(Children<UISprite>(brief.transform, "ChangerTick", 3), t => t.gameObject);
		brief._goalBars = Children<GoalBar>(brief.transform, "GoalBar", 4);
		brief._hiScoreText.transform.SetParent(brief._hiScorePanel.transform, false);
	}

	static T Child<T>(Transform parent, string name) where T : Component
	{
		return StandInPlayer.Place<T>(name, parent);
	}

	static T[] Children<T>(Transform parent, string name, int count) where T : Component
	{
		T[] children = new T[count];
		for (int i = 0; i < count; i++)
			children[i] = Child<T>(parent, name + (i + 1));
		return children;
	}
}
