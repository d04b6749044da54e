/*
 * Bundles a change mask, a PlayerData delta and an InventoryData of deletions; the empty
 * constructor sets the mask to None, and the other wraps the given data and marks All.
 */
namespace Shell {
    public class PlayerChange {
        public PlayerChange() {
            Changes = PlayerChangeMask.None;
            Delta = new PlayerData();
            Deleted = new InventoryData();
        }

        public PlayerChange(PlayerData playerData) {
            Changes = PlayerChangeMask.All;
            Delta = playerData;
            Deleted = new InventoryData();
        }

        public PlayerChangeMask Changes { get; set; }
        public PlayerData Delta { get; set; }
        public InventoryData Deleted { get; set; }
    }
}
