/*
 * Holds per-template overrides read from JSON: a seed, room, item, squad and background decoration
 * key lists for the main path and the dead ends, a radius padding, and zone lists whose keys are
 * resolved through DungeonAssetLibrary.
 */
using UnityEngine;
using WyrmTale;

namespace DungeonGenerator {
    /// <summary>
    /// Class used to define a template-specific lookup table to find designer-created content.
    /// </summary>
    public class DungeonTemplateOverrides {
        public int seed;

        public string[] mainPathRooms;
        public string[] deadEndRooms;

        public DungeonZone[] mainPathZones;
        public DungeonZone[] deadEndZones;

        public string[] mainPathItems;
        public string[] deadEndItems;

        public float radiusPadding;

        public string[] mainPathSquadOverrides;
        public string[] deadEndSquadOverrides;

        public string[] mainPathBGDecoOverrides;
        public string[] deadEndBGDecoOverrides;

        public void Deserialize(JSON json) {
            // -1 when absent, which DungeonTemplate.fixedSeed reads as no fixed seed.
            this.seed = json.ToInt("seed", -1);
            this.DeserializeZones(json, "mainPathZones", out this.mainPathZones);
            this.DeserializeZones(json, "deadEndZones", out this.deadEndZones);
            this.mainPathRooms = json.ToArray<string>("mainPathRooms", null);
            this.deadEndRooms = json.ToArray<string>("deadEndRooms", null);
            this.mainPathItems = json.ToArray<string>("mainPathItems", null);
            this.deadEndItems = json.ToArray<string>("deadEndItems", null);
            this.radiusPadding = json.ToFloat("radiusPadding", 0);
            this.mainPathSquadOverrides = json.ToArray<string>("mainPathSquadOverrides", null);
            this.deadEndSquadOverrides = json.ToArray<string>("deadEndSquadOverrides", null);
            this.mainPathBGDecoOverrides = json.ToArray<string>("mainPathBGDecoOverrides", null);
            this.deadEndBGDecoOverrides = json.ToArray<string>("deadEndBGDecoOverrides", null);
        }

        /// <summary>
        /// Reads the string array under jsonKey with a null default and leaves the keys unresolved.
        /// </summary>
        protected void DeserializeRooms(JSON json, string jsonKey, out string[] items) {
            items = json.ToArray<string>(jsonKey, null);
        }

        /// <summary>
        /// When the key gives no array, items is null and not empty. Each key not found in the
        /// library leaves a null at its index, so the positions still match the JSON list.
        /// </summary>
        protected void DeserializeZones(JSON json, string jsonKey, out DungeonZone[] items) {
            string[] zoneKeys = json.ToArray<string>(jsonKey, null);
            if (zoneKeys != null) {
                items = new DungeonZone[zoneKeys.Length];
                for (int i = 0; i < zoneKeys.Length; ++i) {
                    DungeonAssetLibrary.zones.TryGetValue(zoneKeys[i], out items[i]);
                }
            } else {
                items = null;
            }
        }
    }
}
