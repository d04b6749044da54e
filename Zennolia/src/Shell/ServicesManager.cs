using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Facebook.Unity;
using Kochava;

namespace Shell
{
	/// <summary>
	/// Global services loader, mapper, accessor, status tracker.
	/// </summary>
	public class ServicesManager : MonoBehaviour
	{
		/// <summary>
		/// Prefix written into this class's log and exception messages.
		/// </summary>
		public static string kLogCategoryName = "ServicesManager";
		/// <summary>
		/// When true, each service in a tier finishes before the next one starts. When false, all
		/// of a tier's services start together and the tier waits on their average progress.
		/// </summary>
		public static readonly bool kIsTierStartConsecutive = false;
		public static readonly bool kUseMonitor = false;
		/// <summary>
		/// Seconds between the progress checks that StartServiceAsync makes while it waits on one
		/// service.
		/// </summary>
		public static readonly float kServiceStartMonitorInterval = 5f;

		// Settings
		private static readonly string kSettingScenePath = "_GZM/_Scenes/SettingsScene";

		/// <summary>
		/// Static hooks raised from this MonoBehaviour's Unity callbacks, so they only fire while a
		/// ServicesManager exists.
		/// </summary>
		public static Action<Scene, LoadSceneMode> onSceneLoaded;
		public static Action onDestroy;
		public static Action<bool> onApplicationPause;
		public static Action onApplicationQuit;

		// Managers
		protected static Dictionary<Type, ServiceInfo> _serviceMap;
		protected static Dictionary<int, Dictionary<Type, ServiceInfo>> _tierMap;
		protected static Dictionary<Type, ISingleton> _serviceManagerMap;
		protected static Dictionary<Type, GameObject> _serviceManagerPrefabMap;
		protected static Dictionary<Type, bool> _serviceManagerIsBuilding;

		// Status messages to keyed to tier, used in loading screens
		protected static Dictionary<int, string> _tierStatusMessages;

		// Manager Prefab Instantiation Container for hierarchy neatness
		protected static GameObject _managerContainer;
		/// <summary>
		/// Lazily finds a scene object named "Managers" or creates one. Unity's null check also
		/// treats a destroyed container as missing, so it is found or created again.
		/// </summary>
		protected static GameObject managerContainer
		{
			get
			{
				if (_managerContainer == null)
				{
					_managerContainer =  GameObject.Find("Managers");
					if (_managerContainer == null)
					{
						_managerContainer = new GameObject("Managers");
					}
				}
				return _managerContainer;
			}
		}

		[Inject] public virtual RootContextView rootContextView { get; set; }

		public static RootContext rootContext {
			get {
				return RootContextView.rootContext;
			}
		}

		public static strange.extensions.dispatcher.eventdispatcher.api.IEventDispatcher rootDispatcher {
			get {
				return RootContextView.rootContext.dispatcher;
			}
		}

		public static float time {
			get {
				return UnityEngine.Time.realtimeSinceStartup;
			}
		}

		public static bool log{
			get {return RootContext.servicesLog;}
		}

		/// <summary>
		/// Set in Awake; if several instances wake, the last one wins.
		/// </summary>
		public static ServicesManager manager { get; protected set; }
		public static float servicesStartProgress { get; protected set; }
		public static bool servicesDidStart{ get; protected set; }

		/// <summary>
		/// These accessors all go through TieredService, so each one throws until its service's
		/// tier has fully started.
		/// </summary>
		public static IAnalyticsService analyticsService{
			get {return TieredService<IAnalyticsService>();}
		}

		public static IAudioSourcesService audioSourcesService{
			get {return TieredService<IAudioSourcesService>();}
		}

		public static IEntityStatService entityStatService{
			get {return TieredService<IEntityStatService>();}
		}

		public static IGameDataService gameDataService{
			get {return TieredService<IGameDataService>();}
		}

		public static ILevelDataService levelDataService{
			get {return TieredService<ILevelDataService>();}
		}

