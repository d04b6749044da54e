using UnityEngine;
using System.Collections.Generic;

namespace DungeonGenerator {
    /// <summary>
    /// Base class for generating the path of rooms across the grid of a dungeon level,
    /// along with the directions of its entrance and exit.
    /// </summary>
    public abstract class DungeonLayout {
        public int gridWidth;
        public int gridHeight;

        public List<Vector2> generatedPath;

        // An offset into the grid to begin drawing the level layout.
        public Vector2 gridOffset = new Vector2(0, 0);

        public DungeonLayout(int gridWidth, int gridHeight) {
            this.gridWidth = gridWidth;
            this.gridHeight = gridHeight;
            this.generatedPath = new List<Vector2>();
        }

        public abstract List<Vector2> Generate(int seed);

        /// <summary>
        /// Binary needs two rows, so height 1 falls back to Linear. Any type not listed falls
        /// through to Hilbert.
        /// </summary>
        public static DungeonLayout Create(DungeonLayoutType layoutType, int gridWidth, int gridHeight) {
            // Not valid, create a linear one
            if (layoutType == DungeonLayoutType.Binary && gridHeight == 1) {
                layoutType = DungeonLayoutType.Linear;
            }

            switch (layoutType) {
                case DungeonLayoutType.Linear:
                    return new LinearDungeonLayout(gridWidth, gridHeight);
                case DungeonLayoutType.Binary:
                    return new BinaryDungeonLayout(gridWidth, gridHeight);
                case DungeonLayoutType.Hilbert:
                default:
                    return new HilbertDungeonLayout(gridWidth, gridHeight);
            }
        }

        public RoomTemplate.Direction entranceDirection { get; protected set; }
        public RoomTemplate.Direction exitDirection { get; protected set; }

        public void SetEntranceOverride(RoomTemplate.Direction overrideDirection) {
            this.entranceDirection = overrideDirection;
        }

        public void SetExitOverride(RoomTemplate.Direction overrideDirection) {
            this.exitDirection = overrideDirection;
        }

        /// <summary>
        /// Picks the cell beyond the grid edge next to (x0,y0), so a door there leads off the grid.
        /// On a single edge the step goes straight out. At a corner, cachedRnd chooses horizontal
        /// or vertical. On a 4x4 grid, (0,2) gives (-1,2), and the corner (3,3) with cachedRnd true
        /// gives (4,3). A cell on no edge steps to +x or +y.
        /// </summary>
        protected void PickRandomExitDirection(int x0, int y0, out int x1, out int y1, bool cachedRnd = true) {
            bool nw = x0 == 0;
            bool ne = x0 == gridWidth - 1;
            bool nn = y0 == 0;
            bool ns = y0 == gridHeight - 1;

            x1 = x0;
            y1 = y0;

            if ((nw || ne) && !(nn || ns)) {
                x1 = x0 + ((nw == true) ? -1 : 1);
            } else if ((nn || ns) && !(nw || ne)) {
                y1 = y0 + ((nn == true) ? -1 : 1);
            } else {
                if (cachedRnd) {
                    x1 = x0 + ((nw == true) ? -1 : 1);
                } else {
                    y1 = y0 + ((nn == true) ? -1 : 1);
                }
            }
        }

        protected bool GridContains(int x, int y) {
            return (x >= gridOffset.x) && (x < (gridOffset.x + gridWidth)) && (y >= gridOffset.y) && (y < (gridOffset.y + gridHeight));
        }

        /// <summary>
        /// Diagonals and the same cell do not count as neighbours.
        /// </summary>
        protected bool AreNeighborCells(int x0, int y0, int x1, int y1) { // {x1,y1} must be snapped to grid already.
            if ((x0 == x1) && (y0 == (y1 - 1) || y0 == (y1 + 1))) { // Cell above or below in the grid
                return true;
            }
            if ((y0 == y1) && (x0 == (x1 - 1) || x0 == (x1 + 1))) { // Cell to the left or right in the grid
                return true;
            }
            return false;
        }
    }
}
