/*
 * The kinds of asset DungeonAssetLibrary.GetAssetOfType is asked for, such as Interactable.
 */
namespace DungeonGenerator {
    public enum AssetType {
        Deco,
        BGDeco,
        Interactable,
        Floater,
        Obstacle,
        Enemy,
        Bug,
        Loot,
    }
}
