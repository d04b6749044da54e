namespace DungeonGenerator {
    /// <summary>
    /// An entry the editor can fold open or shut.
    /// </summary>
    public interface IExpandable {
        bool isExpanded { get; set; }
    }
}
