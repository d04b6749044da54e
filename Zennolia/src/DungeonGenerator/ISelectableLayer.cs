using System.Collections.Generic;
using UnityEngine;

namespace DungeonGenerator {
    /// <summary>
    /// A template layer whose nodes the editor can pick one by one.
    /// </summary>
    public interface ISelectableLayer {
        void SelectNodeAt(int x, int y);
        void OnGUIDrawTags(Rect area, HashSet<string> tagsList);
        void OnGUIDrawSpawnChance(Rect area);
    }
}
