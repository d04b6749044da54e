using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WyrmTale;

namespace DungeonGenerator {
    /// <summary>
    /// One room of a dungeon cell: its size in tiles, the doors it has, its tags and its layers.
    /// The library holds each template turned by 0, 90, 180 and 270 degrees (clockwise seen from
    /// above), so a cell only needs a template whose exits equal the ones it asks for.
    /// </summary>
    public class RoomTemplate {
        /// <summary>
        /// A mask of doors. North is +y and East is +x on the grid; (Direction)(-1) means none.
        /// </summary>
        [System.Flags]
        public enum Direction {
            North = 1,
            East = 2,
            South = 4,
            West = 8,
        }

        public static readonly int kDefaultResolution = 10;

        public string key;
        public bool isPlayable = true;
        public int width = kDefaultResolution;
        public int height = kDefaultResolution;
        public Direction exits;
        public HashSet<string> tags = new HashSet<string>();
        public float rotAngle;

        public RoomTemplateAdjustmentLayer adjustmentLayer;
        public RoomTemplateForegroundLayer foregroundLayer;
        public RoomTemplateBarricadeLayer barricadeLayer;
        public RoomTemplateNodeLayer[] nodeLayers = new RoomTemplateNodeLayer[0];
        public RoomTemplatePatrolLayer patrolLayer;

        /// <summary>
        /// The layers in the order they are read, prepared and applied.
        /// </summary>
        public RoomTemplateLayer[] layers {
            get { return new RoomTemplateLayer[] { adjustmentLayer, foregroundLayer, barricadeLayer, patrolLayer }.Concat(nodeLayers).ToArray(); }
        }

        public static int DirectionToInt(Direction dir) {
            switch (dir) {
                case Direction.North: return 0;
                case Direction.East: return 1;
                case Direction.South: return 2;
                case Direction.West: return 3;
            }
            return -1;
        }

        public static Direction IntToDirection(int i) {
            return (i >= 0 && i < 4) ? (Direction)(1 << i) : (Direction)(-1);
        }

        /// <summary>
        /// The side of (x0,y0) that faces (x1,y1); the larger axis wins, and the same cell gives none.
        /// </summary>
        public static Direction GetDirectionTo(int x0, int y0, int x1, int y1) {
            int dx = x1 - x0;
            int dy = y1 - y0;
            if (dx == 0 && dy == 0) {
                return (Direction)(-1);
            }
            if (Mathf.Abs(dx) >= Mathf.Abs(dy)) {
                return dx > 0 ? Direction.East : Direction.West;
            }
            return dy > 0 ? Direction.North : Direction.South;
        }

        /// <summary>
        /// A template fits when it has exactly the doors asked for, no fewer and no more.
        /// </summary>
        public static bool AreExitsCongruent(Direction exits, Direction criteria) {
            return exits == criteria;
        }

        /// <summary>
        /// Each door moves a quarter turn clockwise per 90 degrees: North becomes East at 90.
        /// </summary>
        public static Direction RotateExits(Direction exits, float angleDeg) {
            int steps = ((Mathf.RoundToInt(angleDeg / 90.0f) % 4) + 4) % 4;
            Direction rotated = 0;
            for (int i = 0; i < 4; ++i) {
                if ((exits & IntToDirection(i)) != 0) {
                    rotated |= IntToDirection((i + steps) % 4);
                }
            }
            return rotated;
        }

        public void Deserialize(JSON json) {
            key = json.ToString("key", string.Empty);
            isPlayable = json.ToBoolean("playable", true);
            width = json.ToInt("width", kDefaultResolution);
            height = json.ToInt("height", width);
            exits = 0;
            foreach (string exit in json.ToArray<string>("exits", new string[0])) {
                exits |= (Direction)System.Enum.Parse(typeof(Direction), exit);
            }
            tags = new HashSet<string>(json.ToArray<string>("tags", new string[0]));

            adjustmentLayer = new RoomTemplateAdjustmentLayer();
            foregroundLayer = new RoomTemplateForegroundLayer();
            barricadeLayer = new RoomTemplateBarricadeLayer();
            patrolLayer = new RoomTemplatePatrolLayer();
            nodeLayers = RoomTemplateNodeLayer.kNodeKinds.Select(kind => new RoomTemplateNodeLayer(kind)).ToArray();
            foreach (RoomTemplateLayer layer in layers) {
                layer.Initialize(this);
                layer.Deserialize(json);
            }
        }

        /// <summary>
        /// A copy turned clockwise by angleDeg: the exits move round and the floor mask is rotated.
        /// Nodes and patrol paths keep their raw positions and are turned when a cell is built.
        /// </summary>
        public RoomTemplate Rotated(float angleDeg) {
            RoomTemplate copy = new RoomTemplate();
            copy.key = angleDeg == 0 ? key : key + "_" + (int)angleDeg;
            copy.isPlayable = isPlayable;
            copy.width = width;
            copy.height = height;
            copy.tags = tags;
            copy.rotAngle = angleDeg;
            copy.exits = RotateExits(exits, angleDeg);
            copy.adjustmentLayer = adjustmentLayer.Clone(copy);
            copy.adjustmentLayer.Rotate(angleDeg);
            copy.foregroundLayer = foregroundLayer.Clone(copy);
            copy.foregroundLayer.Rotate(angleDeg);
            copy.barricadeLayer = barricadeLayer.Clone(copy);
            copy.patrolLayer = patrolLayer.Clone(copy);
            copy.nodeLayers = nodeLayers.Select(layer => layer.Clone(copy)).ToArray();
            return copy;
        }
    }
}
