/// <summary>
/// Kill mark identifiers, numbered from 0 (none) to 26 in declaration order.
/// </summary>
public enum KillMark
{ 
    none, // 0
    piranha, // 1
    centipede, // 2
    hammerhead, // 3
    hyena, // 4
    rhino, // 5
    scout, // 6
    sentinelBazooka, // 7
    sentinelSword, // 8
    spacebug, // 9
    spider, // 10
    turretPirate, // 11
    vulture, // 12
    probe, // 13
    bulldog, // 14
    turretImperial, // 15
    reaper, // 16
    gunship, // 17
    baron, // 18
    pirateKing, // 19
    swarmbug, // 20
    spitterbug, // 21
    whiteTusk, // 22
    manoWar, // 23
    objectiveSentinel, //24
    objectiveSpacebug, //25
    hammerheadMissiles // 26
}
