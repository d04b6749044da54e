/*
 * Builds a two-row path running left to right, reading the binary digits of a seeded random number
 * to decide, column by column, whether the path sits in row 0 or row 1. The entrance and exit
 * directions are then taken from the first and last path cells.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DungeonGenerator {
    public class BinaryDungeonLayout : DungeonLayout {
        protected bool cachedRnd;

        public BinaryDungeonLayout(int gridWidth, int gridHeight) : base(gridWidth, gridHeight) {
        }

        /// <summary>
        /// The first cell always has x 0, so the outward step is west unless that cell is also on
        /// the top or bottom row, where cachedRnd picks between west and a vertical step.
        /// </summary>
        protected RoomTemplate.Direction GetEntranceDirection() {
            if (this.generatedPath.Count == 0) {
                return (RoomTemplate.Direction)(-1);
            }

            int x0 = (int)this.generatedPath[0].x;
            int y0 = (int)this.generatedPath[0].y;

            int x1;
            int y1;

            this.PickRandomExitDirection(x0, y0, out x1, out y1, this.cachedRnd);

            return RoomTemplate.GetDirectionTo(x0, y0, x1, y1);
        }

        /// <summary>
        /// The last cell need not touch an edge; for an inner cell PickRandomExitDirection steps x
        /// + 1 or y + 1 depending on cachedRnd.
        /// </summary>
        protected RoomTemplate.Direction GetExitDirection() {
            if (this.generatedPath.Count == 0) {
                return (RoomTemplate.Direction)(-1);
            }

            int x0 = (int)this.generatedPath[this.generatedPath.Count - 1].x;
            int y0 = (int)this.generatedPath[this.generatedPath.Count - 1].y;

            int x1;
            int y1;

            this.PickRandomExitDirection(x0, y0, out x1, out y1, this.cachedRnd);

            return RoomTemplate.GetDirectionTo(x0, y0, x1, y1);
        }

        public override List<Vector2> Generate(int seed) {
            RNG localRng = new RNG(seed);

            this.cachedRnd = localRng.Range(0.0f, 1.0f) <= 0.5f;
            this.generatedPath = new List<Vector2>();

            List<bool> bitsFromInt = new List<bool>();
            // n is at least 8, so it has at least four bits; its leading bit, which the path
            // skips, is always 1.
            for (int n = localRng.Range(8, 128); n != 0; n >>= 1) {
                bitsFromInt.Add((n & 1) == 1);
            }

            bitsFromInt.Reverse();

            int x = 0;
            int y = bitsFromInt[1] ? 1 : 0;
            this.generatedPath.Add(new Vector2(x, y));

            for (int i = 2; i < bitsFromInt.Count; ++i) {
                int bit = bitsFromInt[i] ? 1 : 0;

                // A change of bit first adds a vertical step in the same column, so consecutive
                // cells stay neighbours: n 13 (1101) gives (0,1), (0,0), (1,0), (1,1), (2,1) on a
                // grid at least 3 wide and 2 tall.
                if (y != bit) {
                    y = bit;
                    this.generatedPath.Add(new Vector2(x, y));
                } else {
                    y = bit;
                }

                x++;
                if (x >= this.gridWidth || y >= this.gridHeight) {
                    break;
                }

                this.generatedPath.Add(new Vector2(x, y));
            }

            this.entranceDirection = this.GetEntranceDirection();
            this.exitDirection = this.GetExitDirection();

            return this.generatedPath;
        }

        protected int GetLengthFromSeed(int seed) {
            return seed;
        }
    }
}
