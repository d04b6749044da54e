/*
 * Contract for a keyed dungeon asset that writes and reads JSON.
 */
using WyrmTale;

namespace DungeonGenerator {
    public interface IDungeonAsset {
        string key { get; }
        void Serialize(JSON json);
        void Deserialize(JSON json);
    }
}
