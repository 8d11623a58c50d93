using System.Collections;

/// <summary>
/// Settings read from the app.ini values that GameRoot keeps in G_Hash_Data. A missing table, key
/// or unparsable value gives the caller's default.
/// </summary>
public static class GameConfig
{
	/// <summary>
	/// The remote game version, set by LoadingScript when it enters the game.
	/// </summary>
	public static string version;

	public static int GetInt(string key, int defaultValue)
	{
		int value;
		return int.TryParse(GetValue(key), out value) ? value : defaultValue;
	}

	/// <summary>
	/// Takes a number (0 is false) or true/false.
	/// </summary>
	public static bool GetBool(string key, bool defaultValue)
	{
		string text = GetValue(key);
		int number;
		bool value;
		if (int.TryParse(text, out number))
			return number != 0;
		return bool.TryParse(text, out value) ? value : defaultValue;
	}

	private static string GetValue(string key)
	{
		Hashtable data = GameRoot.G_Hash_Data;
		return data == null ? null : data[key] as string;
	}
}
