/// <summary>
/// Values rise from IGNORE to IDENTIFIED, and the later names are aliases sharing those values.
/// </summary>
public enum VisibilityStates : byte
{
    IGNORE,
    UNAWARE,
    CURIOUS,
    AWARE,
    IDENTIFIED,
    CuriosityTriggered = CURIOUS,
    AwareTriggered = AWARE,
    VisibleTriggered = IDENTIFIED,
    Visible = IDENTIFIED
}
