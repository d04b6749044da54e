/*
 * Holds one dungeon level recipe. Deserialize reads its settings from JSON and resolves the theme
 * and zone keys into objects from DungeonAssetLibrary, and Serialize writes the settings back.
 * Randomize turns the grid size and layout type into a generated DungeonLayout. A seed stored in
 * overrides replaces the seed passed in, and the difficulty settings' path length curve, when
 * present, sets the accepted path length.
 */
using UnityEngine;

using WyrmTale;

namespace DungeonGenerator {
    /// <summary>
    /// A class that acts as a recipe to dynamically generate a dungeon level in a very simple
    /// way, whose output will always have the correct entrance and exit keys, and should always
    /// result in a looping 'map' of room templates, each linked to their neighbors to form a
    /// cohesive level.
    /// </summary>
    public class DungeonTemplate {
        public string key;
        public bool playable;
        public bool hasExit;
        public DungeonTheme theme;
        public DungeonLayoutType layoutType;

        // Serialized for reference
        protected string[] _zones;
        protected string _enterZone = string.Empty;
        protected string _exitZone = string.Empty;

        // For Create
        public int gridWidth;
        public int gridHeight;

        /// <summary>
        /// -1 means no fixed seed; it is returned while overrides is null, and
        /// DungeonTemplateOverrides.Deserialize also stores -1 when its JSON has no seed. Setting a
        /// value creates the overrides object on demand.
        /// </summary>
        public int fixedSeed {
            get { return this.overrides != null ? this.overrides.seed : -1; }
            set {
                if (this.overrides == null) {
                    this.overrides = new DungeonTemplateOverrides();
                }
                this.overrides.seed = value;
            }
        }

        public int maxZoneSize = 0;
        public int minDeadEnds;
        public int maxDeadEnds;

        public DungeonDifficultySettings difficultySettings;

        // Convenience data

        public DungeonZone[] zones;
        public DungeonZone enterZone;
        public DungeonZone exitZone;

        public string barricadeOverrideKey;

        // Optional overrides
        public DungeonTemplateOverrides overrides;

        public DungeonTemplate() {
            this.difficultySettings = new DungeonDifficultySettings();
        }

        public void Serialize(JSON json) {
            json["key"] = this.key;
            json["playable"] = playable;
            json["hasExit"] = hasExit;
            json["layout"] = layoutType;
            json["theme"] = theme;
            json["zones"] = _zones;

            if (!string.IsNullOrEmpty(_enterZone)) {
                json["enterZone"] = _enterZone;
            }

            if (!string.IsNullOrEmpty(_exitZone)) {
                json["exitZone"] = _exitZone;
            }

            json["gridWidth"] = gridWidth;
            json["gridHeight"] = gridHeight;

            json["maxZoneSize"] = maxZoneSize;

            json["minDeadEnds"] = minDeadEnds;
            json["maxDeadEnds"] = maxDeadEnds;
        }

        public void Deserialize(JSON json) {
            this.key = json.ToString("key", string.Empty);
            this.playable = json.ToBoolean("playable", true);
            this.hasExit = json.ToBoolean("hasExit", false);
            // A missing layout gives Hilbert; a name that is not a DungeonLayoutType member makes
            // Enum.Parse throw.
            this.layoutType = (DungeonLayoutType)System.Enum.Parse(typeof(DungeonLayoutType), json.ToString("layout", DungeonLayoutType.Hilbert.ToString()));
            // An unknown theme key leaves theme null.
            DungeonAssetLibrary.themes.TryGetValue(json.ToString("theme", string.Empty), out this.theme);
            this._zones = json.ToArray<string>("zones", null);
            this._enterZone = json.ToString("enterZone", string.Empty);
            this._exitZone = json.ToString("exitZone", string.Empty);

            this.gridWidth = json.ToInt("gridWidth", 4);
            // A missing gridHeight copies gridWidth, so a template giving only gridWidth 5 gets a
            // 5 by 5 grid, and one giving neither gets 4 by 4.
            this.gridHeight = json.ToInt("gridHeight", this.gridWidth);

            this.maxZoneSize = json.ToInt("maxZoneSize", 0);
            this.minDeadEnds = json.ToInt("minDeadEnds", 3);
            this.maxDeadEnds = json.ToInt("maxDeadEnds", 3);

            // Deserialize optional overrides
            if (json.ContainsKey("overrides")) {
                this.overrides = new DungeonTemplateOverrides();
                this.overrides.Deserialize(json.ToJSON("overrides", null));
            }

            // A zone key not found in the library leaves a null entry at its index, so zones keeps
            // the same length and order as the keys.
            this.zones = new DungeonZone[this._zones.Length];
            for (int i = 0; i < this.zones.Length; ++i) {
                if (DungeonAssetLibrary.zones.ContainsKey(this._zones[i])) {
                    this.zones[i] = DungeonAssetLibrary.zones[this._zones[i]];
                }
            }

            DungeonAssetLibrary.zones.TryGetValue(_enterZone, out this.enterZone);
            DungeonAssetLibrary.zones.TryGetValue(_exitZone, out this.exitZone);
        }

        public DungeonLayout Randomize(int seed) {

            // A fixed seed from the overrides takes precedence over the given one
            if(fixedSeed != -1) {
                seed = fixedSeed;
            }
                
            DungeonLayout layout = DungeonLayout.Create(this.layoutType, this.gridWidth, this.gridHeight);

            int generationAttempts = 100;
            int numAttempts = 0;

            // Set up minumum path length
            int minSize = Mathf.Max(gridWidth, gridHeight);
            // The defaults accept paths from the grid's longer side up to every cell: a 6 by 4
            // grid allows 6 to 24 cells.
            int maxSize = gridWidth * gridHeight;
            if (difficultySettings != null && difficultySettings.pathLengthCurve != null) {
                // The bounds come from the first and last keys' values, truncated to int, and not
                // from the curve's extremes: keys valued 5.7, 12 and 9 give 5 to 9.
                minSize = (int)difficultySettings.pathLengthCurve.keys[0].value;
                maxSize = (int)difficultySettings.pathLengthCurve.keys[difficultySettings.pathLengthCurve.length - 1].value;
            }

            // Skip ones that are too small.
            while(layout.generatedPath.Count < minSize || layout.generatedPath.Count > maxSize) {
                layout.Generate(seed + numAttempts);

                numAttempts++;
                if(numAttempts > generationAttempts) { break; }
            }

            return layout;
        }
    }
}
