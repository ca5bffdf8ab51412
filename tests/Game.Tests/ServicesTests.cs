/*
 * Logs in, saves mission data online through a per-index callback, loads it back and checks that
 * the saved entries return.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ServicesTests
{
	/// <summary>
	/// Waits ten frames for the login callback and fails if it has not run.
	/// </summary>
	static void LogIn()
	{
		bool done = false;
		DatabaseManager.Instance.FacebookLogin(null, delegate() { done = true; });
		StandInPlayer.Frames(10);
		Assert.True(done);
	}

	[Fact]
	public void MissionsSavedOnlineAreLoadedBack()
	{
		FrontEnd.Start();
		LogIn();

		string[] saved = { "{\"score\":120}", null, "{\"score\":300}" };
		bool isSaved = false;
		// Indexes 0 to 2 are answered, and index 1 is not wanted because its entry is null.
		// Returning false past index 2 ends the list, and each score is the index times 100.
		ServiceManager.Instance.SaveAllMissions(delegate(int index, out bool isWantSave, out int score, out string data)
		{
			isWantSave = index < saved.Length && saved[index] != null;
			score = index * 100;
			data = index < saved.Length ? saved[index] : null;
			return index < saved.Length;
		}, delegate() { isSaved = true; });
		StandInPlayer.Frames(5);
		Assert.True(isSaved);

		List<ServiceManager.MissionSaveData> loaded = null;
		ServiceManager.Instance.LoadMissions(delegate(bool isSuccess, List<ServiceManager.MissionSaveData> saves)
		{
			Assert.True(isSuccess);
			loaded = saves;
		});
		StandInPlayer.Frames(10);

		// The game itself may upload the player's missions when logging in; the ones saved here come back.
		List<string> found = loaded.ConvertAll(s => s.ToString());
		Assert.Contains("0 : [{\"score\":120}]", found);
		Assert.Contains("2 : [{\"score\":300}]", found);
	}
}
