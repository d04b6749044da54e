using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGenerator {
    /// <summary>
    /// Builds a dungeon under its own GameObject: the template's layout gives the path of cells,
    /// each cell gets a zone and a room template whose doors join it to the cells before and after
    /// it, its layers are applied and its geometry is built, then the exterior and the null region.
    /// </summary>
    public class DungeonBuilder : MonoBehaviour {
        /// <summary>
        /// World units per template tile.
        /// </summary>
        public static readonly float kRoomScale = 4.0f;

        /// <summary>
        /// The tile size the prefabs are modelled for; pieces are scaled by kRoomScale / this.
        /// </summary>
        public static readonly float kBaseRoomScale = 4.0f;

        public DungeonDefinition dungeonDef;
        public DungeonEntrance entrance;
        public DungeonEntrance exit;
        public DungeonLayout layout;

        public Transform rootTransform { get { return transform; } }
        public Vector3 position { get { return transform.position; } }

        /// <summary>
        /// Coroutine that builds dungeonDef.template into dungeonDef.level. The template's fixed
        /// seed, if any, replaces seed. A cell no room template fits is left empty of geometry.
        /// </summary>
        public IEnumerator Build(int seed) {
            DungeonTemplate template = dungeonDef.template;
            Level level = dungeonDef.level;
            level.dungeon = dungeonDef;
            RNG rng = new RNG(template.fixedSeed != -1 ? template.fixedSeed : seed);
            layout = template.Randomize(seed);

            level.theme = template.theme.key;
            level.width = template.gridWidth;
            level.height = template.gridHeight;
            level.cells = new LevelCell[level.width, level.height];
            float cellSize = kRoomScale * template.theme.roomSize;

            List<LevelCell> path = new List<LevelCell>();
            for (int i = 0; i < layout.generatedPath.Count; ++i) {
                int x = (int)layout.generatedPath[i].x;
                int y = (int)layout.generatedPath[i].y;
                LevelCell cell = new LevelCell(new LevelCellData(x, y));
                cell.roomSpawnType = i == 0 ? RoomSpawnType.Entrance : (i == layout.generatedPath.Count - 1 ? RoomSpawnType.Exit : RoomSpawnType.MainPath);
                cell.zone = template.zones[rng.Range(0, template.zones.Length)];
                if (i == 0 && template.enterZone != null) {
                    cell.zone = template.enterZone;
                } else if (cell.roomSpawnType == RoomSpawnType.Exit && template.exitZone != null) {
                    cell.zone = template.exitZone;
                }
                cell.worldRect = new Rect(position.x + x * cellSize, position.z + y * cellSize, cellSize, cellSize);
                level.cells[x, y] = cell;
                path.Add(cell);
            }

            SpaceHulkGeometryConstructor geometry = new SpaceHulkGeometryConstructor(this, rng);
            geometry.assets = SpaceHulkAssets.Load();
            HashSet<RoomTemplate> usedTemplates = new HashSet<RoomTemplate>();

            for (int i = 0; i < path.Count; ++i) {
                LevelCell cell = path[i];
                RoomTemplate.Direction exits = 0;
                exits |= i > 0 ? Connect(cell, path[i - 1]) : layout.entranceDirection;
                exits |= i < path.Count - 1 ? Connect(cell, path[i + 1]) : layout.exitDirection;

                cell.template = DungeonGraph.SelectRandomRoomTemplate(cell, exits, template.theme, rng, usedTemplates);
                if (cell.template == null) {
                    Debug.LogErrorFormat("[DungeonBuilder] No room template fits cell ({0},{1}) with exits {2}", cell.data.x, cell.data.y, exits);
                    continue;
                }
                cell.rotAngle = cell.template.rotAngle;
                cell.buildState = CreateBuildState(cell, rng, template);

                foreach (RoomTemplateLayer layer in cell.template.layers) {
                    layer.Apply(cell.buildState);
                }
                yield return StartCoroutine(geometry.CreateCellInterior(cell.buildState));
                geometry.CreateCellForeground(cell.buildState, cell.template.foregroundLayer);
            }

            entrance = CreateEntrance(path[0], layout.entranceDirection, cellSize);
            exit = template.hasExit ? CreateEntrance(path[path.Count - 1], layout.exitDirection, cellSize) : null;

            yield return StartCoroutine(geometry.CreateDungeonExterior(level));

            GameObject nullRegion = new GameObject("NullRegion");
            nullRegion.transform.parent = rootTransform;
            float radiusPadding = template.overrides != null ? template.overrides.radiusPadding : 0.0f;
            geometry.CreateAsteroidNullRegionCollider(nullRegion, level.width * cellSize, level.height * cellSize, radiusPadding);
        }

        /// <summary>
        /// Links two neighbouring cells through a door and gives the side of cell it is on.
        /// </summary>
        protected RoomTemplate.Direction Connect(LevelCell cell, LevelCell other) {
            RoomTemplate.Direction dir = RoomTemplate.GetDirectionTo(cell.data.x, cell.data.y, other.data.x, other.data.y);
            cell.edges[RoomTemplate.DirectionToInt(dir)] = other;
            return dir;
        }

        protected DungeonCellBuildState CreateBuildState(LevelCell cell, RNG rng, DungeonTemplate template) {
            DungeonCellBuildState buildState = new DungeonCellBuildState();
            buildState.builder = this;
            buildState.cell = cell;
            buildState.rng = rng;
            buildState.container = new GameObject(string.Format("Cell ({0},{1})", cell.data.x, cell.data.y)).transform;
            buildState.container.parent = rootTransform;
            buildState.roomScale = kRoomScale;
            buildState.width = cell.template.width;
            buildState.height = cell.template.height;
            buildState.scaledWidth = kRoomScale * cell.template.width;
            buildState.scaledHeight = kRoomScale * cell.template.height;
            buildState.position = new Vector3(cell.worldRect.x, position.y, cell.worldRect.y);
            buildState.patrolData = new PreparedPatrolData();
            buildState.debugToggles = new DebugToggles();
            return buildState;
        }

        /// <summary>
        /// The opening on side dir of cell. Left and right are as seen looking out through it;
        /// the inner corners lie on the cell's edge and the outer ones one cell further out.
        /// </summary>
        protected DungeonEntrance CreateEntrance(LevelCell cell, RoomTemplate.Direction dir, float cellSize) {
            DungeonEntrance opening = new DungeonEntrance();
            opening.cell = cell;
            opening.direction = dir;
            opening.ccwDirection = (RoomTemplate.DirectionToInt(dir) + 3) % 4;

            Vector3 outward = DirectionVector(dir);
            Vector3 left = DirectionVector(RoomTemplate.IntToDirection(opening.ccwDirection));
            Vector3 center = new Vector3(cell.worldRect.center.x, position.y, cell.worldRect.center.y);
            float half = cellSize * 0.5f;
            opening.edge = center + outward * half;
            opening.innerLeftCorner = opening.edge + left * half;
            opening.innerRightCorner = opening.edge - left * half;
            opening.outerLeftCorner = opening.innerLeftCorner + outward * cellSize;
            opening.outerRightCorner = opening.innerRightCorner + outward * cellSize;
            return opening;
        }

        protected static Vector3 DirectionVector(RoomTemplate.Direction dir) {
            switch (dir) {
                case RoomTemplate.Direction.North: return Vector3.forward;
                case RoomTemplate.Direction.East: return Vector3.right;
                case RoomTemplate.Direction.South: return -Vector3.forward;
                case RoomTemplate.Direction.West: return -Vector3.right;
            }
            return Vector3.zero;
        }
    }
}
