namespace DungeonGenerator {
    /// <summary>
    /// Named as the theme keys, since a theme's key is the default for each of its styles.
    /// </summary>
    public enum DungeonStyle {
        Cave,
        Hulk,
        PirateBase,
        WhiteTusk,
    }
}
