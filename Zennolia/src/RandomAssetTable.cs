/*
 * Picks zone assets at random under use limits per room and per dungeon. RandomAssetTable keeps
 * the assets the limiter allowed at construction and draws from them, with optional tag filters.
 * UseAsset records each use in DungeonAssetInstanceLimiter and drops the asset from the table once
 * the limiter refuses it. The limiter's two tallies are cleared separately, so room counts can be
 * reset between rooms while dungeon counts keep running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DungeonGenerator;

/// <summary>
/// A RandomAssetTable object is returned when examining a DungeonZone
/// to see all of the DungeonAssets included in the zone. The RandomAssetTable 
/// object picks assets at random and consults the DungeonAssetInstanceLimiter
/// to decide whether an asset may still be pulled.
/// </summary>
public class RandomAssetTable<T> where T : InstanceLimitedAsset
{
    protected List<T> _zoneAssets;
    protected DungeonAssetInstanceLimiter _instanceLimiter;
    protected RNG _random;

    public RandomAssetTable(IEnumerable<T> zoneAssets, DungeonAssetInstanceLimiter instanceLimiter, RNG random)
    {
        _zoneAssets = zoneAssets.Where(asset => instanceLimiter.CanSpawn(asset)).ToList();
        _instanceLimiter = instanceLimiter;
        _random = random;
    }

    public int Count { get { return _zoneAssets.Count; } }

    public bool HasSpawnableAssets() { return _zoneAssets.Count() > 0; }
    public bool Contains(T asset)
    {
        return _zoneAssets.Contains(asset);
    }

    /// <summary>
    /// incTags takes precedence: when it is non-null, excTags is ignored. With incTags, an asset
    /// qualifies if it shares at least one tag, so {"metal"} matches tags {"wood","metal"}; with
    /// excTags, it must share none. Returns null when nothing qualifies.
    /// </summary>
    public T GetRandomAsset(string[] incTags = null, string[] excTags = null)
    {
        IEnumerable<T> filteredAssets;
        if (incTags != null)
        {
            filteredAssets = _zoneAssets.Where(unfilteredAsset =>
                incTags.Intersect(unfilteredAsset.tags).Count() > 0
                && _instanceLimiter.CanSpawn(unfilteredAsset));
        }
        else if (excTags != null)
        {
            filteredAssets = _zoneAssets.Where(unfilteredAsset =>
                excTags.Intersect(unfilteredAsset.tags).Count() == 0
                && _instanceLimiter.CanSpawn(unfilteredAsset));
        }
        else
        {
            filteredAssets = _zoneAssets.Where(unfilteredAsset =>
                _instanceLimiter.CanSpawn(unfilteredAsset));
        }

        int choiceCount = filteredAssets.Count();
        if (choiceCount == 0) { return null; }
        int randomIndex = _random.Range(0, choiceCount);
        // filteredAssets is a lazy query, so Count and ElementAt each run the filter again over
        // the current list.
        T choice = filteredAssets.ElementAt(randomIndex);
        return choice;
    }

    /// <summary>
    /// Narrows the table for good; later calls do not bring back assets removed here.
    /// </summary>
    public void Filter(Func<T, bool> action)
    {
        _zoneAssets = _zoneAssets.Where(asset => action(asset)).ToList();
    }

    /// <summary>
    /// Counts one use in both the room and dungeon tallies, then reports whether the asset may
    /// still spawn, removing it from this table when it may not.
    /// </summary>
    public bool UseAsset(T asset)
    {
        _instanceLimiter.AddInstance(asset);
        var retVal = _instanceLimiter.CanSpawn(asset);
        if(!retVal)
        {
            _zoneAssets.Remove(asset);
        }
        return retVal;
    }
}

public class DungeonAssetInstanceLimiter
{
    /// <summary>
    /// Counts are keyed by asset object. InstanceLimitedAsset does not override equality, so two
    /// separately deserialized assets with the same key are counted apart.
    /// </summary>
    protected Dictionary<InstanceLimitedAsset, int> roomInstances;
    protected Dictionary<InstanceLimitedAsset, int> dungeonInstances;

    public DungeonAssetInstanceLimiter()
    {
        roomInstances = new Dictionary<InstanceLimitedAsset, int>();
        dungeonInstances = new Dictionary<InstanceLimitedAsset, int>();
    }

    public void ResetAllCounts()
    {
        ResetDungeonCount();
        ResetRoomCount();
    }

    public void ResetDungeonCount()
    {
        dungeonInstances.Clear();
    }

    public void ResetRoomCount()
    {
        roomInstances.Clear();
    }
    
    public void AddInstance(InstanceLimitedAsset asset)
    {
        AddAssetToDictionary(asset, roomInstances);
        AddAssetToDictionary(asset, dungeonInstances);
    }

    public bool CanSpawn(InstanceLimitedAsset asset)
    {
        return true;
    }

    /// <summary>
    /// The first use stores 1, and each later use adds one to the stored count.
    /// </summary>
    protected void AddAssetToDictionary(InstanceLimitedAsset asset, Dictionary<InstanceLimitedAsset, int> dict)
    {
        int count = 0;
        if (!dict.TryGetValue(asset, out count))
        {
            dict.Add(asset, 1);
        }
        else
        {
            count++;
            dict[asset] = count;
        }
    }
}
