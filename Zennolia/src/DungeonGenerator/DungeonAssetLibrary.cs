/*
 * Loads the dungeon generator's data into static dictionaries indexed by key, and defines the
 * asset classes stored in them. LoadAssetMetadataAsync reads theme, zone and template JSON from
 * resources. LoadAssetReferencesAsync then turns each bundle manifest into typed assets, fetches
 * each one through AssetBundleManager, and finally lets every loaded zone and theme load its own
 * references, so metadata must already be loaded for that last step to find anything. Coroutines
 * run on a MonoBehaviour supplied by the caller, or synchronously when none has been given.
 * Deserializing tagged assets also fills the static tag sets, which every load shares.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Shell;
using UnityEngine;
using WyrmTale;

namespace DungeonGenerator
{
    public class DungeonAssetLibrary
    {
        #region Properties & Instance Variables
        public static readonly string kDefaultSpaceZone = "SPACE";
        /// <summary>
        /// Category name that the log flags below pass to LogSettings.
        /// </summary>
        public static readonly string kLogCategory = typeof(DungeonAssetLibrary).Name;
        
        /// <summary>
        /// Host for the coroutines started by StartCoroutine below. Both public Load*Async entry
        /// points set it, and while it is null every routine runs synchronously.
        /// </summary>
        protected static MonoBehaviour _coroutineContainer;
        
        /// <summary>
        /// The asset dictionaries are keyed by each asset's key field and filled by
        /// PopulateAssetListAsync. A later entry with the same key replaces the earlier one.
        /// </summary>
        public static Dictionary<string, DecoAsset> decoAssets = new Dictionary<string, DecoAsset>();
        public static Dictionary<string, BgDecoAsset> bgDecoAssets = new Dictionary<string, BgDecoAsset>();
        public static Dictionary<string, InteractableAsset> interactableAssets = new Dictionary<string, InteractableAsset>();
        public static Dictionary<string, FloaterAsset> floaterAssets = new Dictionary<string, FloaterAsset>();
        public static Dictionary<string, ObstacleAsset> obstacleAssets = new Dictionary<string, ObstacleAsset>();
        public static Dictionary<string, EnemyAsset> enemyAssets = new Dictionary<string, EnemyAsset>();
        public static Dictionary<string, EnemyAsset> bugAssets = new Dictionary<string, EnemyAsset>();
        public static Dictionary<string, LootAsset> lootAssets = new Dictionary<string, LootAsset>();

        /// <summary>
        /// Metadata dictionaries, keyed by each entry's key. Only LoadSquadData fills squads; the
        /// metadata loaders fill the other three.
        /// </summary>
        public static Dictionary<string, SquadData> squads = new Dictionary<string, SquadData>();
        public static Dictionary<string, DungeonZone> zones = new Dictionary<string, DungeonZone>();
        public static Dictionary<string, DungeonTemplate> dungeonTemplates = new Dictionary<string, DungeonTemplate>();
        public static Dictionary<string, DungeonTheme> themes = new Dictionary<string, DungeonTheme>();

        /// <summary>
        /// Number of PopulateAssetListAsync runs still in progress. LoadAssetReferencesAsync resets
        /// it and then polls until it reaches zero.
        /// </summary>
        protected static int _coroutineCount = 0;

        /// <summary>
        /// Every tag seen while deserializing the matching asset type. The code here only ever adds
        /// to these sets, so tags pile up across loads.
        /// </summary>
        public static HashSet<string> interactableTags = new HashSet<string>();
        public static HashSet<string> floaterTags = new HashSet<string>();
        public static HashSet<string> obstacleTags = new HashSet<string>();
        public static HashSet<string> lootTags = new HashSet<string>();

        /// <summary>
        /// _hasLoadedMetadata makes metadata loading run once. _hasLoadedReferences only guards
        /// filling the asset dictionaries; the zone and theme reference step still runs on every
        /// call.
        /// </summary>
        protected static bool _hasLoadedMetadata = false;
        protected static bool _hasLoadedReferences = false;
        #endregion

        /// <summary>
        /// Each flag asks LogSettings whether that level is enabled for kLogCategory, and is
        /// evaluated again on every read.
        /// </summary>
        public static bool log { get { return LogSettings.Log(kLogCategory); } }
        public static bool logWarning { get { return LogSettings.LogWarning(kLogCategory); } }
        public static bool logError { get { return LogSettings.LogError(kLogCategory); } }
        public static bool logException { get { return LogSettings.LogException(kLogCategory); } }

        #region Coroutines

        /// <summary>
        /// With a container set, starts routine on it and returns the Unity Coroutine for callers
        /// to yield on. Without one, it drains the enumerator with MoveNext on the spot, ignores
        /// anything it yields, and returns null, so the work is already finished when the caller
        /// resumes.
        /// </summary>
        protected static Coroutine StartCoroutine(IEnumerator routine)
        {
            if(_coroutineContainer != null)
            {
                return _coroutineContainer.StartCoroutine(routine);
            }
            else
            {
                while(routine.MoveNext()) { }
                return null;
            }
        }
        /// <summary>
        /// Yields on each bundle wait in turn, so the routine ends only after all five listed
        /// bundles have loaded, one after another.
        /// </summary>
        public static IEnumerator WaitForBundlesToLoad()
        {
            yield return StartCoroutine(AssetBundleManager.WaitForBundleToLoad(DungeonAsset.kBundleName_deco));
            yield return StartCoroutine(AssetBundleManager.WaitForBundleToLoad(DungeonAsset.kBundleName_bgDeco));
            yield return StartCoroutine(AssetBundleManager.WaitForBundleToLoad(DungeonAsset.kBundleName_interactables));
            yield return StartCoroutine(AssetBundleManager.WaitForBundleToLoad(DungeonAsset.kBundleName_enemies));
            yield return StartCoroutine(AssetBundleManager.WaitForBundleToLoad(DungeonAsset.kBundleName_loot));
        }

        /// <summary>
        /// Themes, zones and templates load in that order, each awaited before the next starts. The
        /// flag is set only after all three finish, and from then on calls return at once.
        /// </summary>
        public static IEnumerator LoadAssetMetadataAsync(MonoBehaviour coroutineContainer)
        {
            if(_hasLoadedMetadata) { yield break; }
            _coroutineContainer = coroutineContainer;
            yield return StartCoroutine(LoadThemeData());
            yield return StartCoroutine(LoadZoneData());
            yield return StartCoroutine(LoadTemplateData());
            _hasLoadedMetadata = true;
        }

        /// <summary>
        /// Fills the seven asset dictionaries unless an earlier call has finished doing so. It then
        /// always runs AssignAssetReferences, even when the dictionaries were filled by a previous
        /// call.
        /// </summary>
        public static IEnumerator LoadAssetReferencesAsync(MonoBehaviour coroutineContainer)
        {
            _coroutineContainer = coroutineContainer;
            var startTime = AudioSettings.dspTime;
            // Reset before the loaders start. Unity runs a started coroutine up to its first yield
            // at once, so each loader has already raised the count when the polling loop below
            // begins.
            _coroutineCount = 0;
            if(!_hasLoadedReferences)
            {
                // The seven loaders are started without being awaited, so their asset fetches
                // overlap. Each one receives its bundle's manifest JSON as the list of entries to
                // deserialize.
                StartCoroutine(PopulateAssetListAsync(DungeonAsset.kBundleName_deco, decoAssets, AssetBundleManager.GetAssetBundleManifestJson(DungeonAsset.kBundleName_deco)));
                StartCoroutine(PopulateAssetListAsync(DungeonAsset.kBundleName_bgDeco, bgDecoAssets, AssetBundleManager.GetAssetBundleManifestJson(DungeonAsset.kBundleName_bgDeco)));
                StartCoroutine(PopulateAssetListAsync(DungeonAsset.kBundleName_interactables, interactableAssets, AssetBundleManager.GetAssetBundleManifestJson(DungeonAsset.kBundleName_interactables)));
                StartCoroutine(PopulateAssetListAsync(DungeonAsset.kBundleName_floaters, floaterAssets, AssetBundleManager.GetAssetBundleManifestJson(DungeonAsset.kBundleName_floaters)));
                StartCoroutine(PopulateAssetListAsync(DungeonAsset.kBundleName_obstacles, obstacleAssets, AssetBundleManager.GetAssetBundleManifestJson(DungeonAsset.kBundleName_obstacles)));
                StartCoroutine(PopulateAssetListAsync(DungeonAsset.kBundleName_bugs, bugAssets, AssetBundleManager.GetAssetBundleManifestJson(DungeonAsset.kBundleName_bugs)));
                StartCoroutine(PopulateAssetListAsync(DungeonAsset.kBundleName_loot, lootAssets, AssetBundleManager.GetAssetBundleManifestJson(DungeonAsset.kBundleName_loot)));

                // Waits frame by frame until every loader has lowered the counter. With no
                // container, all of them finished synchronously and this loop never yields.
                while(_coroutineCount > 0) { yield return null; }
                if(log)
                {
                }
            }
            // Runs only after all loaders finish, so zone and theme reference loading starts once
            // every asset dictionary is complete.
            yield return StartCoroutine(AssignAssetReferences());
            _hasLoadedReferences = true;
        }
        #endregion

        #region Loading
        /// <summary>
        /// Steps each zone's enumerator, then each theme's, by hand and yields one frame per step.
        /// Values the inner enumerators yield are not passed on to Unity, so each step waits
        /// exactly one frame rather than on whatever the inner routine yielded.
        /// </summary>
        protected static IEnumerator AssignAssetReferences()
        {
            foreach(var kvp in zones)
            {
                var enumerator = kvp.Value.LoadAssetReferences();
                while (enumerator.MoveNext())
                {
                    yield return null;
                }
            }

            foreach(var kvp in themes)
            {
                var enumerator = kvp.Value.LoadAssetReferences();
                while(enumerator.MoveNext())
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Reads zones from the resource's top-level data array and stores each one by its key. An
        /// empty text skips parsing, and when a key appears twice the last entry wins, which also
        /// replaces any zone left from a previous load.
        /// </summary>
        protected static IEnumerator LoadZoneData()
        {
            var request = ResourcesProxy.LoadAsync<TextAsset>("DungeonGeneration/DungeonZones");
            // When running on the coroutine container, yielding the request waits for it to
            // complete before asset is read.
            yield return request;
            var dungeonZoneData = request.asset as TextAsset;
            if(dungeonZoneData.text.Length > 0)
            {
                var json = new JSON();
                json.serialized = dungeonZoneData.text;
                var jsonArray = json.ToArray<JSON>("data");
                for(int i = 0; i < jsonArray.Length; i++)
                {
                    var newZone = new DungeonZone();
                    newZone.Deserialize(jsonArray[i]);
                    if(zones.ContainsKey(newZone.key))
                    {
                        zones[newZone.key] = newZone;
                    }
                    else
                    {
                        zones.Add(newZone.key, newZone);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as LoadZoneData, applied to the DungeonThemes resource.
        /// </summary>
        protected static IEnumerator LoadThemeData()
        {
            var request = ResourcesProxy.LoadAsync<TextAsset>("DungeonGeneration/DungeonThemes");
            yield return request;
            var dungeonThemeData = request.asset as TextAsset;
            if(dungeonThemeData.text.Length > 0)
            {
                var json = new JSON();
                json.serialized = dungeonThemeData.text;
                var jsonArray = json.ToArray<JSON>("data");
                for(int i = 0; i < jsonArray.Length; i++)
                {
                    var newTheme = new DungeonTheme();
                    newTheme.Deserialize(jsonArray[i]);
                    if(themes.ContainsKey(newTheme.key))
                    {
                        themes[newTheme.key] = newTheme;
                    }
                    else
                    {
                        themes.Add(newTheme.key, newTheme);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other loaders, data here is a JSON object whose field names become squad
        /// keys. LoadAssetMetadataAsync does not call this method, so squads stays empty until it
        /// is run on its own.
        /// </summary>
        public static IEnumerator LoadSquadData()
        {
            var request = ResourcesProxy.LoadAsync<TextAsset>("DungeonGeneration/SquadData");
            yield return request;
            var enemySquadData = request.asset as TextAsset;
            if(enemySquadData.text.Length > 0)
            {
                var json = new JSON();
                json.serialized = enemySquadData.text;
                json = json.ToJSON("data");
                foreach(var kvp in json.fields)
                {
                    // The cast converts each field's sub-object to SquadData, and a null result is
                    // skipped. The key is then set from the field name, so
                    // {"data":{"scouts":{...}}} ends up stored as squads["scouts"].
                    var squad = (SquadData)json.ToJSON(kvp.Key);
                    if(squad == null) { continue; }
                    squad.key = kvp.Key;
                    if(squads.ContainsKey(squad.key))
                    {
                        squads[squad.key] = squad;
                    }
                    else
                    {
                        squads.Add(squad.key, squad);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as LoadZoneData, applied to the DungeonTemplates resource.
        /// </summary>
        public static IEnumerator LoadTemplateData()
        {
            var request = ResourcesProxy.LoadAsync<TextAsset>("DungeonGeneration/DungeonTemplates");
            yield return request;
            var dungeonTemplateData = request.asset as TextAsset;
            if(dungeonTemplateData.text.Length > 0)
            {
                var json = new JSON();
                json.serialized = dungeonTemplateData.text;
                var jsonArray = json.ToArray<JSON>("data");
                for(int i = 0; i < jsonArray.Length; i++)
                {
                    var newTemplate = new DungeonTemplate();
                    newTemplate.Deserialize(jsonArray[i]);
                    if(dungeonTemplates.ContainsKey(newTemplate.key))
                    {
                        dungeonTemplates[newTemplate.key] = newTemplate;
                    }
                    else
                    {
                        dungeonTemplates.Add(newTemplate.key, newTemplate);
                    }
                }
            }
        }
        #endregion

        #region Assets

        /// <summary>
        /// Note: This excludes templates that are not playable
        /// </summary>
        public static DungeonTemplate GetRandomDungeonTemplate()
        {
            // Keeps only playable templates, then takes the first one after Shuffle.
            // FirstOrDefault returns null when no template is playable or none are loaded.
            return dungeonTemplates.Values.Where(template => template.playable).Shuffle().FirstOrDefault();
        }

        /// <summary>
        /// Picks the dictionary that matches assetType and looks guid up among its keys, which hold
        /// the assets' key values. Returns null for an unknown key or for an AssetType outside
        /// these eight cases. A null guid makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public static DungeonAsset GetAssetOfType(AssetType assetType, string guid)
        {
            DungeonAsset ret = null;
            switch(assetType)
            {
            case AssetType.Deco:
                DecoAsset deco;
                if(decoAssets.TryGetValue(guid, out deco)) { ret = deco; }
                break;
            case AssetType.BGDeco:
                BgDecoAsset bgDeco;
                if(bgDecoAssets.TryGetValue(guid, out bgDeco)) { ret = bgDeco; }
                break;
            case AssetType.Interactable:
                InteractableAsset interactable;
                if(interactableAssets.TryGetValue(guid, out interactable)) { ret = interactable; }
                break;
            case AssetType.Floater:
                FloaterAsset floater;
                if(floaterAssets.TryGetValue(guid, out floater)) { ret = floater; }
                break;
            case AssetType.Obstacle:
                ObstacleAsset obstacle;
                if(obstacleAssets.TryGetValue(guid, out obstacle)) { ret = obstacle; }
                break;
            case AssetType.Enemy:
                EnemyAsset enemy;
                if(enemyAssets.TryGetValue(guid, out enemy)) { ret = enemy; }
                break;
            case AssetType.Bug:
                EnemyAsset bug;
                if(bugAssets.TryGetValue(guid, out bug)) { ret = bug; }
                break;
            case AssetType.Loot:
                LootAsset loot;
                if(lootAssets.TryGetValue(guid, out loot)) { ret = loot; }
                break;
            }
            return ret;
        }

        /// <summary>
        /// Synchronous counterpart of PopulateAssetListAsync. It deserializes each JSON entry into
        /// a new T, asks AssetBundleManager for its asset right away, and stores it by key,
        /// replacing any earlier entry with that key.
        /// </summary>
        private static void PopulateAssetList<T>(
            Dictionary<string, T> assets,
            JSON[] jsonObjects)
            where T : IDungeonAsset, new()
        {
            for(int i = 0; i < jsonObjects.Length; i++)
            {
                var newAsset = new T();
                newAsset.Deserialize(jsonObjects[i]);
                // The cast succeeds for DungeonAsset subclasses, which implement
                // IAssetBundleManifestEntry. A T that does not implement it would throw
                // InvalidCastException.
                AssetBundleManager.GetAsset((IAssetBundleManifestEntry)newAsset);
                if(assets.ContainsKey(newAsset.key))
                {
                    assets[newAsset.key] = newAsset;
                }
                else
                {
                    assets.Add(newAsset.key, newAsset);
                }
            }
        }
        
        /// <summary>
        /// Handles entries one at a time and awaits each GetAssetAsync before storing that entry,
        /// so within one list the entries are added in JSON order.
        /// </summary>
        public static IEnumerator PopulateAssetListAsync<T>(
            string label,
            Dictionary<string, T> assets,
            JSON[] jsonObjects)
            where T : IDungeonAsset, new()
        {
            var startTime = AudioSettings.dspTime;
            // Raised before the first yield and lowered after the loop, so
            // LoadAssetReferencesAsync sees this loader as running until every entry is stored. An
            // empty array raises and lowers the count without ever yielding.
            _coroutineCount++;
            for(int i = 0; i < jsonObjects.Length; i++)
            {
                var newAsset = new T();
                // For tagged asset types, Deserialize also adds the asset's tags to the static tag
                // set for its type, before the asset is fetched.
                newAsset.Deserialize(jsonObjects[i]);
                yield return StartCoroutine(AssetBundleManager.GetAssetAsync((IAssetBundleManifestEntry)newAsset));
                if(assets.ContainsKey(newAsset.key))
                {
                    assets[newAsset.key] = newAsset;
                }
                else
                {
                    assets.Add(newAsset.key, newAsset);
                }
            }
            _coroutineCount--;
            if(log)
            {
            }
        }

        #endregion
    }

    /// <summary>
    /// Base class for all dungeon assets that get shipped in asset bundles.
    /// </summary>
    public class DungeonAsset : IDungeonAsset, IAssetBundleManifestEntry
    {
        /// <summary>
        /// Bundle names used by the subclasses' BundleName overrides and by the library's loaders.
        /// </summary>
        public static readonly string kBundleName_deco = "DungeonAssets_deco";
        public static readonly string kBundleName_bgDeco = "DungeonAssets_bgDeco";
        public static readonly string kBundleName_interactables = "DungeonAssets_interactables";
        public static readonly string kBundleName_floaters = "DungeonAssets_floaters";
        public static readonly string kBundleName_obstacles = "DungeonAssets_obstacles";
        public static readonly string kBundleName_enemies = "DungeonAssets_enemies";
        public static readonly string kBundleName_bugs = "DungeonAssets_bugs";
        public static readonly string kBundleName_loot = "DungeonAssets_loot";

        /// <summary>
        /// The base getter returns an empty name and the setter discards assignments. Each concrete
        /// subclass shown here overrides the getter with its own bundle constant.
        /// </summary>
        virtual public string BundleName { get { return string.Empty; } set { } }
        public string contentID { get { return _contentID; } set { _contentID = value; } }
        public string key { get { return _key; } set { _key = value; } }
        public string GUID { get { return _guid; } set { _guid = value; } }
        /// <summary>
        /// Reference and ob both read and write the same _reference field.
        /// </summary>
        public Object Reference { get { return _reference; } set { _reference = value; } }
        public Object ob { get { return _reference; } set { _reference = value; } }
        public JSON json { get { return _json; } set { _json = value; } }

        protected string _contentID;
        protected string _key;
        protected string _guid;
        protected Object _reference;
        protected JSON _json;

        #region Serialization

        /// <summary>
        /// Writes only key and contentID. Deserialize reads guid but this method does not write it,
        /// so a serialize-then-deserialize round trip gives an empty guid.
        /// </summary>
        virtual public void Serialize(JSON json)
        {
            json["key"] = _key;
            json["contentID"] = _contentID;
        }
        
        virtual public void Deserialize(JSON json)
        {
            // Missing fields default to the empty string, not null.
            _key = json.ToString("key", string.Empty);
            _guid = json.ToString("guid", string.Empty);
            _contentID = json.ToString("contentID", string.Empty);
        }
        #endregion

        public static AssetType TypeFromString(string typeName)
        {
            // Uppercases the name and parses it ignoring case, so "deco" and "Deco" both give
            // AssetType.Deco. A name with no matching member makes Enum.Parse throw
            // ArgumentException.
            return (AssetType)System.Enum.Parse(typeof(AssetType), typeName.ToUpper(), true);
        }
    }

    /// <summary>
    /// Base class for dungeon deco.
    /// </summary>
    public class DecoAsset : DungeonAsset
    {
        override public string BundleName { get { return kBundleName_deco; } }
    }

    /// <summary>
    /// Base class for dungeon background deco.
    /// </summary>
    public class BgDecoAsset : DungeonAsset
    {
        override public string BundleName { get { return kBundleName_bgDeco; } }
    }

    /// <summary>
    /// Base class for DungeonAssets that are limited
    /// to the number of instances that can be pulled
    /// per zone.
    /// </summary>
    public abstract class InstanceLimitedAsset : DungeonAsset
    {
        public string displayName;
        public string path;
        /// <summary>
        /// Starts empty, so assets whose JSON has no tags field keep an empty, non-null list.
        /// </summary>
        public List<string> tags = new List<string>();

        #region Serialization
        public override void Serialize(JSON json)
        {
            base.Serialize(json);
            if(this.tags != null)
            {
                json["tags"] = tags.ToArray();
            }
            json["displayName"] = this.displayName;
            json["path"] = this.path;
        }
        
        public override void Deserialize(JSON json)
        {
            base.Deserialize(json);
            if(json.ContainsKey("tags"))
            {
                this.tags = json.ToList<string>("tags");
            }
            // Runs after base.Deserialize, so key is already set and displayName and path can fall
            // back to it. For example, {"key":"crate"} gives a displayName and path of "crate".
            this.displayName = json.ToString("displayName", this.key);
            this.path = json.ToString("path", this.key);
        }
        #endregion Serialization
    }

    public class InteractableAsset : InstanceLimitedAsset
    {
        override public string BundleName { get { return kBundleName_interactables; } }

        /// <summary>
        /// Serialize leaves out None, and None is also the Deserialize default, so a missing field
        /// round-trips to None.
        /// </summary>
        public Faction.Id faction = Faction.Id.None;
        #region Serialization

        public override void Serialize(JSON json)
        {
            base.Serialize(json);
            if(this.faction != Faction.Id.None)
            {
                json["faction"] = this.faction.ToString();
            }
        }

        public override void Deserialize(JSON json)
        {
            base.Deserialize(json);
            // Unlike TypeFromString, Enum.Parse is case-sensitive here. The faction text must
            // match a Faction.Id member exactly, or it throws ArgumentException.
            faction = (Faction.Id)System.Enum.Parse(typeof(Faction.Id), json.ToString("faction", "None"));
            if(this.tags != null)
            {
                for(int i = 0; i < tags.Count; i++)
                {
                    // Records the tags in the library-wide set. The HashSet ignores repeats, so it
                    // holds each distinct interactable tag once.
                    DungeonAssetLibrary.interactableTags.Add(tags[i]);
                }
            }
        }

        #endregion Serialization
    }

    public class FloaterAsset : InstanceLimitedAsset
    {
        override public string BundleName { get { return kBundleName_floaters; } }
        /// <summary>
        /// Collects tags the same way as InteractableAsset, but into floaterTags.
        /// </summary>
        public override void Deserialize(JSON json)
        {
            base.Deserialize(json);
            if(this.tags != null)
            {
                for(int i = 0; i < tags.Count; i++)
                {
                    DungeonAssetLibrary.floaterTags.Add(tags[i]);
                }
            }
        }
    }

    public class ObstacleAsset : InstanceLimitedAsset
    {
        override public string BundleName { get { return kBundleName_obstacles; } }

        #region Serialization
        /// <summary>
        /// Collects tags the same way as InteractableAsset, but into obstacleTags.
        /// </summary>
        public override void Deserialize(JSON json)
        {
            base.Deserialize(json);
            if(this.tags != null)
            {
                for(int i = 0; i < tags.Count; i++)
                {
                    DungeonAssetLibrary.obstacleTags.Add(tags[i]);
                }
            }
            
        }
        #endregion Serialization
    }

    /// <summary>
    /// Base class for dungeon enemies.
    /// </summary>
    public class EnemyAsset : DungeonAsset
    {
        /// <summary>
        /// Derives straight from DungeonAsset, so enemies have no tags, display name or path, and
        /// cannot be passed to the instance limiter.
        /// </summary>
        override public string BundleName { get { return kBundleName_enemies; } }

        /// <summary>
        /// The field starts at 0, but Deserialize substitutes 1 when radius is missing from the
        /// JSON.
        /// </summary>
        public float radius = 0;
        public int tier = 0;

        #region Serialization
        public override void Serialize(JSON json)
        {
            base.Serialize(json);
            json["radius"] = this.radius;
            json["tier"] = this.tier;
        }

        public override void Deserialize(JSON json)
        {
            base.Deserialize(json);
            this.radius = json.ToFloat("radius", 1f);
            this.tier = json.ToInt("tier", 0);
        }
        #endregion Serialization
    }

    public class LootAsset : InstanceLimitedAsset
    {
        override public string BundleName { get { return kBundleName_loot; } }
        
        #region Serialization
        /// <summary>
        /// Collects tags the same way as InteractableAsset, but into lootTags.
        /// </summary>
        public override void Deserialize(JSON json)
        {
            base.Deserialize(json);
            if(this.tags != null)
            {
                for(int i = 0; i < tags.Count; i++)
                {
                    DungeonAssetLibrary.lootTags.Add(tags[i]);
                }
            }
            
        }
        #endregion Serialization
    }
}
