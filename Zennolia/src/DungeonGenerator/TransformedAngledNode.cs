namespace DungeonGenerator {
    /// <summary>
    /// An AngledNode placed in the world for one cell; angle is in degrees.
    /// </summary>
    public class TransformedAngledNode {
        public float x;
        public float y;
        public float z;
        public float angle;
        public string[] includedTags;
        public string[] excludedTags;
    }
}
