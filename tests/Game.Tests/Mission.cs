using System;
using UnityEngine;

/// <summary>
/// Plays a mission as the host does: the front end starts, the mission is made the current one and
/// the flow goes from "GameLoading" (where the brief's "InGame" link leads) through the garden's
/// loading and the intro to "Playing"; the mower is driven with the HUD's buttons.
/// </summary>
public static class Mission
{
	public static MissionSession Session { get { return MissionManager._pInstance._pCurrentSession; } }
	public static MowerFacade Mower { get { return Facades<MowerFacade>.Instance; } }

	/// <summary>
	/// From the title, past the tutorial, to the map; the mission is chosen there (as a mission
	/// button does) and played from its brief until the flow reaches "Playing".
	/// </summary>
	public static void Play(int missionIndex)
	{
		FrontEnd.Start();
		StandInPlayer.Wait(4.0f);
		Commands.Click("Screen_DailyReward.OnSkipPressed", null);
		StandInPlayer.Wait(0.5f);
		playerProgressionFacade.Instance._pTutorialLevel = 10;
		Commands.Click("Screen_Title.OnStartPressed", null);
		// The map scrolls to the current mission first.
		StandInPlayer.Wait(1.0f);
		Screen_Map.Instance.SelectMission(missionIndex);
		// What Screen_Map.OnNextPressed does once the mission is unlocked and there is fuel.
		Facades<FlowFacade>.Instance.FollowLink("SelectLevel");
		StandInPlayer.Wait(0.5f);
		Commands.Click("Screen_Brief.OnPressedPlay", null);
		StandInPlayer.Wait(0.5f);
		if (FrontEnd.Location == "RecommendedBoost")
			Commands.Click("Screen_RecommendedBoostOverlay.OnNoPressed", null);
		Until(() => FrontEnd.Location == "Playing", 15.0f);
	}

	/// <summary>
	/// Runs frames until the condition holds; false if it did not within the seconds given.
	/// </summary>
	public static bool Until(Func<bool> condition, float seconds)
	{
		for (int frame = 0; frame < seconds * 30.0f; frame++)
		{
			if (condition())
				return true;
			StandInPlayer.Step();
		}
		return condition();
	}

	public static T Goal<T>() where T : MissionGoal
	{
		T found = null;
		Session.ForEachGoal(g => found = found ?? g as T, false);
		return found;
	}

	/// <summary>
	/// Holds the HUD's left and/or right steering button for the seconds given, as the player does.
	/// </summary>
	public static void Steer(bool left, bool right, float seconds)
	{
		Commands.Click(left ? "Screen_HUD.OnTurnLeftPressed" : "Screen_HUD.OnTurnLeftReleased", null);
		Commands.Click(right ? "Screen_HUD.OnTurnRightPressed" : "Screen_HUD.OnTurnRightReleased", null);
		StandInPlayer.Wait(seconds);
	}

	/// <summary>
	/// Mows the lawn in rows: along a row, half a turn, back along the next.
	/// </summary>
	/// From the start marker: three rows across the lawn joined by half turns, always on uncut grass.
	/// </summary>
	public static void MowRows()
	{
		Steer(false, false, 5.0f);
		Steer(true, false, 2.6f);
		Steer(false, false, 3.8f);
		Steer(false, true, 2.6f);
		Steer(false, false, 3.8f);
	}
}
