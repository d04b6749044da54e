/*
 * Declares read access to preferences and flags, plus a flag setter. Its SetFlag has only two
 * parameters, so an implementation of IPlayerDataService's three-parameter SetFlag does not
 * satisfy it.
 */
namespace Shell
{
	public interface IPlayerDataSettings
	{
		float GetPreferenceFloat (PlayerDataConstants.Settings.PreferenceKey preferenceKey, float defaultValue = 0);
		int GetPreferenceInt (PlayerDataConstants.Settings.PreferenceKey preferenceKey, int defaultValue = 0);
		string GetPreferenceString (PlayerDataConstants.Settings.PreferenceKey preferenceKey, string defaultValue = "");
		void SetFlag (string key, bool value);
		bool GetFlag (string key);
	}
}