		public static ILogVerbosityService logVerbosity{
			get {return TieredService<ILogVerbosityService>();}
		}

		public static IMissionService missionService{
			get {return TieredService<IMissionService>();}
		}

		public static IMusicService musicSvc{
			get {return TieredService<IMusicService>();}
		}

		public static INotificationsService notificationsService{
			get {return TieredService<INotificationsService>();}
		}

		public static IPlayerDataService playerDataService{
			get {return TieredService<IPlayerDataService>();}
		}

		public static IAchievementDataService achievementDataService{
			get {return TieredService<IAchievementDataService>();}
		}
		
		public static IRankService rankService{
			get {return TieredService<IRankService>();}
		}

		public static IRemoteAssetService remoteAssetService{
			get {return TieredService<IRemoteAssetService>();}
		}

		public static ISupportService supportService{
			get {return TieredService<ISupportService>();}
		}

		public static IIAPService iapService{
			get {return TieredService<IIAPService>();}
		}

		public static ISystemMessageService systemMessageService
		{
			get {return TieredService<ISystemMessageService>();}
		}

		/// <summary>
		/// Mapping counts from 0 and the start loop counts from 1. After startup it is one past the
		/// last tier, so every mapped service passes the tier check.
		/// </summary>
		protected static int currentServiceTier { get; set; }
		public static Dictionary<int, Dictionary<Type, ServiceInfo>> tierMap {
			get { return _tierMap; }
		}

