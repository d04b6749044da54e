using System.Collections;
using UnityEngine;

namespace DungeonGenerator {
    /// <summary>
    /// Builds a dungeon's geometry for its builder: the fill around the cells, the inside and
    /// foreground of each cell and the region that keeps things out of the walls.
    /// </summary>
    public abstract class LevelGeometryConstructor {
        protected DungeonBuilder dungeonBuilder;
        protected RNG rng;

        public LevelGeometryConstructor(DungeonBuilder dungeonBuilder, RNG rng) {
            this.dungeonBuilder = dungeonBuilder;
            this.rng = rng;
        }

        public virtual float kForegroundLayerMaxHeight { get { return 0.0f; } }
        public virtual float kForegroundLayerMinHeight { get { return 0.0f; } }
        protected virtual GameObjectReference fillPrefab { get { return null; } }

        /// <summary>
        /// Puts one fill piece, scaled to a cell, on every grid slot the path leaves empty, one
        /// slot per frame. The pieces map their own textures, so uvsInWorldSpace changes nothing here.
        /// </summary>
        public virtual IEnumerator CreateDungeonExterior(Level level, bool uvsInWorldSpace = true) {
            GameObject prefab = fillPrefab;
            if (prefab == null) {
                yield break;
            }
            float cellSize = DungeonBuilder.kRoomScale * dungeonBuilder.dungeonDef.template.theme.roomSize;
            Vector3 offset = dungeonBuilder.position;
            Transform parent = new GameObject("Exterior").transform;
            parent.parent = dungeonBuilder.rootTransform;
            for (int i = 0; i < level.width; ++i) {
                for (int j = 0; j < level.height; ++j) {
                    if (level.cells[i, j] != null) {
                        continue;
                    }
                    GameObject fill = GameObject.Instantiate<GameObject>(prefab, offset + new Vector3((i + 0.5f) * cellSize, 0.0f, (j + 0.5f) * cellSize), Quaternion.identity);
                    fill.transform.parent = parent;
                    fill.transform.localScale = new Vector3(cellSize, 1.0f, cellSize);
                    yield return null;
                }
            }
        }

        public abstract void CreateAsteroidNullRegionCollider(GameObject region, float dungeonWidth, float dungeonHeight, float radiusPadding);
        public abstract void CreateCellForeground(DungeonCellBuildState buildState, RoomTemplateForegroundLayer foregroundLayer);
        public abstract IEnumerator CreateCellInterior(DungeonCellBuildState buildState);
    }
}
