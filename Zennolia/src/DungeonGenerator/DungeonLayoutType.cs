/*
 * Lists three dungeon layout kinds, distinguished here only by name.
 */
namespace DungeonGenerator {
    public enum DungeonLayoutType {
        Linear,
        Binary,
        Hilbert,
    }
}