		//========================================
		//	Public Methods: Unity
		//----------------------------------------
		protected virtual void Awake()
		{
			Kochava.Tracker.Config.SetAppGuid("YOUR_KOCHAVA_APP_GUID");
			Kochava.Tracker.Config.SetIntelligentConsentManagement(true);
			Kochava.Tracker.Config.SetLogLevel(DebugLogLevel.DebugLogLevelNone);
			// Settings and the consent handler are applied before Initialize. The handler
			// dispatches on the root context, so that context must exist when consent changes.
			Kochava.Tracker.SetConsentStatusChangeHandler(KochavaConsentStatusChangeHandler);
			Kochava.Tracker.Initialize();

			ServicesManager.manager = this;
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		protected void OnDestroy()
		{
			// sceneLoaded is static, so without this unsubscribe it would keep calling into a
			// destroyed instance.
			SceneManager.sceneLoaded -= OnSceneLoaded;

			if (onDestroy != null)
			{
				onDestroy();
			}
		}

		protected virtual void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
		{
			if (onSceneLoaded != null)
			{
				onSceneLoaded(scene, loadSceneMode);
			}
		}

		protected virtual void OnApplicationPause(bool pauseStatus)
		{
			if (onApplicationPause != null)
			{
				onApplicationPause(pauseStatus);
			}
		}

		protected virtual void OnApplicationQuit()
		{
			if (onApplicationQuit != null)
			{
				onApplicationQuit();
			}
		}

		public void KochavaConsentStatusChangeHandler()
		{
			rootDispatcher.Dispatch(ShellEvent.KochavaConsentStatusChange);
		}

		//========================================
		//	Public Static Methods
		//----------------------------------------
        public static T LoadSettings<T>(string resourcePath) where T : ScriptableObject
     	{
     		return RootContext.LoadSettings<T>(resourcePath, false);
     	}

		/// <summary>
		/// Does nothing until _StartServicesAsync has created the maps. A type that already has a
		/// manager map key is ignored, even if that key now holds null.
		/// </summary>
		public static T RegisterManager<T>(GameObject prefab = null) where T:Singleton<T>
		{
			T manager = null;
			if (_serviceManagerMap != null)
			{
				if (!_serviceManagerMap.ContainsKey(typeof(T)))
				{
					_serviceManagerPrefabMap[typeof(T)] = prefab;
					EnsureManager<T>();
				}
				ISingleton existing;
				if (_serviceManagerMap.TryGetValue(typeof(T), out existing))
				{
					manager = existing as T;
				}
			}

			return manager;
		}

		/// <summary>
		/// Returns false when no prefab entry was registered for the type. A registered null prefab
		/// still builds a bare GameObject carrying the component.
		/// </summary>
		public static bool EnsureManager<T>() where T : Singleton<T>
		{
			return EnsureManager(typeof(T));
		}

		public static bool EnsureManager(Type managerType)
		{
			bool isValid = false;

			// Attempt to find the manager prefab registry reference
			GameObject managerPrefab;
			// Requires the maps created in _StartServicesAsync.
			if (_serviceManagerPrefabMap.TryGetValue(managerType, out managerPrefab))
			{
				// If we arent already in the middle of building this manager, then keep going
				bool isBuilding;
				_serviceManagerIsBuilding.TryGetValue(managerType, out isBuilding);
				if (!isBuilding)
				{
					// Attempt to get the service
					ISingleton manager = null;
					_serviceManagerMap.TryGetValue(managerType, out manager);
					// The building flag is set before Instantiate because Awake runs inside
					// Instantiate. If that Awake calls EnsureManager for the same type, it gets
					// true back instead of a second instance.
					if (manager == null)
					{
						// No manager found, so we need to instantiate and start the service
						_serviceManagerIsBuilding[managerType] = true;
						if (log) Debug.LogWarning(string.Format("[{0}]RestoreManagers; INSTANTIATE MANAGER; '{1}'.", kLogCategoryName, managerType));

						// Instantiate the manager
						GameObject wrapperInstance;
						if (managerPrefab != null)
						{
							// 	Instantiate the manager prefab
							wrapperInstance = GameObject.Instantiate(managerPrefab);
							// Only prefabs whose name contains "Manager" are parented. An
							// IDestroyOnLoad component returning false keeps the instance out of
							// the container.
							if (managerPrefab.name.Contains("Manager"))
							{
								// Child certain Managers to the container
								var destroyOnLoad = wrapperInstance.GetComponent(typeof(IDestroyOnLoad)) as IDestroyOnLoad;
								if (destroyOnLoad == null || destroyOnLoad.DestroyOnLoad)
								{
									wrapperInstance.transform.parent = managerContainer.transform;
								}
							}
							if (managerPrefab.name.Contains("Cameras"))
							{
								// Don't add the clone naming to the Cameras prefab
								wrapperInstance.name = "Cameras";
							}
						}
						else
						{
							// 	Instantiate the service
							wrapperInstance = new GameObject(managerType.Name, managerType);
						}

						// Attempt to get the singleton manager
						manager = (ISingleton)wrapperInstance.GetComponent(managerType);
						if (manager == null)
		            	{
							throw new Exception(string.Format("[{0}]EXCEPTION Manager Component not found; '{1}'.", ServicesManager.kLogCategoryName, managerType));
						}

						// Save manager reference
						_serviceManagerMap[managerType] = manager;
						_serviceManagerIsBuilding[managerType] = false;
					}
					isValid = manager != null;
				}
				else
				{
					// Manager is already being built
					isValid = true;
				}
			}
			else
			{
				// No manager prefab was registered - this is common!
			}

			return isValid;
		}

		/// <summary>
		/// Keeps the key with a null value. RestoreManagers can then rebuild it from the saved
		/// prefab, and RegisterManager will not register it again.
		/// </summary>
		public static void ManagerDestroyed<T>() where T : Singleton<T>
		{
			if (_serviceManagerMap != null && _serviceManagerMap != null && _serviceManagerMap.ContainsKey(typeof(T)))
			{
				_serviceManagerMap[typeof(T)] = null;
			}
		}

		public static IEnumerator RestoreManagers()
		{
			// Has no effect until startup completes.
			if (servicesDidStart)
			{
				if(log) Debug.LogWarning(string.Format("[{0}]RestoreManagers", ServicesManager.kLogCategoryName));
				// Keys are copied first because EnsureManager writes into _serviceManagerMap.
				// Changing a Dictionary while enumerating it throws InvalidOperationException.
				var keys = new List<Type>(_serviceManagerMap.Keys);
				foreach (var managerType in keys)
				{
					EnsureManager(managerType);
				}
			}

			yield break;
		}

		//========================================
		//	Public Methods: Services
		//----------------------------------------
		public virtual IEnumerator StartServicesAsync()
		{
			// The real work runs as a separate coroutine on this object. The caller only polls the
			// static servicesDidStart flag.
			StartCoroutine(_StartServicesAsync());

			while (!servicesDidStart)
			{
				yield return null;
			}
		}

		//========================================
		//	Protected Methods: Services
		//----------------------------------------
		protected virtual IEnumerator _StartServicesAsync()
		{
			float startTime = time;

			// Init
			ServicesMonitor serviceMonitor = kUseMonitor ? ServicesMonitor.Monitor() : null;
			// Every start replaces all maps, so managers and prefabs registered earlier are
			// forgotten.
			_serviceMap = new Dictionary<Type, ServiceInfo>();
			_tierMap = new Dictionary<int, Dictionary<Type, ServiceInfo>>();
			_serviceManagerMap = new Dictionary<Type, ISingleton>();
			_serviceManagerPrefabMap = new Dictionary<Type, GameObject>();
			_serviceManagerIsBuilding = new Dictionary<Type, bool>();
			// Must exist before MapServicesByTier, because IncrementServiceTier drops messages
			// while this map is null.
			_tierStatusMessages = new Dictionary<int, string>();

			// Map
			MapServicesByTier();

			// Monitor progress
			StartCoroutine(TrackStartProgressAsync());

			// Start by tier
			currentServiceTier = 1;
			UpdateTierStatusMessage();
			Dictionary<Type, ServiceInfo> tierServices;
			// Stops at the first tier number with no entry. A tier gets an entry only when
			// something is mapped into it, so any gap in numbering ends startup there.
			while (_tierMap.TryGetValue(currentServiceTier, out tierServices))
			{
				// Start services
				if (tierServices.Count > 0)
				{
					foreach(var kvp in tierServices)
					{
						var serviceInfo = kvp.Value;
						if (kIsTierStartConsecutive)
						{
							yield return StartCoroutine(StartServiceAsync(serviceInfo));
						}
						else
						{
							StartCoroutine(StartServiceAsync(serviceInfo));
						}
					}

					// The wait uses the tier's average progress. Each service must report values
					// between 0 and 1: two services at 1.5 and 0.5 would average 1 and release the
					// tier early.
					if (!kIsTierStartConsecutive)
					{
						// Wait for all services in tier to finish
						while (GetTierStartProgress(tierServices) < 1f)
						{
							yield return null;
						}
					}
				}

				// Next tier
				++currentServiceTier;
				UpdateTierStatusMessage();
			}

			// Destroy status monitor
			if (serviceMonitor != null) Destroy(serviceMonitor.gameObject);

			// Update status
			servicesDidStart = true;
			if(log)Debug.LogWarning(string.Format("[{0}]SERVICES STARTED \t{1}\tFrame {2}", kLogCategoryName, (time - startTime), Time.frameCount));
			yield return null;

			// Dispatch when fully complete/started
			rootContext.dispatcher.Dispatch(ShellEvent.AllServicesDidStart);
		}

		// Wrapper for strange.
		public static object Inject(object target)
		{
			return rootContext.injectionBinder.injector.Inject(target);
		}

		protected virtual void MapServicesByTier()
		{
			// Starts at 0 so the first IncrementServiceTier opens tier 1, where the start loop
			// begins.
			currentServiceTier = 0;

			// Map services
			IncrementServiceTier(); this.MapServiceTier<ILogVerbosityService>();						// Adjust verbosity first

			IncrementServiceTier();
			this.MapServiceTier<ICoroutineService>();
			this.MapServiceTier<IBuildRulesService>();
			this.MapServiceTier<IDebugMenuService>();		// Contains edit mode options that may need to enable objects.
			this.MapServiceTier<IRemoteAssetService>();

			IncrementServiceTier(); this.MapServiceTier<ILocalizationService>();
			this.MapServiceTier<IAnalyticsService>(); 		// This probably needs to be earlier but bad things
			this.MapServiceTier<IEventSchedulerService>();	// Event scheduler must be available to other systems
			this.MapServiceTier<IInputService>();			// input service is required by the user interface
			this.MapServiceTier<IAssetBundleService>();

			// Status labels belong to the tier opened by the same call; this one is shown when
			// tier 4 begins.
			IncrementServiceTier("Label_Loading_1");		// Start loading assets after these systems

			this.MapServiceTier<ISystemMessageService>(); 	// GeneralPopupController must wait for system messages
			this.MapServiceTier<IInboxService>(); 			// Inbox service needs to know about other services
			this.MapServiceTier<IRankService>(); 			// The rank service must be set to recover captions in PlayerDataService
			this.MapServiceTier<ISocialService>();			// Social service must be available before GameCenter get credentials
			this.MapServiceTier<IAuthenticationService>();	// Authenticate to backend

			IncrementServiceTier("Label_Loading_2");		// Wait until GameCenter authenticated before accessing PlayerDataSrv

			this.MapServiceTier<IGameDataService>();

            IncrementServiceTier("Label_Loading_3"); 		// Wait until PlayerDataService has player ID to name dungeon assetbundles
            this.MapServiceTier<IDungeonAssetService>(); 	// Dungeon assets must be created from player ID part of asset bundle name

			IncrementServiceTier();
			this.MapServiceTier<IAudioListenerService>();
			this.MapServiceTier<IApplicationStatusService>();
			this.MapServiceTier<IGameplayEventService>();
			this.MapServiceTier<IFeatService>();
			this.MapServiceTier<IColorService>();
			this.MapServiceTier<IMaterialService>();
			this.MapServiceTier<ILayerMaskService>();

			IncrementServiceTier();
			this.MapServiceTier<IEntityStatService>();

			IncrementServiceTier("Label_Loading_4");
			this.MapServiceTier<IAudioClipsService>(); 		// MegaClipController only wants child components.

			IncrementServiceTier();
			this.MapServiceTier<IParallaxService>();
			this.MapServiceTier<ITimeScaleService>();
			this.MapServiceTier<IMonoBehaviourUpdateService>();
			this.MapServiceTier<IObjectInfoService>();
			this.MapServiceTier<IStaticClassHelperService>();
			this.MapServiceTier<IStereo3DService>();				// Cameras must be available for contexts to start
			this.MapServiceTier<ISoundEventService>();				// Wait until cameras are set up
			this.MapServiceTier<IDialogueService>();				// DialogueService logic requires animation clips to exist
			this.MapServiceTier<IAudioSourcesService>();
			this.MapServiceTier<IGameplayService>();				// Controls gameplay flow for the main game scene
			this.MapServiceTier<IPerformanceDebugService>(); 		// Perf debug service has a non-destroyable perf monitor so make it after parallax
			this.MapServiceTier<IPerformanceService>(); 			// Captures play log for performance profiling
			this.MapServiceTier<IMoodService>();					// Must be after AudioListenerService has created audio listener

			IncrementServiceTier();
			this.MapServiceTier<IObjectPoolService>();
			this.MapServiceTier<IPauseService>();
			this.MapServiceTier<IValrinixService>();
			this.MapServiceTier<ICurvesService>();
			this.MapServiceTier<IGameCameraService>();
			this.MapServiceTier<IMainCameraService>();
			this.MapServiceTier<IDifficultyService>();
			this.MapServiceTier<IMissionService>();
			this.MapServiceTier<ICameraShakeService>();				// Camera shake will need to get registered and applied from explosions
			this.MapServiceTier<IMissileExplosionService>();		// Addressable asset loading requires  ObjectInfoService for regions
			this.MapServiceTier<IDamageNumbersService>();
			this.MapServiceTier<IHudFpsService>();
			this.MapServiceTier<ISquadProfileService>();			// Loading of positions depends on IPlayerDataService in another contex

			IncrementServiceTier("Label_Loading_5");
			this.MapServiceTier<IPickupService>(); 					// Pickup creation from DroidDataService might be registered before PickupService exists.
			this.MapServiceTier<ITrackableObjectService>();
			this.MapServiceTier<IVoiceService>();
			this.MapServiceTier<ILevelDirectorService>();
			this.MapServiceTier<IDogfightDirectorService>();

			this.MapServiceTier<IExclusiveInterpolateService>();			// Used by snap to and scene cam

			//--------------------
			// Level Data Service
			IncrementServiceTier("Label_Loading_6");
			this.MapServiceTier<ILevelDataService>();						// ILevelDataService will be configured when level load

			IncrementServiceTier("Label_Loading_7");
			this.MapServiceTier<IPlayerDataService>();

			IncrementServiceTier();
			this.MapServiceTier<ISupportService>(); //support service depends on IPlayerDataService ID
			this.MapServiceTier<IAchievementDataService>();

			IncrementServiceTier("Label_Loading_8");
			this.MapServiceTier<IMusicService>();
			this.MapServiceTier<INotificationsService>();

			this.MapServiceTier<IShopDataService>(); // Shop data requires playerDataService to exist.
			this.MapServiceTier<IDroidService>(); 			// Droid apis are contingent on playerDataService being accessible.
			this.MapServiceTier<IFriendService>(); // FriendService manages/maintains dictionaries of friend and squad profiles.
			
			IncrementServiceTier("Label_Loading_9");

			this.MapServiceTier<IIAPService>();

			this.MapServiceTier<ITutorialService>();

			// Opens a tier that nothing is mapped into, so it gets no _tierMap entry and the start
			// loop ends after the previous tier.
			IncrementServiceTier();
		}

		/// <summary>
		/// Each call raises the tier, so Add never sees a duplicate key. Null or empty messages are
		/// skipped.
		/// </summary>
		protected void IncrementServiceTier(string tierStatusMsg = null)
		{
			++currentServiceTier;
			if (!string.IsNullOrEmpty(tierStatusMsg) && _tierStatusMessages != null)
			{
				_tierStatusMessages.Add(currentServiceTier, tierStatusMsg);
			}
		}

		/// <summary>
		/// There is no timeout. A service whose progress never reaches 1 stalls its own tier and
		/// every later one.
		/// </summary>
		protected virtual IEnumerator StartServiceAsync(ServiceInfo serviceInfo)
		{
			float intervalTime = time + kServiceStartMonitorInterval;
			float lastProgress = 0f;
			float startTime = time;
			if (log) Debug.LogWarning(string.Format("[{0}]START \t{1}\tFrame {2}", kLogCategoryName, startTime, Time.frameCount));

			// Get the service instance
			serviceInfo.service = rootContext.injectionBinder.GetInstance(serviceInfo.serviceInterface) as IService;

			// Execute synchronously
			StartCoroutine(serviceInfo.service.StartService());
			do {
				if (intervalTime <= time)
				{
					intervalTime = time + kServiceStartMonitorInterval;
					if (lastProgress != serviceInfo.service.serviceStartProgress)
					{
						if (log) Debug.LogWarning(string.Format("[{0}]START \t{1}\tFrame {2}", kLogCategoryName, startTime, Time.frameCount));
					}
				}
				lastProgress = serviceInfo.service.serviceStartProgress;
				yield return null;
			} while(serviceInfo.service.serviceStartProgress < 1f);

			yield return null; // Need to buffer a frame for awakes to map to managers, but starts are done and destroys wait
			rootContext.dispatcher.Dispatch(ShellEvent.ServiceDidStart, serviceInfo.serviceInterface);

			if (log) Debug.LogWarning(string.Format("[{0}]FINISH \t{1}f\ts:\t {2}\tFrame {3}", kLogCategoryName, servicesDidStart, (time - startTime), Time.frameCount));
		}

		/// <summary>
		/// Services whose instance is not created yet count as 0. For example, three services at 1,
		/// 0.5 and not created give (1 + 0.5 + 0) / 3 = 0.5. A null tier leaves
		/// servicesStartProgress untouched; an empty tier sets it to 0.
		/// </summary>
		protected virtual float GetTierStartProgress(Dictionary<Type, ServiceInfo> tierServices)
		{
			float progress = 0f;
			if (tierServices != null)
			{
				if (tierServices.Count > 0)
				{
					foreach(var kvp in tierServices)
					{
						var serviceInfo = kvp.Value;
						if (serviceInfo != null && serviceInfo.service != null)
						{
							progress += serviceInfo.service.serviceStartProgress;
						}
					}
					progress /= tierServices.Count;
				}
				servicesStartProgress = progress;
			}
			return progress;
		}

		/// <summary>
		/// Mapping an interface again points _serviceMap at the new tier but leaves the earlier
		/// tier's entry, so that tier still starts it.
		/// </summary>
		protected virtual void MapServiceTier<T>() where T:IService
		{
			Dictionary<Type, ServiceInfo> tierManagers = null;
			if (!_tierMap.TryGetValue(currentServiceTier, out tierManagers))
			{
				tierManagers = new Dictionary<Type, ServiceInfo>();
				_tierMap[currentServiceTier] = tierManagers;
			}

			ServiceInfo managerInfo = new ServiceInfo(typeof(T), currentServiceTier);
			_serviceMap[typeof(T)] = managerInfo;
			tierManagers[typeof(T)] = managerInfo;
		}


		//========================================
		//	Protected Static Methods
		//----------------------------------------
		protected static T TieredService<T>() where T:IService
		{
			ServiceInfo serviceInfo = null;
			T value = default(T);
			if (_serviceMap.TryGetValue(typeof(T), out serviceInfo))
			{
				if (serviceInfo != null)
				{
					value = (T)serviceInfo.service;
				}
				else
				{
					throw new Exception(string.Format("[{0}]EXCEPTION Service info is NULL; '{1}'.", kLogCategoryName, typeof(T)));
				}
				if (value == null)
				{
					throw new Exception(string.Format("[{0}]EXCEPTION Service is NULL; '{1}'.", kLogCategoryName, typeof(T)));
				}
				if (serviceInfo.serviceTier >= currentServiceTier)
				{
					throw new Exception(string.Format("[{0}]EXCEPTION Accessed service in uninitialized tier; tier {1} to '{2}' in tier {3}.", kLogCategoryName, currentServiceTier, typeof(T), serviceInfo.serviceTier));
				}
			}
			else
			{
				throw new Exception(string.Format("[{0}]EXCEPTION Service info not found; '{1}'.", kLogCategoryName, typeof(T)));
			}

			return value;
		}

		protected virtual IEnumerator TrackStartProgressAsync()
		{
			float lastProgress = -1f;
			while (!servicesDidStart)
			{
				UpdateStartProgress();
				if (servicesStartProgress != lastProgress)
				{
					rootContext.dispatcher.Dispatch(ShellEvent.AllServicesStartProgress, servicesStartProgress);
				}
				yield return null;
			}

			// Dispatch full progress after all services started
			rootContext.dispatcher.Dispatch(ShellEvent.AllServicesStartProgress, 1f);
		}

		/// <summary>
		/// Tiers without a label dispatch nothing.
		/// </summary>
		protected void UpdateTierStatusMessage()
		{
			string tierStatusMessage;
			if (_tierStatusMessages.TryGetValue(currentServiceTier, out tierStatusMessage))
			{
				rootContext.dispatcher.Dispatch(ShellEvent.ServiceTierStatusMessageChanged, tierStatusMessage);
			}
		}

		/// <summary>
		/// Averages over every mapped service, with unstarted ones counting as 0. For example, 40
		/// of 60 services finished and the rest unstarted gives 40/60 ≈ 0.67.
		/// </summary>
		protected virtual void UpdateStartProgress()
		{
			float progress = 0f;
			if (_serviceMap.Count > 0)
			{
				foreach(var kvp in _serviceMap)
				{
					var serviceInfo = kvp.Value;
					if (serviceInfo != null && serviceInfo.service != null)
					{
						progress += serviceInfo.service.serviceStartProgress;
					}
				}
				progress /= _serviceMap.Count;
			}
			servicesStartProgress = progress;
		}
	}

