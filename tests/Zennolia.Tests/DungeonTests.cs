/*
 * Tests for the dungeon generator, from catalogue loading to a fully built, playable level. A
 * shared helper loads the asset catalogue synchronously: it drains each loader enumerator by hand,
 * then loads room templates and fetches obstacle prefabs, so tests can read the libraries' static
 * dictionaries right away. Some tests drive layouts, serialisation and node hand-out with fixed
 * seeds and no scene. The geometry, barricade and level-build tests first call EngineLoop.Reset,
 * then advance frames with Step, Run or RunUntil, and inspect the GameObjects that result.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DungeonGenerator;
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using UnityEngine;
using WyrmTale;
using Xunit;

namespace Zennolia.Tests
{
	/// <summary>
	/// Most tests call LoadCatalogue first, because they read the static libraries it fills.
	/// </summary>
	public class DungeonTests
	{
		/// <summary>
		/// Runs the catalogue loaders with no host, so each inner routine runs on the spot. The
		/// catalogue loads once per run, while EngineLoop.Reset destroys loaded prefabs, so those are
		/// fetched again.
		/// </summary>
		static void LoadCatalogue()
		{
			// The metadata and reference loaders get a null host; draining each enumerator with
			// MoveNext runs it to its end before the next loader starts, so references can resolve
			// against metadata and squads.
			foreach (IEnumerator routine in new[] { DungeonAssetLibrary.LoadAssetMetadataAsync(null), DungeonAssetLibrary.LoadSquadData(), DungeonAssetLibrary.LoadAssetReferencesAsync(null) })
			{
				while (routine.MoveNext()) { }
			}
			// Room templates load after the asset loaders, and the template test below reads their
			// exits.
			RoomTemplateLibrary.LoadTemplates();
			// Obstacle prefabs are fetched on every call, even though the catalogue data is
			// already in place.
			foreach (ObstacleAsset asset in DungeonAssetLibrary.obstacleAssets.Values)
			{
				AssetBundleManager.GetAsset(asset);
			}
		}

		/// <summary>
		/// Joins the generated path as "(x,y)" pairs with no separator, e.g. [(0,0),(1,0)] gives
		/// "(0,0)(1,0)", so a whole path can be compared as one string.
		/// </summary>
		static string PathOf(DungeonLayout layout)
		{
			return string.Concat(layout.generatedPath.Select(p => "(" + p.x + "," + p.y + ")"));
		}

		/// <summary>
		/// Builds a builder on a fresh GameObject whose definition points back at the builder and
		/// uses the catalogue's "HulkRun" template, so LoadCatalogue must have run first.
		/// </summary>
		static DungeonBuilder NewBuilder(Level level)
		{
			DungeonBuilder builder = new GameObject("Dungeon").AddComponent<DungeonBuilder>();
			// Template lookup throws if "HulkRun" is not in the dictionary.
			builder.dungeonDef = new DungeonDefinition { level = level, template = DungeonAssetLibrary.dungeonTemplates["HulkRun"], builder = builder };
			return builder;
		}

		[Fact]
		public void CatalogueLoadsThemesZonesSquadsAndTemplates()
		{
			LoadCatalogue();

			DungeonZone zone = DungeonAssetLibrary.zones["HULK_A"];
			Assert.Equal(new[] { "std", "hulk" }, zone.tags);
			Assert.Equal(Color.white, zone.lightColor);
			// A maxRooms of -1 is the value the level-build test treats as no room limit.
			Assert.Equal(-1, zone.maxRooms);
			Assert.Equal(new[] { "Inside" }, zone.musicTriggers);
			Assert.Equal(CameraHeightDoorTrigger.kDefaultTargetCameraHeight, zone.targetCameraHeight);

			DungeonTheme theme = DungeonAssetLibrary.themes["Hulk"];
			Assert.Equal(MusicEnvironment.Hulk, theme.musicEnvironment);
			Assert.Equal(360, theme.maxDecoRotation);

			DungeonTemplate template = DungeonAssetLibrary.dungeonTemplates["HulkRun"];
			// Assert.Same checks the template holds the very theme and zone objects from the
			// libraries, not equal copies.
			Assert.Same(theme, template.theme);
			Assert.Same(zone, template.zones[0]);

			Assert.Equal(new[] { "fighter", "fighter" }, DungeonAssetLibrary.squads["HulkScouts"].ships.Select(ship => ship.shipData));
			Assert.NotNull(DungeonAssetLibrary.GetAssetOfType(AssetType.Obstacle, "SimpleBarricade").Reference);
			Assert.Contains("barricade", DungeonAssetLibrary.obstacleTags);
			// Exits are flag values, so a corner combines East and South with a bitwise or.
			Assert.Equal(RoomTemplate.Direction.East | RoomTemplate.Direction.South, RoomTemplateLibrary.templates["HullCorner_90"].exits);
		}

		[Fact]
		public void LayoutsGiveTheirPathsWithEntranceAndExit()
		{
			// A linear 5×3 layout uses only row 0, giving five rooms left to right, entered from
			// the west and left to the east.
			DungeonLayout linear = DungeonLayout.Create(DungeonLayoutType.Linear, 5, 3);
			linear.Generate(7);
			Assert.Equal("(0,0)(1,0)(2,0)(3,0)(4,0)", PathOf(linear));
			Assert.Equal(RoomTemplate.Direction.West, linear.entranceDirection);
			Assert.Equal(RoomTemplate.Direction.East, linear.exitDirection);

			// The binary 6×2 layout snakes by column: down column 0 from y=1 to y=0, then up
			// column 1, and so on, ending at (5,0) for 11 rooms.
			DungeonLayout binary = DungeonLayout.Create(DungeonLayoutType.Binary, 6, 2);
			binary.Generate(0);
			Assert.Equal("(0,1)(0,0)(1,0)(1,1)(2,1)(2,0)(3,0)(3,1)(4,1)(4,0)(5,0)", PathOf(binary));
			Assert.Equal(RoomTemplate.Direction.North, binary.entranceDirection);
			Assert.Equal(RoomTemplate.Direction.South, binary.exitDirection);

			// The cast is needed to reach curveDimension, which the test expects to be 8 for a 4×4
			// grid.
			HilbertDungeonLayout hilbert = (HilbertDungeonLayout)DungeonLayout.Create(DungeonLayoutType.Hilbert, 4, 4);
			hilbert.Generate(42);
			Assert.Equal(8, hilbert.curveDimension);
			// This path visits all 16 cells of the 4×4 grid exactly once, starting at (0,0) and
			// ending at (0,3).
			Assert.Equal("(0,0)(0,1)(1,1)(1,0)(2,0)(3,0)(3,1)(2,1)(2,2)(3,2)(3,3)(2,3)(1,3)(1,2)(0,2)(0,3)", PathOf(hilbert));
			Assert.Equal(RoomTemplate.Direction.South, hilbert.entranceDirection);
			Assert.Equal(RoomTemplate.Direction.North, hilbert.exitDirection);
		}

		[Fact]
		public void RandomizeUsesTheTemplatesFixedSeed()
		{
			DungeonTemplate template = new DungeonTemplate { layoutType = DungeonLayoutType.Hilbert, gridWidth = 4, gridHeight = 4, fixedSeed = 1 };

			// The argument is 42, but the expected path is the one for the template's fixedSeed of
			// 1: four rooms in the top-right quarter.
			DungeonLayout layout = template.Randomize(42);

			Assert.Equal("(3,3)(2,3)(2,2)(3,2)", PathOf(layout));
			Assert.Equal(RoomTemplate.Direction.North, layout.entranceDirection);
			Assert.Equal(RoomTemplate.Direction.East, layout.exitDirection);

			// That path is too short for a curve asking 10 to 16 rooms, so other seeds are tried.
			template.difficultySettings.pathLengthCurve = AnimationCurve.Linear(0f, 10f, 1f, 16f);
			// With a length curve from 10 to 16 rooms, the four-room result no longer fits, so the
			// test only asks for a count in that range.
			Assert.InRange(template.Randomize(42).generatedPath.Count, 10, 16);
		}

		[Fact]
		public void RoomTemplateChoiceMatchesDoorsAndZoneTagsWithoutRepeats()
		{
			LoadCatalogue();
			DungeonTheme theme = DungeonAssetLibrary.themes["Hulk"];
			// The cell sits in zone HULK_A, whose tags decide which templates qualify.
			LevelCell cell = new LevelCell(new LevelCellData(0, 0)) { zone = DungeonAssetLibrary.zones["HULK_A"] };
			RoomTemplate.Direction northSouth = RoomTemplate.Direction.North | RoomTemplate.Direction.South;
			// The same set is passed to every call, so templates picked earlier count as used.
			HashSet<RoomTemplate> used = new HashSet<RoomTemplate>();
			RNG rng = new RNG(5);

			RoomTemplate first = DungeonGraph.SelectRandomRoomTemplate(cell, northSouth, theme, rng, used);
			RoomTemplate second = DungeonGraph.SelectRandomRoomTemplate(cell, northSouth, theme, rng, used);
			RoomTemplate third = DungeonGraph.SelectRandomRoomTemplate(cell, northSouth, theme, rng, used);

			// The first two picks are the two straight north-south templates, in either order, so
			// sorting makes the check independent of the seed's order.
			Assert.Equal(new[] { "HullStraight", "HullStraight_180" }, new[] { first.key, second.key }.OrderBy(k => k));
			// Once both fitting templates are used, the third pick repeats one of them.
			Assert.Contains(third, new[] { first, second });

			cell.zone = DungeonAssetLibrary.zones["SPACE"];
			// No template matches the door mask in the SPACE zone, so selection gives null.
			Assert.Null(DungeonGraph.SelectRandomRoomTemplate(cell, northSouth, theme, rng, used));
		}

		[Fact]
		public void SpaceHulkGeometryCoversTheFloorOnceAndBoxesEachCell()
		{
			EngineLoop.Reset();
			LoadCatalogue();
			// The grid has a slot for a second cell, but only (0,0) is filled.
			Level level = new Level { width = 2, height = 1, cells = new LevelCell[2, 1] };
			LevelCell cell = new LevelCell(new LevelCellData(0, 0)) { template = RoomTemplateLibrary.templates["HullStraight"], worldRect = new Rect(0, 0, 40, 40) };
			level.cells[0, 0] = cell;
			DungeonBuilder builder = NewBuilder(level);
			SpaceHulkGeometryConstructor geometry = new SpaceHulkGeometryConstructor(builder, new RNG(1)) { assets = SpaceHulkAssets.Load() };
			// A roomScale of 4 with a 10×10 tile size means each panel's local position divided by
			// 4 gives its position in tiles.
			DungeonCellBuildState state = new DungeonCellBuildState { builder = builder, cell = cell, container = builder.transform, roomScale = 4, width = 10, height = 10 };

			builder.StartCoroutine(geometry.CreateCellInterior(state));
			// One Step is enough for the interior coroutine to place all its panels.
			EngineLoop.Step();

			// A panel's centre, in tiles, is whole on an axis it spans two tiles of, and half on one.
			HashSet<int> tiles = new HashSet<int>();
			foreach (Transform panel in cell.environmentPieces[0].transform)
			{
				float x = panel.localPosition.x / 4;
				float z = panel.localPosition.z / 4;
				// Casting to int truncates, e.g. x=2 covers tiles 1 and 2, while x=1.5 covers tile
				// 1 only.
				int[] xs = x % 1 == 0 ? new[] { (int)x - 1, (int)x } : new[] { (int)x };
				int[] zs = z % 1 == 0 ? new[] { (int)z - 1, (int)z } : new[] { (int)z };
				foreach (int i in xs)
				{
					foreach (int j in zs)
					{
						// Encoding a tile as i*10+j is unique for 0–9 on each axis, so Add fails
						// if two panels cover the same tile.
						Assert.True(tiles.Add(i * 10 + j));
					}
				}
			}
			// Together with the no-overlap check, 100 distinct tiles means the 10×10 floor is
			// fully covered.
			Assert.Equal(100, tiles.Count);

			GameObject region = new GameObject("NullRegion");
			geometry.CreateAsteroidNullRegionCollider(region, 80, 40, 0);
			Assert.Equal(1, region.transform.childCount);
			Transform box = region.transform.GetChild(0);
			// The expected sizes are 1.1 times the inputs: 44 from 40, and in the bounds below,
			// 110 from 100 and 88 from 80.
			Assert.Equal(new Vector3(44, 30, 44), box.GetComponent<BoxCollider>().size);
			Assert.Equal(new Vector3(20, 0, 20), box.position);
			Assert.Equal(new Rect(0, 0, 110, 88), SpaceHulkGeometryConstructor.GetDungeonBounds(100, 80, 0));
		}

		[Fact]
		public void FloorMaskRotatesAndKeepsItsRawForm()
		{
			RoomTemplateAdjustmentLayer layer = new RoomTemplateAdjustmentLayer();
			// A 4×4 template gives the layer 16 cells.
			layer.Initialize(new RoomTemplate { width = 4, height = 4 });
			layer.Deserialize(new JSON("{\"adjustments\":\"1T15F\"}"));

			layer.Rotate(90);

			// After the 90° turn, the set cell is expected at (0,3), while (0,0) reads false.
			Assert.True((bool)layer.GetValueAt(0, 3));
			Assert.False((bool)layer.GetValueAt(0, 0));
			JSON saved = new JSON();
			layer.Serialize(saved);
			// Serialising after rotation gives back the string that was read in, so the rotation
			// does not change the stored form.
			Assert.Equal("1T15F", saved.ToString("adjustments", string.Empty));
		}

		[Fact]
		public void BarricadeSpawnsTurnedWithTheRoom()
		{
			EngineLoop.Reset();
			LoadCatalogue();
			DungeonBuilder builder = NewBuilder(new Level());
			LevelCell cell = new LevelCell(new LevelCellData(0, 0)) { template = RoomTemplateLibrary.templates["HullStraight_90"] };
			// The position offsets the room 100 units along x, and scaledWidth 40 sets the room's
			// world size.
			DungeonCellBuildState state = new DungeonCellBuildState { builder = builder, cell = cell, container = builder.transform, rng = new RNG(1), scaledWidth = 40, position = new Vector3(100, 0, 0) };

			cell.template.barricadeLayer.Apply(state);

			// The node at pixel (5,5) facing pi/2, turned a quarter clockwise about the room centre.
			GameObject barricade = Assert.Single(cell.barricades);
			// The third argument to these equality checks is the decimal precision, which absorbs
			// float error from the rotation.
			Assert.Equal(180, barricade.transform.rotation.eulerAngles.y, 3);
			// 122 is the 100-unit x offset plus 22 within the room.
			Assert.Equal(122, barricade.transform.position.x, 3);
			Assert.Equal(18, barricade.transform.position.z, 3);
		}

		[Fact]
		public void BuildStateHandsOutKeyItemNodesInOrder()
		{
			LoadCatalogue();
			DungeonCellBuildState state = DungeonCellBuildState.GetDummyBuildState("SPACE", RoomSpawnType.MainPath);
			TransformedAngledNode[] nodes = { new TransformedAngledNode(), new TransformedAngledNode { includedTags = new[] { "crystal", "big" } }, new TransformedAngledNode() };
			state.keyItemNodes.AddRange(nodes);

			// A tag request returns the first node whose included tags contain "crystal", so
			// nodes[1] is returned.
			Assert.Same(nodes[1], state.GetOpenKeyItemNode(new HashSet<string> { "crystal" }));
			TransformedAngledNode[] handedOut = Enumerable.Range(0, 5).Select(i => state.GetOpenKeyItemNode()).ToArray();

			// Plain requests then hand out nodes 0, 1 and 2 in list order, after which every
			// further request gets nodes[0].
			Assert.Equal(new[] { nodes[0], nodes[1], nodes[2], nodes[0], nodes[0] }, handedOut);
			Assert.Same(DungeonAssetLibrary.zones["SPACE"], state.cell.zone);
			// The dummy state's width is the default room scale times the default template
			// resolution.
			Assert.Equal(DungeonBuilder.kRoomScale * RoomTemplate.kDefaultResolution, state.scaledWidth);
		}

		[Fact]
		public void BuildLevelBuildsTheLevelsCellsThenFinishes()
		{
			EngineLoop.Reset();
			// The scene's camera rig, which the bugs' engines roll against.
			Units.CameraRig();
			new GameObject("RootContextView", typeof(RootContextView));
			// The dispatcher is read before the first Step; the listener for FinishedBuilding is
			// added to it later.
			IEventDispatcher dispatcher = RootContextView.rootContext.dispatcher;
			EngineLoop.Step();
			IDungeonAssetService dungeonAssets = RootContextView.rootContext.injectionBinder.GetInstance<IDungeonAssetService>();
			// The asset service must report full start-up progress within 300 of the loop's
			// bounded steps before the catalogue is loaded and a level is built.
			Assert.True(EngineLoop.RunUntil(() => dungeonAssets.serviceStartProgress >= 1f, 300));
			LoadCatalogue();
			Level built = null;
			// The finished level reaches the test only through the event's data, so built stays
			// null until building completes.
			dispatcher.AddListener(LevelEvent.FinishedBuilding, evt => built = (Level)evt.data);

			RootContextView.rootContext.injectionBinder.GetInstance<ILevelDirectorService>().BuildLevel(new LevelData { id = "HulkRun" });
			Assert.True(EngineLoop.RunUntil(() => built != null, 100));

			List<LevelCell> cells = built.cells.Cast<LevelCell>().Where(c => c != null).ToList();
			Transform root = GameObject.Find("Level HulkRun").transform;
			List<string> cellObjects = root.Cast<Transform>().Select(t => t.name).Where(n => n.StartsWith("Cell")).ToList();
			// Both sides are sorted, so each filled cell must have exactly one matching "Cell
			// (x,y)" child under the level root, in any order.
			Assert.Equal(cells.Select(c => "Cell (" + c.data.x + "," + c.data.y + ")").OrderBy(n => n), cellObjects.OrderBy(n => n));
			Assert.All(cells, c => Assert.NotEmpty(c.environmentPieces[0].transform.Cast<Transform>()));
			Assert.Equal(MusicEnvironment.Hulk, DungeonAssetLibrary.themes[built.theme].musicEnvironment);

			// Dead ends within the template's bounds, each a room with one door to the main path.
			DungeonTemplate template = DungeonAssetLibrary.dungeonTemplates["HulkRun"];
			List<LevelCell> deadEnds = cells.Where(c => c.roomSpawnType == RoomSpawnType.DeadEnd).ToList();
			Assert.InRange(deadEnds.Count, template.minDeadEnds, template.maxDeadEnds);
			// Each dead end has exactly one non-null edge, and the room behind it is not itself a
			// dead end.
			Assert.All(deadEnds, c => Assert.NotEqual(RoomSpawnType.DeadEnd, Assert.Single(c.edges.Where(e => e != null)).roomSpawnType));
			// No zone over its maxRooms; the explicit-only AIRLOCK only where named, at the entrance;
			// BRIDGE's two rooms at most in its one region.
			Assert.All(cells.GroupBy(c => c.zone), zone => Assert.True(zone.Key.maxRooms == -1 || zone.Count() <= zone.Key.maxRooms));
			// A cell is the entrance exactly when its zone is explicit-only, so AIRLOCK appears
			// nowhere else.
			Assert.All(cells, c => Assert.Equal(c.roomSpawnType == RoomSpawnType.Entrance, c.zone.explicitOnly));
			List<LevelCell> bridge = cells.Where(c => c.zone.key == "BRIDGE").ToList();
			// When there are two bridge rooms, the first must list the second among its edges, so
			// they are adjacent.
			Assert.True(bridge.Count < 2 || bridge[0].edges.Contains(bridge[1]));

			// The zone's loot and floaters at the room's nodes, the template's item and squad in the
			// third room, the dead end's squad guarding it, and a bug at each bug node.
			foreach (LevelCell cell in cells)
			{
				List<string> contents = cell.buildState.container.Cast<Transform>().Select(t => t.name).ToList();
				// Crates must match the loot nodes one for one when the zone has loot assets, and
				// be absent otherwise; debris follows the same rule with floater assets.
				Assert.Equal(cell.zone.lootAssets.Length > 0 ? cell.buildState.lootNodes.Count : 0, contents.Count(n => n == "SalvageCrate(Clone)"));
				Assert.Equal(cell.zone.floaterAssets.Length > 0 ? cell.buildState.floaterNodes.Count : 0, contents.Count(n => n == "HullDebris(Clone)"));
				Assert.Equal(cell.buildState.bugNodes.Count, cell.buildState.container.GetComponentsInChildren<Entity>().Count(e => e.name == "Bug(Clone)"));
			}
			// Cell (2,0) is the third room, where the template's key item and squad are expected.
			LevelCell third = built.cells[2, 0];
			// The crystal stands at the first key item node's x and z, at height 0.
			Assert.Contains(third.buildState.container.Cast<Transform>(), t => t.name == "BlueCrystal(Clone)" && t.position == new Vector3(third.buildState.keyItemNodes[0].x, 0, third.buildState.keyItemNodes[0].z));
			CYSoldierSquad scouts = third.buildState.container.GetComponentInChildren<CYSoldierSquad>();
			PreparedPath patrol = third.buildState.patrolData.paths[0];
			Assert.Same(patrol.firstWaypoint, scouts.PatrolWayPoint);
			// Stepping forward and then back from the first waypoint returns to the same object,
			// so the links run both ways.
			Assert.Same(patrol.firstWaypoint.Forward[0].Backward[0], patrol.firstWaypoint);
			ShipAIBase[] ships = scouts.GetComponentsInChildren<ShipAIBase>();
			Assert.Equal(new[] { 0, 1 }, ships.Select(ship => ship.Rank));
			Assert.All(ships, ship => Assert.NotNull(ship.GetComponent<CYGameInterface>()));
			// Exactly one dead end holds a squad, and that squad has no patrol waypoint.
			Assert.Null(Assert.Single(deadEnds.Select(c => c.buildState.container.GetComponentInChildren<CYSoldierSquad>()).Where(squad => squad != null)).PatrolWayPoint);

			// A bug the player's shot kills counts for a "Kill Bug" objective.
			Entity bug = cells.SelectMany(c => c.buildState.container.GetComponentsInChildren<Entity>()).First(e => e.name == "Bug(Clone)");
			// Thirty frames pass before the checks, so each ship's brain can take the entity of
			// the ship's parent.
			EngineLoop.Run(30);
			Assert.All(ships, ship => Assert.Same(ship.GetComponent<AIBrain>().entity, ship.transform.parent.GetComponent<Entity>()));
			// A 1000-damage laser hit is dealt to the first bug found, and a Step later the kill
			// must be recorded.
			bug.damage.DealDamage(Units.Hit(1, 1000f, DamageTypes.Laser));
			EngineLoop.Step();
			// The kill is recorded under the name of the "Bug" prefab in Resources.
			Assert.Contains(MissionManager.Instance.missionStats.kills, kill => kill.entityId == Resources.Load<GameObject>("Bug").name);
			// The whole run must finish with no exceptions collected by the loop.
			Assert.Empty(EngineLoop.exceptions);
		}

		[Fact]
		public void PatrolPathInsertsWaypointsAndRoundTripsThroughJson()
		{
			SquadPatrolPath path = new SquadPatrolPath();
			path.waypoints.AddRange(new[] { new IntVec2Ref(0, 0), new IntVec2Ref(10, 0), new IntVec2Ref(10, 10) });
			// The default name "Enemy Patrol" is serialised along with the waypoints in list
			// order.
			Assert.Equal("{\"name\":\"Enemy Patrol\",\"waypoints\":[{\"x\":0,\"y\":0},{\"x\":10,\"y\":0},{\"x\":10,\"y\":10}]}", ((JSON)path).serialized);

			// The new point (5,-1) is expected at index 1, between (0,0) and (10,0).
			path.AddWaypoint(5, -1);
			path.pathType = SquadPatrolPath.PatrolPathType.Reaper;
			path.closed = false;
			path.SetSpawnPoint(new IntVec2Ref(10, 10));
			path.AddHidingPoint(new IntVec2Ref(10, 0));
			SquadPatrolPath copy = (SquadPatrolPath)new JSON(((JSON)path).serialized);

			Assert.Equal(new IntVec2Ref(5, -1), path.waypoints[1]);
			Assert.Equal(path.waypoints, copy.waypoints);
			Assert.Equal(SquadPatrolPath.PatrolPathType.Reaper, copy.pathType);
			Assert.False(copy.closed);
			// After the insert, (10,10) is the fourth waypoint, so the spawn point comes back as
			// index 3.
			Assert.Equal(3, copy.spawnPoint);
			// Hiding points are keyed by waypoint; the one added at (10,0) reads back as (10,1).
			Assert.Equal(new[] { new IntVec2Ref(10, 1) }, copy.hidingPoints[new IntVec2Ref(10, 0)]);
		}

		[Fact]
		public void ThemeMusicFollowsItsKeyUnlessNamed()
		{
			DungeonTheme cave = new DungeonTheme();
			cave.Deserialize(new JSON("{\"key\":\"Cave\"}"));
			DungeonTheme named = new DungeonTheme();
			named.Deserialize(new JSON("{\"key\":\"Hulk\",\"musicEnvironment\":\"WhiteTusk\"}"));

			// With no musicEnvironment given, the key "Cave" selects the Cave environment; an
			// explicit value takes precedence over the key, as with "Hulk" below.
			Assert.Equal(MusicEnvironment.Cave, cave.musicEnvironment);
			Assert.Equal(MusicEnvironment.WhiteTusk, named.musicEnvironment);
		}
	}
}
