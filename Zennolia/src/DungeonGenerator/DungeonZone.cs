/*
 * Describes one dungeon zone: its tags, lighting, per-level limits, camera heights, names of
 * difficulty and loot curves, music triggers, and lists of asset GUIDs by category. Deserialize
 * reads these from JSON and Serialize writes them back under the same keys. LoadAssetReferences
 * must follow Deserialize to turn each GUID list into asset references from DungeonAssetLibrary.
 * Serialize writes the GUID arrays, not the loaded assets.
 */
using UnityEngine;
using System.Collections;
using WyrmTale;

namespace DungeonGenerator {
    public class DungeonZone {
        public string key;
        /// <summary>
        /// DungeonGraph.SelectRandomRoomTemplate requires a room template to share at least one of
        /// these tags, or accepts any template when this is null. Deserialize replaces this default
        /// with null when the JSON has no tags.
        /// </summary>
        public string[] tags = { "std" };

        public bool explicitOnly = false;

        /// <summary>
        /// Deserialize keeps this white unless the JSON has lightColor, which is read through
        /// Color32; Unity converts its 0–255 channels to the 0–1 range of Color.
        /// </summary>
        public Color lightColor = Color.white;
        public float lightIntensity = 2.0f;

        /// <summary>
        /// The maximum number of times this zone can appear in the level.
        /// </summary>
        public int maxRooms = -1;

        /// <summary>
        /// The maximum number of instances of this zone can appear in the level.
        /// </summary>
        public int maxInstances = -1;

        /// <summary>
        /// Any time the player enters a room in this zone, they will be led to this specified camera height.
        /// </summary>
        public float targetCameraHeight;

        /// <summary>
        /// The maximum camera height the player will see when in this zone.
        /// </summary>
        public float maxCameraHeight;

        /// <summary>
        /// The curve that represents the main loot progression rate in this zone.
        /// </summary>
        public string mainDifficultyCurve = "STD";

        /// <summary>
        /// The curve that represents the main enemy progression rate in this zone.
        /// </summary>
        public string enemyDifficultyCurve = "STD";

        /// <summary>
        /// The curve that represents the rate at which loot chests appear in this zone.
        /// </summary>
        public string lootProbabilityCurve = "STD";

        /// <summary>
        /// The music system uses these tags to pick favorable music for the zone.
        /// </summary>

        public string[] musicTriggers;

        #region //////////////////// CONTENT ////////////////////

        // SERIALIZED ASSET LISTS

        protected string[] _rockGUIDS;
        protected string[] _fgDecoGUIDS;
        protected string[] _decoGUIDs;
        protected string[] _bgDecoGUIDS;
        protected string[] _bgFrameGUIDS;
        protected string[] _floaterGUIDs;
        protected string[] _obstacleGUIDs;
        protected string[] _lootGUIDs;

        // LOADED ASSET LISTS

        public DecoAsset[] rockPrefabs;
        public DecoAsset[] fgDecoAssets;
        public DecoAsset[] decoAssets;
        public BgDecoAsset[] bgDecoAssets;
        public BgDecoAsset[] bgFrameAssets;

        public FloaterAsset[] floaterAssets;
        public ObstacleAsset[] obstacleAssets;
        public LootAsset[] lootAssets;


        #endregion

        public void Serialize(JSON json) {
            json["key"] = this.key;
            json["tags"] = this.tags;
            json["explicitOnly"] = explicitOnly;

            json["lightColor"] = lightColor;
            json["lightIntensity"] = lightIntensity;

            // -1 is the unset value for both limits. It is left out here, and Deserialize restores
            // it when the key is absent.
            if (maxRooms != -1) { json["maxRooms"] = maxRooms; }
            if (maxInstances != -1) { json["maxInstances"] = maxInstances; }

            json["targetCameraHeight"] = targetCameraHeight;
            json["maxCameraHeight"] = maxCameraHeight;

            // The three curves use JSON key names that differ from their field names
            // (lootFrequency, mainDifficulty, enemyDifficulty). Deserialize reads the same names,
            // so both sides must change together.
            json["lootFrequency"] = lootProbabilityCurve;

            json["mainDifficulty"] = mainDifficultyCurve;
            json["enemyDifficulty"] = enemyDifficultyCurve;

            json["musicTriggers"] = musicTriggers;

            json["rocks"] = this._rockGUIDS;
            json["fgDeco"] = this._fgDecoGUIDS;
            json["deco"] = this._decoGUIDs;
            json["bgDeco"] = this._bgDecoGUIDS;
            json["bgFrame"] = this._bgFrameGUIDS;
            json["loot"] = this._lootGUIDs;
            json["floaters"] = this._floaterGUIDs;
            json["obstacles"] = this._obstacleGUIDs;
        }

