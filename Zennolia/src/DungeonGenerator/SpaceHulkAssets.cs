/*
 * Loads the space-hulk prefab lists from a JSON resource into one SpaceHulkAssets. Load reads the
 * text asset, falling back to an empty object when it is missing. It then fills the single fill
 * prefab and each named array through References, which wraps every path string in a
 * GameObjectReference.
 */
using UnityEngine;
using WyrmTale;

namespace DungeonGenerator {
    /// <summary>
    /// The prefabs a space-hulk dungeon is built from, read from Resources
    /// "DungeonGeneration/SpaceHulkAssets": each field names prefab paths.
    /// </summary>
    [System.Serializable]
    public class SpaceHulkAssets {
        /// <summary>
        /// A path under a Resources folder, given without its file extension.
        /// </summary>
        public static readonly string kResourcePath = "DungeonGeneration/SpaceHulkAssets";

        /// <summary>
        /// Null when the JSON key is absent or empty.
        /// </summary>
        public GameObjectReference fillPrefab;
        public GameObjectReference[] fgDeco;
        public GameObjectReference[] panelPrefabs2x2;
        public GameObjectReference[] panelPrefabs2x1;
        public GameObjectReference[] panelPrefabs1x1;
        public GameObjectReference[] entranceLeft;
        public GameObjectReference[] entranceRight;
        public GameObjectReference[] cornerInner;
        public GameObjectReference[] cornerOuter;
        public GameObjectReference[] wallShort;
        public GameObjectReference[] wallLong;
        public GameObjectReference[] topDeco;
        public GameObjectReference[] bottomDeco;
        public GameObjectReference[] rightDeco;
        public GameObjectReference[] leftDeco;

        public static SpaceHulkAssets Load() {
            TextAsset textAsset = Resources.Load<TextAsset>(kResourcePath);
            JSON json = new JSON();
            // A missing asset is read as an empty object instead of failing, so every key is
            // absent and takes the defaults given below.
            json.serialized = textAsset != null ? textAsset.text : "{}";

            SpaceHulkAssets assets = new SpaceHulkAssets();
            string fill = json.ToString("fillPrefab", string.Empty);
            // An empty string becomes null instead of a reference to an empty path.
            assets.fillPrefab = string.IsNullOrEmpty(fill) ? null : new GameObjectReference(fill);
            assets.fgDeco = References(json, "fgDeco");
            assets.panelPrefabs2x2 = References(json, "panelPrefabs2x2");
            assets.panelPrefabs2x1 = References(json, "panelPrefabs2x1");
            assets.panelPrefabs1x1 = References(json, "panelPrefabs1x1");
            assets.entranceLeft = References(json, "entranceLeft");
            assets.entranceRight = References(json, "entranceRight");
            assets.cornerInner = References(json, "cornerInner");
            assets.cornerOuter = References(json, "cornerOuter");
            assets.wallShort = References(json, "wallShort");
            assets.wallLong = References(json, "wallLong");
            assets.topDeco = References(json, "topDeco");
            assets.bottomDeco = References(json, "bottomDeco");
            assets.rightDeco = References(json, "rightDeco");
            assets.leftDeco = References(json, "leftDeco");
            return assets;
        }

        protected static GameObjectReference[] References(JSON json, string key) {
            // An absent key gives an empty array; ["a", "b"] gives two references in that order.
            string[] paths = json.ToArray<string>(key, new string[0]);
            GameObjectReference[] references = new GameObjectReference[paths.Length];
            for (int i = 0; i < paths.Length; ++i) {
                // One reference per path string; duplicate paths stay as separate entries.
                references[i] = new GameObjectReference(paths[i]);
            }
            return references;
        }
    }
}
