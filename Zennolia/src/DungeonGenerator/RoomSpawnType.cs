namespace DungeonGenerator {
    /// <summary>
    /// The part a cell plays in the level's path.
    /// </summary>
    public enum RoomSpawnType {
        MainPath,
        DeadEnd,
        Entrance,
        Exit,
    }
}
