using System;
using System.Collections.Generic;
using System.Globalization;
using Shell;
using UnityEngine;

/// <summary>
/// Language of the texts shown to the player, and the texts themselves: the LocalizationData
/// entries (Resources "LocalizationData", a JSON object of key to {"en", "jp"}), loaded on the
/// first lookup.
/// </summary>
public class LanguageManager : Singleton<LanguageManager>
{
	public static event Action<LanguageManager> onChangeLanguage;

	protected Dictionary<string, LocalizationData> _texts;

	public string language = GetPreferredLanguage();

	/// <summary>
	/// "jp" on a Japanese system, otherwise "en": the two languages of LocalizationData.
	/// </summary>
	public static string GetPreferredLanguage()
	{
		return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? "jp" : "en";
	}

	/// <summary>
	/// The text of key in the current language; the English text when that is empty; the key
	/// itself when there is no entry.
	/// </summary>
	public string GetTextValue(string key)
	{
		if (_texts == null)
		{
			LoadTexts();
		}
		LocalizationData data;
		if (string.IsNullOrEmpty(key) || !_texts.TryGetValue(key, out data))
		{
			return key;
		}
		string text = language == "jp" ? data.JP : data.EN;
		return string.IsNullOrEmpty(text) ? data.EN : text;
	}

	protected void LoadTexts()
	{
		_texts = new Dictionary<string, LocalizationData>();
		var asset = Resources.Load<TextAsset>(PlayerDataConstants.LocalizationTemplates);
		if (asset == null)
		{
			Debug.LogWarningFormat("[LanguageManager] Missing texts '{0}'", PlayerDataConstants.LocalizationTemplates);
			return;
		}
		var json = new WyrmTale.JSON(asset.text);
		foreach (var key in json.fields.Keys)
		{
			var data = (LocalizationData)json.ToJSON(key);
			data.Id = key;
			_texts[key] = data;
		}
	}
}
