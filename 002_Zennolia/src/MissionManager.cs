/// <summary>
/// Holds the mission being played; null in the menus.
/// </summary>
public class MissionManager : Singleton<MissionManager>
{
	public Mission activeMission { get; protected set; }

	public void ActivateMission(Mission mission)
	{
		activeMission = mission;
	}
}
