/*
 * Carries what is needed to spawn one squad: its data, stat modifiers, position, waypoint,
 * container and behaviour flags. The constructor sets only the profile, squad data, position,
 * waypoint and container, and leaves the rest for callers to fill in.
 */
using Digit;
using Shell;
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGenerator
{
    public class SquadSpawnInfo
    {
        public SquadData squadData;
        public List<EntityStatModifier> squadStatModifiers;
        public List<List<EntityStatModifier>> unitStatModifiers;
        public List<DroidTemplate> unitDroidTemplates;
        public bool isBackup;
        public bool isDroidSquad;
        /// <summary>
        /// Unlike the other flags, this one starts as true, so salvage drops unless a caller turns
        /// it off.
        /// </summary>
        public bool dropSalvage = true;
        public Vector3 spawnPos;
        public GameObject waypoint;
        public Transform container;
        public GameObject leash;
        public CoverPointWrapper coverpoint;
        public SquadProfileTypes profile;
        public GameObject protectObject;
        public bool alwaysActive;
        public bool alwaysSeeEnemy;

        public System.Action<Entity, int> onEnemySpawned;

        public SquadSpawnInfo(SquadProfileTypes profileType, SquadData squadData, Vector3 spawnPos, GameObject waypoint, Transform container)
        {
            this.profile = profileType;
            this.squadData = squadData;
            this.spawnPos = spawnPos;
            this.waypoint = waypoint;
            this.container = container;
        }
    }
}
