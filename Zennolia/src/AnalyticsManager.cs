/*
 * Each event method forwards a fixed event name and a few chosen fields to Log. Log writes them as
 * one Debug.Log line, with the values joined by commas.
 */
using Shell;
using UnityEngine;

/// <summary>
/// Reports the game's analytics events. Each event is logged with its values.
/// </summary>
public class AnalyticsManager : Singleton<AnalyticsManager>
{
	public void TutorialMissionResultsEvent(int tutorialId)
	{
		Log("tutorial_mission_results", tutorialId);
	}

	public void TutorialMissionCompletedEvent(int tutorialId)
	{
		Log("tutorial_mission_completed", tutorialId);
	}

	public void ShipXPLevelEvent(ShipData shipData, long expGained, bool levelUp)
	{
		Log("ship_xp_level", shipData.TemplateId, shipData.Level, expGained, levelUp);
	}

	public void ExpertMissionRewardSent(string levelPackId, int episodeNumber, DroidTemplate droidTemplate)
	{
		// A missing droid template logs a null id instead of throwing.
		Log("expert_mission_reward", levelPackId, episodeNumber, droidTemplate != null ? droidTemplate.Id : null);
	}

	public void MissionStartEvent(Mission mission, ShipData shipData, float startingShipHealth, long[] consumables)
	{
		// Only the count of consumables is logged, and a null array counts as 0.
		Log("mission_start", mission.name, shipData.TemplateId, startingShipHealth, consumables == null ? 0 : consumables.Length);
	}

	public void TutorialMissionStartedEvent(int tutorialId)
	{
		Log("tutorial_mission_started", tutorialId);
	}

	public void MissionEndEvent(Mission mission, ShipData shipData, Zennolia.MissionCompleteContent content)
	{
		Log("mission_end", content.levelId, shipData.TemplateId, content.wasSuccessful, content.clearTimeSeconds, content.salvageGained);
	}

	public void CrystalGainEvent(Mission mission)
	{
		Log("crystal_gain", mission.name);
	}

	public void ClickLog(params string[] path)
	{
		// ClickLog("menu", "shop") logs the value "menu/shop".
		Log("click", string.Join("/", path));
	}

	public void CrystalAnalysisSpeedEvent(int crashCoins, System.TimeSpan appraisalTime)
	{
		// The appraisal time is logged as fractional seconds.
		Log("crystal_analysis_speed", crashCoins, appraisalTime.TotalSeconds);
	}

	protected void Log(string eventName, params object[] values)
	{
		// Log("crystal_gain", "m1") prints "[AnalyticsManager] crystal_gain m1".
		Debug.Log(string.Format("[AnalyticsManager] {0} {1}", eventName, string.Join(", ", values)));
	}
}
