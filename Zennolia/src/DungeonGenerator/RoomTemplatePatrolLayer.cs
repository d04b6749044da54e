/*
 * Holds a room's patrol paths and turns each one into a chain of waypoint objects under the cell's
 * container. The paths round-trip through the JSON "patrolPaths" array, and Clone builds a new
 * SquadPatrolPath from each source path. Prepare builds and links the waypoints of every non-empty
 * path and records its first and last waypoint.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WyrmTale;

namespace DungeonGenerator {
    /// <summary>
    /// The room's patrol paths, stored under "patrolPaths" with waypoints on the template's tile
    /// grid. Prepare lays each path out in the cell as linked CYWayPoints, the last joined back to
    /// the first when the path is closed, into the build state's patrol data.
    /// </summary>
    public class RoomTemplatePatrolLayer : RoomTemplateLayer {
        public List<SquadPatrolPath> paths = new List<SquadPatrolPath>();

        public RoomTemplatePatrolLayer() { }

        protected RoomTemplatePatrolLayer(RoomTemplatePatrolLayer rhs, RoomTemplate roomTemplate) {
            base.Initialize(roomTemplate, rhs);
            paths = rhs.paths.Select(path => new SquadPatrolPath(path)).ToList();
        }

        public override string tabLabel { get { return "Patrol Paths"; } }
        public RoomTemplatePatrolLayer Clone(RoomTemplate roomTemplate) { return new RoomTemplatePatrolLayer(this, roomTemplate); }

        public override void SetPixel(int x, int y, object obj) { }
        /// <summary>
        /// Painting and preview do nothing here; a tile counts as set when any path lists a
        /// waypoint equal to it.
        /// </summary>
        public override bool HasValueAt(int x, int y) { return paths.Any(path => path.waypoints.Contains(new IntVec2Ref(x, y))); }
        public override object GetValueAt(int x, int y) { return null; }
        public override void Render() { }
        public override void RenderPreview(Texture2D target, bool clear = false) { }

        public override void Serialize(JSON json) {
            // With no paths the key is left out of the JSON.
            if (paths.Count > 0) {
                json["patrolPaths"] = paths.Select(path => (JSON)path).ToArray();
            }
        }

        public override void Deserialize(JSON json) {
            // Replaces the whole list instead of adding to it.
            paths = SquadPatrolPath.Array(json.ToArray<JSON>("patrolPaths")).ToList();
        }

        public override void Prepare(DungeonCellBuildState buildState) {
            foreach (SquadPatrolPath path in paths) {
                // An empty path is skipped, since it has no first or last waypoint to record.
                if (path.waypoints.Count == 0) {
                    continue;
                }
                // One parent object per path, named after it and placed under the cell's
                // container, groups its waypoints.
                Transform parent = new GameObject(path.name).transform;
                parent.parent = buildState.container;
                CYWayPoint[] waypoints = new CYWayPoint[path.waypoints.Count];
                for (int i = 0; i < waypoints.Length; ++i) {
                    Vector3 position;
                    // Waypoints use the same grid-to-cell transform as the other layers.
                    TransformPoint(buildState, path.waypoints[i], out position.x, out position.y, out position.z);
                    waypoints[i] = new GameObject("WayPoint " + i).AddComponent<CYWayPoint>();
                    // The world position is set before parenting; Unity's parent setter keeps the
                    // world position.
                    waypoints[i].transform.position = position;
                    waypoints[i].transform.parent = parent;
                    // Each waypoint is linked to the one before it in both directions: three
                    // points give 0→1→2 forward and 2→1→0 backward.
                    if (i > 0) {
                        waypoints[i - 1].Forward = new[] { waypoints[i] };
                        waypoints[i].Backward = new[] { waypoints[i - 1] };
                    }
                }
                // A closed path links its last point back to its first (0→1→2→0); a one-point path
                // stays unlinked.
                if (path.closed && waypoints.Length > 1) {
                    waypoints[waypoints.Length - 1].Forward = new[] { waypoints[0] };
                    waypoints[0].Backward = new[] { waypoints[waypoints.Length - 1] };
                }
                PreparedPath prepared = new PreparedPath();
                prepared.pathType = path.pathType;
                // For a one-point path the first and last waypoint are the same object.
                prepared.firstWaypoint = waypoints[0];
                prepared.lastWaypoint = waypoints[waypoints.Length - 1];
                buildState.patrolData.paths.Add(prepared);
            }
        }
    }
}
