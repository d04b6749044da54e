/*
 * Builds the game's dependency wiring with StrangeIoC and is launched by hand. mapBindings binds
 * each service interface to one shared class instance and binds the scene's existing
 * RootContextView by value. It then adds PopupController and ZennoliaController to the root
 * GameObject and injects them. It pairs each popup and screen view with its controller, and maps
 * events to commands: START runs StartServicesCommand a single time, and the mission events start
 * a mission or show its results. LoadSettings is a separate static helper for reading
 * ScriptableObject settings from Resources.
 */
using strange.extensions.context.api;
using strange.extensions.context.impl;
using UnityEngine;
using Zennolia;

namespace Shell
{
	/// <summary>
	/// The program's one context: every [Inject] and every dispatcher of the game resolves against
	/// it. It binds the root view and the services, and starts the services on ContextEvent.START.
	/// </summary>
	public class RootContext : MVCSContext
	{
		/// <summary>
		/// While set, ServicesManager logs each service's start and finish.
		/// </summary>
		public static bool servicesLog = true;

		/// <summary>
		/// Launched by RootContextView once the first scene has woken.
		/// </summary>
		public RootContext(MonoBehaviour view) : base(view, ContextStartupFlags.MANUAL_LAUNCH)
		{
		}

		/// <summary>
		/// Loads a settings asset from Resources; when it is missing, a new blank asset if
		/// createIfMissing is set, otherwise null.
		/// </summary>
		public static T LoadSettings<T>(string resourcePath, bool createIfMissing) where T : ScriptableObject
		{
			// The path is relative to a Resources folder and has no file extension; Resources.Load
			// returns null when no asset of type T is found there.
			T settings = Resources.Load<T>(resourcePath);
			// The fallback only runs when the caller asks for it, so with createIfMissing false a
			// missing asset returns null and the caller must check for it.
			if (settings == null && createIfMissing)
			{
				// CreateInstance builds the object in memory with its fields at their defaults and
				// writes no asset file, so a missing settings file gives default settings for this
				// run only.
				settings = ScriptableObject.CreateInstance<T>();
			}
			return settings;
		}

