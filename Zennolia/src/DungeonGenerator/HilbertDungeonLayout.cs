/*
 * Lays the path along a Hilbert curve. The grid sits at a random offset inside a larger
 * power-of-two curve square, and the curve is walked index by index, keeping only the cells inside
 * the grid, stored in grid space. When the curve leaves the grid and comes back, the path is cut
 * back to the last cell next to the re-entry point, so neighbouring path cells stay adjacent. The
 * entrance and exit point at the curve cells just before and after the path, and they are adjusted
 * at a corner when they match.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DungeonGenerator {
    public class HilbertDungeonLayout : DungeonLayout {
        /// <summary>
        /// The side length of the curve square, set by each Generate call. The direction methods
        /// and GetPointAtHilbertCurveIndex read it, so they rely on Generate having run.
        /// </summary>
        public int curveDimension;
        public int firstHilbertCurveIndex { get; private set; }

        protected bool cachedRnd;

        public static readonly int kMinCurveDimension = 8;

        public HilbertDungeonLayout(int gridWidth, int gridHeight) : base(gridWidth, gridHeight) {
        }

        protected RoomTemplate.Direction GetEntranceDirection() {
            if (this.generatedPath.Count == 0) {
                return (RoomTemplate.Direction)(-1);
            }

            int x0 = (int)this.generatedPath[0].x;
            int y0 = (int)this.generatedPath[0].y;

            int x1 = 0;
            int y1 = 0;

            // Curve index 0 has no predecessor, so an outward edge direction is picked; otherwise
            // the previous curve cell gives the direction.
            int i0 = HilbertCurve.XYToD(this.curveDimension, x0 + (int)this.gridOffset.x, y0 + (int)this.gridOffset.y);
            if (i0 == 0) {
                PickRandomExitDirection(x0, y0, out x1, out y1, this.cachedRnd);
            } else {
                GetPointAtHilbertCurveIndex(i0 - 1, ref x1, ref y1); // Returns a value in gridspace
            }

            return RoomTemplate.GetDirectionTo(x0, y0, x1, y1);
        }

        protected RoomTemplate.Direction GetExitDirection() {
            if (this.generatedPath.Count == 0) {
                return (RoomTemplate.Direction)(-1);
            }

            int x0 = (int)this.generatedPath[this.generatedPath.Count - 1].x;
            int y0 = (int)this.generatedPath[this.generatedPath.Count - 1].y;

            int x1 = x0;
            int y1 = y0;

            int i0 = HilbertCurve.XYToD(this.curveDimension, x0 + (int)this.gridOffset.x, y0 + (int)this.gridOffset.y);
            int iLast = curveDimension * curveDimension - 1;
            // The last index of an n by n curve is n*n - 1, for example 63 for n 8, and it has no
            // successor.
            if (i0 == iLast) {
                PickRandomExitDirection(x0, y0, out x1, out y1, this.cachedRnd);
            } else {
                GetPointAtHilbertCurveIndex(i0 + 1, ref x1, ref y1); // Returns a value in gridspace
            }

            return RoomTemplate.GetDirectionTo(x0, y0, x1, y1);
        }

        public override List<Vector2> Generate(int seed) {
            RNG localRng = new RNG(seed);

            this.cachedRnd = localRng.Range(0.0f, 1.0f) <= 0.5f;
            this.generatedPath = new List<Vector2>();

            int gridSizeTotal = this.gridWidth * this.gridHeight;

            int largerDimension = Mathf.Max(this.gridWidth, this.gridHeight);

            // Example: a 6-wide grid gives a side of at least 8, and since 8 <= 6 + 2, the check
            // below recomputes the side from 9.
            this.curveDimension = Mathf.Max(MathUtils.NearestPowerOfTwo(largerDimension), kMinCurveDimension);

            if (this.curveDimension <= (largerDimension + 2)) {
                // The close the hilbert curve is to the grid size; the more predicable the
                // shape of the map is. To avoid maps that look too much 'the same', we'll
                // try to bump it up and force the grid to be 'within' (and not surrounded by)
                // the hilbert curve.
                this.curveDimension = MathUtils.NearestPowerOfTwo(this.curveDimension + 1);
            }

            // Each offset ranges up to the curve side minus the grid's size plus one. This keeps
            // the grid inside the curve square when Range's upper bound is exclusive.
            this.gridOffset.x = localRng.Range(0, this.curveDimension - this.gridWidth + 1);
            this.gridOffset.y = localRng.Range(0, this.curveDimension - this.gridHeight + 1);

            int hilbertIndex = 0;

            int hx = 0;
            int hy = 0;

            // Walks from index 0 to the first curve cell inside the grid; that index becomes
            // firstHilbertCurveIndex.
            while (!GridContains(hx, hy)) {
                hilbertIndex += 1;
                HilbertCurve.DToXY(this.curveDimension, hilbertIndex, ref hx, ref hy);
            }

            this.firstHilbertCurveIndex = hilbertIndex;

            this.generatedPath.Add(new Vector2(hx - this.gridOffset.x, hy - this.gridOffset.y));

            int pathPoints = 1;
            bool pendingJump = false;
            // pathPoints counts every in-grid cell visited, including cells later cut away. The
            // loop stops once all gridWidth*gridHeight cells have been seen, so the final path can
            // be shorter.
            while (pathPoints < gridSizeTotal) {
                hilbertIndex += 1;
                HilbertCurve.DToXY(this.curveDimension, hilbertIndex, ref hx, ref hy);

                if (GridContains(hx, hy)) {
                    if (pendingJump) {

                        // Find nearest neighbor cell in grid, and break out from there
                        for (int j = (this.generatedPath.Count - 1); j >= 0; j--) {
                            int x1 = (int)(this.generatedPath[j].x + this.gridOffset.x);
                            int y1 = (int)(this.generatedPath[j].y + this.gridOffset.y);
                            if (AreNeighborCells(hx, hy, x1, y1)) {
                                this.generatedPath.RemoveRange(j + 1, this.generatedPath.Count - j - 1);
                                pendingJump = false;
                                break;
                            }

                        }

                        // No neighbouring cell was found, so the path restarts at the re-entry
                        // cell.
                        if (pendingJump) {
                            this.generatedPath.Clear();
                        }

                        pendingJump = false;
                    }

                    // Add point in grid-space
                    this.generatedPath.Add(new Vector2(hx - this.gridOffset.x, hy - this.gridOffset.y));
                    pathPoints++;
                } else {
                    // A jump took place, do path correction on next cell in grid available
                    pendingJump = true;
                }

            }

            this.entranceDirection = this.GetEntranceDirection();
            this.exitDirection = this.GetExitDirection();

            // Only one end is changed, and only when it lies on a grid corner. If neither end is a
            // corner, the two directions stay equal.
            if (this.entranceDirection == this.exitDirection) {
                int px;
                int py;
                int pxLast;
                int pyLast;

                px = (int)this.generatedPath[0].x;
                py = (int)this.generatedPath[0].y;

                pxLast = (int)this.generatedPath[this.generatedPath.Count - 1].x;
                pyLast = (int)this.generatedPath[this.generatedPath.Count - 1].y;

                // Unfortunately, instanced levels are (currently) required to have entrance and exit
                // keys going opposite directions. So, find the first spot on the grid we saw the doors,
                // and adjust as necessary.
                if (IsCornerPoint(px, py)) {
                    this.entranceDirection = FindComplimentaryDirection(px, py, this.entranceDirection);
                } else if (IsCornerPoint(pxLast, pyLast)) {
                    this.exitDirection = FindComplimentaryDirection(pxLast, pyLast, this.exitDirection);
                }
            }

            return this.generatedPath;
        }

        /// <summary>
        /// The result can lie outside the grid, even negative, which lets the direction methods
        /// point off the grid.
        /// </summary>
        public void GetPointAtHilbertCurveIndex(int index, ref int x, ref int y) {
            HilbertCurve.DToXY(this.curveDimension, index, ref x, ref y);
            x = x - (int)this.gridOffset.x;
            y = y - (int)this.gridOffset.y;
        }

        protected bool IsCornerPoint(int x, int y) {
            if (x == 0 && y == 0) { return true; }
            if (x == (this.gridWidth - 1) && y == 0) { return true; }
            if (x == (this.gridWidth - 1) && y == (this.gridHeight - 1)) { return true; }
            if (x == 0 && y == (this.gridHeight - 1)) { return true; }
            return false;
        }

        /// <summary>
        /// Tries the directions after dir in DirectionToInt order, wrapping round, and returns the
        /// first whose step leaves the grid. The fourth try is dir itself, so dir comes back if
        /// none works. At (0,0) on a grid wider and taller than one cell, only South and West leave
        /// it.
        /// </summary>
        protected RoomTemplate.Direction FindComplimentaryDirection(int startX, int startY, RoomTemplate.Direction dir) {
            int dirInt = RoomTemplate.DirectionToInt(dir);

            // Check the other 3 directions and attempt to find one that doesn't correspond to a door.
            for (int i = 1; i <= 4; ++i) {
                RoomTemplate.Direction candidateDirection = RoomTemplate.IntToDirection((dirInt + i) % 4);

                int x = startX;
                int y = startY;

                this.StepPointInDirection(ref x, ref y, candidateDirection);
                if (!this.IsPointOnGrid(x, y)) {
                    // We found a direction that pointed off grid. This means the dungeon exits.
                    // There's no door for this to point to.
                    return candidateDirection;
                }
            }

            return dir;
        }

        /// <summary>
        /// North adds 1 to y and South subtracts 1; any other value leaves the point as is.
        /// </summary>
        protected void StepPointInDirection(ref int x, ref int y, RoomTemplate.Direction dir) {
            switch (dir) {
                case RoomTemplate.Direction.North:
                    y += 1;
                    break;
                case RoomTemplate.Direction.East:
                    x += 1;
                    break;
                case RoomTemplate.Direction.South:
                    y -= 1;
                    break;
                case RoomTemplate.Direction.West:
                    x -= 1;
                    break;
            }
        }

        /// <summary>
        /// Checks grid space starting from 0, unlike GridContains, which checks curve space shifted
        /// by gridOffset.
        /// </summary>
        protected bool IsPointOnGrid(int x, int y) {
            return x < this.gridWidth && x >= 0 && y < this.gridHeight && y >= 0;
        }
    }
}
