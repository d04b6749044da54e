using UnityEngine;

namespace DungeonGenerator {
    /// <summary>
    /// Difficulty tuning of a dungeon. With a path length curve, the values of its first and last
    /// keys bound the length of the generated path.
    /// </summary>
    public class DungeonDifficultySettings {
        public AnimationCurve pathLengthCurve;
    }
}