        /// <summary>
        /// Fields absent from the JSON get the defaults set below; tags is the exception and
        /// becomes null.
        /// </summary>
        public void Deserialize(JSON json) {
            this.key = json.ToString("key", string.Empty);
            this.tags = json.ToArray<string>("tags", null);
            this.explicitOnly = json.ToBoolean("explicitOnly", false);

            if (json.ContainsKey("lightColor")) {
                lightColor = (Color32)json.ToJSON("lightColor", null);
            }
            lightIntensity = json.ToFloat("lightIntensity", 2.0f);

            maxRooms = json.ToInt("maxRooms", -1);
            maxInstances = json.ToInt("maxInstances", -1);

            // Absent camera heights fall back to CameraHeightDoorTrigger's defaults.
            if (json.ContainsKey("targetCameraHeight")) {
                this.targetCameraHeight = json.ToFloat("targetCameraHeight", CameraHeightDoorTrigger.kDefaultTargetCameraHeight);
            } else {
                this.targetCameraHeight = CameraHeightDoorTrigger.kDefaultTargetCameraHeight;
            }

            if (json.ContainsKey("maxCameraHeight")) {
                this.maxCameraHeight = json.ToFloat("maxCameraHeight", CameraHeightDoorTrigger.kDefaultMaxCameraHeight);
            } else {
                this.maxCameraHeight = CameraHeightDoorTrigger.kDefaultMaxCameraHeight;
            }

            this.lootProbabilityCurve = json.ToString("lootFrequency", "STD");
            this.mainDifficultyCurve = json.ToString("mainDifficulty", "STD");
            this.enemyDifficultyCurve = json.ToString("enemyDifficulty", "STD");

            // Without a musicTriggers key the zone gets the single trigger Inside; a key that is
            // present is used as read.
            if (json.ContainsKey("musicTriggers")) {
                musicTriggers = json.ToArray<string>("musicTriggers", null);
            } else {
                musicTriggers = new string[] { "Inside" };
            }

            // Each group defaults to an empty array, so LoadAssets gets an empty list, not null,
            // for a missing key.
            this.LoadAssetGUIDs(json, "rocks", out this._rockGUIDS);
            this.LoadAssetGUIDs(json, "fgDeco", out this._fgDecoGUIDS);
            this.LoadAssetGUIDs(json, "bgDeco", out this._bgDecoGUIDS);
            this.LoadAssetGUIDs(json, "bgFrame", out this._bgFrameGUIDS);
            this.LoadAssetGUIDs(json, "deco", out this._decoGUIDs);
            this.LoadAssetGUIDs(json, "floaters", out this._floaterGUIDs);
            this.LoadAssetGUIDs(json, "obstacles", out this._obstacleGUIDs);
            this.LoadAssetGUIDs(json, "loot", out this._lootGUIDs);

        }

        /// <summary>
        /// This is an iterator, so the lookups run only when it is enumerated. They all run on the
        /// first step, and it then yields once. Each loaded array has one slot per GUID, in the
        /// same order.
        /// </summary>
        public IEnumerator LoadAssetReferences() {
            this.LoadAssets<DecoAsset>(AssetType.Deco, this._rockGUIDS, out this.rockPrefabs);
            this.LoadAssets<DecoAsset>(AssetType.Deco, this._fgDecoGUIDS, out this.fgDecoAssets);
            this.LoadAssets<BgDecoAsset>(AssetType.BGDeco, this._bgDecoGUIDS, out this.bgDecoAssets);
            this.LoadAssets<BgDecoAsset>(AssetType.BGDeco, this._bgFrameGUIDS, out this.bgFrameAssets);
            this.LoadAssets<DecoAsset>(AssetType.Deco, this._decoGUIDs, out this.decoAssets);

            this.LoadAssets<FloaterAsset>(AssetType.Floater, this._floaterGUIDs, out this.floaterAssets);
            this.LoadAssets<ObstacleAsset>(AssetType.Obstacle, this._obstacleGUIDs, out this.obstacleAssets);
            this.LoadAssets<LootAsset>(AssetType.Loot, this._lootGUIDs, out this.lootAssets);

            yield return null;
        }

        protected void LoadAssetGUIDs(JSON json, string groupKey, out string[] guids) {
            guids = json.ToArray<string>(groupKey, new string[0]);
        }

        /// <summary>
        /// The as cast stores null for a GUID whose asset is not a T, so callers may meet null
        /// slots. An empty GUID array gives an empty asset array.
        /// </summary>
        protected void LoadAssets<T>(AssetType assetType, string[] guids, out T[] assets) where T : DungeonAsset, new() {
            assets = new T[guids.Length];

            for (int i = 0; i < guids.Length; ++i) {
                assets[i] = DungeonAssetLibrary.GetAssetOfType(assetType, guids[i]) as T;
            }
        }
    }
}
