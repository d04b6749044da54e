/// <summary>
/// Stored as a byte; members run from IGNORE upward in declared order.
/// </summary>
public enum VisibilityStates : byte
{
    IGNORE,
    UNAWARE,
    CURIOUS,
    AWARE,
    IDENTIFIED
}
