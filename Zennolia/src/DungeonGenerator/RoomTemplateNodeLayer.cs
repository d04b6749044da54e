/*
 * Keeps one kind of placement node, keyed by its spot on the grid, and turns these nodes into
 * world nodes for a dungeon cell. SetAngleAt creates or updates a node. Serialize and Deserialize
 * round-trip the nodes through the JSON array named by the layer's key. Prepare moves each node by
 * the cell's placement and adds it to the build-state list that the same key picks.
 */
using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

namespace DungeonGenerator {
    /// <summary>
    /// Angled nodes where a cell's contents go, stored under their kind's key ("loot", "keyItems",
    /// "interactables", "floaters", "bugs" or "deco") on the doubled node grid. Prepare places them
    /// in the build state's list of that kind: bugs and deco as positions only.
    /// </summary>
    public class RoomTemplateNodeLayer : RoomTemplateAngledNodeBaseLayer {
        /// <summary>
        /// Prepare's switch handles exactly these keys; a layer built with any other key adds
        /// nothing in Prepare.
        /// </summary>
        public static readonly string[] kNodeKinds = { "loot", "keyItems", "interactables", "floaters", "bugs", "deco" };

        /// <summary>
        /// One string serves as the JSON field name, the tab label and the choice of build-state
        /// list.
        /// </summary>
        protected string _jsonKey;

        public RoomTemplateNodeLayer(string jsonKey) {
            _jsonKey = jsonKey;
        }

        /// <summary>
        /// Keeps rhs's kind, so the clone reads, writes and prepares the same key.
        /// </summary>
        protected RoomTemplateNodeLayer(RoomTemplateNodeLayer rhs, RoomTemplate roomTemplate) : base(rhs, roomTemplate) {
            _jsonKey = rhs._jsonKey;
        }

        public override string tabLabel { get { return _jsonKey; } }
        public RoomTemplateNodeLayer Clone(RoomTemplate roomTemplate) { return new RoomTemplateNodeLayer(this, roomTemplate); }

        public override void SetAngleAt(int x, int y, float angle) {
            Vector2 pos = new Vector2(x, y);
            // Setting an angle on an empty spot creates a node there, so this call also places
            // nodes.
            if (!nodes.ContainsKey(pos)) {
                nodes.Add(pos, new AngledNode { x = x, y = y });
            }
            nodes[pos].angle = angle;
        }

        public override void Prepare(DungeonCellBuildState buildState) {
            foreach (KeyValuePair<Vector2, AngledNode> kvp in nodes) {
                TransformedAngledNode node = new TransformedAngledNode();
                TransformPoint(buildState, kvp.Key, out node.x, out node.y, out node.z);
                // The stored angle is in radians and is turned by the template's rotation in
                // degrees: a node at π/2 (90°) in a template rotated 180 comes out at 270.
                node.angle = Mathf.Rad2Deg * kvp.Value.angle + buildState.cell.template.rotAngle;
                // The tag arrays are assigned by reference, so the prepared node shares them with
                // the template's node.
                node.includedTags = kvp.Value.includedTags;
                node.excludedTags = kvp.Value.excludedTags;
                Vector3 position = new Vector3(node.x, node.y, node.z);
                switch (_jsonKey) {
                    case "loot": buildState.lootNodes.Add(node); break;
                    case "keyItems": buildState.keyItemNodes.Add(node); break;
                    case "interactables": buildState.interactableNodes.Add(node); break;
                    case "floaters": buildState.floaterNodes.Add(node); break;
                    // Bugs and deco keep only the position; their angle and tags are dropped.
                    case "bugs": buildState.bugNodes.Add(position); break;
                    case "deco": buildState.decoNodes.Add(position); break;
                }
            }
        }

        public override void Serialize(JSON json) {
            // An empty layer leaves its key out of the JSON.
            if (nodes.Count == 0) {
                return;
            }
            List<JSON> array = new List<JSON>();
            foreach (AngledNode node in nodes.Values) {
                array.Add(node);
            }
            json[_jsonKey] = array.ToArray();
        }

        public override void Deserialize(JSON json) {
            // Clearing first makes reading replace the nodes rather than merge them; two entries
            // with the same x and y make Add throw.
            nodes.Clear();
            foreach (AngledNode node in AngledNode.Array(json.ToArray<JSON>(_jsonKey))) {
                nodes.Add(new Vector2(node.x, node.y), node);
            }
        }
    }
}
