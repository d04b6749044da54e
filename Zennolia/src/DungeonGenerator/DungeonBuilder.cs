using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Digit;
using UnityEngine;

namespace DungeonGenerator {
    /// <summary>
    /// Builds a dungeon under its own GameObject: the template's layout gives the path of cells and
    /// dead ends branch off it; each cell gets a zone and a room template whose doors join it to
    /// its neighbours, its layers are applied, its contents spawned and its geometry built, then
    /// the exterior and the null region.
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

        /// <summary>
        /// World units between the ships of a spawned squad.
        /// </summary>
        public static readonly float kShipSpacing = 3.0f;
        /// <summary>
        /// How far the sensor field of a spawned ship or bug reaches.
        /// </summary>
        public static readonly float kSensorRadius = 40.0f;

        protected GameObject _squadPrefab;
        protected GameObject _shotPrefab;

        public DungeonDefinition dungeonDef;
        public DungeonEntrance entrance;
        public DungeonEntrance exit;
        public DungeonLayout layout;

        public Transform rootTransform { get { return transform; } }
        public Vector3 position { get { return transform.position; } }

        /// <summary>
        /// Coroutine that builds dungeonDef.template into dungeonDef.level. The template's fixed
        /// seed, if any, replaces seed. Between minDeadEnds and maxDeadEnds dead-end cells join the
        /// main path where the grid has room. A cell no room template fits is left empty.
        /// </summary>
        public IEnumerator Build(int seed) {
            DungeonTemplate template = dungeonDef.template;
            DungeonTemplateOverrides overrides = template.overrides ?? new DungeonTemplateOverrides();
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
                RoomSpawnType spawnType = i == 0 ? RoomSpawnType.Entrance : (i == layout.generatedPath.Count - 1 ? RoomSpawnType.Exit : RoomSpawnType.MainPath);
                path.Add(CreateCell(level, (int)layout.generatedPath[i].x, (int)layout.generatedPath[i].y, spawnType, cellSize));
                if (i > 0) {
                    Connect(path[i], path[i - 1]);
                    Connect(path[i - 1], path[i]);
                }
            }

            List<LevelCell> deadEnds = new List<LevelCell>();
            int numDeadEnds = rng.Range(template.minDeadEnds, template.maxDeadEnds + 1);
            for (int d = 0; d < numDeadEnds; ++d) {
                List<KeyValuePair<LevelCell, Vector3>> openings = new List<KeyValuePair<LevelCell, Vector3>>();
                foreach (LevelCell cell in path) {
                    for (int dir = 0; dir < 4; ++dir) {
                        RoomTemplate.Direction direction = RoomTemplate.IntToDirection(dir);
                        Vector3 next = new Vector3(cell.data.x, 0, cell.data.y) + DirectionVector(direction);
                        bool isDoor = (cell == path[0] && direction == layout.entranceDirection) || (cell == path[path.Count - 1] && direction == layout.exitDirection);
                        if (!isDoor && next.x >= 0 && next.x < level.width && next.z >= 0 && next.z < level.height && level.cells[(int)next.x, (int)next.z] == null) {
                            openings.Add(new KeyValuePair<LevelCell, Vector3>(cell, next));
                        }
                    }
                }
                if (openings.Count == 0) {
                    break;
                }
                KeyValuePair<LevelCell, Vector3> opening = openings[rng.Range(0, openings.Count)];
                LevelCell deadEnd = CreateCell(level, (int)opening.Value.x, (int)opening.Value.z, RoomSpawnType.DeadEnd, cellSize);
                Connect(deadEnd, opening.Key);
                Connect(opening.Key, deadEnd);
                deadEnds.Add(deadEnd);
            }

