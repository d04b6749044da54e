using System.Collections.Generic;
using UnityEngine;

namespace DungeonGenerator {
    /// <summary>
    /// One dungeon instance: the recipe it was built from, the level it became and its builder.
    /// </summary>
    public class DungeonDefinition {
        public Level level;
        public DungeonTemplate template;
        public DungeonBuilder builder;

        /// <summary>
        /// The cell of the level whose area holds the position (in the XZ plane), or null.
        /// </summary>
        public LevelCell GetCellFromPosition(Vector3 position) {
            Vector2 point = new Vector2(position.x, position.z);
            foreach (LevelCell cell in level.cells)
                if (cell != null && cell.worldRect.Contains(point))
                    return cell;
            return null;
        }

        /// <summary>
        /// Fills path with the shortest walk through the cells' doors from start to end, both
        /// included; it stays empty when end can't be reached.
        /// </summary>
        public void GetPathBetweenCells(LevelCell start, LevelCell end, List<LevelCell> path) {
            if (start == null || end == null)
                return;
            Dictionary<LevelCell, LevelCell> cameFrom = new Dictionary<LevelCell, LevelCell>();
            Queue<LevelCell> open = new Queue<LevelCell>();
            cameFrom[start] = null;
            open.Enqueue(start);
            while (open.Count > 0) {
                LevelCell cell = open.Dequeue();
                if (cell == end) {
                    for (LevelCell c = end; c != null; c = cameFrom[c])
                        path.Insert(0, c);
                    return;
                }
                foreach (LevelCell next in cell.edges)
                    if (next != null && !cameFrom.ContainsKey(next)) {
                        cameFrom[next] = cell;
                        open.Enqueue(next);
                    }
            }
        }
    }
}
