using UnityEngine;

namespace DungeonGenerator {
    /// <summary>
    /// A bug queued to spawn in a cell: which bug of the catalogue, and where.
    /// </summary>
    public class BugSpawnInfo {
        public EnemyAsset asset;
        public Vector3 spawnPos;
        public Transform container;
    }
}