            Dictionary<DungeonZone, int> zoneRooms = new Dictionary<DungeonZone, int>();
            Dictionary<DungeonZone, int> zoneInstances = new Dictionary<DungeonZone, int>();
            for (int i = 0; i < path.Count; ++i) {
                DungeonZone zone = i == 0 ? template.enterZone : (i == path.Count - 1 ? template.exitZone : null);
                AssignZone(path[i], zone ?? Override(overrides.mainPathZones, i), template, rng, zoneRooms, zoneInstances);
            }
            for (int d = 0; d < deadEnds.Count; ++d) {
                AssignZone(deadEnds[d], Override(overrides.deadEndZones, d), template, rng, zoneRooms, zoneInstances);
            }

            SpaceHulkGeometryConstructor geometry = new SpaceHulkGeometryConstructor(this, rng);
            geometry.assets = SpaceHulkAssets.Load();
            HashSet<RoomTemplate> usedTemplates = new HashSet<RoomTemplate>();
            DungeonAssetInstanceLimiter instanceLimiter = new DungeonAssetInstanceLimiter();
            List<LevelCell> cells = path.Concat(deadEnds).ToList();

            for (int i = 0; i < cells.Count; ++i) {
                LevelCell cell = cells[i];
                bool onPath = i < path.Count;
                int index = onPath ? i : i - path.Count;
                RoomTemplate.Direction exits = 0;
                for (int dir = 0; dir < 4; ++dir) {
                    exits |= cell.edges[dir] != null ? RoomTemplate.IntToDirection(dir) : 0;
                }
                exits |= i == 0 ? layout.entranceDirection : 0;
                exits |= i == path.Count - 1 ? layout.exitDirection : 0;

                cell.template = SelectRoomTemplate(cell, exits, Override(onPath ? overrides.mainPathRooms : overrides.deadEndRooms, index), template.theme, rng, usedTemplates);
                if (cell.template == null) {
                    Debug.LogErrorFormat("[DungeonBuilder] No room template fits cell ({0},{1}) with exits {2}", cell.data.x, cell.data.y, exits);
                    continue;
                }
                cell.rotAngle = cell.template.rotAngle;
                cell.buildState = CreateBuildState(cell, rng, template);
                cell.buildState.instanceLimiter = instanceLimiter;

                foreach (RoomTemplateLayer layer in cell.template.layers) {
                    layer.Apply(cell.buildState);
                }
                SpawnContents(cell.buildState, Override(onPath ? overrides.mainPathItems : overrides.deadEndItems, index), Override(onPath ? overrides.mainPathSquadOverrides : overrides.deadEndSquadOverrides, index));
                yield return StartCoroutine(geometry.CreateCellInterior(cell.buildState));
                geometry.CreateCellForeground(cell.buildState, cell.template.foregroundLayer);
            }

            entrance = CreateEntrance(path[0], layout.entranceDirection, cellSize);
            exit = template.hasExit ? CreateEntrance(path[path.Count - 1], layout.exitDirection, cellSize) : null;

            yield return StartCoroutine(geometry.CreateDungeonExterior(level));

