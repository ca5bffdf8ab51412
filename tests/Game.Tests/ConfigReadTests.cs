/*
 * Checks that JSON config is read into game objects. Fields of a PlayerLevelData are read straight
 * from a JSON object. A levels manager reads its per-level mower scale through the initialisation
 * runner. Each street's config is read into its goals, which log every value they set. The scene
 * tests write a temporary JSON file under Application.dataPath, name it without its extension in a
 * ConfigFiles component, run one frame and delete the file in a finally block.
 */
using System;
using System.IO;
using LitJson;
using UnityEngine;
using Xunit;

public class ConfigReadTests
{
	[Fact]
	public void PlayerLevelReadsItsFieldsAndKeepsOneOfTheWrongType()
	{
		PlayerLevelData level = ScriptableObject.CreateInstance<PlayerLevelData>();
		ConfigData.ReadConfig(level, JsonMapper.ToObject(
			"{\"levelId\":3,\"xpRequired\":1200,\"extraBoostSlot\":true,\"mowerAttributeScale\":150,\"vortexRadius\":\"wide\"}"));

		Assert.Equal(3, level._pLevelId);
		Assert.Equal(1200, level._pXpRequired);
		Assert.True(level._pIsExtraBoostSlotAllowed);
		// The config's 150 becomes 1.5, a hundredth of the value given.
		Assert.Equal(1.5f, level._pMowerAttributeScale, 4);
		// A string where a number is expected leaves the field at 0 and stops none of the other
		// fields being read.
		Assert.Equal(0.0f, level._pVortexRadius);
	}

	[Fact]
	public void PlayerLevelsScaleTheMowerRelativeToTheBaseLevel()
	{
		StandInPlayer.Reset();
		string file = Path.Combine(Application.dataPath, "TestLevels.json");
		File.WriteAllText(file, "{\"levels\":[{\"levelId\":0,\"mowerAttributeScale\":80},{\"levelId\":1,\"mowerAttributeScale\":120}]}");
		try
		{
			StandInPlayer.BuildScene(() =>
			{
				// The ConfigFiles component sits on the manager's own object, so the manager reads
				// TestLevels.json.
				StandInPlayer.Place<PlayerLevelsDataManager>("Levels").gameObject.AddComponent<ConfigFiles>()._defaultConfigName = "TestLevels";
				StandInPlayer.Place<InitialisationRunner>("Initialisation");
			});
			StandInPlayer.Step();

			// Each scale is taken relative to level 0's value: 80 / 80 = 1.0 and 120 / 80 = 1.5.
			Assert.Equal(1.0f, PlayerLevelsDataManager._pInstance.GetLevelData(0)._pMowerAttributeScale, 4);
			Assert.Equal(1.5f, PlayerLevelsDataManager._pInstance.GetLevelData(1)._pMowerAttributeScale, 4);
		}
		finally
		{
			File.Delete(file);
		}
	}

	[Fact]
	public void StartReadsEachStreetConfigIntoItsHousesGoals()
	{
		StandInPlayer.Reset();
		string file = Path.Combine(Application.dataPath, "TestStreet.json");
		File.WriteAllText(file, "{\"missions\":[{\"destroyGoals\":[{\"targetItems\":\"Gnome\"}],"
			+ "\"collectGoals\":[{\"targetItems\":\"Bottle\",\"requiredForWin\":true}]}]}");
		// Console output is captured so that the goals' log lines can be checked; it is put back
		// in finally even if the run throws.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			InitialisationRunner runner = null;
			StandInPlayer.BuildScene(() =>
			{
				StreetProgressManager streets = StandInPlayer.Place<StreetProgressManager>("Streets");
				// The street's config sits on a child of the street manager, under its transform.
				StandInPlayer.Place<ConfigFiles>("Street1", streets.transform)._defaultConfigName = "TestStreet";
				runner = StandInPlayer.Place<InitialisationRunner>("Initialisation");
			});
			StandInPlayer.Step();

			Assert.True(runner._pIsFinished);
		}
		finally
		{
			Console.SetOut(console);
			File.Delete(file);
		}
		string text = log.ToString();
		Assert.Contains("Goal value at path[targetItems] set [Gnome]", text);
		Assert.Contains("Goal value at path[targetItems] set [Bottle]", text);
		Assert.Contains("Goal value at path[requiredForWin] set [True]", text);
	}
}
