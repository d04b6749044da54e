/*
 * Runs a dormant boss-style enemy: it keeps the enemy hidden, invincible and held in place with
 * its abilities switched off, then wakes it through mission objective events. The first
 * objective's completion makes it visible, and the first later room change restores its engine and
 * abilities. Each LateUpdate it then hunts the player and moves in and out of invisibility through
 * one SetInvisible coroutine at a time, guarded by _changeInvisibleRoutine. It also fires its
 * first ability at obstructions and runs a grapple state machine that grabs the target and throws
 * it at a spike or wall picked by FindThrowTarget. Completion of the last objective puts it to
 * sleep. The waypoint methods chain patrol paths across neighbouring cells into one linked route.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animation keys registered in Initialize reach this class through AnimationEventPassthrough.
/// </summary>
public class ReaperBrain : AIBrain, IAnimationStringEventKeyReceiver
{
    public bool forceSpawn;
    /// <summary>
    /// Total seconds ThrowTarget waits after a release: the first half ends by clearing ability
    /// override 0, the second half ends by returning the grapple state to Inactive.
    /// </summary>
    public float grappleCooldown;
    public LayerMask throwTargetMask;
    public bool throwAtWalls;
    public AudioClipReference activatedSound;
    public AudioClipReference angrySound;
    public AudioClipReference sleepSound;
    public AudioClipReference warpInSound;
    public AudioClipReference warpOutSound;
    public GameObject reaperWarpEffect;
    /// <summary>
    /// Seconds spent visible, added to only while visible and reset to zero when a switch to
    /// invisible completes, so each reveal starts counting from zero.
    /// </summary>
    private float _visibleCounter;
    /// <summary>
    /// Set at the very start of SetInvisible, before its delay, so it already holds the requested
    /// state while the switch is still playing out.
    /// </summary>
    private bool _invisibilityActive;
    /// <summary>
    /// Cleared each time the player first becomes the target, so the next passing go-invisible
    /// check succeeds at once and sets it again.
    /// </summary>
    private bool _sightedInvisible;
    /// <summary>
    /// Ability instances stored in abilityDefs order, null entries included, so EnableAbilities can
    /// write them back by index. While it holds anything, neither reveal nor invisibility can
    /// trigger.
    /// </summary>
    private List<Module> _shelvedAbilities;
    /// <summary>
    /// Cruise terminal velocity captured before any boost, restored when the enemy becomes visible
    /// again.
    /// </summary>
    private float _savedThrust;
    public LayerMask obstructionMask;
    public GameObject blastDoorPrefab;
    [InspectorButton("SetupReaperPatrol", ButtonWidth = 160)]
    public bool initializeRepearPatrol;
    /// <summary>
    /// Raised once per targeting: the first LateUpdate in which the AI's target is the player's
    /// transform.
    /// </summary>
    public static Action OnReaperActive;
    /// <summary>
    /// Set by Initialize and cleared by OnDestroy unless the game is quitting. TeleportToPlayer
    /// reaches the live instance through it.
    /// </summary>
    protected static ReaperBrain _reaperInstance;
    private BodyAnimationSequencer _animationSequencer;
    private ReaperStates _reaperState;
    /// <summary>
    /// Grows only while offscreen under simple AI and is reset when the Background state is
    /// removed, so despawn needs an unbroken stretch offscreen.
    /// </summary>
    private float _offscreenCounter;
    private GrappleStates _grappleState;

    public float[] seasonSpawnChances = new float[6];
    /// <summary>
    /// Both despawn thresholds must be met together: at least this far past the screen edge and at
    /// least minOffscreenDespawnTime seconds offscreen.
    /// </summary>
    public float minOffscreenDespawnDist = 80f;
    public float minOffscreenDespawnTime = 4f;
    public float minAngleToGrab = 10f;
    /// <summary>
    /// A grab attempt starts only within this distance and is abandoned once the target moves back
    /// beyond it.
    /// </summary>
    public float minDistanceToAttemptGrab = 30f;
    /// <summary>
    /// Inside this closer distance an ongoing attempt actually triggers the grapple.
    /// </summary>
    public float minDistanceToEngageGrab = 15f;
    public float throwRadius = 40f;
    public bool throwAtSpikes = true;
    /// <summary>
    /// Index into entity.abilities for the grapple. Ability slots 0 and 1 are read separately for
    /// reveal checks and obstruction attacks.
    /// </summary>
    public int grappleModuleIndex = 2;
    /// <summary>
    /// Compared squared against velocity: moving slower than this lets a targeted, visible enemy
    /// vanish.
    /// </summary>
    public float goInvisibleSpeed = 10;
    public float goInvisibleDistance = 50;
    /// <summary>
    /// Within this range of the player an invisible enemy is revealed. The go-invisible check also
    /// refuses inside it.
    /// </summary>
    public float goVisibleDistance = 30;
    public float minVisibleDuration = 3;
    public float changeInvisibleDelay = 0.5f;
    protected bool _playerTargeted;
    /// <summary>
    /// Non-null while a visibility switch is running. Every caller checks it first, so two switches
    /// never overlap.
    /// </summary>
    private Coroutine _changeInvisibleRoutine;
    private GameObject _warpEffect;
    /// <summary>
    /// Written by FindThrowTarget when a grab begins and read later by ThrowTarget to aim the
    /// throw.
    /// </summary>
    private Vector3 _throwTargetPos;
    /// <summary>
    /// Filled once in Initialize with only the renderers that were enabled and active, so parts
    /// already hidden stay hidden when visibility is toggled.
    /// </summary>
    private List<Renderer> _renderers = new List<Renderer>();
    private List<Light> _lights = new List<Light>();
    private bool _activated;
    private bool _reaperSleep;

    /// <summary>
    /// PlayerCreated removes its own handler, so this subscription fires for the first created
    /// player only.
    /// </summary>
    public void Awake()
    {
        if (Singleton<MissionManager>.Exists)
            PlayerEntity.OnPlayerCreated += PlayerCreated;
    }

    private void SetupReaperPatrol()
    {
    }

    /// <summary>
    /// Puts the enemy into its dormant state. base.Initialize must run first because the entity,
    /// body and modules used below come from it.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        _reaperInstance = this;
        ((DamageModule) entity.damage).forcedInvincible = true;
        // Takes the first sequencer socket; the index assumes the body has at least one.
        _animationSequencer = entity.body.GetSockets(Socket.InputType.BodyAnimationSequencer)[0].GetComponent<BodyAnimationSequencer>();
        if (_animationSequencer)
        {
            _animationSequencer.RegisterForAnimationEventKey(this, "grappleFailed");
            _animationSequencer.RegisterForAnimationEventKey(this, "kickReleaseReady");
            _animationSequencer.RegisterForAnimationEventKey(this, "activatedComplete");
        }
        _savedThrust = ((ShipEngineModule) entity.mobility).thrustTerminalVelocity;
        aiGameInterface.SetAbilityOverride(grappleModuleIndex, true);
        entity.GetComponent<CYGameInterface>().autoMaxThrust = true;
        // The pooled list is filled, filtered into _renderers and recycled right away; keeping a
        // reference to it after Recycle would share it with later users.
        var rendererPool = ReusablePrioritizedObjectBase<ReusableContainer<List<Renderer>, Renderer>>.NewObject();
        CustomExtensions.ComponentListExtensions.GetComponentsInAllChildren(entity.body.gameObject, rendererPool.container);
        for (int i = 0; i < rendererPool.Count; i++)
        {
            var r = rendererPool.container[i];
            if (r.enabled && r.gameObject.activeInHierarchy)
                _renderers.Add(r);
        }
        rendererPool.Recycle();
        var lightPool = ReusablePrioritizedObjectBase<ReusableContainer<List<Light>, Light>>.NewObject();
        CustomExtensions.ComponentListExtensions.GetComponentsInAllChildren(entity.body.gameObject, lightPool.container);
        for (int i = 0; i < lightPool.Count; i++)
        {
            var r = lightPool.container[i];
            if (r.enabled && r.gameObject.activeInHierarchy)
                _lights.Add(r);
        }
        lightPool.Recycle();
        // Hidden from tracking and camera until ActivateReaper sets isVisible again.
        entity.trackableObject.isVisible = false;
        entity.trackableObject.trackableByCamera = false;
        ((ShipEngineModule)entity.mobility).ToggleShipRollActive(false);
        // Every slot is recorded, even null ones, so indices stay aligned with abilityDefs; only
        // non-null instances are disabled.
        _shelvedAbilities = new List<Module>();
        for (int i = 0; i < entity.abilityDefs.Count; i++)
        {
            _shelvedAbilities.Add(entity.abilityDefs[i].instance);
            if (entity.abilityDefs[i].instance)
                _shelvedAbilities[i].enabled = false;
        }
        // Engine override, halted acceleration and kinematic mode wait until the end of the first
        // frame; EnableAbilities undoes all three.
        StartCoroutine(PostInitialize());
    }

    private IEnumerator PostInitialize()
    {
        yield return new WaitForEndOfFrame();
        aiGameInterface.SetEngineOverride(true);
        ((ShipEngineModule) entity.mobility).HaltAcceleration(true);
        ((MobilityModule) entity.mobility).forceKinematic = true;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // On application quit the static instance and player handlers are left as they are.
        if (_quit)
            return;
        _reaperInstance = null;
        if (_player)
        {
            _player.trackableObject.OnDungeonChanged -= SetActiveDungeon;
            _player.trackableObject.OnCellChanged -= SetActiveRoom;
        }
    }

    /// <summary>
    /// Entering Background while Inactive keeps it Inactive. While Onscreen it goes through
    /// CheckForDespawn, which normally moves it to Offscreen because the counter was reset when it
    /// last left Background.
    /// </summary>
    public override void AddModuleState(ModuleStates state)
    {
        switch (state)
        {
            case ModuleStates.Background:
                if (_reaperState == ReaperStates.Inactive)
                    DespawnReaper();
                else if (_reaperState == ReaperStates.Onscreen)
                    CheckForDespawn();
                break;
        }
        base.AddModuleState(state);
    }

    public override void RemoveModuleState(ModuleStates state)
    {
        switch (state)
        {
            case ModuleStates.Background:
                // Coming back into view restarts the offscreen timer.
                _offscreenCounter = 0;
                break;
        }
        base.RemoveModuleState(state);
    }

    /// <summary>
    /// Example with thresholds 80 and 4: at 100 past the edge after 2 seconds it stays Offscreen;
    /// at 100 after 5 seconds it despawns; at 50 it stays Offscreen however long it waits.
    /// </summary>
    private void CheckForDespawn()
    {
        float offscreenDist = entity.trackableObject.distanceFromScreenEdge;
        if (offscreenDist < minOffscreenDespawnDist || _offscreenCounter < minOffscreenDespawnTime)
            _reaperState = ReaperStates.Offscreen;
        else
            DespawnReaper();
    }

    /// <summary>
    /// Despawning only changes the state field; the entity itself is left in place.
    /// </summary>
    private void DespawnReaper()
    {
        _reaperState = ReaperStates.Inactive;
    }

    /// <summary>
    /// Runs once. The mission hooks are attached here, so the enemy can only activate after _player
    /// is set, which LateUpdate relies on.
    /// </summary>
    public void PlayerCreated(Entity player)
    {
        PlayerEntity.OnPlayerCreated -= PlayerCreated;
        _player = player;
        _player.trackableObject.OnDungeonChanged += SetActiveDungeon;
        _player.trackableObject.OnCellChanged += SetActiveRoom;
        if (Singleton<MissionManager>.Exists)
        {
            if (Singleton<MissionManager>.Instance.activeMission != null)
            {
                // Only completion of the first objective of the active mission wakes the Reaper,
                // and completion of its last puts it to sleep.
                Mission.Objective objective = Singleton<MissionManager>.Instance.activeMission.objectives[0];
                // objectives[0] requires the active mission to have at least one objective.
                objective.OnObjectiveCompleted += ActivateReaper;
                List<Mission.Objective> objectives = Singleton<MissionManager>.Instance.activeMission.objectives;
                // With a single-objective mission the same completion both activates the enemy and
                // puts it to sleep.
                objectives[objectives.Count - 1].OnObjectiveCompleted += ReaperSleep;
            }
        }
    }

    public void PlayerDestroyed(Entity player)
    {
        _player = null;
    }

    /// <summary>
    /// The _activated guard makes later completions do nothing.
    /// </summary>
    public void ActivateReaper(Mission.Objective objective)
    {
        if (!_activated)
        {
            entity.trackableObject.isVisible = true;
            _animationSequencer.SetBool("Activated", true);
            Singleton<MusicManager>.Instance.SendProgramChange(MusicManager.MusicTrigger.BossFightIntensify);
            _activated = true;
            AudioSourceManager.PlayClipAtPoint((AudioClipCollection)activatedSound, transform.position);
        }
    }

    public override void ToggleTrackableObjectActive(bool active)
    {
        // Once activated, requests to deactivate the trackable object are ignored; activation
        // still passes through.
        if (!active && _activated) return;
        base.ToggleTrackableObjectActive(active);
    }
    
    private void SetActiveDungeon(int dungeonID)
    {
    }

    private void SetActiveRoom(TrackableObject trackableObject, int dungeonID, int xID, int yID)
    {
        // The first room change with a dungeon id other than -1 after activation restores
        // abilities; EnableAbilities empties the list, so later changes skip this.
        if (dungeonID != -1 && _activated && _shelvedAbilities.Count > 0) 
            EnableAbilities();
    }

    private void TrySpawnReaper()
    {
        // The coroutine ends on its first step, so this currently only starts and finishes an
        // empty routine.
        StartCoroutine(SpawnReaperByPlayer());
    }

    private IEnumerator SpawnReaperByPlayer()
    {
        yield break;
    }

    /// <summary>
    /// Walks depth-first from currentRoom into up to four neighbours, skipping only the room it
    /// came from. In each neighbour it links the carried waypoint to the first Reaper patrol path
    /// found, then recurses with that path's far end. If the neighbour has no such path, the
    /// current path and waypoint are carried on unchanged.
    /// </summary>
    private void StitchTogetherCellPaths(LevelCell parentRoom, DungeonGenerator.PreparedPath currentPath,
        LevelCell currentRoom, CYWayPoint currentPathWaypoint)
    {
        Vector3 vectorFromCenter = currentRoom.worldRect.center.ToVector3();
        for (int i = 0; i < 4; i++)
        {
            LevelCell adjacentCell = currentRoom.edges[i];
            if (adjacentCell != null && adjacentCell != parentRoom)
            {
                // With no waypoint chosen yet, the end of the current path nearer the neighbour's
                // centre becomes the link point.
                if (currentPathWaypoint == null && currentPath != null)
                {
                    Vector3 worldCenter = adjacentCell.worldRect.center.ToVector3();
                    float firstDist =
                        (worldCenter - currentPath.firstWaypoint.transform.position).sqrMagnitude;
                    float lastDist =
                        (worldCenter - currentPath.lastWaypoint.transform.position).sqrMagnitude;
                    currentPathWaypoint =
                        (firstDist < lastDist ? currentPath.firstWaypoint : currentPath.lastWaypoint);
                }

                DungeonGenerator.PreparedPath nextPath = currentPath;
                CYWayPoint nextPathWaypoint = currentPathWaypoint;
                if (adjacentCell.buildState.patrolData != null &&
                    adjacentCell.buildState.patrolData.paths != null)
                {
                    foreach (DungeonGenerator.PreparedPath adjacentPath in adjacentCell.buildState.patrolData.paths)
                    {
                        if (adjacentPath.pathType == DungeonGenerator.SquadPatrolPath.PatrolPathType.Reaper)
                        {
                            //Handle exit waypoint
                            float firstDist =
                                (adjacentPath.firstWaypoint.transform.position - vectorFromCenter).sqrMagnitude;
                            // Ends are measured from the current room's centre: the nearer end
                            // becomes the entry and the farther one the exit the walk continues
                            // from. On a tie the entry is the last waypoint and the exit the
                            // first, so they always differ.
                            float lastDist = (adjacentPath.lastWaypoint.transform.position - vectorFromCenter)
                                .sqrMagnitude;
                            CYWayPoint exitWayPoint = (lastDist > firstDist
                                ? adjacentPath.lastWaypoint
                                : adjacentPath.firstWaypoint);
                            if (currentPath != null)
                            {
                                CYWayPoint entryWaypoint = null;
                                // The pair name gives the current path's end first and the
                                // neighbour path's end second.
                                WaypointPairType pairingType;
                                if (firstDist < lastDist)
                                {
                                    entryWaypoint = adjacentPath.firstWaypoint;
                                    if (currentPathWaypoint == currentPath.firstWaypoint)
                                        pairingType = WaypointPairType.FirstToFirst;
                                    else
                                        pairingType = WaypointPairType.LastToFirst;
                                }
                                else
                                {
                                    entryWaypoint = adjacentPath.lastWaypoint;
                                    if (currentPathWaypoint == currentPath.firstWaypoint)
                                        pairingType = WaypointPairType.FirstToLast;
                                    else
                                        pairingType = WaypointPairType.LastToLast;
                                }

                                if (entryWaypoint != null)
                                {
                                    // Paths meeting head-to-head or tail-to-tail get the neighbour
                                    // path reversed, so only LastToFirst or FirstToLast reach the
                                    // linker. exitWayPoint still names the same object after the
                                    // reversal.
                                    pairingType = CorrectPathDirection(adjacentPath, pairingType);
                                    StitchTogetherWaypoints(pairingType, currentPathWaypoint, entryWaypoint);
                                }
                            }

                            nextPathWaypoint = exitWayPoint;
                            nextPath = adjacentPath;
                            break;
                        }
                    }
                }

                StitchTogetherCellPaths(currentRoom, nextPath, adjacentCell, nextPathWaypoint);
            }
        }
    }

    /// <summary>
    /// Reverses neighborPath in place when both paths meet at matching ends, then returns the
    /// matching head-to-tail pair type. Other pair types come back unchanged. Links use slot 0 of
    /// Forward and Backward only, so each path is treated as a single chain.
    /// </summary>
    private WaypointPairType CorrectPathDirection(DungeonGenerator.PreparedPath neighborPath,
        WaypointPairType pairingType)
    {
        if (pairingType == WaypointPairType.FirstToFirst)
        {
            CYWayPoint currentWayPoint = neighborPath.firstWaypoint;
            // For FirstToFirst the walk starts at the old first waypoint and its successor; the
            // path's first and last fields are swapped before the links are flipped.
            CYWayPoint neighborWayPoint = currentWayPoint.Forward[0];

            neighborPath.firstWaypoint = neighborPath.lastWaypoint;
            neighborPath.lastWaypoint = currentWayPoint;

            while (currentWayPoint != neighborPath.firstWaypoint)
            {
                if (currentWayPoint.Backward == null)
                    currentWayPoint.Backward = new CYWayPoint[1];
                currentWayPoint.Backward[0] = neighborWayPoint;
                if (neighborWayPoint.Forward != null && neighborWayPoint.Forward.Length > 0)
                {
                    if (neighborWayPoint.Backward == null)
                        neighborWayPoint.Backward = new CYWayPoint[1];
                    // The neighbour's old successor is parked in its Backward slot before Forward
                    // is pointed back at the current waypoint; the walk then advances through that
                    // parked link.
                    neighborWayPoint.Backward[0] = neighborWayPoint.Forward[0];
                    neighborWayPoint.Forward[0] = currentWayPoint;
                }
                else
                {
                    // A waypoint with no successor is the old last, now the new first. It gets
                    // only a forward link and no predecessor, which ends the walk.
                    neighborWayPoint.Forward = new CYWayPoint[1];
                    neighborWayPoint.Forward[0] = currentWayPoint;
                    neighborWayPoint.Backward = null;
                    break;
                }

                currentWayPoint = neighborWayPoint;
                neighborWayPoint = neighborWayPoint.Backward[0];
            }

            pairingType = WaypointPairType.FirstToLast;
        }
        else if (pairingType == WaypointPairType.LastToLast)
        {
            // Mirror of the branch above for LastToLast, walking from the old last waypoint back
            // through Backward links.
            CYWayPoint currentWayPoint = neighborPath.lastWaypoint;
            CYWayPoint neighborWayPoint = currentWayPoint.Backward[0];

            neighborPath.lastWaypoint = neighborPath.firstWaypoint;
            neighborPath.firstWaypoint = currentWayPoint;

            while (currentWayPoint != neighborPath.lastWaypoint)
            {
                if (currentWayPoint.Forward == null)
                    currentWayPoint.Forward = new CYWayPoint[1];
                currentWayPoint.Forward[0] = neighborWayPoint;
                if (neighborWayPoint.Backward != null && neighborWayPoint.Backward.Length > 0)
                {
                    if (neighborWayPoint.Forward == null)
                        neighborWayPoint.Forward = new CYWayPoint[1];
                    neighborWayPoint.Forward[0] = neighborWayPoint.Backward[0];
                    neighborWayPoint.Backward[0] = currentWayPoint;
                }
                else
                {
                    neighborWayPoint.Backward = new CYWayPoint[1];
                    neighborWayPoint.Backward[0] = currentWayPoint;
                    neighborWayPoint.Forward = null;
                    break;
                }

                currentWayPoint = neighborWayPoint;
                neighborWayPoint = neighborWayPoint.Forward[0];
            }

            pairingType = WaypointPairType.LastToFirst;
        }

        return pairingType;
    }

    /// <summary>
    /// LastToFirst links the current path's end forward into the neighbour's start. Every other
    /// type, in practice FirstToLast, links the neighbour's end forward into the current path's
    /// start. Only slot 0 is written, replacing any link already there, and missing arrays are
    /// created with one slot.
    /// </summary>
    private void StitchTogetherWaypoints(WaypointPairType pairingType, CYWayPoint closestSelfWaypoint,
        CYWayPoint closestNeighborWaypoint)
    {
        if (pairingType == WaypointPairType.LastToFirst)
        {
            //verify closest current waypoint
            if (closestSelfWaypoint.Forward == null)
                closestSelfWaypoint.Forward = new CYWayPoint[1];
            closestSelfWaypoint.Forward[0] = closestNeighborWaypoint;

            if (closestNeighborWaypoint.Backward == null)
                closestNeighborWaypoint.Backward = new CYWayPoint[1];
            closestNeighborWaypoint.Backward[0] = closestSelfWaypoint;
        }
        else
        {
            if (closestSelfWaypoint.Backward == null)
                closestSelfWaypoint.Backward = new CYWayPoint[1];
            closestSelfWaypoint.Backward[0] = closestNeighborWaypoint;

            if (closestNeighborWaypoint.Forward == null)
                closestNeighborWaypoint.Forward = new CYWayPoint[1];
            closestNeighborWaypoint.Forward[0] = closestSelfWaypoint;
        }
    }
    
    public override void UpdateManaged()
    {
        if (!_activated)
            return;
        AttackObstructions();
    }

    /// <summary>
    /// Casts a sphere the size of the body 20 units along the current velocity while the body is
    /// hidden from raycasts, so the cast cannot hit the enemy itself. Raycast mode is restored
    /// afterwards.
    /// </summary>
    private void AttackObstructions()
    {
        if (shipAiBase.Squad.Target != null)
        {
            var ray = new Ray(entity.body.position, entity.mobility.velocity);
            entity.body.SetRaycastMode(LOSHelper.RaycastMode.Hide);
            if (Physics.SphereCast(ray, entity.body.collisionInfo.Radius, out RaycastHit hit, 20, obstructionMask))
            {
                // Tags are read on the root parent of what was hit. Walls and asteroids never
                // trigger the attack, and other enemies are spared only while invisible.
                if (!(CYTagsManager.CheckTag(hit.transform.GetRootParent().gameObject, "wall") ||
                      CYTagsManager.CheckTag(hit.transform.GetRootParent().gameObject, "asteroid") ||
                      _invisibilityActive &&
                      CYTagsManager.CheckTag(hit.transform.GetRootParent().gameObject, "enemy")))
                    entity.abilities[0].ActivateAbility();
            }

            entity.body.SetRaycastMode(LOSHelper.RaycastMode.Normal);
        }
    }

    private void LateUpdate()
    {
        if (!_activated)
            return;
        // Once the player has been targeted, the squad target is forced back to the player with
        // Despawning status whenever the status differs.
        if (_playerTargeted && _shipAIBase.TargetStatus != ShipAIBase.TargetStatusEnum.Despawning)
            _shipAIBase.Squad.SetTarget(_player.gameObject, TargetInfo.TargetEnum.Player,
                ShipAIBase.TargetStatusEnum.Despawning);
        else if (!_playerTargeted && _shipAIBase.Target == _player.transform)
        {
            // The first time the AI settles on the player, targeting is latched, the
            // instant-vanish allowance is re-armed and OnReaperActive fires.
            _playerTargeted = true;
            _sightedInvisible = false;
            if (OnReaperActive != null)
                OnReaperActive();
        }

        UpdateInvisibility();
        // Sleeping waits until the enemy is visible, no switch is running and abilities 0 and 1
        // are idle. It then goes invisible, and SetInvisible calls SetReaperToSleep when the
        // switch ends.
        if (_reaperSleep && !_invisibilityActive && _changeInvisibleRoutine == null && !entity.abilities[0].abilityActive && !entity.abilities[1].abilityActive)
            _changeInvisibleRoutine = StartCoroutine(SetInvisible(true));
    }

    private void ReaperActivated()
    {
    }
    
    /// <summary>
    /// Reverses the dormant setup from Initialize and PostInitialize and writes each shelved,
    /// non-null instance back into abilityDefs at its own index. Clearing the list lets the
    /// invisibility checks run and stops SetActiveRoom calling this again.
    /// </summary>
    private void EnableAbilities()
    {
        ((MobilityModule) entity.mobility).forceKinematic = false;
        ((ShipEngineModule) entity.mobility).HaltAcceleration(false);
        aiGameInterface.SetEngineOverride(false);
        ((ShipEngineModule) entity.mobility).ToggleShipRollActive(true);
        for (int i = 0; i < _shelvedAbilities.Count; i++)
        {
            if (!_shelvedAbilities[i])
                continue;
            _shelvedAbilities[i].enabled = true;
            entity.abilityDefs[i].instance = _shelvedAbilities[i];
        }
        _shelvedAbilities.Clear();
    }

    private void ReaperSleep(Mission.Objective objective)
    {
        _reaperSleep = true;
        // If invisible and idle it sleeps at once. Otherwise the running switch or the check in
        // LateUpdate completes the sleep later.
        if (_changeInvisibleRoutine == null && _invisibilityActive)
            SetReaperToSleep();
    }

    private void UpdateInvisibility()
    {
        if (_invisibilityActive)
        {
            // While invisible only the reveal check runs, so _visibleCounter stays frozen until
            // the enemy is seen again.
            if (CheckRevealConditions() && _changeInvisibleRoutine == null)
                _changeInvisibleRoutine = StartCoroutine(SetInvisible(false));
        }
        else
        {
            _visibleCounter += Time.deltaTime;
            if (CheckGoInvisibleConditions() && _changeInvisibleRoutine == null)
                _changeInvisibleRoutine = StartCoroutine(SetInvisible(true));
        }
    }

    /// <summary>
    /// Distances are compared squared: with goVisibleDistance 30, a squared distance of 850 is
    /// inside the 900 limit and reveals the enemy. Either of abilities 0 or 1 being active also
    /// reveals it.
    /// </summary>
    private bool CheckRevealConditions()
    {
        if (_shelvedAbilities.Count > 0)
            return false;
        if ((_player.body.position - entity.body.position).sqrMagnitude < goVisibleDistance * goVisibleDistance)
            return true;
        return entity.abilities[0].abilityActive || entity.abilities[1].abilityActive;
    }
    
    /// <summary>
    /// Has a side effect: it sets _sightedInvisible. Before the player is targeted it never returns
    /// true.
    /// </summary>
    private bool CheckGoInvisibleConditions()
    {
        if (_shelvedAbilities.Count > 0)
            return false;
        // Example with minVisibleDuration 3: two seconds after a reveal this returns false
        // whatever else holds.
        if (CheckRevealConditions() || _visibleCounter < minVisibleDuration)
            return false;
        if (_playerTargeted)
        {
            // The first check that passes after targeting vanishes straight away, without the
            // distance or speed tests.
            if (!_sightedInvisible)
            {
                _sightedInvisible = true;
                return true;
            }
            if (!entity.trackableObject.isOnscreen)
                return true;
            if ((_player.body.position - entity.body.position).sqrMagnitude >
                goInvisibleDistance * goInvisibleDistance)
                return true;
            if (entity.mobility.velocity.sqrMagnitude < goInvisibleSpeed * goInvisibleSpeed)
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// The flag, damage module, warp effect and sounds switch immediately, and going invisible also
    /// boosts max thrust at once. Renderers, lights, tracking and the animator change only after
    /// changeInvisibleDelay seconds of frame time.
    /// </summary>
    private IEnumerator SetInvisible(bool invisible)
    {
        _invisibilityActive = invisible;
        ((ReaperDamageModule) entity.damage).SetInvisible(_invisibilityActive);
        if (_warpEffect)
            Destroy(_warpEffect);
        // Any previous warp effect is destroyed first, so at most one is ever parented to the
        // entity.
        _warpEffect = Instantiate(reaperWarpEffect, entity.body.position, Quaternion.identity);
        _warpEffect.transform.parent = entity.transform;
        if (invisible)
        {
            AudioSourceManager.PlayClipAtPoint((AudioClipCollection)warpOutSound, transform.position);
            ((ShipEngineModule) entity.mobility).SetMaxThrustSpeed(((ShipEngineModule) entity.mobility).boostTerminalVelocity);
        }
        else
        {
            AudioSourceManager.PlayClipAtPoint((AudioClipCollection)warpInSound, transform.position);
            AudioSourceManager.PlayClipAtPoint((AudioClipCollection)angrySound, transform.position);
        }
        float delayCounter = 0;
        while (delayCounter < changeInvisibleDelay)
        {
            delayCounter += Time.deltaTime;
            yield return null;
        }
        if (!invisible)
        {
            // Cruise thrust comes back only after the delay, so the enemy keeps its boost speed
            // while it fades in.
            entity.body.ClearFixedTransform();
            ((ShipEngineModule) entity.mobility).SetMaxThrustSpeed(_savedThrust);
        }
        for (int i = 0; i < _renderers.Count; i++)
            _renderers[i].enabled = !invisible;
        for (int i = 0; i < _lights.Count; i++)
            _lights[i].enabled = !invisible;
        // The visible timer is zeroed only when going invisible. It is not advanced while
        // invisible, so after a reveal it counts from zero.
        if (_invisibilityActive)
            _visibleCounter = 0;
        entity.trackableObject.isVisible = !_invisibilityActive;
        entity.trackableObject.trackableByCamera = !_invisibilityActive;
        _animationSequencer.SetBool("Invisible", _invisibilityActive);
        // Sleep is applied at the end of a switch in either direction, which covers ReaperSleep
        // arriving while a switch is running.
        if (_reaperSleep)
            SetReaperToSleep();
        // Cleared last, so no new switch can start while this one is still applying changes.
        _changeInvisibleRoutine = null;
    }

    /// <summary>
    /// Disables tracking, deactivates the entity and detaches the Brain module before the victory
    /// cue and the sleep sound play.
    /// </summary>
    private void SetReaperToSleep()
    {
        entity.trackableObject.DisableTracking();
        entity.SetEntityActive(false);
        entity.DetachModule(Entity.ModuleType.Brain);
        Singleton<MusicManager>.Instance.SendProgramChange(MusicManager.MusicTrigger.Victory);
        AudioSourceManager.PlayClipAtPoint((AudioClipCollection)sleepSound, transform.position);
    }
    
    /// <summary>
    /// Order matters: the offscreen timer and despawn check run first, so an Inactive result from
    /// CheckForDespawn also stops the active update in the same call.
    /// </summary>
    private void ReaperStateUpdate()
    {
        if (_reaperState == ReaperStates.Offscreen)
        {
            if (_shipAIBase.SimpleAI)
                _offscreenCounter += Time.deltaTime;
            CheckForDespawn();
        }
        if (_reaperState == ReaperStates.SpawnPending)
            TrySpawnReaper();
        if (_reaperState != ReaperStates.Inactive)
            UpdateActiveReaper();
    }

    private void UpdateActiveReaper()
    {
        bool onScreen = entity.trackableObject.isOnscreen;
        // Spawned or Offscreen turn into Onscreen as soon as the entity is on screen.
        if ((_reaperState == ReaperStates.Spawned || _reaperState == ReaperStates.Offscreen) && onScreen)
            _reaperState = ReaperStates.Onscreen;
        if (_shipAIBase.Target != null)
            AttemptGrapple();
    }
    
    /// <summary>
    /// Grapple state machine. From Inactive an attempt starts with ability override 0 on.
    /// Attempting becomes Grappling within engage range, or drops back to Inactive beyond attempt
    /// range. Grappling with a held entity starts ThrowTarget, and Releasing waits for ThrowTarget
    /// to finish.
    /// </summary>
    private void AttemptGrapple()
    {
        Vector3 offset = _shipAIBase.Target
            ? _shipAIBase.Target.position - entity.body.position
            : Vector3.zero;

        if (_grappleState != GrappleStates.Inactive)
        {
            if (_grappleState == GrappleStates.Grappling &&
                ((MobilityModule) entity.mobility).GetHeldEntity())
            {
                aiGameInterface.SetEngineOverride(true);
                StartCoroutine(ThrowTarget());
                return;
            }
            // Grappling without a held entity stays put until the grappleFailed animation event
            // resets it.
            if (_grappleState != GrappleStates.Attempting)
                return;
            if (offset.magnitude <= minDistanceToEngageGrab && _shipAIBase.Target.GetComponent<Entity>().isGrabbable)
            {
                _grappleState = GrappleStates.Grappling;
                ((GrappleModule) entity.abilities[grappleModuleIndex]).TriggerGrapple();
                return;
            }
            // Between engage and attempt range, for example at 20 with limits 15 and 30, the
            // attempt simply continues.
            if (!(offset.magnitude > minDistanceToAttemptGrab))
                return;
            _grappleState = GrappleStates.Inactive;
            aiGameInterface.SetAbilityOverride(0, false);
        }
        else
        {
            // A new attempt needs no locked modules and a grabbable target within attempt range.
            if (entity.GetModulesWithState(ModuleStates.Locked).Count != 0 ||
                !_shipAIBase.Target.GetComponent<Entity>().isGrabbable)
                return;
            if (offset.magnitude > minDistanceToAttemptGrab)
                return;
            // Heading is measured in the XZ plane: offset (0,0,10) gives 90 degrees. DeltaAngle
            // wraps around, so a forward of 350 against a target of 5 gives 15, which fails a 10
            // degree limit.
            float targetHeading = Mathf.Atan2(offset.z, offset.x) * Mathf.Rad2Deg;
            float headingDelta = Mathf.DeltaAngle(entity.body.angleOfForward, targetHeading);
            // A throw target must already exist before the grab begins; finding one also sets
            // _throwTargetPos.
            if (!(Mathf.Abs(headingDelta) < minAngleToGrab) || !FindThrowTarget())
                return;
            aiGameInterface.SetAbilityOverride(0, true);
            _grappleState = GrappleStates.Attempting;
        }
    }
    
    /// <summary>
    /// Scans colliders within throwRadius and picks the nearest reachable spike or, when no spike
    /// has been found yet, the nearest reachable wall. Each candidate is accepted only if a ray
    /// toward its centre hits that same collider first. A spike found later still overwrites an
    /// earlier wall choice.
    /// </summary>
    private bool FindThrowTarget()
    {
        float wallCheck = float.MaxValue;
        float sectionCheck = float.MaxValue;
        float spikeCheckDist = float.MaxValue;
        float wallCheckDist = float.MaxValue;
        bool foundSpike = false;
        bool foundWall = false;
        foreach (Collider collider in Physics.OverlapSphere(transform.position, throwRadius, throwTargetMask))
        {
            if (throwAtSpikes && CYTagsManager.CheckTag(
                    collider.transform.GetRootParent().gameObject,
                    "wallSpike"))
            {
                Vector3 direction = collider.transform.position - entity.body.position;
                // Candidates whose centre is not closer than the best accepted spike centre so far
                // are skipped before any raycast.
                if (!(direction.sqrMagnitude < spikeCheckDist))
                    continue;
                var ray = new Ray(transform.position, direction);
                RaycastHit raycastHit;
                if (Physics.Raycast(ray, out raycastHit, direction.magnitude, throwTargetMask) &&
                    raycastHit.collider == collider)
                {
                    // Within the survivors the hit point decides; wallCheck holds the squared
                    // distance of the best spike hit.
                    float hitSqrDistance = (raycastHit.point - entity.body.position).sqrMagnitude;
                    if (hitSqrDistance < wallCheck)
                    {
                        foundSpike = true;
                        wallCheck = hitSqrDistance;
                        spikeCheckDist = direction.sqrMagnitude;
                        _throwTargetPos = raycastHit.point;
                    }
                }
            }
            else if (throwAtWalls && !foundSpike &&
                     CYTagsManager.CheckTag(
                         collider.transform.GetRootParent().gameObject,
                         "wall"))
            {
                Vector3 direction = collider.transform.position - entity.body.position;
                if (!(direction.sqrMagnitude < wallCheckDist))
                    continue;
                var ray = new Ray(transform.position, direction);
                RaycastHit raycastHit;
                if (Physics.Raycast(ray, out raycastHit, direction.magnitude, throwTargetMask) &&
                    raycastHit.collider == collider)
                {
                    float hitSqrDistance = (raycastHit.point - entity.body.position).sqrMagnitude;
                    // sectionCheck plays the same role for walls that wallCheck plays for spikes.
                    if (hitSqrDistance < sectionCheck)
                    {
                        foundWall = true;
                        sectionCheck = hitSqrDistance;
                        wallCheckDist = direction.sqrMagnitude;
                        _throwTargetPos = raycastHit.point;
                    }
                }
            }
        }

        return foundSpike || foundWall;
    }

    /// <summary>
    /// Releasing is set first, so AttemptGrapple's held-entity branch cannot start a second throw.
    /// The ability is pressed for one frame and then released. Example with grappleCooldown 4:
    /// override 0 clears two seconds after the release and the state returns to Inactive two
    /// seconds later.
    /// </summary>
    private IEnumerator ThrowTarget()
    {
        _grappleState = GrappleStates.Releasing;
        ((ShipEngineModule)entity.mobility).SetHeading((_throwTargetPos - entity.body.position).normalized);
        yield return new WaitForSeconds(0.5f);
        entity.abilities[grappleModuleIndex].ActivateAbility();
        yield return null;
        entity.abilities[grappleModuleIndex].DeactivateAbility();
        yield return new WaitForSeconds(grappleCooldown * 0.5f);
        aiGameInterface.SetAbilityOverride(0, false);
        yield return new WaitForSeconds(grappleCooldown * 0.5f);
        _grappleState = GrappleStates.Inactive;
    }
    
    public void AnimationEventPassthrough(string eventKey)
    {
        // A failed grapple counts only while Grappling and undoes the attempt.
        if (eventKey == "grappleFailed" && _grappleState == GrappleStates.Grappling)
        {
            _grappleState = GrappleStates.Inactive;
            aiGameInterface.SetAbilityOverride(0, false);
        }
        else if (eventKey == "kickReleaseReady")
            aiGameInterface.SetEngineOverride(false);
        else if (eventKey == "activatedComplete")
            ReaperActivated();
    }

    public static void TeleportToPlayer()
    {
        // Does nothing when no instance is live.
        if (_reaperInstance != null)
            _reaperInstance.TrySpawnReaper();
    }

    /// <summary>
    /// Inactive, then Attempting, then Grappling, then Releasing, then back to Inactive; failure or
    /// moving out of range also return to Inactive.
    /// </summary>
    public enum GrappleStates
    {
        Inactive,
        Attempting,
        Grappling,
        Releasing,
    }
    
    /// <summary>
    /// The first word names the end of the current path and the second the end of the neighbour
    /// path being joined.
    /// </summary>
    private enum WaypointPairType
    {
        FirstToFirst,
        FirstToLast,
        LastToFirst,
        LastToLast,
    }
    
    /// <summary>
    /// Inactive is the default. The code here moves Onscreen to Offscreen or Inactive on entering
    /// Background, and Spawned or Offscreen to Onscreen when on screen.
    /// </summary>
    private enum ReaperStates
    {
        Inactive,
        Spawned,
        Onscreen,
        SpawnPending,
        Offscreen,
        InactivePending,
    }
}
