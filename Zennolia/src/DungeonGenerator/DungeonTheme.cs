/*
 * Describes a dungeon theme read from JSON: music environment, style enums, decoration scale and
 * rotation ranges, room size and fill material, plus three lists of decoration keys.
 * LoadAssetReferences must run after Deserialize, because it turns those key lists into asset
 * references from DungeonAssetLibrary.
 */
using UnityEngine;
using System.Collections;
using Shell;
using WyrmTale;

namespace DungeonGenerator {
    public class DungeonTheme {
        public string key;

        public MusicEnvironment musicEnvironment;

        public DungeonStyle cellInteriorStyle;
        public DungeonStyle cellExteriorStyle;
        public DungeonStyle cellForegroundStyle;
        public DungeonStyle emptyCellStyle;

        public DungeonStyle exteriorStyle;
        /// <summary>
        /// DungeonGraph.SelectRandomRoomTemplate accepts only room templates whose width and height
        /// both equal this value. Deserialize defaults it to 0.
        /// </summary>
        public int roomSize;

        public float minDecoScale;
        public float maxDecoScale;

        public float minDecoRotation;
        public float maxDecoRotation;

        public float decoHeight;

        public string fillMaterial;

        public DecoAsset[] rockOverrides;
        protected string[] rockOverrideKeys;

        public DecoAsset[] fgDeco;
        protected string[] fgDecoKeys;

        public BgDecoAsset[] entranceDeco;
        protected string[] entranceDecoKeys;

        public void Serialize(JSON json) {
        }

        public void Deserialize(JSON json) {
            this.key = json.ToString("key", string.Empty);

            // A missing enum field falls back to the theme's own key as the member name, so a
            // theme keyed like an existing member needs no explicit styles. A name that matches no
            // member makes Enum.Parse throw.
            musicEnvironment = (MusicEnvironment)System.Enum.Parse(typeof(MusicEnvironment), json.ToString("musicEnvironment", key));

            this.cellInteriorStyle = (DungeonStyle)System.Enum.Parse(typeof(DungeonStyle), json.ToString("cellInteriorStyle", key));
            this.cellExteriorStyle = (DungeonStyle)System.Enum.Parse(typeof(DungeonStyle), json.ToString("cellExteriorStyle", key));
            this.cellForegroundStyle = (DungeonStyle)System.Enum.Parse(typeof(DungeonStyle), json.ToString("cellForegroundStyle", key));
            this.emptyCellStyle = (DungeonStyle)System.Enum.Parse(typeof(DungeonStyle), json.ToString("emptyCellStyle", key));
            this.exteriorStyle = (DungeonStyle)System.Enum.Parse(typeof(DungeonStyle), json.ToString("exteriorStyle", key));

            this.minDecoScale = json.ToFloat("minDecoScale", 1);
            this.maxDecoScale = json.ToFloat("maxDecoScale", 1);

            this.minDecoRotation = json.ToFloat("minDecoRotation", 0);
            // A theme without these keys gets rotations from 0 to 360 and a fixed scale of 1.
            this.maxDecoRotation = json.ToFloat("maxDecoRotation", 360);

            this.roomSize = json.ToInt("roomSize", 0);

            this.decoHeight = json.ToFloat("decoHeight", 3);

            this.fgDecoKeys = json.ToArray<string>("fgDeco", null);
            this.entranceDecoKeys = json.ToArray<string>("entranceDeco", null);
            this.rockOverrideKeys = json.ToArray<string>("rockOverrides", null);

            this.fillMaterial = json.ToString("fillMaterial", string.Empty);
        }

        /// <summary>
        /// This is an iterator, so nothing loads until it is enumerated, for example as a
        /// coroutine. It yields after each foreground and rock asset to spread the lookups over
        /// frames, while the entrance decorations load in one step. Each key array must be
        /// non-null. An asset of another type becomes null through the as cast.
        /// </summary>
        public IEnumerator LoadAssetReferences() {
            this.fgDeco = new DecoAsset[this.fgDecoKeys.Length];
            for (int i = 0; i < this.fgDecoKeys.Length; ++i) {
                this.fgDeco[i] = new DecoAsset();
                this.fgDeco[i].key = this.fgDecoKeys[i];
                this.fgDeco[i] = DungeonAssetLibrary.GetAssetOfType(AssetType.Deco, this.fgDecoKeys[i]) as DecoAsset;
                yield return null;
            }

            this.rockOverrides = new DecoAsset[this.rockOverrideKeys.Length];
            for (int i = 0; i < this.rockOverrideKeys.Length; ++i) {
                this.rockOverrides[i] = DungeonAssetLibrary.GetAssetOfType(AssetType.Deco, this.rockOverrideKeys[i]) as DecoAsset;
                yield return null;
            }

            this.entranceDeco = new BgDecoAsset[this.entranceDecoKeys.Length];
            for (int i = 0; i < this.entranceDecoKeys.Length; ++i) {
                this.entranceDeco[i] = DungeonAssetLibrary.GetAssetOfType(AssetType.BGDeco, this.entranceDecoKeys[i]) as BgDecoAsset;
            }
        }
    }

}
