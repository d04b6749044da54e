using System.Collections.Generic;

namespace DungeonGenerator {
    /// <summary>
    /// The patrol paths of one built cell.
    /// </summary>
    public class PreparedPatrolData {
        public List<PreparedPath> paths = new List<PreparedPath>();
    }
}
