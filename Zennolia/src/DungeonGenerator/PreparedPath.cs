namespace DungeonGenerator {
    /// <summary>
    /// A template patrol path placed in a built cell.
    /// </summary>
    public class PreparedPath {
        public SquadPatrolPath.PatrolPathType pathType;
        public CYWayPoint firstWaypoint;
        public CYWayPoint lastWaypoint;
    }
}
