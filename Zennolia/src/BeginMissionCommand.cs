/*
 * Starts a story mission. It closes the curtain, moves to the StoryMission site and builds the
 * level, giving the player entity its ship, droid and consumable modifiers while the level builds.
 * It then asks the server to start the mission, and opens the curtain and activates the mission
 * only after the server agrees. Each step is an event listener that removes itself once its
 * expected state arrives, and _context, _playerEntity and _mission carry data between steps. The
 * mission's completed and failed handlers outlive the command: they report the end to the server
 * and dispatch MissionComplete or MissionFail.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DungeonGenerator;
using Shell;
using Zennolia;
using strange.extensions.command.impl;
using strange.extensions.dispatcher.eventdispatcher.api;

public class BeginMissionCommand : EventCommand {
    /// <summary>
    /// Payload of the triggering event; its levelId and consumables are read at every later step.
    /// </summary>
    protected PlayMissionContext _context;
    /// <summary>
    /// Set by OnApplyModifiers and read when the server's start reply sets the starting health.
    /// </summary>
    protected PlayerEntity _playerEntity;
    /// <summary>
    /// Built once the level finishes building; activated when the curtain opens.
    /// </summary>
    protected Mission _mission;

    [Inject] public IPlayerDataService playerDataService { get; set; }
    [Inject] public IGameDataService gameDataService { get; set; }
    [Inject] public ILevelDataService levelDataService { get; set; }
    [Inject] public IMissionService missionService { get; set; }
    [Inject] public ILevelDirectorService levelDirectorService { get; set; }
    [Inject] public IValrinixService valrinixService { get; set; }
    [Inject] public IMusicService musicService { get; set; }
    [Inject] public IObjectPoolService objectPoolService { get; set; }

    public override void Execute() {
        // Keeps the command alive past Execute; the matching Release is reached in
        // OnCurtainDoorsOpen, or when the server refuses the mission start.
        Retain ();
        // The as-cast yields null for any other payload type, and then only an error is logged and
        // no later step is scheduled.
        _context = evt.data as PlayMissionContext;
        if (_context != null) {
            // The listener is registered before the close request so the state change that request
            // causes is caught.
            dispatcher.AddListener (ZennoliaEvent.CurtainDidChange, OnCurtainDoorsClose);
            dispatcher.Dispatch (ZennoliaViewRequest.CurtainDoorsClose);
            dispatcher.Dispatch (PopupType.TouchBlocker);
		} else {
		    Debug.LogErrorFormat("[{0}]ERROR Context is NULL.", GetType());
        }
	}

    protected void OnCurtainDoorsClose(IEvent evt) {
        // CurtainDidChange also fires for other states; only Closed advances, and the listener
        // stays for the rest.
        if ((CurtainDoorsState)evt.data == CurtainDoorsState.Closed) {
            dispatcher.RemoveListener (ZennoliaEvent.CurtainDidChange, OnCurtainDoorsClose);
            dispatcher.AddListener (SiteEvent.Ready, OnSiteReady);
            dispatcher.Dispatch (ZennoliaRequest.Transition, SiteType.StoryMission);
		}
	}

    protected void OnSiteReady(IEvent evt) {
        if (_context != null) {
            SiteType siteType = (SiteType)evt.data;
            // Ready events for other site types are ignored, and this listener stays subscribed
            // for them.
            if (siteType == SiteType.StoryMission) {
                dispatcher.RemoveListener(SiteEvent.Ready, OnSiteReady);
                // Registered before BuildLevel so a build that completes during the call is still
                // seen.
                dispatcher.AddListener(LevelEvent.FinishedBuilding, OnLevelFinishedBuilding);
                valrinixService.CreateValrinixManager();
                DroidEffectsHandler.Initalize();
                // Hooked on the static event before building so the player entity created during
                // the build gets the modifiers.
                PlayerEntity.onWillInitializeEntity += OnApplyModifiers;
                levelDirectorService.BuildLevel(levelDataService.GetLevelById(_context.levelId));
                objectPoolService.Precache();
			}
		} else {
		    Debug.LogErrorFormat("[{0}]ERROR Context is NULL.", GetType());
        }
	}

    /// <summary>
    /// Order matters: ship stat modifiers, then droids and sub-entities, then consumable modifiers,
    /// and the stat table last so it reflects every modifier added.
    /// </summary>
    protected virtual void OnApplyModifiers(PlayerEntity playerEntity) {
        if (playerEntity != null) {
            if (_context != null) {
                // Cache some data
                ShipData shipData = playerDataService.GetActiveShip();
                // Apply player modifiers
                playerEntity.AddStatModiferList(playerDataService.GetShipStatModifiers(shipData));
                // Apply ship modifiers
                ShipLoadout loadout = shipData.OffensiveLoadout;
                List<DroidData> droidCache = new List<DroidData>();
                // Ids with no DroidData are skipped, so three ids with one unknown give a
                // two-element droid array.
                for (int i = 0; i < loadout.droidIds.Length; i++) {
                    long droidId = loadout.droidIds[i];
                    DroidData droidData = playerDataService.GetDroid(droidId);
                    if (droidData != null) {
                        droidCache.Add(droidData);
					}
				}
                DroidData[] droids = droidCache.ToArray();
                playerEntity.AssignDroidPortraits(droids);
                playerEntity.RegisterDroidEffectList(droids);
                playerEntity.SetupSubEntities();
                // Apply consumable modifiers
                playerEntity.AddStatModiferList(playerDataService.GetConsumableModifiers(_context.consumables));
                // Setup player
                playerEntity.damage.ApplyStatTable();
                // Kept for the start-mission reply, which sets this entity's health.
                _playerEntity = playerEntity;
			} else {
			    Debug.LogErrorFormat("[{0}]ERROR Context is NULL.", GetType());
            }
		} else {
            Debug.LogErrorFormat("[{0}]ERROR Player is NULL.", GetType());
        }
	}

    protected void OnLevelFinishedBuilding(IEvent evt) {
        dispatcher.RemoveListener(LevelEvent.FinishedBuilding, OnLevelFinishedBuilding);
        // Unhooked once building ends so player entities initialized later do not get the
        // modifiers again.
        PlayerEntity.onWillInitializeEntity -= OnApplyModifiers;
        PlayerHUDController.Instance.InitializeMissionHUD();
        _mission = CreateNewMission(LevelDirector.Instance.level);
		// These handlers stay subscribed after the command releases, until EndMission, since the
		// mission ends later.
		MissionManager.Instance.OnMissionCompleted += OnMissionCompleted;
		MissionManager.Instance.OnMissionFailed += OnMissionFailed;
		// The mission gets the same consumable id array reference as the context.
		_mission.consumableIds = _context.consumables;

        // Set Music
		DungeonTheme theme;
        // If the level's theme has no entry in the library, the current music keeps playing.
        if (DungeonAssetLibrary.themes.TryGetValue(LevelDirector.Instance.level.theme, out theme)) {
            musicService.Set(theme.musicEnvironment);
		}
		missionService.RequestStartMission (_context.levelId, _context.consumables, delegate (bool result, WyrmTale.JSON response) {
            // A missing status key becomes an empty string before conversion.
            ResponseStatus status = NetworkUtil.StringToStatus(response.ToString("status", string.Empty));
            // With local level data enabled the reply is treated as successful whatever the server
            // sent.
            if (Shell.Network.Instance.Settings().useLocalLevelData) {
					status = ResponseStatus.Successful;
				}
            if (status == ResponseStatus.Successful) {
                // Stays 0 if player, currentMission or storyMissionDetails is absent; health is
                // then left unchanged, but the 0 is still sent to analytics.
                float startingShipHealth = 0f;
                WyrmTale.JSON player = response.ToJSON("player", null);
                if (player != null) {
                    WyrmTale.JSON currentMission = player.ToJSON("currentMission", null);
                    if (currentMission != null) {
                        WyrmTale.JSON details = currentMission.ToJSON("storyMissionDetails", null);
                        if (details != null) {
                            startingShipHealth = details.ToFloat("startingShipHealth", 0);
                            _playerEntity.damage.SetCurHealth(startingShipHealth);
						}
					}
				}
				AnalyticsManager.Instance.MissionStartEvent (_mission, playerDataService.GetActiveShip (), startingShipHealth, _context.consumables);
                // Track Bolt On's Used
			    long boltOnsUsed = 0;
                if (_context.consumables != null) {
                    for (int i = 0; i < _context.consumables.Length; i++) {
                        long uniqueId = _context.consumables [i];
						ConsumableData consumableData = ServicesManager.playerDataService.GetConsumable (uniqueId);
						if (consumableData != null) {
							ConsumableTemplate template = consumableData.GetTemplate ();
							if (template.Type == ConsumableType.BoltOn) {
								boltOnsUsed = boltOnsUsed + 1L;
							}
						}
					}
				}
			    // Adds to the stored total, so a stored 5 plus 2 bolt-ons saves 7.
			    long boltonsUsed = playerDataService.GetAchievementStat(AchievementStatKeys.BoltonsUsed) + boltOnsUsed;
                playerDataService.SetAchievementStat(AchievementStatKeys.BoltonsUsed, boltonsUsed);
                // Track Tutorial's Started
                LevelData levelData = levelDataService.GetLevelById(_context.levelId);
                if (levelData.isTutorialLevel) {
                    AnalyticsManager.Instance.TutorialMissionStartedEvent(levelData.tutorialId);
                }
                // The command is released only once the curtain reports Open, in
                // OnCurtainDoorsOpen.
                dispatcher.AddListener(ZennoliaEvent.CurtainDidChange, OnCurtainDoorsOpen);
                dispatcher.Dispatch(ZennoliaViewRequest.CurtainDoorsOpen);
                dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.TouchBlocker);
			} else {
                // On refusal the curtain is opened without a listener and the mission handlers are
                // removed. The mission is never activated, so EndMission cannot run for it, and
                // the command is released here.
                Debug.LogErrorFormat("[{0}]ERROR Mission start failed with status {1}.", GetType(), status);
                dispatcher.Dispatch(ZennoliaViewRequest.CurtainDoorsOpen);
                dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.TouchBlocker);
                MissionManager.Instance.OnMissionCompleted -= OnMissionCompleted;
                MissionManager.Instance.OnMissionFailed -= OnMissionFailed;
                Release();
			}
		});
	}

    protected void OnCurtainDoorsOpen(IEvent evt) {
        // Only the Open state activates the mission and ends the command's retained lifetime.
        if ((CurtainDoorsState)evt.data == CurtainDoorsState.Open) {
            dispatcher.RemoveListener (ZennoliaEvent.CurtainDidChange, OnCurtainDoorsOpen);
            MissionManager.Instance.ActivateMission (_mission);
            Release ();
		}
	}

	protected void OnMissionCompleted(Mission mission) {
        musicService.Set(MusicEnvironment.none);
		EndMission (mission, true);
	}

	protected void OnMissionFailed(Mission mission) {
        musicService.Set(MusicEnvironment.none);
        EndMission (mission, false);
	}

    /// <summary>
    /// Gathers the mission stats and cached player and ship progress into a MissionCompleteContent
    /// and reports the end to the server. Server values then override the local gains, and
    /// ShellEvent.MissionComplete or MissionFail is dispatched.
    /// </summary>
    protected void EndMission(Mission mission, bool wasSuccessful) {
        // The hooks end with their mission, so a later mission's pilot and results are its own.
        PlayerEntity.onWillInitializeEntity -= OnApplyModifiers;
        MissionManager.Instance.OnMissionCompleted -= OnMissionCompleted;
        MissionManager.Instance.OnMissionFailed -= OnMissionFailed;
        int spaceBucks = MissionManager.Instance.missionStats.spaceBucks;
        bool didFindCrystal = MissionManager.Instance.missionStats.blueCrystalCollected;
		float duration = MissionManager.Instance.missionStats.duration;
		long playerLevelCache = playerDataService.GetPlayerData().Level;
		long playerXpCache = playerDataService.GetPlayerData().Xp;
        // Only a successful mission reports health, rounded away from zero (42.5 gives 43); a
        // failure sends 0.
        float health = wasSuccessful ? (float)Math.Round(MissionManager.Instance.missionStats.playerHealth, MidpointRounding.AwayFromZero): 0f;
		// The only reward sent is salvage equal to the spaceBucks collected.
		List <InventoryItemTemplate> rewards = new List<InventoryItemTemplate>() {
			new InventoryItemTemplate("salvage", spaceBucks)
		};
        List<KillRecord> kills = MissionManager.Instance.missionStats.kills;
        List<string> killedEntities = new List<string>();
        for (int i = 0; i < kills.Count; i++) {
            killedEntities.Add(kills[i].entityId);
		}
        ShipLoadout loadout = playerDataService.GetLoadout ();
		ShipData shipData = playerDataService.GetShip (loadout.shipId);
		// Level and xp are cached before the server applies the mission's gains.
		long shipLevelCache = shipData.Level;
		long shipXpCache = shipData.Xp;
		LevelData levelData = levelDataService.GetLevelById (_context.levelId);
        // The same value is passed as both the player and the ship xp; it is 0 on failure.
        int xpReward = wasSuccessful ? levelData.expReward : 0;
		MissionCompleteContent content = new MissionCompleteContent (wasSuccessful, _context.levelId, playerLevelCache, playerXpCache, xpReward, shipLevelCache, shipXpCache, xpReward, spaceBucks, duration, didFindCrystal);
		if (!wasSuccessful) {
			// killedBy is only filled in for failed missions.
			content.killedBy = MissionManager.Instance.missionStats.killedBy;
		}
		content.consumableIds = _context.consumables;
		missionService.RequestEndMission (wasSuccessful, health, rewards, killedEntities, didFindCrystal, delegate (bool result, WyrmTale.JSON response) {
            if (result) {
                // Each current value serves as the default, so a missing key keeps the local
                // figure.
                content.shipExpGained = response.ToInt("shipExpGain", content.shipExpGained);
                content.playerExpGained = response.ToInt("playerExpGain", content.playerExpGained);
                content.salvageGained = response.ToInt("salvageGain", content.salvageGained);
				content.didFindCrystal = response.ToBoolean("crystalObtained", content.didFindCrystal);
                // Add seen post mission tutorial for next level, if the current one has one
                if (!string.IsNullOrEmpty(levelData.postTutorialKey)) {
                    // The pending tutorial is stored only when the server reports success and the
                    // level names a post-mission tutorial.
                    playerDataService.SetPreferenceString(PlayerDataConstants.Settings.PreferenceKey.PendingTutorial, levelData.postTutorialKey);
                }
            }
			else {
				Debug.LogErrorFormat("Unknown error ending Mission");
			}
			// Analytics, the achievement count and the crystal event run even when the server
			// reported an error.
			AnalyticsManager.Instance.MissionEndEvent (mission, playerDataService.GetActiveShip (), content);
            if (wasSuccessful) {
                long missionsCompleted = playerDataService.GetAchievementStat(AchievementStatKeys.MissionsCompleted);
                playerDataService.SetAchievementStat(AchievementStatKeys.MissionsCompleted, missionsCompleted + 1);
			}
            if (didFindCrystal) {
                AnalyticsManager.Instance.CrystalGainEvent(mission);
			}
			if (wasSuccessful) {
				dispatcher.Dispatch (ShellEvent.MissionComplete, content);
			}
			else {
				dispatcher.Dispatch (ShellEvent.MissionFail, content);
			}
		});
	}

    /// <summary>
    /// Builds the Mission component on a new GameObject. The first objective always comes from the
    /// level's action, target and quantity. A warp objective on the warp beacon, with quantity 1,
    /// is appended when the level ends with a warp. Prepare is called after all objectives are
    /// added.
    /// </summary>
    protected Mission CreateNewMission(Level level) {
        GameObject parentObject = new GameObject("Mission");
        Mission mission = parentObject.EnsureComponent<Mission>();
        mission.level = level;
        // Objectives
        ObjectiveData objectiveData0 = new ObjectiveData();
        objectiveData0.showOverlayMarker = true;
        objectiveData0.actionType = level.missionAction;
        objectiveData0.targetPrefab = level.missionTargetPrefab;
        objectiveData0.quantity = level.missionQuantity;
        Mission.Objective objective0 = new Mission.Objective(objectiveData0);
        mission.objectives.Add(objective0);
        if (level.missionEndsWithWarp) {
            ObjectiveData objectiveData1 = new ObjectiveData();
            objectiveData1.actionType = Mission.ObjectiveActionType.Warp;
            objectiveData1.targetPrefab = MissionManager.Instance.warpBeacon;
            objectiveData1.quantity = 1;
            Mission.Objective objective1 = new Mission.Objective(objectiveData1);
            mission.objectives.Add(objective1);
		}
		mission.Prepare ();
		return mission;
	}
}
