namespace Digit {
    /// <summary>
    /// How a spawned squad behaves once placed.
    /// </summary>
    public enum SquadProfileTypes {
        Patrol,
        Guard,
    }
}
