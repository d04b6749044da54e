/*
 * Lays the path as a single row from (0,0) to (gridWidth-1,0), entered from the west and left to
 * the east, using neither the seed nor gridHeight.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DungeonGenerator {
    public class LinearDungeonLayout : DungeonLayout {
        public LinearDungeonLayout(int gridWidth, int gridHeight) : base(gridWidth, gridHeight) {
        }

        public override List<Vector2> Generate(int seed) {
            this.generatedPath = new List<Vector2>();

            this.entranceDirection = RoomTemplate.Direction.West;
            this.exitDirection = RoomTemplate.Direction.East;

            // With a gridWidth of 0 or less, the path stays empty.
            for (int i = 0; i < this.gridWidth; ++i) {
                this.generatedPath.Add(new Vector2(i, 0));
            }

            return this.generatedPath;
        }

        protected int GetLengthFromSeed(int seed) {
            return seed;
        }
    }
}
