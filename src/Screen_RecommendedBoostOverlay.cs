/*
 * Works out which of the mission brief's recommended boosts the player owns, shows them in a
 * layout sized to the unlocked boost slots, and on Yes writes them into the global boost slots
 * before following the Continue link. hasRecommenededBoosts drives the setup: buildRecommendedTemp
 * clears and refills the lists, then slotSetup picks the layout and collects its icon sprites. It
 * must therefore run before the screen is shown. _recomIcons and _recomBoosts are filled together,
 * index for index, and the layout icons are matched to them by position. An empty boost slot is
 * marked with EBoostType.NUM_BOOST_TYPES.
 */
using GameDefines;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class Screen_RecommendedBoostOverlay : ScreenBase
{
	public GameObject[] _slots;
	public UIButton _noButton;
	public UIButton _yesButton;

	/// <summary>
	/// Icon sprites of the active layout, collected by slotSetup; their count bounds the loops in
	/// OnYesPressed and checkCurrentSlot.
	/// </summary>
	List<UISprite> _boostIcons;
	List<UISprite> _recomIcons;
	
	List<EBoostType> _recomBoosts;
	/// <summary>
	/// Number of recommended boosts the player owns, as set by buildRecommendedTemp.
	/// </summary>
	int _recomCount = 0;

	static Screen_RecommendedBoostOverlay _instance;
	public static Screen_RecommendedBoostOverlay Instance { get { return _instance; } }

	void OnDestroy()
	{
		_instance = null;
	}

	protected override void OnRegisterScreen()
	{
		base.OnRegisterScreen();
		_instance = this;
		
		_boostIcons = new List<UISprite>();
		_recomIcons = new List<UISprite>();

		_recomBoosts = new List<EBoostType>();
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		// Copies only as many icons as both lists cover, e.g. a layout with 3 icons and 2 owned
		// boosts sets 2.
		int iconCount = _boostIcons.Count;
		if (iconCount > _recomCount) iconCount = _recomCount;
		for (int i = 0; i < iconCount; i++)
		{
			_boostIcons[i].spriteName = _recomIcons[i].spriteName;
		}
	}

	/// <summary>
	/// Chooses the layout child for min(unlocked slots, owned recommendations) minus one and hides
	/// every other child; 3 unlocked and 2 owned gives index 1. With no owned recommendation the
	/// index is -1, so all layouts stay hidden and no icons are collected. Children whose name
	/// contains "Texture" become the icons, inactive ones included. It relies on
	/// buildRecommendedTemp having just cleared _boostIcons.
	/// </summary>
	void slotSetup()
	{
		int layoutIndex = getPlayerSlotCount();
		if (layoutIndex > _recomCount) layoutIndex = _recomCount;
		layoutIndex--;

		for (int i = 0; i < _slots.Length; i++)
		{
			if (i == layoutIndex)
			{
				_slots[i].SetActive(true);
			}
			else
			{
				_slots[i].SetActive(false);
			}
		}

		if (layoutIndex < 0)
			return;

		UISprite[] layoutSprites = _slots[layoutIndex].GetComponentsInChildren<UISprite>(true);
		for (int i = 0; i < layoutSprites.Length; i++)
		{
			if (layoutSprites[i].name.Contains("Texture"))
			{
				_boostIcons.Add(layoutSprites[i]);
			}
		}
	}

	void buildRecommendedTemp()
	{
		_recomIcons.Clear();
		_boostIcons.Clear();

		_recomBoosts.Clear();

		int slots = getPlayerSlotCount();

		MissionDefinition md = Screen_Brief._pInstance._missionBoostInfo;
		UISprite[] briefSprites = Screen_Brief._pInstance._recomendedSprites;
		// Walks the brief's sprites from last to first, so boosts come out in reverse index order:
		// with four sprites where 0 and 2 are shown and owned, the list is [2, 0].
		for (int i = briefSprites.Length, j = 0; j < i; j++)
		{
			// Only sprites the brief has enabled count as recommendations, and a boost with zero
			// inventory is dropped.
			if (briefSprites[i - 1 - j].enabled)
			{
				int boostNumb = i - 1 - j;

				EBoostType bt = md.GetRecommendedBoost(boostNumb);
				if (playerProgressionFacade.Instance.getBoostInventory((int)bt) > 0)
				{
					_recomIcons.Add(briefSprites[boostNumb]);
					_recomBoosts.Add(bt);
				}
			}
		}
		_recomCount = _recomIcons.Count;
	}

	/// <summary>
	/// Rebuilds all recommendation state, then counts how many of the first min(slots, owned
	/// recommendations) boosts are already equipped in any of the three slots. Returns true when
	/// that count reaches the owned recommendations, which includes the case where there are none.
	/// It also returns true when more are recommended than slots exist and the slot-sized share is
	/// all equipped. False means at least one fitting recommendation is not yet equipped.
	/// </summary>
	public bool hasRecommenededBoosts()
	{
		buildRecommendedTemp();

		slotSetup();

		MissionDefinition md = Screen_Brief._pInstance._missionBoostInfo;

		int sucess = 0;
		int slots = getPlayerSlotCount();
		if (slots > _recomBoosts.Count)
			slots = _recomBoosts.Count;

		for (int i = 0; i < slots; i++ )
		{
			EBoostType bt = _recomBoosts[i];

			if (bt != EBoostType.NUM_BOOST_TYPES)
			{
				if (GlobalDefines._pBoostLeft == bt)
				{ sucess++; }
				else
				if (GlobalDefines._pBoostRight == bt)
				{ sucess++; }
				else
				if (GlobalDefines._pBoostRight2 == bt)
				{ sucess++; }
			}
		}

		if (sucess >= _recomCount)
		{
			return true;
		}
		if (_recomCount > slots && sucess >=slots)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Counts unlocked slots among indices 0 up to the number of brief recommendation sprites, so
	/// that sprite count caps the result.
	/// </summary>
	public int  getPlayerSlotCount()
	{
		UISprite[] briefSprites = Screen_Brief._pInstance._recomendedSprites;
		int cnt = 0;
		for(int i = 0; i < briefSprites.Length;i++)
		{
			if(Screen_BoostSelect.Instance.IsBoostSlotUnlocked(i))
			{
				cnt++;
			}
		}
		return cnt;
	}

	public void OnNoPressed()
	{
		// Ignores the press while any screen is tweening, so a transition isn't interrupted.
		if (Facades<ScreenFacade>.Instance != null && Facades<ScreenFacade>.Instance._pIsAnyScreenTweening)
			return;

		// Logs the choice with the current mission index when tracking is available, then
		// continues either way.
		if (Facades<TrackingFacade>.Instance != null)
		{
			TrackingFacade tf = Facades<TrackingFacade>.Instance;
			string ev = "Recommended Boost: No";
			Dictionary<string, string> prams = new Dictionary<string, string>();
			prams.Add("Level", GlobalDefines._pCurrentMissionIndex.ToString());
			tf.LogParameterMetric(ev, new Dictionary<string, string>(prams));
		}

		Facades<FlowFacade>.Instance.FollowLink("Continue");
	}

	public void OnYesPressed()
	{
		if (Facades<ScreenFacade>.Instance != null && Facades<ScreenFacade>.Instance._pIsAnyScreenTweening)
			return;

		if (Facades<TrackingFacade>.Instance != null)
		{
			TrackingFacade tf = Facades<TrackingFacade>.Instance;
			string ev = "Recommended Boost: Yes";
			Dictionary<string, string> prams = new Dictionary<string, string>();
			prams.Add("Level", GlobalDefines._pCurrentMissionIndex.ToString());
			tf.LogParameterMetric(ev, new Dictionary<string, string>(prams));
		}

		MissionDefinition md = Screen_Brief._pInstance._missionBoostInfo;

		// For each recommended boost up to the icon count, it skips the boost if it isn't owned or
		// is already equipped. Otherwise it uses the first empty unlocked slot, and failing that
		// it overwrites slots in order through slotIndex.
		int slotIndex = 0;
		int recomSpritesCount = _boostIcons.Count;
		for (int i = 0; i < recomSpritesCount; i++)
		{
			EBoostType bt = _recomBoosts[i];

			if (bt != EBoostType.NUM_BOOST_TYPES)
			{
				if (playerProgressionFacade.Instance.getBoostInventory((int)bt) <= 0)
					continue;

				if (checkExistingBoosts(bt))
					continue;

				if (setFreeSlot(bt))
					continue;

				// With no empty slot left, slotIndex walks the slots in order. A slot is overwritten
				// only if it doesn't already hold a recommended boost; either way, the walk moves
				// on to the next slot.
				if (slotIndex == 0)
				{
					// Slot 0 is written without an unlock check, while slots 1 and 2 require one.
					if (checkCurrentSlot(slotIndex))
					{
						GlobalDefines._pBoostLeft = bt;
						slotIndex++;
						continue;
					}
					else
					{
						slotIndex++;
					}
				}
				if (slotIndex == 1)
				{
					if (checkCurrentSlot(slotIndex) && Screen_BoostSelect.Instance.IsBoostSlotUnlocked(1))
					{
						GlobalDefines._pBoostRight = bt;
						slotIndex++;
						continue;
					}
					else
					{
						slotIndex++;
					}
				}
				if (slotIndex == 2)
				{
					if (checkCurrentSlot(slotIndex) && Screen_BoostSelect.Instance.IsBoostSlotUnlocked(2))
					{
						GlobalDefines._pBoostRight2 = bt;
						slotIndex++;
						continue;
					}
					else
					{
						slotIndex++;
					}
				}
			}
			
		}

		Facades<FlowFacade>.Instance.FollowLink("Continue");
	}

	/// <summary>
	/// Returns false when the slot already holds one of the recommended boosts covered by the
	/// icons, so OnYesPressed won't replace one recommendation with another.
	/// </summary>
	bool checkCurrentSlot(int slIndex)
	{
		for (int i = 0; i < _boostIcons.Count; i++)
		{
			EBoostType bt = _recomBoosts[i];
			if (slIndex == 0)
			{
				if (GlobalDefines._pBoostLeft == bt)
					return false;
			}
			if (slIndex == 1)
			{
				if (GlobalDefines._pBoostRight == bt)
					return false;
			}
			if(slIndex == 2)
			{
				if (GlobalDefines._pBoostRight2 == bt)
					return false;
			}
		}
		
		return true;
	}

	/// <summary>
	/// Fills the first empty slot in left, right, right2 order, using the right slots only when
	/// unlocked; returns false when none is free.
	/// </summary>
	bool setFreeSlot(EBoostType bt)
	{
		if (GlobalDefines._pBoostLeft == EBoostType.NUM_BOOST_TYPES)
		{
			GlobalDefines._pBoostLeft = bt;
			return true;
		}
		
		if (Screen_BoostSelect.Instance.IsBoostSlotUnlocked(1))
		{
			if (GlobalDefines._pBoostRight == EBoostType.NUM_BOOST_TYPES)
			{
				GlobalDefines._pBoostRight = bt;
				return true;
			}
		}
		if (Screen_BoostSelect.Instance.IsBoostSlotUnlocked(2))
		{
			if (GlobalDefines._pBoostRight2 == EBoostType.NUM_BOOST_TYPES)
			{
				GlobalDefines._pBoostRight2 = bt;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when the boost is equipped in any of the three slots, whatever their unlock state.
	/// </summary>
	bool checkExistingBoosts(EBoostType bt)
	{
		if (bt == GlobalDefines._pBoostLeft)
		{ return true; }
		else
		if (bt == GlobalDefines._pBoostRight)
		{ return true; }
		else
		if (bt == GlobalDefines._pBoostRight2)
		{ return true; }
		
		return false;

	}

}
