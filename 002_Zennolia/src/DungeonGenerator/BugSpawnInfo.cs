namespace DungeonGenerator {
    /// <summary>
    /// A bug queued to spawn in a cell.
    /// </summary>
    public class BugSpawnInfo {
    }
}
