/*
 * Converts nodes to and from WyrmTale JSON. The implicit cast always writes x, y and angle, and
 * writes each tag array only when it is non-empty. The explicit cast reads them back, using 0 or
 * null for missing keys, and Array converts a whole JSON array.
 */
using WyrmTale;

namespace DungeonGenerator {
    /// <summary>
    /// A node painted on a room template layer: its pixel, its facing in radians and the tags
    /// that choose what may spawn there.
    /// </summary>
    public class AngledNode {
        public int x;
        public int y;
        public float angle;
        public string[] includedTags;
        public string[] excludedTags;

        public AngledNode() { }

        /// <summary>
        /// The tag arrays are cloned, so editing the copy's tags leaves rhs untouched; null arrays
        /// stay null.
        /// </summary>
        public AngledNode(AngledNode rhs) {
            x = rhs.x;
            y = rhs.y;
            angle = rhs.angle;
            includedTags = rhs.includedTags != null ? (string[])rhs.includedTags.Clone() : null;
            excludedTags = rhs.excludedTags != null ? (string[])rhs.excludedTags.Clone() : null;
        }

        public static implicit operator JSON(AngledNode node) {
            JSON json = new JSON();
            json["x"] = node.x;
            json["y"] = node.y;
            json["angle"] = node.angle;
            // Empty arrays are omitted, so they read back as null rather than empty.
            if (node.includedTags != null && node.includedTags.Length > 0) {
                json["includedTags"] = node.includedTags;
            }
            if (node.excludedTags != null && node.excludedTags.Length > 0) {
                json["excludedTags"] = node.excludedTags;
            }
            return json;
        }

        public static explicit operator AngledNode(JSON json) {
            AngledNode node = new AngledNode();
            node.x = json.ToInt("x", 0);
            node.y = json.ToInt("y", 0);
            node.angle = json.ToFloat("angle", 0);
            node.includedTags = json.ToArray<string>("includedTags", null);
            node.excludedTags = json.ToArray<string>("excludedTags", null);
            return node;
        }

        /// <summary>
        /// A null array throws; each element goes through the explicit cast.
        /// </summary>
        public static AngledNode[] Array(JSON[] array) {
            AngledNode[] nodes = new AngledNode[array.Length];
            for (int i = 0; i < array.Length; ++i) {
                nodes[i] = (AngledNode)array[i];
            }
            return nodes;
        }
    }
}
