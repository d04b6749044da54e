using WyrmTale;

namespace DungeonGenerator {
    /// <summary>
    /// An enemy squad of the catalogue, keyed by its field name in "SquadData".
    /// </summary>
    public class SquadData {
        public string key;

        /// <summary>
        /// Null for a field that is not an object.
        /// </summary>
        public static explicit operator SquadData(JSON json) {
            if (json == null) {
                return null;
            }
            SquadData squad = new SquadData();
            squad.key = json.ToString("key", string.Empty);
            return squad;
        }
    }
}
