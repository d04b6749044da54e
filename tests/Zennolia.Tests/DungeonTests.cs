using DungeonGenerator;
using WyrmTale;
using Xunit;

namespace Zennolia.Tests
{
	public partial class DungeonTests
	{
		[Fact]
		public void PatrolPathInsertsWaypointsAndRoundTripsThroughJson()
		{
			SquadPatrolPath path = new SquadPatrolPath();
			path.waypoints.AddRange(new[] { new IntVec2Ref(0, 0), new IntVec2Ref(10, 0), new IntVec2Ref(10, 10) });
			Assert.Equal("{\"name\":\"Enemy Patrol\",\"waypoints\":[{\"x\":0,\"y\":0},{\"x\":10,\"y\":0},{\"x\":10,\"y\":10}]}", ((JSON)path).serialized);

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
			Assert.Equal(3, copy.spawnPoint);
			Assert.Equal(new[] { new IntVec2Ref(10, 1) }, copy.hidingPoints[new IntVec2Ref(10, 0)]);
		}
	}
}
