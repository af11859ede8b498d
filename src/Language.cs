using System.Collections.Generic;

/// <summary>
/// The game's text by string id, in English.
/// </summary>
public static class Language
{
	static readonly Dictionary<string, string> s_english = new Dictionary<string, string>()
	{
		{ "ID_IAPDisabled_Title", "Purchases unavailable" },
		{ "ID_IAPDisabled_Desc", "Purchases can't be made while the developer option \"Don't keep activities\" is on. Turn it off in Settings > Developer options, or buy from the web version." },
		{ "ID_OK", "OK" },
	};

	/// <summary>
	/// The text for the id; an unknown id comes back as it is, so a missing string shows.
	/// </summary>
	public static string Get(string _id)
	{
		string text;
		return s_english.TryGetValue(_id, out text) ? text : _id;
	}
}
