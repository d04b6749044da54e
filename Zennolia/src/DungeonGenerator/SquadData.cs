using System.Linq;
using WyrmTale;

namespace DungeonGenerator {
    /// <summary>
    /// An enemy squad of the catalogue, keyed by its field name in "SquadData": its ships in rank
    /// order, each an AI ship entity with its stat table key and its CY ship data.
    /// </summary>
    public class SquadData {
        public class Ship {
            public string key;
            public string shipData;
        }

        public string key;
        public Ship[] ships = new Ship[0];

        /// <summary>
        /// Null for a field that is not an object.
        /// </summary>
        public static explicit operator SquadData(JSON json) {
            if (json == null) {
                return null;
            }
            SquadData squad = new SquadData();
            squad.key = json.ToString("key", string.Empty);
            squad.ships = json.ToArray<JSON>("ships").Select(ship => new Ship { key = ship.ToString("key", string.Empty), shipData = ship.ToString("shipData", string.Empty) }).ToArray();
            return squad;
        }
    }
}
