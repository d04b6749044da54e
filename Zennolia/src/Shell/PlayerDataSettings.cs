/*
 * Keeps a player's boolean flags and a JSON object of preferences keyed by PreferenceKey names. It
 * converts to and from JSON of the shape {flags, preferences} and saves through Network.
 * Construction seeds music and SFX volume at 1, display quality, controls size 0 and language, so
 * a fresh object already holds those keys. Setters report whether anything changed but do not
 * save. Only SetPreferences calls Store, and a successful response carrying "player" is passed to
 * the player data service.
 */
using WyrmTale;
using System;
using System.Collections.Generic;
using PreferenceKey = Shell.PlayerDataConstants.Settings.PreferenceKey;

namespace Shell
{
	public class PlayerDataSettings : IPlayerDataSettings
	{
		protected Dictionary<string, bool> _flags = new Dictionary<string, bool>();
		public Dictionary<string, bool> flags
		{
			get { return _flags; }
			protected set { _flags = value; }
		}

		protected JSON _preferences = new JSON();
		public JSON preferences
		{
			get { return _preferences; }
			protected set { _preferences = value; }
		}

		public PlayerDataSettings()
		{
			// The preferences object starts empty, so each of these keys is absent and gets
			// written.
			SetFloat(PreferenceKey.MusicVolume, 1f);
			SetFloat(PreferenceKey.SfxVolume, 1f);
			SetInt(PreferenceKey.DisplayQuality, PerformanceManager.qualityLevel);
			SetInt(PreferenceKey.ControlsSize, 0);
			SetString(PreferenceKey.LanguageCode, LanguageManager.GetPreferredLanguage());
		}

		public float GetPreferenceFloat(PreferenceKey preferenceKey, float defaultValue = 0f)
		{
			string key = preferenceKey.ToString();
			return preferences.ToFloat(key, defaultValue);
		}

		public bool SetFloat(PreferenceKey preferenceKey, float value)
		{
			bool changed = false;
			string key = preferenceKey.ToString();

			// Writes when the key is absent or the value differs, using exact float comparison.
			// Example: MusicVolume is 1, SetFloat(MusicVolume, 1) returns false,
			// SetFloat(MusicVolume, 0.5f) returns true.
			if (!preferences.ContainsKey(key) || preferences.ToFloat(key) != value)
			{
				preferences[key] = value;
				changed = true;
			}

			return changed;
		}

		public int GetPreferenceInt(PreferenceKey preferenceKey, int defaultValue = 0)
		{
			string key = preferenceKey.ToString();
			return preferences.ToInt(key, defaultValue);
		}

		public bool SetInt(PreferenceKey preferenceKey, int value)
		{
			bool changed = false;
			string key = preferenceKey.ToString();

			if (!preferences.ContainsKey(key) || preferences.ToInt(key) != value)
			{
				preferences[key] = value;
				changed = true;
			}

			return changed;
		}

		public string GetPreferenceString(PreferenceKey preferenceKey, string defaultValue = "")
		{
			string key = preferenceKey.ToString();
			return preferences.ToString(key, defaultValue);
		}

		public bool SetString(PreferenceKey preferenceKey, string value)
		{
			bool changed = false;
			string key = preferenceKey.ToString();

			// The ContainsKey check comes first, so setting "" on an absent key still writes it
			// and returns true.
			if (!preferences.ContainsKey(key) || preferences.ToString(key, string.Empty) != value)
			{
				preferences[key] = value;
				changed = true;
			}

			return changed;
		}

		/// <summary>
		/// Removes the key whatever kind of value it holds. Afterwards each getter returns the
		/// caller's default.
		/// </summary>
		public bool ClearPreferenceString(PreferenceKey preferenceKey)
		{
			bool changed = false;
			string key = preferenceKey.ToString();

			if (preferences.ContainsKey(key))
			{
				preferences.Remove(key);
				changed = true;
			}

			return changed;
		}

		public void SetFlag(string key, bool value)
		{
			flags[key] = value;
		}

		/// <summary>
		/// A flag never set reads as false.
		/// </summary>
		public bool GetFlag(string key)
		{
			bool value = false;
			flags.TryGetValue(key, out value);
			return value;
		}

		/// <summary>
		/// Replaces the whole preferences object rather than merging, then saves at once.
		/// </summary>
		public void SetPreferences(JSON val)
		{
			preferences = val;
			Store();
		}

		public JSON GetPreferences()
		{
			return preferences;
		}

		public void Store()
		{
			Network.Instance.SaveSettings(this, OnSettingsSaved);
		}

		/// <summary>
		/// Failed calls and non-success statuses are ignored. Only a success response with a
		/// "player" field reaches HandlePlayerUpdated.
		/// </summary>
		protected void OnSettingsSaved(bool result, JSON response)
		{
			if (result)
			{
				var status = NetworkUtil.StringToStatus(response.ToString("status"));
				if (status == ResponseStatus.Success && response.ContainsKey("player"))
				{
					ServicesManager.playerDataService.HandlePlayerUpdated(response);
				}
			}
		}

		public static implicit operator JSON(PlayerDataSettings settings)
		{
			var json = new JSON
			{
				["flags"] = settings.flags,
				["preferences"] = settings.preferences,
			};

			return json;
		}

		/// <summary>
		/// Returns null for null JSON. Otherwise it starts from a new object, so constructor
		/// defaults survive for any preference the JSON lacks. Every flag key is copied as a
		/// boolean. Preferences are copied only when the key exactly matches a PreferenceKey name.
		/// Example: "MusicVolume": 0.3 replaces the default 1, while "musicVolume" is dropped.
		/// </summary>
		public static explicit operator PlayerDataSettings(JSON json)
		{
			PlayerDataSettings result = null;

			if (json != null)
			{
				result = new PlayerDataSettings();

				var flagTable = json.ToJSON("flags");
				if (flagTable != null)
				{
					var keys = flagTable.fields.Keys;
					foreach (var key in keys)
					{
						var value = flagTable.ToBoolean(key);
						result.SetFlag(key, value);
					}
				}

				var preferencesTable = json.ToJSON("preferences");
				if (preferencesTable != null)
				{
					foreach (var keyValuePair in preferencesTable.fields)
					{
						int index = Array.IndexOf(Enum.GetNames(typeof(PreferenceKey)), keyValuePair.Key);

						if (index > -1)
						{ 
							result.preferences[keyValuePair.Key] = keyValuePair.Value;
						}
					}
				}
			}
			return result;
		}
	}
}
