/*
 * Holds the working state for building one level cell: the builder, cell, container, random source
 * and instance limiter, lists of candidate nodes by kind, and the squads and bugs queued for
 * spawning. GetOpenKeyItemNode hands out key item nodes, and GetDummyBuildState builds a minimal
 * state around a blank cell. Two plain data classes for cell difficulty and entrance geometry sit
 * alongside.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Shell;
using Digit;
namespace DungeonGenerator
{
    public class DungeonCellBuildState
    {
        public DungeonBuilder builder;
        public LevelCell cell;
        public Transform container;
        public RNG rng;
        public DungeonAssetInstanceLimiter instanceLimiter;
        public List<TransformedAngledNode> lootNodes = new List<TransformedAngledNode>();
        public List<TransformedAngledNode> keyItemNodes = new List<TransformedAngledNode>();
        public List<TransformedAngledNode> interactableNodes = new List<TransformedAngledNode>();
        public List<TransformedAngledNode> floaterNodes = new List<TransformedAngledNode>();
        public List<TransformedAngledNode> barricadeNodes = new List<TransformedAngledNode>();
        public List<Vector3> bugNodes = new List<Vector3>();
        public List<Vector3> decoNodes = new List<Vector3>();
        
        public List<SquadSpawnInfo> squadsToSpawn = new List<SquadSpawnInfo>();
        public List<BugSpawnInfo> bugsToSpawn = new List<BugSpawnInfo>();
        public float scaledWidth;
        public float scaledHeight;
        public int width;
        public int height;
        public float roomScale;
        public Vector3 position;
        public PreparedPatrolData patrolData;

        /// <summary>
        /// Counts the key item nodes GetOpenKeyItemNode has handed out in order. Picks matched by
        /// tag do not advance it.
        /// </summary>
        protected int _numKeyItemNodesUsed;
        public int numKeyItemNodesUsed { get { return _numKeyItemNodesUsed; }}
        
        public DebugToggles debugToggles;
        
        public void AddPrecacheManifests()
        {

        }

        /// <summary>
        /// Returns null when there are no key item nodes. With required tags, it returns the first
        /// node whose includedTags contain all of them, skipping nodes with no tags and reusing a
        /// node even if it was handed out before. If none match, or no tags are given, it falls
        /// back to the next node in order.
        /// </summary>
        public TransformedAngledNode GetOpenKeyItemNode(HashSet<string> requiredTags = null)
        {
            TransformedAngledNode retNode = null;
            if (keyItemNodes.Count == 0) { return retNode; }

            if (requiredTags != null && requiredTags.Count > 0)
            {
                for (int i = 0; i < keyItemNodes.Count; i++)
                {
                    if (keyItemNodes[i].includedTags == null || keyItemNodes[i].includedTags.Length == 0) { continue; }
                    retNode = keyItemNodes[i];
                    foreach (var tag in requiredTags)
                    {
                        if (!retNode.includedTags.Contains(tag))
                        {
                            retNode = null;
                            break;
                        }
                    }
                    if (retNode != null) { break; }
                }
            }

            if (retNode == null)
            {
                // Sequential fallback: with three nodes, calls return nodes 0, 1 and 2 as the
                // counter reaches 3. After that, node 0 comes back every time and the counter
                // stays put.
                if (_numKeyItemNodesUsed < 0 || _numKeyItemNodesUsed >= keyItemNodes.Count)
                {
                    retNode = keyItemNodes[0];
                }
                else
                {
                    _numKeyItemNodesUsed++;
                    retNode = keyItemNodes[_numKeyItemNodesUsed - 1];
                }
            }
            
            return retNode;
        }

        /// <summary>
        /// Makes a state on a 0,0 cell with the given spawn type, a new RNG and the default room
        /// scale, attaching the zone only when zoneKey is found. scaledWidth is kRoomScale times
        /// RoomTemplate.kDefaultResolution, and builder, container and instanceLimiter stay null.
        /// </summary>
        public static DungeonCellBuildState GetDummyBuildState(string zoneKey, RoomSpawnType spawnType, DungeonDifficultySettings dungeonDifficultySettings = null)
        {
            var retVal = new DungeonCellBuildState();
            retVal.cell = new LevelCell(new LevelCellData(0,0));
            retVal.cell.roomSpawnType = spawnType;
            DungeonZone zone;
            if(DungeonAssetLibrary.zones.TryGetValue(zoneKey, out zone))
            {
                retVal.cell.zone = zone;
            }
            retVal.rng = new RNG();
            retVal.roomScale = DungeonBuilder.kRoomScale;
            retVal.scaledWidth = DungeonBuilder.kRoomScale * RoomTemplate.kDefaultResolution;
            retVal.debugToggles = new DebugToggles();
            return retVal;
        }
    }

    /// <summary>
    /// Pairs of current and target values for squad, bug and interactable difficulty within one
    /// cell.
    /// </summary>
    public class DungeonCellDifficultyData
    {
        public float targetEnemyDifficulty;
        public float currentSquadDifficulty;
        public float targetSquadDifficulty;
        public float currentBugDifficulty;
        public float targetBugDifficulty;
        public float currentInteractableDifficulty;
        public float targetInteractableDifficulty;
        public float totalInteractableMultiplier;
        public DungeonDifficultySettings dungeonDifficultySettings;
    }

    public class DungeonEntrance
    {
        public LevelCell cell;
        public RoomTemplate.Direction direction;
        public int ccwDirection;
        public Vector3 edge;
        public Vector3 innerLeftCorner;
        public Vector3 innerRightCorner;
        public Vector3 outerLeftCorner;
        public Vector3 outerRightCorner;
    }
}
