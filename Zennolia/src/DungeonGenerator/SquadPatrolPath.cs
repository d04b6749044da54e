/*
 * Holds an enemy squad's patrol: an ordered list of grid waypoints that may close into a loop, the
 * index of the waypoint where the squad spawns, and lists of hiding points keyed by waypoint. The
 * add and remove methods keep spawnPoint on the same waypoint while the list shifts. The two
 * implicit JSON conversions write the path out and read it back. On write they leave out fields
 * that hold their defaults (Normal type, closed, no hiding points, spawnPoint -1), and on read
 * they restore those defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WyrmTale;

namespace DungeonGenerator
{
    public class SquadPatrolPath : IExpandable
    {
        public enum PatrolPathType
        {
            Normal,
            Guardian,
            Reaper
        }

        public static readonly int kControlPanelWidth = 300;

        private bool _isExpanded;

        public PatrolPathType pathType = PatrolPathType.Normal;
        public string name = "Enemy Patrol";
        public bool isVisible = true;
        public bool closed = true;
        public List<IntVec2Ref> waypoints = new List<IntVec2Ref>();
        /// <summary>
        /// Index into waypoints; -1 means no spawn point.
        /// </summary>
        public int spawnPoint = -1;
        /// <summary>
        /// Each key is a waypoint, and its list holds the hiding positions that belong to it.
        /// </summary>
        public Dictionary<IntVec2Ref, List<IntVec2Ref>> hidingPoints = new Dictionary<IntVec2Ref, List<IntVec2Ref>>();

        public bool isExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; }
        }

        public bool visibilityChanged { get; private set; }

        public SquadPatrolPath()
        { }

        /// <summary>
        /// Waypoints and hiding-point lists are rebuilt as new IntVec2Ref objects, but the
        /// hidingPoints keys are the same objects held by rhs.
        /// </summary>
        public SquadPatrolPath(SquadPatrolPath rhs)
        {
            name = rhs.name.ToString();
            pathType = rhs.pathType;
            isVisible = rhs.isVisible;
            visibilityChanged = rhs.visibilityChanged;
            closed = rhs.closed;
            for (int wayPointDex = 0; wayPointDex < rhs.waypoints.Count; wayPointDex++)
            {
                waypoints.Add(new IntVec2Ref(rhs.waypoints[wayPointDex]));
            }
            spawnPoint = rhs.spawnPoint;
            foreach (var hidingPoint in rhs.hidingPoints)
            {
                List<IntVec2Ref> newHP = new List<IntVec2Ref>();
                for (int hpDex = 0; hpDex < hidingPoint.Value.Count; hpDex++)
                {
                    newHP.Add(new IntVec2Ref(hidingPoint.Value[hpDex]));
                }
                hidingPoints.Add(hidingPoint.Key, newHP);
            }
        }

        /// <summary>
        /// Adds new waypoint.  Inserts it after the closest path segment (tries to
        /// minimize overlaps)
        /// </summary>
        public void AddWaypoint(int x, int y)
        {
            IntVec2Ref vec = new IntVec2Ref(x, y);
            // With zero or one waypoints there is no segment yet, so the point is appended.
            if (waypoints.Count > 1)
            {
                int dex = -1;
                // Any segment at distance 10000 or more is never chosen; if none is closer, dex
                // stays -1 and the point is appended.
                float closestDist = 10000;
                for (int vecDex = 0; vecDex < waypoints.Count; vecDex++)
                {
                    Vector2 start = waypoints[vecDex];
                    // The modulo pairs the last waypoint with the first, so the closing segment is
                    // tested even when closed is false.
                    Vector2 end = waypoints[(vecDex + 1) % waypoints.Count];
                    float dist = MathUtils.DistanceFromPointToLineSeg(start, end, vec);
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        // Example: with A(0,0), B(10,0), C(10,10), the point (5,1) is 1 from
                        // segment A-B, so dex is 1 and it goes between A and B; if the closing
                        // segment C-A were closest, dex would wrap to 0 and the point would go
                        // first.
                        dex = (vecDex + 1) % waypoints.Count;
                    }
                }
                if (dex != -1)
                {
                    waypoints.Insert(dex, vec);
                    // The spawn waypoint moves up by one when the insert lands at or before it; a
                    // spawnPoint of -1 never matches, since dex is never negative.
                    if (dex <= spawnPoint)
                    {
                        spawnPoint++;
                    }
                }
                else
                {
                    waypoints.Add(vec);
                }
            }
            else
            {
                waypoints.Add(vec);
            }
        }

        public void RemoveWaypoint(IntVec2Ref v)
        {
            int index = waypoints.IndexOf(v);
            if (index != -1)
            {
                // Swaps in the instance held by the list before the hiding-point lookup and
                // removal.
                v = waypoints[index];
                waypoints.RemoveAt(index);
                if (hidingPoints.ContainsKey(v))
                {
                    hidingPoints.Remove(v);
                }
                // A removal below the spawn index shifts it down, and removing the spawn waypoint
                // itself clears it to -1.
                if (index < spawnPoint)
                {
                    spawnPoint--;
                }
                else if (index == spawnPoint)
                {
                    spawnPoint = -1;
                }
                // Keeps spawnPoint inside the list if it already pointed past the end.
                if (spawnPoint >= waypoints.Count)
                {
                    spawnPoint = waypoints.Count - 1;
                }
            }
        }

        public void SetSpawnPoint(IntVec2Ref v)
        {
            // Points not on the path are ignored; for duplicates, the first matching index is
            // used.
            if (waypoints.Contains(v))
            {
                spawnPoint = waypoints.IndexOf(v);
            }
        }

        public void AddHidingPoint(IntVec2Ref v)
        {
            // The new hiding point is always one step up in y from v.
            IntVec2Ref key = new IntVec2Ref(v.x, v.y + 1);
            // Example: for waypoint (4,7), (4,8) is added to its list, and the list is created on
            // first use.
            if (waypoints.Contains(v))
            {
                List<IntVec2Ref> list = null;
                if (!hidingPoints.TryGetValue(v, out list))
                {
                    list = new List<IntVec2Ref>();
                    hidingPoints.Add(v, list);
                }
                list.Add(key);
            }
            else
            {
                // If v is not a waypoint, it is taken as an existing hiding point, and (x, y+1) is
                // added to every list that holds it; if v is in no list, nothing changes.
                foreach (var kvp in hidingPoints)
                {
                    if (kvp.Value.Contains(v))
                    {
                        kvp.Value.Add(key);
                    }
                }
            }
        }

        public void RemoveHidingPoint(IntVec2Ref key, IntVec2Ref point)
        {
            // Removes the first equal point and leaves the list in place even if it ends up empty.
            if (hidingPoints.ContainsKey(key))
            {
                hidingPoints[key].Remove(point);
            }
        }

        public static implicit operator JSON(SquadPatrolPath path)
        {
            JSON json = new JSON();

            JSON[] waypoints = new JSON[path.waypoints.Count];
            for (int dex = 0; dex < path.waypoints.Count; dex++)
            {
                // Each waypoint goes through IntVec2Ref's implicit conversion to JSON.
                waypoints[dex] = path.waypoints[dex];
            }

            JSON[] hidingPoints = new JSON[path.hidingPoints.Keys.Count];
            int index = 0;
            foreach (var kvp in path.hidingPoints)
            {
                JSON node = new JSON();
                node["key"] = kvp.Key;
                var list = kvp.Value;
                JSON[] array = new JSON[list.Count];
                for (int dex = 0; dex < list.Count; dex++)
                {
                    array[dex] = list[dex];
                }
                node["points"] = array;
                hidingPoints[index++] = node;
            }

            json["name"] = path.name;
            if (path.pathType != PatrolPathType.Normal)
            {
                json["type"] = path.pathType.ToString();
            }
            if (!path.closed)
            {
                json["closed"] = false;
            }
            json["waypoints"] = waypoints;
            if (hidingPoints.Length > 0)
            {
                json["hidingPoints"] = hidingPoints;
            }
            if (path.spawnPoint != -1)
            {
                json["spawnPoint"] = path.spawnPoint;
            }

            return json;
        }

        public static implicit operator SquadPatrolPath(JSON json)
        {
            SquadPatrolPath path = new SquadPatrolPath();

            // Missing fields fall back to the same defaults that the writer leaves out.
            path.name = json.ToString("name", "Enemy Patrol");
            if (json.ContainsKey("type"))
            {
                // Enum.Parse throws if the stored type name is not a PatrolPathType member.
                path.pathType = (PatrolPathType)Enum.Parse(typeof(PatrolPathType), json.ToString("type", "Normal"));
            }
            path.closed = json.ToBoolean("closed", true);
            path.waypoints = IntVec2Ref.Array(
                json.ToArray<JSON>("waypoints")
            ).ToList();

            path.hidingPoints = new Dictionary<IntVec2Ref, List<IntVec2Ref>>();

            path.spawnPoint = json.ToInt("spawnPoint", -1);
            foreach (JSON entry in json.ToArray<JSON>("hidingPoints"))
            {
                IntVec2Ref key = (IntVec2Ref)entry.ToJSON("key");
                List<IntVec2Ref> list = new List<IntVec2Ref>();
                JSON[] jsonArray = entry.ToArray<JSON>("points");
                for (int dex = 0; dex < jsonArray.Length; dex++)
                {
                    list.Add((IntVec2Ref)jsonArray[dex]);
                }
                // Dictionary.Add throws if two entries share the same key.
                path.hidingPoints.Add(key, list);
            }

            return path;
        }

        /// <summary>
        /// Converts each element in order, one path per JSON entry.
        /// </summary>
        public static SquadPatrolPath[] Array(JSON[] array)
        {
            List<SquadPatrolPath> newArray = new List<SquadPatrolPath>();
            for (int dex = 0; dex < array.Length; dex++)
            {
                newArray.Add((SquadPatrolPath)array[dex]);
            }
            return newArray.ToArray();
        }
    }
}
