namespace DungeonGenerator {
    /// <summary>
    /// One dungeon instance: the recipe it was built from, the level it became and its builder.
    /// </summary>
    public class DungeonDefinition {
        public Level level;
        public DungeonTemplate template;
        public DungeonBuilder builder;
    }
}
