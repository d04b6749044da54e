using System.Globalization;

/// <summary>
/// Language of the texts shown to the player.
/// </summary>
public class LanguageManager : Singleton<LanguageManager>
{
	/// <summary>
	/// "jp" on a Japanese system, otherwise "en": the two languages of LocalizationData.
	/// </summary>
	public static string GetPreferredLanguage()
	{
		return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? "jp" : "en";
	}
}
