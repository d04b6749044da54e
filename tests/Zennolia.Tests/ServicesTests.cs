/*
 * Tests that a root context view boots ServicesManager under the EngineLoop test harness, which
 * drives frames by hand. NewRoot resets the loop and the static start flag, builds the root object
 * and returns the root context's dispatcher so a test can listen before the first frame runs. Boot
 * goes further and runs frames until the services report started. The tests then check the tier
 * order and loading labels, the tiered getters, manager objects, lifecycle relays, settings
 * prefabs and injection. ServicesManager keeps its state in statics, so every test opens with
 * NewRoot or Boot.
 */
using System;
using System.Collections.Generic;
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Zennolia.Tests
{
	public class ServicesTests
	{
		/// <summary>
		/// Clears the start flag that a boot of an earlier test left set (its setter is protected).
		/// </summary>
		class ServicesManagerStatics : ServicesManager
		{
			public static void Clear()
			{
				// Without this, the flag would already hold from an earlier boot, and Boot's wait
				// would end before this boot had started anything.
				servicesDidStart = false;
			}
		}

		public class FooManager : Singleton<FooManager>
		{
		}

		public class BarManager : Singleton<BarManager>
		{
		}

		/// <summary>
		/// Its injectable property lets the last test check that Inject fills a bound service into
		/// a plain object.
		/// </summary>
		class NeedsGameData
		{
			[Inject] public IGameDataService gameData { get; set; }
		}

		/// <summary>
		/// Creates the root GameObject as the first scene does; the context launches on its first
		/// frame.
		/// </summary>
		static IEventDispatcher NewRoot()
		{
			// Both resets come before the root object exists, because the context launches on the
			// first frame after creation.
			EngineLoop.Reset();
			ServicesManagerStatics.Clear();
			new GameObject("RootContextView", typeof(RootContextView));
			return RootContextView.rootContext.dispatcher;
		}

		static void Boot()
		{
			NewRoot();
			// The wait is capped at 200 frames. The extra Step then runs one more frame after the
			// flag is set.
			Assert.True(EngineLoop.RunUntil(() => ServicesManager.servicesDidStart, 200));
			EngineLoop.Step();
		}

		/// <summary>
		/// The n-th label opens tier kLabelTiers[n-1]. For example, when Label_Loading_3 arrives
		/// the tier is 6: every service in tiers below 6 must show progress 1, and every service in
		/// tier 6 or above must still be null.
		/// </summary>
		static readonly int[] kLabelTiers = { 4, 5, 6, 9, 12, 13, 14, 16, 17 };

		// J1
		[Fact]
		public void ServicesStartTierByTierWithTheLoadingLabels()
		{
			var dispatcher = NewRoot();
			var labels = new List<string>();
			var started = new List<Type>();
			float progress = 0f;
			int didStart = 0;
			dispatcher.AddListener(ShellEvent.ServiceTierStatusMessageChanged, evt =>
			{
				labels.Add((string)evt.data);
				// A label opens its tier before the tier's services start, and only once every
				// earlier tier has fully started.
				int labelTier = kLabelTiers[labels.Count - 1];
				foreach (var tier in ServicesManager.tierMap)
				{
					foreach (var info in tier.Value.Values)
					{
						Assert.True(tier.Key < labelTier ? info.progress >= 1f : info.service == null);
					}
				}
			});
			dispatcher.AddListener(ShellEvent.AllServicesStartProgress, evt =>
			{
				// Overall progress may repeat but never fall.
				Assert.True((float)evt.data >= progress);
				progress = (float)evt.data;
			});
			dispatcher.AddListener(ShellEvent.ServiceDidStart, evt => started.Add((Type)evt.data));
			// Records how many ServiceDidStart events came in before the all-started event.
			dispatcher.AddListener(ShellEvent.AllServicesDidStart, () => didStart = started.Count);

			Assert.True(EngineLoop.RunUntil(() => didStart > 0, 200));
			// These three extra frames let the last tier's services report their start.
			EngineLoop.Run(3);

			Assert.Equal(new[] { "Label_Loading_1", "Label_Loading_2", "Label_Loading_3", "Label_Loading_4", "Label_Loading_5",
				"Label_Loading_6", "Label_Loading_7", "Label_Loading_8", "Label_Loading_9" }, labels);
			Assert.Equal(1f, progress);
			Assert.Equal(69, new HashSet<Type>(started).Count);
			// The last tier's services report their start after AllServicesDidStart.
			Assert.Equal(67, didStart);
			// Indexes 67 and 68 are the two starts reported after AllServicesDidStart.
			Assert.Contains(typeof(IIAPService), started.GetRange(67, 2));
			Assert.Empty(EngineLoop.exceptions);
		}

		// J2
		[Fact]
		public void TieredGettersThrowUntilTheirTierHasStarted()
		{
			var dispatcher = NewRoot();
			string message = null;
			dispatcher.AddListener(ShellEvent.ServiceTierStatusMessageChanged, evt =>
			{
				if ((string)evt.data == "Label_Loading_1")
				{
					// At the first label no tier-4 service exists yet, so the getter fails on
					// null.
					message = Assert.Throws<Exception>(() => ServicesManager.rankService).Message;
				}
			});
			Assert.True(EngineLoop.RunUntil(() => message != null, 100));
			Assert.Equal("[ServicesManager]EXCEPTION Service is NULL; 'Shell.IRankService'.", message);

			// After the instance exists but before its tier finishes, the getter fails with a
			// different message that names the tiers.
			Assert.True(EngineLoop.RunUntil(() => ServicesManager.tierMap[4][typeof(IRankService)].service != null, 10));
			Assert.StartsWith("[ServicesManager]EXCEPTION Accessed service in uninitialized tier; tier 4 to 'Shell.IRankService' in tier 4",
				Assert.Throws<Exception>(() => ServicesManager.rankService).Message);

			Assert.True(EngineLoop.RunUntil(() => ServicesManager.servicesDidStart, 200));
			// Once all services have started, the getter hands back the same instance the
			// injection binder holds.
			Assert.Same(RootContextView.rootContext.injectionBinder.GetInstance(typeof(IRankService)), ServicesManager.rankService);
		}

		// J3
		[Fact]
		public void ManagersAreBuiltTrackedAndRestored()
		{
			Boot();
			var manager = ServicesManager.RegisterManager<FooManager>();
			var foo = GameObject.Find("FooManager");
			Assert.NotNull(manager);
			Assert.Same(manager, foo.GetComponent<FooManager>());

			UnityEngine.Object.Destroy(foo);
			// This frame lets the destroy take effect before restoring.
			EngineLoop.Step();
			var restore = ServicesManager.RestoreManagers();
			// The enumerator is drained with no frames in between, so restoring completes on its
			// own.
			while (restore.MoveNext())
			{
			}
			var restored = GameObject.Find("FooManager");
			Assert.NotNull(restored);
			Assert.NotSame(foo, restored);

			var prefab = Resources.Load<BarManager>("BarManager").gameObject;
			ServicesManager.RegisterManager<BarManager>(prefab);
			// With a prefab, the manager is a clone placed under the Managers object.
			Assert.Equal("Managers", GameObject.Find("BarManager(Clone)").transform.parent.name);
		}

		// J4
		[Fact]
		public void AppLifecycleIsRelayed()
		{
			Boot();
			bool? paused = null;
			bool quit = false;
			string scene = null;
			bool consent = false;
			ServicesManager.onApplicationPause = p => paused = p;
			ServicesManager.onApplicationQuit = () => quit = true;
			ServicesManager.onSceneLoaded = (s, mode) => scene = s.name;
			ServicesManager.rootDispatcher.AddListener(ShellEvent.KochavaConsentStatusChange, () => consent = true);
			try
			{
				// SendMessage calls OnApplicationPause on the manager's object, as the engine
				// would.
				ServicesManager.manager.SendMessage("OnApplicationPause", true);
				SceneManager.LoadScene("Dungeon");
				EngineLoop.Step();
				Kochava.Tracker.ConsentStatusChanged();
				Application.Quit();

				Assert.True(paused);
				Assert.Equal("Dungeon", scene);
				// The manager outlives the scene load.
				Assert.True(ServicesManager.manager != null);
				Assert.True(consent);
				Assert.True(quit);
			}
			finally
			{
				// The callbacks are statics, so clearing them keeps them from firing in later
				// tests.
				ServicesManager.onApplicationPause = null;
				ServicesManager.onApplicationQuit = null;
				ServicesManager.onSceneLoaded = null;
			}
		}

		// J5
		[Fact]
		public void AnalyticsServiceAddsThePrefabsOfItsSettings()
		{
			NewRoot();
			var settings = ServicesManager.LoadSettings<AnalyticsSettings>(AnalyticsSettings.kAssetPath);
			Assert.Equal("AnalyticsSettings", settings.name);
			// The prefab is set before the first frame, so the analytics service finds it when it
			// starts.
			settings.Fabric = Resources.Load<GameObject>("Fabric");
			Assert.True(EngineLoop.RunUntil(() => ServicesManager.servicesDidStart, 200));
			Assert.NotNull(GameObject.Find("Fabric(Clone)"));
		}

		// J6
		[Fact]
		public void InjectFillsTheBoundService()
		{
			Boot();
			var target = new NeedsGameData();
			Assert.Same(target, ServicesManager.Inject(target));
			Assert.Same(ServicesManager.gameDataService, target.gameData);
		}
	}
}