            GameObject nullRegion = new GameObject("NullRegion");
            nullRegion.transform.parent = rootTransform;
            geometry.CreateAsteroidNullRegionCollider(nullRegion, level.width * cellSize, level.height * cellSize, overrides.radiusPadding);
        }

        protected LevelCell CreateCell(Level level, int x, int y, RoomSpawnType spawnType, float cellSize) {
            LevelCell cell = new LevelCell(new LevelCellData(x, y));
            cell.roomSpawnType = spawnType;
            cell.worldRect = new Rect(position.x + x * cellSize, position.z + y * cellSize, cellSize, cellSize);
            level.cells[x, y] = cell;
            return cell;
        }

        /// <summary>
        /// The entry of an override list for the index-th main-path or dead-end cell; null past its end.
        /// </summary>
        protected static T Override<T>(T[] list, int index) where T : class {
            return list != null && index < list.Length ? list[index] : null;
        }

        /// <summary>
        /// Gives the cell its zone: the one named for it, otherwise one of the template's zones,
        /// not explicitOnly, below its maxRooms, and below its maxInstances unless it continues a
        /// neighbour's region. With every zone at its limits, any of the template's zones.
        /// </summary>
        protected void AssignZone(LevelCell cell, DungeonZone zone, DungeonTemplate template, RNG rng, Dictionary<DungeonZone, int> rooms, Dictionary<DungeonZone, int> instances) {
            if (zone == null) {
                List<DungeonZone> open = template.zones.Where(z => z != null && !z.explicitOnly
                    && (z.maxRooms == -1 || Count(rooms, z) < z.maxRooms)
                    && (z.maxInstances == -1 || Count(instances, z) < z.maxInstances || cell.edges.Any(e => e != null && e.zone == z))).ToList();
                if (open.Count == 0) {
                    open = template.zones.Where(z => z != null).ToList();
                }
                zone = open[rng.Range(0, open.Count)];
            }
            if (!cell.edges.Any(e => e != null && e.zone == zone)) {
                instances[zone] = Count(instances, zone) + 1;
            }
            rooms[zone] = Count(rooms, zone) + 1;
            cell.zone = zone;
        }

        protected static int Count(Dictionary<DungeonZone, int> counts, DungeonZone zone) {
            int count;
            return counts.TryGetValue(zone, out count) ? count : 0;
        }

        /// <summary>
        /// The room named for the cell, turned to fit its exits, or else a random fitting one.
        /// </summary>
        protected RoomTemplate SelectRoomTemplate(LevelCell cell, RoomTemplate.Direction exits, string roomKey, DungeonTheme theme, RNG rng, HashSet<RoomTemplate> usedTemplates) {
            RoomTemplate room = string.IsNullOrEmpty(roomKey) ? null : RoomTemplateLibrary.templates.Values.FirstOrDefault(t => (t.key == roomKey || t.key.StartsWith(roomKey + "_")) && RoomTemplate.AreExitsCongruent(t.exits, exits));
            return room ?? DungeonGraph.SelectRandomRoomTemplate(cell, exits, theme, rng, usedTemplates);
        }

        /// <summary>
        /// Links cell to a neighbouring cell through a door on the side facing it.
        /// </summary>
        protected void Connect(LevelCell cell, LevelCell other) {
            RoomTemplate.Direction dir = RoomTemplate.GetDirectionTo(cell.data.x, cell.data.y, other.data.x, other.data.y);
            cell.edges[RoomTemplate.DirectionToInt(dir)] = other;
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
        /// Fills the cell from its nodes: the zone's loot and floaters, the cell's item at a
        /// key-item node, a bug of the catalogue at each bug node, and the squad named for the cell,
        /// patrolling the room's first normal patrol path or else guarding the room's centre.
        /// </summary>
        protected void SpawnContents(DungeonCellBuildState buildState, string itemKey, string squadKey) {
            LevelCell cell = buildState.cell;
            buildState.instanceLimiter.ResetRoomCount();
            SpawnAssets(new RandomAssetTable<LootAsset>(cell.zone.lootAssets.Where(a => a != null), buildState.instanceLimiter, buildState.rng), buildState.lootNodes, buildState.container);
            SpawnAssets(new RandomAssetTable<FloaterAsset>(cell.zone.floaterAssets.Where(a => a != null), buildState.instanceLimiter, buildState.rng), buildState.floaterNodes, buildState.container);

            InteractableAsset item = string.IsNullOrEmpty(itemKey) ? null : DungeonAssetLibrary.GetAssetOfType(AssetType.Interactable, itemKey) as InteractableAsset;
            TransformedAngledNode itemNode = item != null ? buildState.GetOpenKeyItemNode(new HashSet<string>(item.tags)) : null;
            if (itemNode != null) {
                Spawn(item, itemNode, buildState.container);
            }

            // The cell's bugs are one flock: the children of one object.
            List<EnemyAsset> bugs = DungeonAssetLibrary.bugAssets.Values.ToList();
            Transform flock = null;
            foreach (Vector3 node in buildState.bugNodes) {
                if (bugs.Count > 0) {
                    if (flock == null) {
                        flock = new GameObject("Bugs").transform;
                        flock.parent = buildState.container;
                    }
                    buildState.bugsToSpawn.Add(new BugSpawnInfo { asset = bugs[buildState.rng.Range(0, bugs.Count)], spawnPos = node, container = flock });
                }
            }

            SquadData squadData;
            if (!string.IsNullOrEmpty(squadKey) && DungeonAssetLibrary.squads.TryGetValue(squadKey, out squadData)) {
                PreparedPath patrol = buildState.patrolData.paths.FirstOrDefault(p => p.pathType == SquadPatrolPath.PatrolPathType.Normal);
                Vector3 spawnPos = patrol != null ? patrol.firstWaypoint.transform.position : new Vector3(cell.worldRect.center.x, position.y, cell.worldRect.center.y);
                buildState.squadsToSpawn.Add(new SquadSpawnInfo(patrol != null ? SquadProfileTypes.Patrol : SquadProfileTypes.Guard, squadData, spawnPos, patrol != null ? patrol.firstWaypoint.gameObject : null, buildState.container));
            }

            foreach (BugSpawnInfo bug in buildState.bugsToSpawn) {
                SpawnBug(bug);
            }
            foreach (SquadSpawnInfo squad in buildState.squadsToSpawn) {
                SpawnSquad(squad);
            }
        }

        protected void SpawnAssets<T>(RandomAssetTable<T> table, List<TransformedAngledNode> nodes, Transform container) where T : InstanceLimitedAsset {
            foreach (TransformedAngledNode node in nodes) {
                T asset = table.GetRandomAsset(node.includedTags, node.excludedTags);
                if (asset != null) {
                    Spawn(asset, node, container);
                    table.UseAsset(asset);
                }
            }
        }

        protected GameObject Spawn(DungeonAsset asset, TransformedAngledNode node, Transform container) {
            AssetBundleManager.GetAsset(asset);
            GameObject obj = Instantiate(asset.Reference as GameObject, new Vector3(node.x, node.y, node.z), Quaternion.AngleAxis(node.angle, Vector3.up));
            obj.transform.parent = container;
            return obj;
        }

        /// <summary>
        /// A bug entity on the bug's prefab: its body takes hits on its hull, its damage module
        /// counts its death, and a homing flock brain hunts with its sensors and engine.
        /// </summary>
        protected Entity SpawnBug(BugSpawnInfo info) {
            AssetBundleManager.GetAsset(info.asset);
            GameObject bug = Instantiate(info.asset.Reference as GameObject, info.spawnPos, Quaternion.identity);
            bug.SetActive(false);
            bug.transform.parent = info.container;
            Entity entity = NewEntity(bug, info.asset.key);
            GameObject body = AddBody(entity, info.asset.radius);
            GameObject rig = AddSocket(body, "Rig", Socket.InputType.BodyAnimationSequencer);
            rig.GetComponent<BoxCollider>().enabled = false;
            rig.AddComponent<Animator>();
            BodyAnimationSequencer sequencer = rig.AddComponent<BodyAnimationSequencer>();
            sequencer.boolParameters = new[] { "Awake" };
            sequencer.triggerParameters = sequencer.floatParameters = sequencer.intParameters = new string[0];
            sequencer.states = new BodyAnimationSequencer.SequencerState[0];
            sequencer.textureSets = new BodyAnimationSequencer.BodyTextureSet[0];
            AddSensors(entity, 0);
            HomingFlockBrain brain = AddModule<HomingFlockBrain>(entity, Entity.ModuleType.Brain, "Brain");
            brain.gameObject.AddComponent<ObjectPathHandler>();
            // Its pull toward its target, and the reach of its flock's pull (at 0, the heading of a
            // bug at its flock's centre is NaN).
            brain.maxTargetHeadingInfluence = 1.0f;
            brain.maxDistanceFromCenter = 10.0f;
            AddEngine<ShipEngineModule>(entity);
            bug.AddComponent<TrackableObject>();
            bug.SetActive(true);
            return entity;
        }

        /// <summary>
        /// The CY squad object, its ships as its children in rank order, a few units apart; its
        /// FriendlyBodyAssigner keeps the ships' sensors and shots off their squad mates.
        /// </summary>
        protected CYSoldierSquad SpawnSquad(SquadSpawnInfo info) {
            if (_squadPrefab == null) {
                _squadPrefab = new GameObject("SquadPrefab");
                _squadPrefab.SetActive(false);
                _squadPrefab.transform.parent = rootTransform;
                _squadPrefab.AddComponent<CYSoldierSquad>();
                _squadPrefab.AddComponent<CYPathFinder>();
            }
            GameObject go = new GameObject(info.squadData.key);
            go.transform.parent = info.container;
            go.transform.position = info.spawnPos;
            CYSoldierSquad squad = go.AddComponent<CYSoldierSquad>();
            squad.SquadPrefab = _squadPrefab;
            go.AddComponent<CYPathFinder>();
            go.AddComponent<FriendlyBodyAssigner>();
            squad.PatrolWayPoint = info.waypoint != null ? info.waypoint.GetComponent<CYWayPoint>() : null;
            for (int i = 0; i < info.squadData.ships.Length; ++i) {
                Entity ship = SpawnShip(squad, info.squadData.ships[i], i, info.spawnPos + Vector3.right * kShipSpacing * i);
                if (info.onEnemySpawned != null) {
                    info.onEnemySpawned(ship, i);
                }
            }
            return squad;
        }

        /// <summary>
        /// An AI ship entity: body, damage, AI sensors and AI engine modules on the entity, a gun
        /// ahead of it as its first ability, and a brain child with its AIBrain, its CY ship AI and
        /// the CY game interface joining the two.
        /// </summary>
        protected Entity SpawnShip(CYSoldierSquad squad, SquadData.Ship data, int rank, Vector3 spawnPos) {
            GameObject ship = new GameObject(data.key);
            ship.SetActive(false);
            ship.transform.parent = squad.transform;
            ship.transform.position = spawnPos;
            Entity entity = NewEntity(ship, data.key);
            AddBody(entity, 1.0f);
            GameObject brain = AddModule<AIBrain>(entity, Entity.ModuleType.Brain, "Brain").gameObject;
            brain.layer = LayerMask.NameToLayer("Enemies");
            AddSensors(entity, 1 << brain.layer);
            brain.AddComponent<BoxCollider>();
            // Of the faction named "enemy" in CYTags.txt, after the player's.
            brain.AddComponent<CYGameInterface>().Faction = 1;
            brain.AddComponent<CYMover>();
            brain.AddComponent<CYLineOfSight>();
            ShipAIBase ai = brain.AddComponent<ShipAIBase>();
            ai.Rank = rank;
            ai.ShipData = data.shipData;
            AddEngine<AIShipEngineModule>(entity);
            ProjectileWeaponModule gun = new GameObject("Gun").AddComponent<ProjectileWeaponModule>();
            gun.transform.parent = ship.transform;
            gun.transform.localPosition = Vector3.forward * 2.0f;
            gun.projectilePrefab = ShotPrefab();
            entity.abilityDefs.Add(new Entity.ModuleDefinition { instance = gun });
            ship.SetActive(true);
            return entity;
        }

        /// <summary>
        /// The ships' shot: a trigger that deals its shooter's ranged damage to what it hits.
        /// </summary>
        protected GameObject ShotPrefab() {
            if (_shotPrefab == null) {
                _shotPrefab = new GameObject("Shot");
                _shotPrefab.SetActive(false);
                _shotPrefab.transform.parent = rootTransform;
                _shotPrefab.AddComponent<Rigidbody>().useGravity = false;
                _shotPrefab.AddComponent<BoxCollider>().isTrigger = true;
                _shotPrefab.AddComponent<ProjectileEffectDamageOnHit>()._damageData = new DirectDamage { _statLookupAttackCategory = AttackCategories.Ranged, _damageTypes = new DamageTypes[0], _extraDamagePerTag = new DamageInfo.ExtraDamagePerTag[0] };
                _shotPrefab.AddComponent<ProjectileScript>()._hitTagTargets = new ProjectileScript.HitTagTarget[0];
            }
            return _shotPrefab;
        }

        protected static Entity NewEntity(GameObject go, string dataLookupKey) {
            Entity entity = go.AddComponent<Entity>();
            entity.DataLookupKey = dataLookupKey;
            entity.isStatic = true;
            // The game's faction of the CY faction "enemy" (1) of its ships: CY faction f is the
            // game's f + 1.
            go.AddComponent<TagsComponent>().Faction = Faction.Id.Raider;
            for (int i = 0; i < entity.moduleDefs.Length; ++i) {
                entity.moduleDefs[i] = new Entity.ModuleDefinition();
            }
            go.AddComponent<Rigidbody>().useGravity = false;
            return entity;
        }

        protected static T AddModule<T>(Entity entity, Entity.ModuleType type, string name) where T : Module {
            GameObject module = new GameObject(name);
            module.transform.parent = entity.transform;
            module.transform.localPosition = Vector3.zero;
            T instance = module.AddComponent<T>();
            entity.moduleDefs[(int)type].instance = instance;
            return instance;
        }

        protected static void AddEngine<T>(Entity entity) where T : ShipEngineModule {
            T engine = AddModule<T>(entity, Entity.ModuleType.Mobility, "Engine");
            engine._StrafeImpactCurve = engine.thrustRumbleCurve = engine.explicitRollCurve = engine.rollSpeedCurve = engine.rollSpeedDampenCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        }

        protected static GameObject AddSocket(GameObject body, string name, Socket.InputType type) {
            GameObject child = new GameObject(name);
            child.transform.parent = body.transform;
            child.transform.localPosition = Vector3.zero;
            child.AddComponent<BoxCollider>();
            child.AddComponent<Socket>().inputType = type;
            return child;
        }

        /// <summary>
        /// The body with its model, a hull the size of radius that takes damage, and an eye; and
        /// the damage module that keeps the entity's health.
        /// </summary>
        protected static GameObject AddBody(Entity entity, float radius) {
            BodyModule bodyModule = AddModule<BodyModule>(entity, Entity.ModuleType.Body, "Body");
            GameObject body = bodyModule.gameObject;
            bodyModule.model = new GameObject("Model");
            bodyModule.model.transform.parent = body.transform;
            bodyModule.modelSpaceRoot = body.transform;
            GameObject hull = AddSocket(body, "Hull", Socket.InputType.DamageCollider | Socket.InputType.Collider);
            hull.GetComponent<BoxCollider>().size = Vector3.one * radius * 2.0f;
            hull.AddComponent<DamageCollider>();
            AddSocket(body, "Eye", Socket.InputType.PrimarySensorField).GetComponent<BoxCollider>().enabled = false;
            GameObject damage = AddModule<DamageModule>(entity, Entity.ModuleType.Damage, "Damage").gameObject;
            damage.AddComponent<DamageModuleStatusEffectHandler>()._handledStatusEffects = new StatusEffectProperties[0];
            damage.AddComponent<UnitDeathBase>();
            return body;
        }

        /// <summary>
        /// AI sensors with a trigger field, seeing past their own layer and the layers in hidden.
        /// </summary>
        protected static void AddSensors(Entity entity, int hidden) {
            AISensorsModule sensorsModule = AddModule<AISensorsModule>(entity, Entity.ModuleType.Sensors, "Sensors");
            GameObject sensors = sensorsModule.gameObject;
            sensors.layer = LayerMask.NameToLayer("Ignore Raycast");
            sensorsModule.heatGainCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            sensorsModule.sightMask = ~((1 << sensors.layer) | hidden);
            sensors.AddComponent<SphereCollider>().isTrigger = true;
            sensors.GetComponent<SphereCollider>().radius = kSensorRadius;
            sensors.AddComponent<TriggerCollisionRootHandler>();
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
