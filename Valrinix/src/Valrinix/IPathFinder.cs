/*
 * Declares a path-finding service over indexed graphs and the delegate types it calls back with.
 * Each Start method takes a callback that receives the resulting point lists and an error flag.
 * Graph queries take a graph index, which GetGraphIndex derives from a position.
 */
namespace Valrinix
{

  using System.Collections.Generic;
  using UnityEngine;

  public delegate void DistancesCompleteDelegate(List<Vector3>[] mp, bool error);
  public delegate void PathCompleteDelegate(List<Vector3> p, bool error);
  public delegate void ShortestCompleteDelegate(List<Vector3> p, int nearest, bool error);

  public enum PathStatusEnum : byte
  {
    None,
    WaitOnPathCalc,
    Done,
    Error
  }

  public interface IPathFinder
  {
    
    #region Interface Properties

    /// <summary>
    /// Write-only, so callers can set it but cannot read it back through this interface.
    /// </summary>
    bool UseRaycastModifier { set; }

    #endregion
    
    #region Interface Methods

    void Initialize();
    
    int StartPathCalc(Vector3 start, Vector3 goal, PathCompleteDelegate callback);
    int StartAwayPathCalc(Vector3 start, Vector3 goal, int cost, PathCompleteDelegate callback);
    int StartDistancesCalc(Vector3 start, Vector3[] goals, DistancesCompleteDelegate callback);
    int StartShortestPathCalc(Vector3 start, Vector3[] goals, ShortestCompleteDelegate callback);
    int GetGraphIndex(Vector3 position);
    bool OnThisGraph(Vector3 position, int graphIndex);
    int GraphNodeWidth(int graphIndex);
    int GraphNodeDepth(int graphIndex);

    /// <summary>
    /// graphIndex is passed by ref, so an implementation may both read it and overwrite it.
    /// </summary>
    Vector3 GetNearestNodeOnGraph(Vector3 position, ref int graphIndex);
    Vector3 GetNearestNodeOnGraph(Vector3 position, ref int graphIndex, out int graphX, out int graphZ);
    Vector3 GetNearestWalkable(Vector3 position);

    #endregion
  }

}