	/// <summary>
	/// service stays null until StartServiceAsync fetches it from the injection binder; until then
	/// progress reads 0.
	/// </summary>
	public class ServiceInfo
	{
		public Type serviceInterface;
		public int serviceTier;
		public IService service;
		public float progress{ get {return service != null ? service.serviceStartProgress : 0f;} }

		public ServiceInfo()
		{
		}

		public ServiceInfo(Type serviceType, int serviceTier)
		{
			this.serviceInterface = serviceType;
			this.serviceTier = serviceTier;
		}
	}
}

/// <summary>
/// Monitors services started and shows in an overlay.
/// </summary>
public class ServicesMonitor : MonoBehaviour
{
	// Parameters
	public const float kRowHeight = 20f;

	// Parameters: style
	protected GUIStyle _styleLabel;

	protected string title = string.Empty;

	/// <summary>
	/// Only created when kUseMonitor is set.
	/// </summary>
	public static ServicesMonitor Monitor()
	{
		GameObject instance = new GameObject(typeof(ServicesMonitor).Name);
		var monitor = instance.AddComponent<ServicesMonitor>();
		return monitor;
	}


	// Gui Style
	protected GUIStyle styleLabel
	{
		get
		{
			// Built lazily because GUI.skin can only be read while OnGUI is running.
			if (_styleLabel == null)
			{
				_styleLabel = new GUIStyle(GUI.skin.label);
				_styleLabel.alignment = TextAnchor.UpperRight;
			}
			return _styleLabel;
		}
	}

