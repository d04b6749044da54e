/*
 * Builds the space-hulk style of level geometry and defines the room-template editor layers it
 * reads. SpaceHulkGeometryConstructor turns a cell's adjustment layer into floor panels: 2x1 and
 * 2x2 panels first, up to roughly 40% of the tiles, then 1x1 panels for what is left. It also
 * scatters foreground decoration at a fixed height, adds one box collider per occupied cell for
 * the null region, and places exterior walls, corners, decorations and entrance endcaps around the
 * level grid. RoomTemplateAdjustmentLayer keeps an editable raw bool grid plus a rotated copy, and
 * GetJaggedArray hands that copy to the constructor. The angled-node layers keep a dictionary of
 * per-cell nodes; the barricade layer moves them into world space in Prepare and instantiates
 * barricade obstacles in Apply.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGenerator {

    /// <summary>
    /// Level constructor for the space-hulk theme. Prefabs come from the assets field, which must
    /// be assigned before any build method runs.
    /// </summary>
    public class SpaceHulkGeometryConstructor : LevelGeometryConstructor {

        /// <summary>
        /// Prefab sets for panels, decorations, walls, corners and endcaps. Most methods index
        /// these arrays directly.
        /// </summary>
        public SpaceHulkAssets assets;
        /// <summary>
        /// Fraction of a cell's open tiles that the large-panel pass aims to cover before the 1x1
        /// fill pass takes over.
        /// </summary>
        public static readonly float kLargePanelAllotment = 0.4f;
        /// <summary>
        /// Chance that a large panel tries to grow from 2x1 to 2x2. It only grows if both tiles in
        /// the next row are also open.
        /// </summary>
        public static readonly float k2x2PanelProbability = 0.75f;
        /// <summary>
        /// World Y at which the exterior walls, corners, decorations and endcaps are placed.
        /// </summary>
        public static readonly float kExteriorObjectHeight = 15.0f;
        /// <summary>
        /// Threshold that an rng roll in [0,1) must fall below for an exterior wall edge to get a
        /// decoration. At 1.0 every roll below 1 passes.
        /// </summary>
        public static readonly float kExteriorDecoSpawnRate = 1.0f;
        /// <summary>
        /// Upper bound of the random vertical jitter added to each floor panel's local Y, so panels
        /// do not sit perfectly flush.
        /// </summary>
        public static readonly float kRandomPanelHeightOffset = 3.0f;

        public SpaceHulkGeometryConstructor(DungeonBuilder dungeonBuilder, RNG rng) : base(dungeonBuilder, rng) {
        }

        //-----------------------------------------------------

        #region Common Implementations
        
        public override float kForegroundLayerMaxHeight { get { return 16.0f; } }
        /// <summary>
        /// Both bounds are 16. CreateCellForeground places decorations at
        /// kForegroundLayerMaxHeight, which matches the y=16 note there.
        /// </summary>
        public override float kForegroundLayerMinHeight { get { return 16.0f; } }
        /// <summary>
        /// Prefab the base constructor uses for fill, taken from the theme assets.
        /// </summary>
        protected override GameObjectReference fillPrefab { get { return assets.fillPrefab; } }

        /// <summary>
        /// Bounds start at the origin and are 10% larger than the dungeon in each axis. For
        /// example, 100 x 50 gives a 110 x 55 rect. radiusPadding does not enter the result.
        /// </summary>
        public static Rect GetDungeonBounds(float dungeonWidth, float dungeonHeight, float radiusPadding) {
            return new Rect(0, 0, dungeonWidth * 1.1f, dungeonHeight * 1.1f);
        }

        #endregion

        //-----------------------------------------------------

        #region Dungeon Exterior

        public override IEnumerator CreateDungeonExterior(Level level, bool uvsInWorldSpace = true) {
            // Passes false for uvsInWorldSpace whatever the caller supplies, so this theme's
            // exterior never uses world-space UVs.
            return base.CreateDungeonExterior(level, false);
        }

        /// <summary>
        /// Adds one child BoxCollider per occupied cell of the level grid, all parented under
        /// region and sharing its layer. Together they cover the occupied area instead of one shape
        /// covering everything.
        /// </summary>
        public override void CreateAsteroidNullRegionCollider(GameObject region, float dungeonWidth, float dungeonHeight, float radiusPadding) {
            var cells = dungeonBuilder.dungeonDef.level.cells;
            int width = dungeonBuilder.dungeonDef.level.width;
            int height = dungeonBuilder.dungeonDef.level.height;
            for (int i = 0; i < width; ++i) {
                for (int j = 0; j < height; ++j) {
                    // Null entries are empty grid slots and get no collider.
                    if (cells[i, j] == null) {
                        continue;
                    }
                    GameObject subRegion = new GameObject("Subregion");
                    subRegion.layer = region.layer;
                    subRegion.transform.parent = region.transform;
                    var box = subRegion.AddComponent<BoxCollider>();
                    var rect = cells[i, j].worldRect;
                    // The factor 1.1 enlarges the box. For example, a 10 x 10 cell rect becomes an
                    // 11 x 11 box, so neighbouring boxes overlap slightly.
                    float shrinkage = 1.1f;
                    rect.width *= shrinkage;
                    rect.height *= shrinkage;
                    // The rect's 2D height maps to the box's Z depth. The box is a fixed 30 units
                    // tall.
                    box.size = new Vector3(rect.width, 30.0f, rect.height);
                    // The box is centred on the unscaled cell rect, so the 10% growth spreads
                    // evenly on all sides. The rect's Y maps to world Z.
                    subRegion.transform.position = new Vector3(cells[i, j].worldRect.center.x, 0.0f, cells[i, j].worldRect.center.y);
                }
            }
        }

        /// <summary>
        /// Instantiates one random fgDeco prefab at each true tile of the foreground layer, under a
        /// new "Foreground" child of the cell container, scaled with the room.
        /// </summary>
        public override void CreateCellForeground(DungeonCellBuildState buildState, RoomTemplateForegroundLayer foregroundLayer) {
            /**
             * floor is attached to container which is at y=0
             * foreground then needs to be added at y=16
             */

            var data = foregroundLayer.GetJaggedArray();
            // scale is the ratio of this cell's room scale to the base scale. For example, 8 over
            // a base of 4 gives 2, which sets the prefab's uniform localScale.
            float roomScale = buildState.roomScale;
            float scale = roomScale / DungeonBuilder.kBaseRoomScale;

            //Access the bound and apply offset based on rotation
            int xAxisBound = 0;
            // Rotated cells shift the tile origin by one tile on the affected axes. At 180
            // degrees, tile (2,3) with roomScale 4 lands at x=(2-1)*4=4 and z=(3-1)*4=8 from
            // buildState.position.
            int yAxisBound = 0;
            // rotAngle is floored, so only values that floor to exactly 90, 180 or 270 add an
            // offset. Every other angle uses no offset.
            switch (Mathf.FloorToInt(buildState.cell.rotAngle)) {
                case 90:
                    yAxisBound--;
                    break;
                case 180:
                    xAxisBound--;
                    yAxisBound--;
                    break;
                case 270:
                    xAxisBound--;
                    break;
            }

            // The decoration array is copied into a list once per cell, and each tile picks an
            // index from it. This uses UnityEngine.Random, not the constructor's rng.
            List<GameObject> decos = new List<GameObject>(assets.fgDeco.Array());
            Transform parent = new GameObject("Foreground").transform;
            parent.parent = buildState.container;
            for (int i = 0; i < buildState.width; ++i) {
                for (int j = 0; j < buildState.height; ++j) {
                    if (!data[i][j])
                        continue;
                    int deco = UnityEngine.Random.Range(0, decos.Count);
                    // Unlike the interior panels, this position is not centred on the tile (there
                    // is no +0.5). The tile index times roomScale is used directly.
                    Vector3 pos = buildState.position + new Vector3((i + xAxisBound) * roomScale, kForegroundLayerMaxHeight, (j + yAxisBound) * roomScale);
                    GameObject obj = GameObject.Instantiate<GameObject>(decos[deco], pos, Quaternion.identity);
                    obj.transform.parent = parent;
                    obj.transform.localScale = new Vector3(scale, scale, scale);
                }
            }
        }

        #endregion

        //-----------------------------------------------------

        #region Dungeon Interior

        public override IEnumerator CreateCellInterior(DungeonCellBuildState buildState) {
            // Coroutine that covers each open tile of the cell's adjustment layer with floor
            // panels under a "Panels" child registered in environmentPieces. It fills large panels
            // first, then 1x1 panels, and all the work happens in the first MoveNext.
            var template = buildState.cell.template;
            int buildWidth = buildState.width;
            int buildHeight = buildState.height;
            float roomScale = buildState.roomScale;
            float scale = roomScale / DungeonBuilder.kBaseRoomScale;

            // GetJaggedArray builds a fresh array, so clearing tiles below marks them as used
            // without touching the template layer.
            var data = template.adjustmentLayer.GetJaggedArray();
            var panelsTr = new GameObject("Panels").transform;
            buildState.cell.environmentPieces.Add(panelsTr.gameObject);
            panelsTr.parent = buildState.container;
            // Panels use local positions relative to this transform, which sits at the cell's
            // build position.
            panelsTr.position = buildState.position;

            //Number of tiles, and large panel candidates excluding boundary tiles
            var largePanelCandidates = new List<IntVec2Ref>();
            float numTiles = 0;
            for (int i = 0; i < buildWidth; ++i) {
                for (int j = 0; j < buildHeight; ++j) {
                    // A tile counts as open when its adjustment value is true.
                    if (!data[i][j])
                        continue;
                    ++numTiles;

                    // Candidates exclude the last column and row, so pick.x + 1 and pick.y + 1 are
                    // always valid indices in the pass below.
                    if (i < buildWidth - 1 && j < buildHeight - 1)
                        largePanelCandidates.Add(new IntVec2Ref(i, j));
                }
            }

            //Add large panels
            int tilesUsed = 0;
            // The budget truncates. With 10 open tiles, maxUsed is 4, and because the loop tests
            // with <= it can run until tilesUsed reaches 6 with 2x1 panels or 8 with 2x2 panels.
            int maxUsed = (int)(kLargePanelAllotment * numTiles);
            while (tilesUsed <= maxUsed && largePanelCandidates.Count > 0) {
                int pickIndex = Random.Range(0, largePanelCandidates.Count);
                var pick = largePanelCandidates[pickIndex];
                // A candidate whose pair is no longer open, because it was never open or an
                // earlier panel took it, is dropped without placing anything.
                if (!data[pick.x][pick.y] || !data[pick.x + 1][pick.y]) {
                    largePanelCandidates.RemoveAt(pickIndex);
                    continue;
                }
                bool is2x2 = false;
                // The 2x2 roll only matters if both tiles one row up are still open. Otherwise the
                // panel stays 2x1.
                if (Random.Range(0.0f, 1.0f) < k2x2PanelProbability) {
                    if (data[pick.x + 1][pick.y + 1] && data[pick.x][pick.y+1])
                        is2x2 = true;
                }
                // Tiles are marked used before any prefab check, so they stay consumed and skip
                // the 1x1 pass even when no large prefab exists.
                data[pick.x][pick.y] = data[pick.x + 1][pick.y] = false;
                tilesUsed += 2;

                GameObjectReference panelPrefab = null;
                // The offsets are in tiles. After the extra 0.5 added at placement, a 2x1 panel at
                // pick (3,2) centres at (4, 2.5) x roomScale, on the shared edge of its two tiles.
                // A 2x2 panel centres at (4, 3) x roomScale, on the shared corner of its four
                // tiles.
                float panelTileOffsetX = (float)pick.x + .5f;
                float panelTileOffsetY = (float)pick.y;
                if (is2x2) {
                    data[pick.x][pick.y + 1] = data[pick.x + 1][pick.y + 1] = false;
                    tilesUsed += 2;
                    if (assets.panelPrefabs2x2.Length > 0) {
                        panelPrefab = assets.panelPrefabs2x2[Random.Range(0, assets.panelPrefabs2x2.Length)];
                    }
                    panelTileOffsetY += .5f;
                }
                else if (assets.panelPrefabs2x1.Length > 0) {
                    panelPrefab = assets.panelPrefabs2x1[Random.Range(0, assets.panelPrefabs2x1.Length)];
                }
                if (panelPrefab != null) {
                    GameObject panel = GameObject.Instantiate<GameObject>(panelPrefab);
                    panel.transform.parent = panelsTr;
                    panel.transform.localPosition = new Vector3(
                        (panelTileOffsetX + .5f) * roomScale,
                        Random.Range(.0f, kRandomPanelHeightOffset),
                        (panelTileOffsetY + .5f) * roomScale);
                    panel.transform.localScale = new Vector3(scale, scale, scale);
                }
                // Each candidate is used at most once, and removing it guarantees the loop ends
                // once the list empties.
                largePanelCandidates.RemoveAt(pickIndex);
            }

            //Fill the rest with single panels
            for (int i = 0; i < buildWidth; ++i) {
                for (int j = 0; j < buildHeight; ++j) {
                    // Only tiles left open by the large-panel pass get a 1x1 panel, centred on the
                    // tile.
                    if (!data[i][j])
                        continue;
                    GameObject panel = GameObject.Instantiate<GameObject>(assets.panelPrefabs1x1[Random.Range(0, assets.panelPrefabs1x1.Length)]);
                    panel.transform.parent = panelsTr;
                    panel.transform.localPosition = new Vector3((i + .5f) * roomScale, Random.Range(.0f, kRandomPanelHeightOffset), (j + .5f) * roomScale);
                    panel.transform.localScale = new Vector3(scale, scale, scale);
                }
            }

            // There are no yield points, so the whole build finishes on the first step of the
            // enumerator.
            yield break;
        }

        #endregion

        //-----------------------------------------------------

        #region Utility
        protected void CreateDungeonEndcap(DungeonEntrance entrance) {
            // Places the left and right endcap prefabs at an entrance's two outer corners, raised
            // to kExteriorObjectHeight and rotated to face the entrance direction.
            float angle = 0.0f;
            Vector3 entranceOffset = Vector3.zero;
            Vector3 heightOffset = new Vector3(0.0f, kExteriorObjectHeight, 0.0f);
            // The endcap shift is two room scales, independent of the theme's room size.
            float cellSize = DungeonBuilder.kRoomScale * 2.0f;
            // Each direction picks a facing angle and an offset along the entrance edge. For
            // North, the left corner moves +x and the right corner moves -x by cellSize, pulling
            // both endcaps inward along the edge.
            switch (entrance.direction) {
                case RoomTemplate.Direction.North:
                    angle = 0.0f;
                    entranceOffset.x = cellSize;
                    break;
                case RoomTemplate.Direction.East:
                    angle = 90.0f;
                    entranceOffset.z = -cellSize;
                    break;
                case RoomTemplate.Direction.South:
                    angle = 180.0f;
                    entranceOffset.x = -cellSize;
                    break;
                case RoomTemplate.Direction.West:
                    angle = 270.0f;
                    entranceOffset.z = cellSize;
                    break;
            }
            Quaternion rot = Quaternion.AngleAxis(angle, Vector3.up);
            Vector3 leftCorner = entrance.outerLeftCorner + entranceOffset + heightOffset;
            // The offset is subtracted here, so the right corner moves the opposite way to the
            // left one.
            Vector3 rightCorner = entrance.outerRightCorner - entranceOffset + heightOffset;
            
            //Left
            if (assets.entranceLeft != null) {
                // A random prefab is chosen from the array. The null check does not cover an empty
                // array.
                GameObject obj = GameObject.Instantiate<GameObject>(assets.entranceLeft[Random.Range(0, assets.entranceLeft.Length)], leftCorner, rot);
                obj.transform.parent = dungeonBuilder.rootTransform;
            }

            //Right
            if (assets.entranceRight != null) {
                GameObject obj = GameObject.Instantiate<GameObject>(assets.entranceRight[Random.Range(0, assets.entranceRight.Length)], rightCorner, rot);
                obj.transform.parent = dungeonBuilder.rootTransform;
            }
        }

        /// <summary>
        /// Treats (x, y) as a grid node, a corner shared by up to four cells, and picks a corner or
        /// short-wall piece from which of those cells exist. Node coordinates run to cells.Length
        /// inclusive, and the checks below treat out-of-range neighbours as absent.
        /// </summary>
        protected void CreateDungeonExteriorCorners(LevelCell[][] cells,  int x, int y) {
            uint cornerBit = 0;
            int cellWidth = cells.Length;
            // The column length is read from column 0, so the grid must have at least one column.
            int cellHeight = cells[0].Length;
            Vector3 offset = dungeonBuilder.position;
            //For each node, determine which surrounding cells exist and mask them into a bit pattern of 4 bits
            //Then apply object in that desired position

            //NW
            if(x - 1 >= 0 && y - 1 >= 0) {
                if (cells[x - 1][y - 1] != null) {
                    cornerBit |= 1;
                }
            }
            // Each shift pushes earlier bits up. After all four checks, NW is 8, NE is 4, SE is 2
            // and SW is 1.
            cornerBit <<= 1;

            //NE
            if (x < cellWidth && y - 1 >= 0) {
                if (cells[x][y-1] != null) {
                    cornerBit |= 1;
                }
            }
            cornerBit <<= 1;

            //SE
            if (x < cellWidth && y < cellHeight) {
                if (cells[x][y] != null) {
                    cornerBit |= 1;
                }
            }
            cornerBit <<= 1;

            //SW
            if (x - 1 >= 0 && y < cellHeight) {
                if (cells[x - 1][y] != null) {
                    cornerBit |= 1;
                }
            }

            // One inner corner, one outer corner and one short wall are drawn on every call, even
            // when the pattern places nothing.
            GameObjectReference go = null;
            float angle = 0.0f;
            var innerCorner = assets.cornerInner[Random.Range(0, assets.cornerInner.Length)];
            var outerCorner = assets.cornerOuter[Random.Range(0, assets.cornerOuter.Length)];
            var shortWall = assets.wallShort[Random.Range(0, assets.wallShort.Length)];

            //Patterns with no or all corners active place nothing.
            switch (cornerBit) {
                // Three cells present, one missing: 13 is NW+NE+SW (SE missing), 11 lacks NE, 7
                // lacks NW and 14 lacks SW. Each case gets an inner corner turned toward the gap.
                case 13:
                    go = innerCorner;
                    break;
                case 11:
                    go = innerCorner;
                    angle += 90.0f;
                    break;
                case 7:
                    go = innerCorner;
                    angle += 180.0f;
                    break;
                case 14:
                    go = innerCorner;
                    angle += 270.0f;
                    break;
                // Two adjacent cells present: 3 is SE+SW, 6 is NE+SE, 12 is NW+NE and 9 is NW+SW.
                // Each case gets a short wall along the split.
                case 3:
                    go = shortWall;
                    break;
                case 6:
                    go = shortWall;
                    angle += 90.0f;
                    break;
                case 12:
                    go = shortWall;
                    angle += 180.0f;
                    break;
                case 9:
                    go = shortWall;
                    angle += 270.0f;
                    break;
                // One cell present: 8 is NW, 1 is SW, 2 is SE and 4 is NE. Each case gets an outer
                // corner. The diagonal patterns 5 and 10 also match no case and place nothing.
                case 8:
                    go = outerCorner;
                    break;
                case 1:
                    go = outerCorner;
                    angle += 90.0f;
                    break;
                case 2:
                    go = outerCorner;
                    angle += 180.0f;
                    break;
                case 4:
                    go = outerCorner;
                    angle += 270.0f;
                    break;
            }

            // Nodes are spaced one theme room apart. With cellSize 8, node (2,3) is placed at
            // offset + (16, 15, 24).
            float cellSize = DungeonBuilder.kRoomScale * dungeonBuilder.dungeonDef.template.theme.roomSize;
            if (go != null) {
                GameObject obj = GameObject.Instantiate<GameObject>(go, 
                    new Vector3(offset.x + x * cellSize, offset.y + kExteriorObjectHeight, offset.z + y * cellSize), Quaternion.AngleAxis(angle, Vector3.up));
                obj.transform.parent = dungeonBuilder.rootTransform;
            }
        }

        /// <summary>
        /// For one occupied cell, places a long wall on each side whose neighbour is absent, except
        /// the entrance and exit sides. On sides that lie on the grid's outer boundary it may also
        /// add a matching decoration.
        /// </summary>
        protected void CreateDungeonExteriorEdges(LevelCell[][] cells, DungeonEntrance entrance, DungeonEntrance exit, int x, int y, float cellSize) {
            LevelCell cell = cells[x][y];

            //Don't do this if there's no cell
            if (cell == null)
                return;

            int cellWidth = cells.Length;
            int cellHeight = cells[x].Length;
            Vector3 offset = dungeonBuilder.position;
            // Indexed by RoomTemplate.DirectionToInt. Slots for neighbours outside the grid stay
            // null, so boundary sides count as open edges.
            var connectedCells = new LevelCell[4];
            if (x - 1 >= 0) {
                connectedCells[RoomTemplate.DirectionToInt(RoomTemplate.Direction.West)] = cells[x - 1][y];
            }
            if (x + 1 < cellWidth) {
                connectedCells[RoomTemplate.DirectionToInt(RoomTemplate.Direction.East)] = cells[x + 1][y];
            }
            if (y - 1 >= 0) {
                connectedCells[RoomTemplate.DirectionToInt(RoomTemplate.Direction.South)] = cells[x][y - 1];
            }
            if (y + 1 < cellHeight) {
                connectedCells[RoomTemplate.DirectionToInt(RoomTemplate.Direction.North)] = cells[x][y + 1];
            }
            
            for (int i = 0; i < connectedCells.Length; ++i) {
                //Edges will be a connection that doesn't exist (at an un-entered cell)
                //Excluding the entrance and exit edge
                if (connectedCells[i] == null) {
                    RoomTemplate.Direction edgePos = RoomTemplate.IntToDirection(i);
                    if (cell == entrance.cell && edgePos == entrance.direction)
                        continue;
                    if (cell == exit.cell && edgePos == exit.direction)
                        continue;

                    // The wall starts at the cell centre in cell units and moves half a cell
                    // toward the open side. For example, cell (2,3) East gives (3.0, 3.5), and
                    // with cellSize 8 that is offset + (24, 15, 28).
                    float xPos = x + 0.5f;
                    float yPos = y + 0.5f;
                    float angle = 0.0f;

                    switch (edgePos) {
                        case RoomTemplate.Direction.North:
                            yPos += 0.5f;
                            angle = 180.0f;
                            break;
                        case RoomTemplate.Direction.East:
                            xPos += 0.5f;
                            angle = 270.0f;
                            break;
                        case RoomTemplate.Direction.South:
                            yPos -= 0.5f;
                            break;
                        case RoomTemplate.Direction.West:
                            xPos -= 0.5f;
                            angle = 90.0f;;
                            break;
                    }

                    //render geometry facing the right direction
                    GameObject obj = GameObject.Instantiate<GameObject>(assets.wallLong[Random.Range(0, assets.wallLong.Length)],
                        new Vector3(offset.x + xPos * cellSize, offset.y + kExteriorObjectHeight, offset.z + yPos * cellSize), Quaternion.AngleAxis(angle, Vector3.up));
                    obj.transform.parent = dungeonBuilder.rootTransform;

                    //Decorations
                    if (rng.Range(0.0f, 1.0f) < kExteriorDecoSpawnRate) {
                        GameObjectReference[] decoArr = null;

                        //Determine which set of decoration to choose from
                        switch (edgePos) {
                            case RoomTemplate.Direction.North:
                                // A continue inside this switch skips to the next side of the
                                // loop. Interior open edges get a wall but no decoration; only
                                // sides on the grid's outer boundary take one.
                                if (y != cellHeight - 1)
                                    continue;
                                decoArr = assets.topDeco;
                                break;
                            case RoomTemplate.Direction.South:
                                if (y != 0)
                                    continue;
                                decoArr = assets.bottomDeco;
                                break;
                            case RoomTemplate.Direction.East:
                                if (x != cellWidth - 1)
                                    continue;
                                //this is actually the right direction
                                decoArr = assets.rightDeco;
                                break;
                            case RoomTemplate.Direction.West:
                                if (x != 0)
                                    continue;
                                decoArr = assets.leftDeco;
                                break;
                        }

                        // A missing or empty decoration set places nothing for that edge.
                        if(decoArr != null && decoArr.Length > 0) {
                            GameObjectReference deco = decoArr[Random.Range(0, decoArr.Length)];
                            GameObject decoObj = GameObject.Instantiate<GameObject>(deco,
                                new Vector3(offset.x + xPos * cellSize, offset.y + kExteriorObjectHeight, offset.z + yPos * cellSize), Quaternion.AngleAxis(angle, Vector3.up));
                            decoObj.transform.parent = dungeonBuilder.rootTransform;
                        }
                    }
                }
            }
        }

        #endregion


    }

    /// <summary>
    /// Editor layer holding a per-tile bool grid. It keeps the raw values as edited and serialized,
    /// plus a rotated copy that is read at build time.
    /// </summary>
    public class RoomTemplateAdjustmentLayer : RoomTemplateLayer {
        public enum AdjustmentType {
            None = 0,
            Full,
            Empty,
        }

        /// <summary>
        /// Row-major, index y * width + x. Written by SetPixel, Deserialize and Clear, and also
        /// drawn by RenderPreview.
        /// </summary>
        protected bool[] _rawData;          //holds raw input data from user for serialization/deserialization
        /// <summary>
        /// Same layout as _rawData. Filled only by Rotate and read by GetValueAt and
        /// GetJaggedArray.
        /// </summary>
        protected bool[] _data;             //holds the outputted data

        public RoomTemplateAdjustmentLayer() { }

        /// <summary>
        /// Copies both grids into new arrays, so the clone and the source can be edited
        /// independently.
        /// </summary>
        protected RoomTemplateAdjustmentLayer(RoomTemplateAdjustmentLayer rhs, RoomTemplate roomTemplate) {
            base.Initialize(roomTemplate, rhs);
            _rawData = new bool[rhs._rawData.Length];
            rhs._rawData.CopyTo(_rawData, 0);
            _data = new bool[rhs._data.Length];
            rhs._data.CopyTo(_data, 0);
            _hasModifications = true;
        }
        protected override Color onColor { get { return Color.black; } }
        protected override Color offColor { get { return Color.white; } }

        #region RoomTemplateLayer Implementation
        public override Color tabColor { get { return new Color(1.0f, 1.0f, 1.0f); } }
        public override string tabLabel { get { return "Geometry"; } }
        public RoomTemplateAdjustmentLayer Clone(RoomTemplate roomTemplate) { return new RoomTemplateAdjustmentLayer(this, roomTemplate); }

        /// <summary>
        /// Allocates both grids to the template size, all false. This must run before Rotate or
        /// Deserialize, which write into _data.
        /// </summary>
        public override void Initialize(RoomTemplate template, RoomTemplateLayer rhs = null) {
            base.Initialize(template, rhs);
            _rawData = new bool[width * height];
            _data = new bool[width * height];
        }

        /// <summary>
        /// Maps each raw cell to its rotated position about the grid centre and writes it into
        /// _data. For a 4x4 grid (centre 1.5) at 90 degrees, raw (0,0) gives relative (-1.5,-1.5),
        /// which becomes (-1.5, 1.5) and then _data (0,3). At 0 degrees every cell maps to itself.
        /// </summary>
        public void Rotate(float angleDeg) {
            float angleRad = angleDeg * Mathf.Deg2Rad;
            float cosAngle = Mathf.Cos(angleRad);
            float sinAngle = Mathf.Sin(angleRad);
            float centerWidth = (float)(width - 1) * 0.5f;
            float centerHeight = (float)(height - 1) * 0.5f;

            for (int x = 0; x < width; ++x) {
                for (int y = 0; y < height; ++y) {
                    float xRelative = x - centerWidth;
                    float yRelative = y - centerHeight;
                    float newX = xRelative * cosAngle + yRelative * sinAngle;
                    float newY = yRelative * cosAngle - xRelative * sinAngle;
                    newX += centerWidth;
                    newY += centerHeight;
                    // Rounding absorbs float error such as Cos(90 degrees) not being exactly zero.
                    // Only cells that some source maps onto are overwritten.
                    int roundedX = Mathf.RoundToInt(newX);
                    int roundedY = Mathf.RoundToInt(newY);
                    _data[roundedY * width + roundedX] = _rawData[y * width + x];
                }
            }
        }

        /// <summary>
        /// Edits only _rawData and the preview texture. _data stays unchanged until Rotate runs
        /// again.
        /// </summary>
        public override void SetPixel(int x, int y, System.Object obj) {
            if (_rawData == null) {
                return;
            }
            int index = y * width + x;
            if (index > _rawData.Length - 1) {
                return;
            }
            _rawData[index] = (bool)obj;
            // The black on-color means true tiles preview dark.
            this.texture.SetPixel(x, y, _rawData[index] ? onColor : offColor);
            this.texture.Apply();
            _hasModifications = true;
        }

        /// <summary>
        /// Returns a new [x][y] array built from the rotated _data, not the raw grid. Callers can
        /// change it freely.
        /// </summary>
        public bool[][] GetJaggedArray() {
            bool[][] array = new bool[width][];
            for(int i = 0; i < width; ++i) {
                array[i] = new bool[height];
                for(int j = 0; j < height; ++j) {
                    array[i][j] = (bool)GetValueAt(i, j);
                }
            }
            return array;
        }


        /// <summary>
        /// Every tile has a value, true or false.
        /// </summary>
        public override bool HasValueAt(int x, int y) { return true; }
        public override System.Object GetValueAt(int x, int y) {
            return _data[y * width + x];
        }

        public System.Object GetRawValueAt(int x, int y) {
            return _rawData[y * width + x];
        }

        /// <summary>
        /// Stores the raw grid run-length encoded under "adjustments". An empty encoding writes no
        /// key.
        /// </summary>
        public override void Serialize(WyrmTale.JSON json) {
            if (_rawData != null) {
                string adjustmentRLE = RLE.Encode(_rawData);
                if (!string.IsNullOrEmpty(adjustmentRLE)) {
                    json["adjustments"] = adjustmentRLE;
                }
            }
        }

        public override void Deserialize(WyrmTale.JSON json) {
            // A missing or empty key leaves the current grids unchanged.
            string adjustmentRLE = json.ContainsKey("adjustments") ? json.ToString("adjustments", string.Empty) : string.Empty;
            if (!string.IsNullOrEmpty(adjustmentRLE)) {
                _rawData = RLE.DecodeBools(adjustmentRLE);
                //when serialized the data will be the raw data hence should get an actual rotation of 0.0f
                this.Rotate(0.0f);
                _hasModifications = true;
            }
        }

        public override void Render() {
            RenderPreview(texture, true);
        }

        /// <summary>
        /// Draws the raw grid, not the rotated one. The clear flag has no effect here because every
        /// pixel is overwritten. Nothing is drawn without a source template.
        /// </summary>
        public override void RenderPreview(Texture2D target, bool clear = false) {
            if (srcTemplate == null) {
                return;
            }

            for (int y = 0; y < height; ++y) {
                int yOffset = y * width;
                for (int x = 0; x < width; ++x) {
                    target.SetPixel(x, y, _rawData[yOffset + x] ? onColor : offColor);
                }
            }
            target.Apply();
        }

        /// <summary>
        /// Resets only the raw grid before redrawing. _data keeps its last rotated values.
        /// </summary>
        public override void Clear() {
            base.Clear();
            for (int x = 0; x < _rawData.Length; ++x) {
                _rawData[x] = false;
            }
            Render();
        }

        #endregion
    }

    /// <summary>
    /// Base editor layer storing angled nodes keyed by grid position, drawn as colored pixels with
    /// a red box on the selected node.
    /// </summary>
    public abstract class RoomTemplateAngledNodeBaseLayer : RoomTemplateLayer, ISelectableLayer {
        protected static Vector2 _scrollPosition = Vector2.zero;
        /// <summary>
        /// Holds (-1,-1) when nothing is selected, a key that never matches a node.
        /// </summary>
        protected Vector2 _selectedNode;

        /// <summary>
        /// The key is the node's grid coordinate. A layer holds at most one node per cell.
        /// </summary>
        public Dictionary<Vector2, AngledNode> nodes = new Dictionary<Vector2, AngledNode>();
        public abstract void SetAngleAt(int x, int y, float angle);

        public RoomTemplateAngledNodeBaseLayer() { }

        /// <summary>
        /// Each node is copied through the AngledNode copy constructor into this layer's
        /// dictionary.
        /// </summary>
        protected RoomTemplateAngledNodeBaseLayer(RoomTemplateAngledNodeBaseLayer rhs, RoomTemplate roomTemplate) {
            base.Initialize(roomTemplate, rhs);
            foreach (KeyValuePair<Vector2, AngledNode> kvp in rhs.nodes) {
                this.nodes.Add(kvp.Key, new AngledNode(kvp.Value));
            }
        }

        protected override Color onColor { get { return new Color32(0xFF, 0x00, 0xFF, 0xC8); } }
        protected override Color offColor { get { return Color.clear; } }

        #region RoomTemplateLayer Implementation
        public override Color tabColor { get { return new Color(1.0f, 1.0f, 1.0f); } }
        public override string tabLabel { get { return "UNIMPLEMENTED"; } }
        /// <summary>
        /// Twice the template's resolution in each axis. RoomTemplateBarricadeLayer overrides this
        /// back to template size.
        /// </summary>
        public override int width { get { return (srcTemplate.width * 2); } }
        public override int height { get { return (srcTemplate.height * 2); } }

        public override void Initialize(RoomTemplate template, RoomTemplateLayer rhs = null) {
            base.Initialize(template, rhs);
        }

        /// <summary>
        /// Selects the node at (x,y), or clears the selection when that cell has none.
        /// </summary>
        public void SelectNodeAt(int x, int y) {
            Vector2 pos = new Vector2(x, y);
            if (nodes.ContainsKey(pos)) {
                _selectedNode = pos;
            }
            else {
                _selectedNode = new Vector2(-1.0f, -1.0f);
            }
        }

        /// <summary>
        /// Editor input path: obj is an angle in radians, and -1 is the erase sentinel. The
        /// sentinel is excluded from snapping so an erase is never turned into a real angle.
        /// </summary>
        public override void SetPixel(int x, int y, System.Object obj) {
            if (this.nodes == null) {
                return;
            }
            float angle = (float)obj;
            //Snap the angle to 45 degree steps while CTRL is held
            if (Event.current.modifiers == EventModifiers.Control && Mathf.Abs(angle + 1.0f) > Mathf.Epsilon) {
                float unitAngle = Mathf.PI * .25f;
                // Snaps to multiples of pi/4. For example, 1.0 rad divided by 0.785 is about 1.27,
                // which rounds to 1, giving 0.785 rad.
                angle = Mathf.RoundToInt(angle / unitAngle) * unitAngle;
            }

            Vector2 pos = new Vector2(x, y);

            //An angle of -1 means erase/remove this node
            bool hasNode = Mathf.Abs(angle + 1.0f) > Mathf.Epsilon;
            if (hasNode) {
                SetAngleAt(x, y, angle);
            }
            else {
                nodes.Remove(pos);
            }

            //Set pixel data
            texture.SetPixel(x, y, hasNode ? onColor : offColor);
            texture.Apply();
            _hasModifications = true;
        }

        public override bool HasValueAt(int x, int y) {
            return nodes.ContainsKey(new Vector2(x, y));
        }

        /// <summary>
        /// Returns the AngledNode itself, or null when the cell is empty.
        /// </summary>
        public override System.Object GetValueAt(int x, int y) {
            Vector2 pos = new Vector2(x, y);
            if (nodes.ContainsKey(pos) == false) {
                return null;
            }
            return nodes[pos];
        }

        public override void Render() {
            RenderPreview(texture, true);
        }

        /// <summary>
        /// With clear set, every pixel is reset to offColor first, so removed nodes vanish. Then
        /// each node's pixel is painted.
        /// </summary>
        public override void RenderPreview(Texture2D target, bool clear = false) {
            if (clear) {
                int numPix = target.GetPixels().Length;
                Color[] colors = new Color[numPix];
                for (int i = 0; i < numPix; ++i) {
                    colors[i] = offColor;
                }
                target.SetPixels(colors);
            }

            foreach (KeyValuePair<Vector2, AngledNode> kvp in nodes) {
                target.SetPixel((int)kvp.Key.x, (int)kvp.Key.y, onColor);
            }
            target.Apply();
        }

        public override void Draw(Rect rect) {
            base.Draw(rect);

            if (nodes.ContainsKey(_selectedNode)) {
                float widthRatio = rect.width / (float)width;
                float heightRatio = rect.height / (float)height;

                float x = _selectedNode.x;
                // Node rows count up from the bottom, while the draw rect counts down from the
                // top, so y is flipped against height.
                float y = height - _selectedNode.y;

                Vector2 min = new Vector2(x * widthRatio, y * heightRatio);
                Vector2 max = new Vector2((x + 1) * widthRatio, (y - 1) * heightRatio);

                GLDraw.BeginGroup(rect);
                GLDraw.DrawBox(min, max, Color.red);
                GLDraw.EndGroup();
            }
        }
        /// <summary>
        /// Focusing the layer drops any selection.
        /// </summary>
        public override void OnGUIFocus() {
            _selectedNode = new Vector2(-1.0f, -1.0f);
        }

        public override void Clear() {
            base.Clear();
            nodes.Clear();
            Render();
        }

        public virtual void OnGUIDrawTags(Rect area, HashSet<string> tagsList) { }
        public void OnGUIDrawSpawnChance(Rect area) { }

        #endregion
    }


    /// <summary>
    /// Barricade layer. At build time each node becomes a barricade obstacle placed at the node's
    /// transformed position and angle.
    /// </summary>
    public class RoomTemplateBarricadeLayer : RoomTemplateAngledNodeBaseLayer {
        /// <summary>
        /// Barricade length in template cells, used only for the editor outline in Draw.
        /// </summary>
        public static readonly float kBarricadeWidth = 5.0f;

        public RoomTemplateBarricadeLayer() {
        }

        /// <summary>
        /// The base constructor has already copied the nodes. Initialize only sets up base state
        /// again and leaves the dictionary alone.
        /// </summary>
        protected RoomTemplateBarricadeLayer(RoomTemplateBarricadeLayer rhs, RoomTemplate roomTemplate) : base(rhs, roomTemplate) {
            base.Initialize(roomTemplate, rhs);
        }

        protected override Color onColor { get { return new Color32(0x7A, 0xFF, 0x92, 0x80); } }
        protected override Color offColor { get { return Color.clear; } }

        #region RoomTemplateLayer Implementation

        /// <summary>
        /// Restores the template resolution, so one node per template cell.
        /// </summary>
        public override int width { get { return srcTemplate.width; } }
        public override int height { get { return srcTemplate.height; } }
        public override string tabLabel { get { return "Barricades"; } }
        public RoomTemplateBarricadeLayer Clone(RoomTemplate roomTemplate) { return new RoomTemplateBarricadeLayer(this, roomTemplate); }

        /// <summary>
        /// Appends a world-space copy of every node to buildState.barricadeNodes and then shuffles
        /// the whole list with the build's rng.
        /// </summary>
        public override void Prepare(DungeonCellBuildState buildState) {
            base.Prepare(buildState);
            foreach (KeyValuePair<Vector2, AngledNode> kvp in nodes) {
                AngledNode node = kvp.Value;
                TransformedAngledNode transformedNode = new TransformedAngledNode();
                TransformPoint(buildState, kvp.Key, out transformedNode.x, out transformedNode.y, out transformedNode.z);
                // The stored angle is in radians and is converted to degrees, then the template's
                // rotation is added. For example, pi/2 on a template rotated 90 degrees gives 180.
                transformedNode.angle = Mathf.Rad2Deg * node.angle + buildState.cell.template.rotAngle;
                transformedNode.includedTags = node.includedTags;
                transformedNode.excludedTags = node.excludedTags;
                buildState.barricadeNodes.Add(transformedNode);
            }

            //Shuffle
            buildState.barricadeNodes.Shuffle(buildState.rng);
        }

        /// <summary>
        /// Apply runs Prepare itself. Because Prepare appends, each call adds this layer's nodes to
        /// barricadeNodes again.
        /// </summary>
        public override void Apply(DungeonCellBuildState buildState) {
            Prepare(buildState);
            List<TransformedAngledNode> nodes = buildState.barricadeNodes;
            string assetKey = buildState.builder.dungeonDef.template.barricadeOverrideKey;
            // A template without an override key falls back to the "SimpleBarricade" asset.
            if (string.IsNullOrEmpty(assetKey)) {
                assetKey = "SimpleBarricade";
            }
            ObstacleAsset barricade = DungeonAssetLibrary.GetAssetOfType(AssetType.Obstacle, assetKey) as ObstacleAsset;
            // Nothing is created when there are no nodes or the asset lookup does not give an
            // ObstacleAsset.
            if (nodes.Count > 0 && barricade != null) {
                Transform parent = new GameObject("Barricades").transform;
                parent.parent = buildState.container;

                for (int i = 0; i < nodes.Count; ++i) {
                    TransformedAngledNode node = nodes[i];
                    float angle = node.angle;
                    Vector3 nodePos = new Vector3(node.x, node.y, node.z);
                    GameObject barricadeObj = barricade.Reference as GameObject;
                    GameObject obj = GameObject.Instantiate(barricadeObj, nodePos, Quaternion.AngleAxis(angle, Vector3.up));
                    obj.transform.parent = parent;

                    // Each barricade is also recorded on the cell so the cell keeps track of the
                    // objects it owns.
                    buildState.cell.barricades.Add(obj);
                }
            }
        }

        /// <summary>
        /// Editor overlay: for each node, draws a direction line two cells long plus a rotated
        /// rectangle kBarricadeWidth cells by one cell.
        /// </summary>
        public override void Draw(Rect rect) {
            base.Draw(rect);

            //aesthetic adjustment so it roughly resembles the barricade better
            float lineScale = 1.1f;
            float cellWidthRatio = rect.width / (float)width;
            float cellHeightRatio = rect.height / (float)height;
            // Both ratios are 1 here, since width and height equal the template's size for this
            // layer.
            float widthScale = (float)width / (float)srcTemplate.width;
            float heightScale = (float)height / (float)srcTemplate.height;

            foreach (KeyValuePair<Vector2, AngledNode> kvp in nodes) {
                float angle = kvp.Value.angle;
                // The angle is measured from +y toward +x in radians. Node (3,3) at pi/2 points to
                // (5,3).
                float x2 = kvp.Key.x + Mathf.Sin(angle) * 2.0f;
                float y2 = kvp.Key.y + Mathf.Cos(angle) * 2.0f;

                // Screen Y is flipped from yMax, because node rows increase upward while GUI rows
                // increase downward.
                Vector2 posMin = new Vector2(rect.xMin + (kvp.Key.x + 0.5f) * cellWidthRatio, rect.yMax - (kvp.Key.y + 0.5f) * cellHeightRatio);
                Vector2 posMax = new Vector2(rect.xMin + (x2 + 0.5f) * cellWidthRatio, rect.yMax - (y2 + 0.5f) * cellHeightRatio);

                GLDraw.DrawLine(posMin, posMax, Color.red, 1.2f);

                float x = posMin.x;
                float y = posMin.y;
                // These locals shadow the layer's width and height for the rest of the loop body.
                // The ratios above were computed from the properties before that.
                float width = kBarricadeWidth * cellWidthRatio * widthScale;
                float height = 1.0f * cellHeightRatio * heightScale;

                float cosAngle = Mathf.Cos(angle);
                float sinAngle = Mathf.Sin(angle);

                // Corners are the half-size offsets rotated by angle about the node centre on
                // screen.
                Vector2 topRight = new Vector2(x + (width / 2.0f) * cosAngle - (height / 2.0f) * sinAngle, y + (height / 2.0f) * cosAngle + (width / 2.0f) * sinAngle);
                Vector2 topLeft = new Vector2(x - (width / 2.0f) * cosAngle - (height / 2.0f) * sinAngle, y + (height / 2.0f) * cosAngle - (width / 2.0f) * sinAngle);
                Vector2 bottomRight = new Vector2(x + (width / 2.0f) * cosAngle + (height / 2.0f) * sinAngle, y - (height / 2.0f) * cosAngle + (width / 2.0f) * sinAngle);
                Vector2 bottomLeft = new Vector2(x - (width / 2.0f) * cosAngle + (height / 2.0f) * sinAngle, y - (height / 2.0f) * cosAngle - (width / 2.0f) * sinAngle);

                GLDraw.DrawLine(topRight, topLeft, Color.red, lineScale);
                GLDraw.DrawLine(topLeft, bottomLeft, Color.red, lineScale);
                GLDraw.DrawLine(bottomLeft, bottomRight, Color.red, lineScale);
                GLDraw.DrawLine(bottomRight, topRight, Color.red, lineScale);
            }
        }
        /// <summary>
        /// Updates the angle of the existing node at (x,y) or adds a new one. Tags on an existing
        /// node are kept.
        /// </summary>
        public override void SetAngleAt(int x, int y, float angle) {
            Vector2 pos = new Vector2(x, y);
            if (nodes.ContainsKey(pos)) {
                nodes[pos].angle = angle;
            }
            else {
                AngledNode node = new AngledNode();
                node.x = x;
                node.y = y;
                node.angle = angle;
                nodes.Add(pos, node);
            }
        }

        public override void Serialize(WyrmTale.JSON json) {
            // Writes nothing when there are no nodes or the layer has not been modified, so an
            // unedited layer leaves no "barricades" key.
            if ((this.nodes == null) || (this.nodes.Count == 0) || !_hasModifications) {
                return;
            }

            WyrmTale.JSON[] nodes = new WyrmTale.JSON[this.nodes.Count];
            int i = 0;
            foreach (KeyValuePair<Vector2, AngledNode> kvp in this.nodes) {
                nodes[i] = kvp.Value;
                ++i;
            }
            json["barricades"] = nodes;
        }

        public override void Deserialize(WyrmTale.JSON json) {
            // Existing nodes are dropped first, so a missing key leaves the layer empty. The
            // dictionary is keyed by each node's own x and y, and Dictionary.Add throws on a
            // duplicate position.
            this.nodes.Clear();
            if (json.ContainsKey("barricades")) {
                foreach (AngledNode node in AngledNode.Array(json.ToArray<WyrmTale.JSON>("barricades"))) {
                    this.nodes.Add(new Vector2(node.x, node.y), node);
                }

                // The texture is redrawn only when the library is set to initialize texture data.
                if (RoomTemplateLibrary.kInitializeTextureData) {
                    this.Render();
                }

                _hasModifications = true;
            }
        }
        #endregion
    }
}
