/*
 * Holds one mission's settings and converts them to and from JSON. The season bitmask and level
 * filter are edited through the setter methods, and CanPlayInSeason reads the mask. The implicit
 * operator writes the fields under short keys, and the explicit operator reads the same keys back,
 * with defaults for absent ones. Array uses that explicit operator to rebuild missions from a JSON
 * array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

public class MissionData
{
	public string id;

	public string title;

	public string briefingText;

	public bool isActive = true;

	public int dungeonCount = 1;

	/// <summary>
	/// Bit n-1 marks season n as playable.
	/// </summary>
	public int seasonMask;

	public string mood;

	public MusicManager.MusicThemes djTheme;

	public Faction.Id primaryFaction;

	public bool limitedToPrimaryFaction;

	public HashSet<string> levelFilter = new HashSet<string>();

	public List<ObjectiveData> objectives = new List<ObjectiveData>();

	public ObjectiveData warpObjective = new ObjectiveData();

	public Mission.SpaceEnemySettings spaceEnemySettings = new Mission.SpaceEnemySettings();

	public bool CanPlayInSeason(int season)
	{
		// Subtraction binds before the shift, so season 3 tests bit 2, value 4.
		int seasonBit = 1 << season - 1;
		return (this.seasonMask & seasonBit) != 0;
	}

	public void SetSeasonAvailability(int season, bool available)
	{
		if (available)
		{
			// Masking with 31 keeps the shift count in 0..31, so season 1 sets bit 0.
			this.seasonMask |= 1 << (season - 1 & 31);
		}
		else
		{
			this.seasonMask &= ~(1 << (season - 1 & 31));
		}
	}

	public void SetLevelTemplateAvailability(string levelTemplateKey, bool available)
	{
		if (available)
		{
			try
			{
				// Adding a key that is already present leaves the set unchanged.
				this.levelFilter.Add(levelTemplateKey);
				return;
			}
			catch (ArgumentException ex)
			{
				Debug.LogError("Could not add levelTemplateKey [" + levelTemplateKey + "] to mission [" + this.title + "]. Exception is: " + ex.ToString());
				return;
			}
		}
		// Removing an absent key changes nothing.
		this.levelFilter.Remove(levelTemplateKey);
	}

	public static MissionData[] Array(JSON[] array)
	{
		List<MissionData> missions = new List<MissionData>();
		for (int i = 0; i < array.Length; i++)
		{
			missions.Add((MissionData)array[i]);
		}
		return missions.ToArray();
	}

	public static implicit operator JSON(MissionData value)
	{
		JSON json = new JSON();
		json["active"] = value.isActive;
		json["id"] = value.id;
		json["title"] = value.title;
		json["brief"] = value.briefingText;
		json["dungeonCount"] = value.dungeonCount;
		json["objectives"] = ObjectiveData.Array(value.objectives.ToArray());
		json["warp"] = (JSON)value.warpObjective;
		json["spaceEnemies"] = (JSON)value.spaceEnemySettings;
		json["seasonMask"] = value.seasonMask;
		// An empty or "Any" mood is left out, and reading it back yields an empty string.
		if (!string.IsNullOrEmpty(value.mood) && value.mood.CompareTo("Any") != 0)
		{
			json["mood"] = value.mood;
		}
		json["djTheme"] = value.djTheme.ToString();
		json["primaryFaction"] = value.primaryFaction.ToString();
		json["limitedToPrimaryFaction"] = value.limitedToPrimaryFaction;
		// An empty filter is omitted; otherwise the keys are joined with commas, so {a, b} becomes
		// "a,b".
		if (value.levelFilter.Count > 0)
		{
			string[] levelKeys = new string[value.levelFilter.Count];
			value.levelFilter.CopyTo(levelKeys);
			json["levelFilter"] = string.Join(",", levelKeys);
		}
		return json;
	}

	public static explicit operator MissionData(JSON json)
	{
		MissionData missionData = new MissionData();
		missionData.isActive = json.ToBoolean("active", false);
		missionData.id = json.ToString("id", string.Empty);
		missionData.title = json.ToString("title", string.Empty);
		missionData.briefingText = json.ToString("brief", string.Empty);
		missionData.dungeonCount = json.ToInt("dungeonCount", 1);
		missionData.objectives = new List<ObjectiveData>(ObjectiveData.Array(json.ToArray<JSON>("objectives", null)));
		missionData.warpObjective = (ObjectiveData)json.ToJSON("warp", null);
		missionData.spaceEnemySettings = (Mission.SpaceEnemySettings)json.ToJSON("spaceEnemies", null);
		// A missing mask defaults to int.MaxValue, which sets bits 0 to 30, so seasons 1 through
		// 31 are playable.
		missionData.seasonMask = json.ToInt("seasonMask", 2147483647);
		missionData.mood = json.ToString("mood", string.Empty);
		// Enum.Parse throws if the stored name matches no member.
		missionData.djTheme = (MusicManager.MusicThemes)System.Enum.Parse(typeof(MusicManager.MusicThemes), json.ToString("djTheme", MusicManager.MusicThemes.None.ToString()));
		missionData.primaryFaction = (Faction.Id)System.Enum.Parse(typeof(Faction.Id), json.ToString("primaryFaction", Faction.Id.Imperial.ToString()));
		missionData.limitedToPrimaryFaction = json.ToBoolean("limitedToPrimaryFaction", false);
		string levelKeys = json.ToString("levelFilter", string.Empty);
		// Without this key the field keeps its new empty set.
		if (!string.IsNullOrEmpty(levelKeys))
		{
			missionData.levelFilter = new HashSet<string>(levelKeys.Split(','));
		}
		return missionData;
	}
}