	protected virtual void OnGUI()
	{
		Draw(new Rect(0f, 0f, Screen.width, Screen.height));
	}

	protected virtual void Draw(Rect rect)
	{
		// Defaults
		var pos = new Rect(rect.xMin, rect.yMin, rect.width, rect.height);
		if (string.IsNullOrEmpty(title)) title = string.Format("SERVICES ({0} start)", Shell.ServicesManager.kIsTierStartConsecutive ? "consecutive" : "concurrent");

		pos = Draw_Title(pos);

		// The printed tier label is a running index from 0, not the tier key, which starts at 1.
		var tierMapEnt = Shell.ServicesManager.tierMap.GetEnumerator();
		int tierCount = 0;
		while (tierMapEnt.MoveNext())
		{
			var tierDict = tierMapEnt.Current.Value;
			pos = Draw_Tier(pos, tierCount);

			foreach(var kvp in tierDict)
			{
				var serviceInfo = kvp.Value;
				// Services at full progress are hidden, so the list shrinks as startup advances.
				if (serviceInfo.progress < 1f)
				{
					pos = Draw_Service(pos, serviceInfo);
				}
			}
			tierCount++;
		}
	}

	protected virtual Rect Draw_Title(Rect rect)
	{
		GUI.Box(rect, title, styleLabel);
		rect.y += kRowHeight;
		return rect;
	}

	protected virtual Rect Draw_Tier(Rect rect, int tierIndex)
	{
		GUI.Box(rect, string.Format("TIER {0,3} ---- ", tierIndex), styleLabel);
		rect.y += kRowHeight;
		return rect;
	}

	protected virtual Rect Draw_Service(Rect rect, Shell.ServiceInfo serviceInfo)
	{
		// A progress of 0.5 prints as "[00.50]".
		string label = string.Format("{0} [{1:00.00}]", serviceInfo.serviceInterface, serviceInfo.progress);
		GUI.Box(rect, label, styleLabel);
		rect.y += kRowHeight;
		return rect;
	}
}
