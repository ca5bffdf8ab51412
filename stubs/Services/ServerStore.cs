// Stand-in for the game's server storage: the users the server knows, keyed by Facebook id, each with
// its name, player stats, progression, online save blob and missions (score and data per mission
// index), kept in one JSON file (server.json) in the save folder (Application.persistentDataPath).
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>
/// Reads and writes the server's users; read afresh on each request.
/// </summary>
public static class ServerStore
{
	const string FILE_NAME = "server.json";

	static string FilePath { get { return Path.Combine(Application.persistentDataPath, FILE_NAME); } }

	public static JsonObject Load()
	{
		string path = FilePath;
		return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
	}

	public static void Save(JsonObject users)
	{
		File.WriteAllText(FilePath, users.ToJsonString());
	}
}