		/// <summary>
		/// Each service is bound as a singleton, so every [Inject] of one interface gets the same
		/// object; RankService's [Inject] IGameDataService, for instance, resolves to the
		/// GameDataService bound below. A new service needs a line here, or its [Inject] has
		/// nothing to resolve to.
		/// </summary>
		protected override void mapBindings()
		{
			// ToValue hands out this existing scene component rather than building a new one, so
			// anything injecting RootContextView gets the object that created the context.
			injectionBinder.Bind<RootContextView>().ToValue(contextView.GetComponent<RootContextView>());

			// Interface to class, one shared instance each; swapping the class on the right
			// changes what every consumer of that interface receives.
			injectionBinder.Bind<ILogVerbosityService>().To<LogVerbosityService>().ToSingleton();
			injectionBinder.Bind<ICoroutineService>().To<CoroutineService>().ToSingleton();
			injectionBinder.Bind<IBuildRulesService>().To<BuildRulesService>().ToSingleton();
			injectionBinder.Bind<IDebugMenuService>().To<DebugMenuService>().ToSingleton();
			injectionBinder.Bind<IRemoteAssetService>().To<RemoteAssetService>().ToSingleton();
			injectionBinder.Bind<ILocalizationService>().To<LocalizationService>().ToSingleton();
			injectionBinder.Bind<IAnalyticsService>().To<AnalyticsService>().ToSingleton();
			injectionBinder.Bind<IEventSchedulerService>().To<EventSchedulerService>().ToSingleton();
			injectionBinder.Bind<IInputService>().To<InputService>().ToSingleton();
			injectionBinder.Bind<IAssetBundleService>().To<AssetBundleService>().ToSingleton();
			injectionBinder.Bind<ISystemMessageService>().To<SystemMessageService>().ToSingleton();
			injectionBinder.Bind<IInboxService>().To<InboxService>().ToSingleton();
			injectionBinder.Bind<IRankService>().To<RankService>().ToSingleton();
			injectionBinder.Bind<ISocialService>().To<SocialService>().ToSingleton();
			injectionBinder.Bind<IAuthenticationService>().To<AuthenticationService>().ToSingleton();
			injectionBinder.Bind<IGameDataService>().To<GameDataService>().ToSingleton();
			injectionBinder.Bind<IDungeonAssetService>().To<DungeonAssetService>().ToSingleton();
			injectionBinder.Bind<IAudioListenerService>().To<AudioListenerService>().ToSingleton();
			injectionBinder.Bind<IApplicationStatusService>().To<ApplicationStatusService>().ToSingleton();
			injectionBinder.Bind<IGameplayEventService>().To<GameplayEventService>().ToSingleton();
			injectionBinder.Bind<IFeatService>().To<FeatService>().ToSingleton();
			injectionBinder.Bind<IColorService>().To<ColorService>().ToSingleton();
			injectionBinder.Bind<IMaterialService>().To<MaterialService>().ToSingleton();
			injectionBinder.Bind<ILayerMaskService>().To<LayerMaskService>().ToSingleton();
			injectionBinder.Bind<IEntityStatService>().To<EntityStatService>().ToSingleton();
			injectionBinder.Bind<IAudioClipsService>().To<AudioClipsService>().ToSingleton();
			injectionBinder.Bind<IParallaxService>().To<ParallaxService>().ToSingleton();
			injectionBinder.Bind<ITimeScaleService>().To<TimeScaleService>().ToSingleton();
			injectionBinder.Bind<IMonoBehaviourUpdateService>().To<MonoBehaviourUpdateService>().ToSingleton();
			injectionBinder.Bind<IObjectInfoService>().To<ObjectInfoService>().ToSingleton();
			injectionBinder.Bind<IStaticClassHelperService>().To<StaticClassHelperService>().ToSingleton();
			injectionBinder.Bind<IStereo3DService>().To<Stereo3DService>().ToSingleton();
			injectionBinder.Bind<ISoundEventService>().To<SoundEventService>().ToSingleton();
			injectionBinder.Bind<IDialogueService>().To<DialogueService>().ToSingleton();
			injectionBinder.Bind<IAudioSourcesService>().To<AudioSourcesService>().ToSingleton();
			injectionBinder.Bind<IGameplayService>().To<GameplayService>().ToSingleton();
			injectionBinder.Bind<IPerformanceDebugService>().To<PerformanceDebugService>().ToSingleton();
			injectionBinder.Bind<IPerformanceService>().To<PerformanceService>().ToSingleton();
			injectionBinder.Bind<IMoodService>().To<MoodService>().ToSingleton();
			injectionBinder.Bind<IObjectPoolService>().To<ObjectPoolService>().ToSingleton();
			injectionBinder.Bind<IPauseService>().To<PauseService>().ToSingleton();
			injectionBinder.Bind<IValrinixService>().To<ValrinixService>().ToSingleton();
			injectionBinder.Bind<ICurvesService>().To<CurvesService>().ToSingleton();
			injectionBinder.Bind<IGameCameraService>().To<GameCameraService>().ToSingleton();
			injectionBinder.Bind<IMainCameraService>().To<MainCameraService>().ToSingleton();
			injectionBinder.Bind<IDifficultyService>().To<DifficultyService>().ToSingleton();
			injectionBinder.Bind<IMissionService>().To<MissionService>().ToSingleton();
			injectionBinder.Bind<ICameraShakeService>().To<CameraShakeService>().ToSingleton();
			injectionBinder.Bind<IMissileExplosionService>().To<MissileExplosionService>().ToSingleton();
			injectionBinder.Bind<IDamageNumbersService>().To<DamageNumbersService>().ToSingleton();
			injectionBinder.Bind<IHudFpsService>().To<HudFpsService>().ToSingleton();
			injectionBinder.Bind<ISquadProfileService>().To<SquadProfileService>().ToSingleton();
			injectionBinder.Bind<IPickupService>().To<PickupService>().ToSingleton();
			injectionBinder.Bind<ITrackableObjectService>().To<TrackableObjectService>().ToSingleton();
			injectionBinder.Bind<IVoiceService>().To<VoiceService>().ToSingleton();
			injectionBinder.Bind<ILevelDirectorService>().To<LevelDirectorService>().ToSingleton();
			injectionBinder.Bind<IDogfightDirectorService>().To<DogfightDirectorService>().ToSingleton();
			injectionBinder.Bind<IExclusiveInterpolateService>().To<ExclusiveInterpolateService>().ToSingleton();
			injectionBinder.Bind<ILevelDataService>().To<LevelDataService>().ToSingleton();
			injectionBinder.Bind<IPlayerDataService>().To<PlayerDataService>().ToSingleton();
			injectionBinder.Bind<ISupportService>().To<SupportService>().ToSingleton();
			injectionBinder.Bind<IAchievementDataService>().To<AchievementDataService>().ToSingleton();
			injectionBinder.Bind<IMusicService>().To<MusicService>().ToSingleton();
			injectionBinder.Bind<INotificationsService>().To<NotificationsService>().ToSingleton();
			injectionBinder.Bind<IShopDataService>().To<ShopDataService>().ToSingleton();
			injectionBinder.Bind<IDroidService>().To<DroidService>().ToSingleton();
			injectionBinder.Bind<IFriendService>().To<FriendService>().ToSingleton();
			injectionBinder.Bind<IIAPService>().To<IAPService>().ToSingleton();
			// These service bindings all come before the Inject calls below, so anything the two
			// controllers inject is already bound when they are injected.
			injectionBinder.Bind<ITutorialService>().To<TutorialService>().ToSingleton();

			// The popup manager and the menu root on the root GameObject, injected at once so they
			// hear the first requests.
			injectionBinder.injector.Inject(contextView.AddComponent<PopupController>());
			// Inject is called by hand because AddComponent alone fills no [Inject] members;
			// anything ZennoliaController injects must therefore be bound above this line.
			injectionBinder.injector.Inject(contextView.AddComponent<ZennoliaController>());

			// When one of these views registers with the context, the context attaches and injects
			// the paired controller as its mediator. A view type missing from this list gets no
			// controller.
			mediationBinder.Bind<LoadingView>().To<LoadingController>();
			mediationBinder.Bind<ListPopupView>().To<ListPopupController>();
			mediationBinder.Bind<CrystalUnboxingView>().To<CrystalUnboxingController>();
			mediationBinder.Bind<PlayerLevelUpView>().To<PlayerLevelUpController>();
			mediationBinder.Bind<QuestCompleteView>().To<QuestCompleteController>();
			mediationBinder.Bind<ProgressDisplayView>().To<ProgressDisplayController>();
			mediationBinder.Bind<MissionCompleteView>().To<MissionCompleteController>();
			mediationBinder.Bind<ResourceRewardView>().To<ResourceRewardController>();
			mediationBinder.Bind<ShipLevelUpView>().To<ShipLevelUpController>();
			mediationBinder.Bind<BuyItemView>().To<BuyItemController>();
			mediationBinder.Bind<BuyConsumableView>().To<BuyConsumableController>();
			mediationBinder.Bind<DroidPackDetailsView>().To<DroidPackDetailsController>();
			mediationBinder.Bind<DroidUnboxingView>().To<DroidUnboxingController>();
			mediationBinder.Bind<ErrorMessageView>().To<ErrorMessageController>();
			mediationBinder.Bind<ConfirmationView>().To<ConfirmationController>();
			mediationBinder.Bind<ShopView>().To<ShopController>();
			mediationBinder.Bind<RankingView>().To<RankingController>();
			mediationBinder.Bind<ShipsView>().To<ShipsController>();
			mediationBinder.Bind<DroidLaboratoryView>().To<DroidLaboratoryController>();
			mediationBinder.Bind<LoadoutItemsCompareView>().To<LoadoutItemsCompareController>();
			mediationBinder.Bind<DogfightDefenseLoadoutPopupView>().To<DogfightDefenseLoadoutPopupController>();
			mediationBinder.Bind<DogfightRankingPopupView>().To<DogfightRankingPopupController>();
			mediationBinder.Bind<CrossDeviceSelectionView>().To<CrossDeviceSelectionController>();
			mediationBinder.Bind<CrossDeviceConfirmationView>().To<CrossDeviceConfirmationController>();
			mediationBinder.Bind<DroidDetailsView>().To<DroidDetailsController>();
			mediationBinder.Bind<UpgradeDetailsView>().To<UpgradeDetailsController>();
			mediationBinder.Bind<PlayerSearchView>().To<PlayerSearchController>();
			mediationBinder.Bind<RankingPositionView>().To<RankingPositionController>();
			mediationBinder.Bind<ShipRepairView>().To<ShipRepairController>();
			mediationBinder.Bind<ShipStatsView>().To<ShipStatsController>();

			// Once() drops this binding after its first dispatch, so the services are started by
			// the launch alone and a later START would not start them again.
			commandBinder.Bind(ContextEvent.START).To<StartServicesCommand>().Once();
			// Each dispatch of PlayMission creates and runs a new BeginMissionCommand.
			commandBinder.Bind(ShellEvent.PlayMission).To<BeginMissionCommand>();
			// Success and failure both run ShowMissionResultsCommand, so that one command class
			// handles both outcomes.
			commandBinder.Bind(ShellEvent.MissionComplete).To<ShowMissionResultsCommand>();
			commandBinder.Bind(ShellEvent.MissionFail).To<ShowMissionResultsCommand>();
		}
	}
}
