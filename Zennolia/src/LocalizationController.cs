using TMPro;
using UnityEngine;

/// <summary>
/// Shows a localized text on the TextMeshProUGUI beside it: keyCache holds the key and shows its
/// text in the current language, rawText shows a literal text. A change of language shows the
/// key's text again.
/// </summary>
public class LocalizationController : MonoBehaviour
{
	protected string _keyCache;
	protected TextMeshProUGUI _text;

	public string keyCache
	{
		get { return _keyCache; }
		set
		{
			_keyCache = value;
			SetText(LocalizeString(value));
		}
	}

	public string rawText
	{
		set
		{
			_keyCache = null;
			SetText(value);
		}
	}

	protected TextMeshProUGUI textMesh
	{
		get
		{
			if (_text == null)
			{
				_text = GetComponent<TextMeshProUGUI>();
			}
			return _text;
		}
	}

	public static string LocalizeString(string key)
	{
		return Singleton<LanguageManager>.Instance.GetTextValue(key);
	}

	protected virtual void OnEnable()
	{
		LanguageManager.onChangeLanguage -= OnChangeLanguage;
		LanguageManager.onChangeLanguage += OnChangeLanguage;
	}

	protected virtual void OnDestroy()
	{
		LanguageManager.onChangeLanguage -= OnChangeLanguage;
	}

	protected void OnChangeLanguage(LanguageManager languageManager)
	{
		if (_keyCache != null)
		{
			SetText(LocalizeString(_keyCache));
		}
	}

	protected void SetText(string value)
	{
		if (textMesh != null)
		{
			textMesh.text = value;
		}
	}
}
