/*
 * Exercises the shell's player data layer end to end against the in-process game server, plus the
 * standalone records, settings, enum helpers and random tools it depends on. Tests that need live
 * services call Boot, which resets the engine loop and the services' start flag, then builds the
 * root context and runs frames until the services report started. ServerUpdate writes a profile
 * straight to the server under the current client token and feeds the reply through
 * HandlePlayerUpdated, so later queries see the new state. Boot must come before ServerUpdate,
 * because the token it uses comes from the login that Boot triggers.
 */
using System.Collections.Generic;
using System.Linq;
using Shell;
using UnityEngine;
using WyrmTale;
using Xunit;

namespace Zennolia.Tests
{
	/// <summary>
	/// Each fact is independent; the ones that boot share static services state, which Boot resets
	/// at its start.
	/// </summary>
	public class ShellDataTests
	{
		/// <summary>
		/// Clears the start flag that a boot of an earlier test left set (its setter is protected).
		/// </summary>
		class ServicesManagerStatics : ServicesManager
		{
			public static void Clear()
			{
				// Without this reset, servicesDidStart stays true from an earlier test and Boot's
				// wait would return before the new services exist.
				servicesDidStart = false;
			}
		}

		/// <summary>
		/// Starts the program as the first scene does and runs frames until every service has
		/// started; the player data service has then logged in to the server.
		/// </summary>
		static IPlayerDataService Boot()
		{
			// Drops frames and objects left by an earlier test, so RunUntil drives only this boot.
			EngineLoop.Reset();
			ServicesManagerStatics.Clear();
			// Each test logs in as a new player, so no profile of an earlier test is left on the server.
			Network.Instance.clientToken = null;
			// Creating this object is what starts the program; the object itself is not kept.
			new GameObject("RootContextView", typeof(RootContextView));
			// Gives up after 200 frames, so a service that never starts fails the test instead of
			// hanging it.
			Assert.True(EngineLoop.RunUntil(() => ServicesManager.servicesDidStart, 200));
			return ServicesManager.playerDataService;
		}

		/// <summary>
		/// Sets the player's profile on the server, as only a test can, and folds the reply in, as
		/// every request of PlayerDataService does.
		/// </summary>
		static void ServerUpdate(IPlayerDataService service, string player)
		{
			// The reply is parsed into a JSON tree and handled like any request reply, so change
			// events fire as they would in play.
			service.HandlePlayerUpdated(new JSON(GameServer.Fund(Network.Instance.clientToken, player)));
		}

		/// <summary>
		/// Ship 1 at level 1, tier 2 and health 200, whose loadout holds droid 5, an empty slot (0)
		/// and droid 7.
		/// </summary>
		const string kShip = "{\"id\":1,\"type\":\"Ship\",\"gameData\":\"fighter_01\",\"level\":1,\"tier\":2,\"health\":200,\"offensiveLoadouts\":[{\"shipId\":1,\"droidIds\":[5,0,7]}]}";

		// J11
		[Fact]
		public void ProfileQueriesAfterServerUpdate()
		{
			var service = Boot();
			PlayerChange change = null;
			// Keeps only the latest change, so each assertion on change sees the most recent
			// update alone.
			service.OnPlayerDataDidChange += c => change = c;
			ServerUpdate(service, "{\"freeSalvage\":30,\"paidSalvage\":70,\"offensiveShipId\":1,\"inventory\":[" + kShip
				+ ",{\"id\":5,\"type\":\"Droid\",\"gameData\":\"d\"},{\"id\":7,\"type\":\"Droid\",\"gameData\":\"d\"}],\"missionStates\":{\"E1M1\":\"Completed\"}}");
			var player = service.playerData;
			// Free and paid salvage are summed: 30 + 70 = 100.
			Assert.Equal(100, player.TotalSalvage);
			// A single update touching salvage, inventory, the active ship and mission states
			// reports all of those bits in one change.
			Assert.Equal(PlayerChangeMask.Salvage | PlayerChangeMask.Ships | PlayerChangeMask.Droids | PlayerChangeMask.OffensiveShipId | PlayerChangeMask.MissionStates, change.Changes);
			// Loadout {5, 0, 7} has its first empty slot at index 1.
			Assert.Equal(1, player.GetFreeDroidSlot());
			Assert.Equal(2, player.IndexOfLoadoutDroidId(7));
			Assert.Equal(5, player.GetDroidId(0));
			Assert.Equal(0, player.GetDroidId(1));
			Assert.Equal(-1, player.GetDroidId(2));
			// Ship 1 is the only ship, so no other loadout holds droid 7.
			Assert.False(player.HasOtherLoadoutDroidId(7));
			Assert.Equal(MissionState.Completed, service.GetMissionState("E1M1"));
			// A mission absent from the server's missionStates reads as Locked.
			Assert.Equal(MissionState.Locked, service.GetMissionState(new LevelData { id = "E1M3" }));
			Assert.Equal("E1M1", service.GetLastCompletedMission().id);
			// After the update only these four keys are expected in the player's raw field map.
			Assert.Equal(new[] { "clientToken", "exp", "freeSalvage", "paidSalvage" }, ((JSON)player).fields.Keys.OrderBy(k => k));
			// A reply listing deleted ids removes those items and reports only the droid bit.
			ServerUpdate(service, "{\"deleted\":[7]}");
			Assert.Equal(PlayerChangeMask.Droids, change.Changes);
			Assert.Null(service.GetDroid(7));
			// Ids with no matching droid are skipped rather than returned as null, so asking for 5
			// and 7 yields one droid.
			Assert.Single(service.GetDroids(new long[] { 5, 7 }));
		}

		// J13
		[Fact]
		public void PreferencesAndFlagsAreStoredOnTheServer()
		{
			var service = Boot();
			string changedFlag = null;
			service.onFlagDidChange += flag => changedFlag = flag;
			// Kept to show that SetFlag replaces the settings object instead of changing it in
			// place.
			var before = service.playerData.Settings;
			service.SetFlag("seen", true);
			Assert.Equal("seen", changedFlag);
			Assert.NotSame(before, service.playerData.Settings);
			Assert.True(service.GetFlag("seen"));
			service.SetPreferenceFloat(PlayerDataConstants.Settings.PreferenceKey.MusicVolume, 0.5f);
			Assert.Equal(0.5f, service.GetPreferenceFloat(PlayerDataConstants.Settings.PreferenceKey.MusicVolume));
			var stored = service.playerData.Settings;
			// Setting the value it already has leaves the same settings object in place.
			service.SetPreferenceFloat(PlayerDataConstants.Settings.PreferenceKey.MusicVolume, 0.5f);
			Assert.Same(stored, service.playerData.Settings);
			// With the third argument false, the stored settings object is again left as it was.
			service.SetFlag("local", true, false);
			Assert.Same(stored, service.playerData.Settings);
		}

		// J14
		[Fact]
		public void ShipStatsComeFromTemplatesLevelsAndUpgrades()
		{
			var service = Boot();
			// Only ship 1 at level 1 with no upgrades, so the stats below come from the template
			// and level alone.
			ServerUpdate(service, "{\"offensiveShipId\":1,\"inventory\":[" + kShip + "]}");
			var ship = service.GetActiveShip();
			Assert.Equal(230, ship.OffensivePower);
			Assert.Equal(149, service.GetShipMaxHealth());
			Assert.Equal(149, ship.Health);
			Assert.Equal("fighter_t2", ship.IconName);
			var icon = new Sprite { name = "fighter_t2" };
			// The ship's Icon is found by IconName among icons registered on the remote asset
			// service.
			ServicesManager.remoteAssetService.SetIcon(icon);
			Assert.Same(icon, ship.Icon);
			// Tier 0 yields no icon name.
			ship.Tier = 0;
			Assert.Null(ship.IconName);
			// Raising the ship to level 2 and adding two completed upgrades lifts max health from
			// 149 to 179, and current health follows it.
			ServerUpdate(service, "{\"inventory\":[" + kShip.Replace("\"level\":1", "\"level\":2") + ",{\"id\":9,\"type\":\"Upgrade\",\"gameData\":\"up_armor_1\",\"completed\":true},{\"id\":10,\"type\":\"Upgrade\",\"gameData\":\"up_shield_1\",\"completed\":true}]}");
			Assert.Equal(179, service.GetShipMaxHealth());
			Assert.Equal(179, service.GetCurrentShipHealth());
			// Level 2 adds 10 health, 5 shield and 2 primary damage to the power.
			Assert.Equal(247, service.GetActiveShip().OffensivePower);
		}

		// J15
		[Fact]
		public void UpgradeRecordsAndFragmentProgress()
		{
			var service = Boot();
			// An upgrade with 3 fragments that is not yet completed.
			ServerUpdate(service, "{\"inventory\":[{\"id\":9,\"type\":\"Upgrade\",\"gameData\":\"up_armor_1\",\"fragments\":3}]}");
			var upgrade = service.GetUpgradeByTemplateId("up_armor_1");
			Assert.Equal(9, upgrade.Id);
			// The test expects 3 fragments to read as a quarter of the way.
			Assert.Equal(0.25f, upgrade.FragmentProgress);
			var shield = UpgradeTemplate.Templates["up_shield_1"];
			Assert.Equal(UpgradeType.MechShield, shield.Type);
			Assert.Equal(UpgradeCategory.Mech, shield.Category);
			Assert.Equal(LocalizationKey.Label_MechShield, shield.TypeKey);
			Assert.Equal(LocalizationKey.Label_MechWeapon, shield.CategoryKey);
			Assert.Equal(150, shield.Cost.Amount);
			Assert.Equal(UpgradeCategory.Body, UpgradeTemplate.GetUpgradeCategoryFromShipType(ShipType.Bug));
			// An unknown category string falls back to the BodyArmor type instead of throwing.
			Assert.Equal(UpgradeType.BodyArmor, ((UpgradeTemplate)new JSON("{\"category\":\"nonsense\"}")).Type);
		}

		// J16
		[Fact]
		public void PurchasablesPriceAndAffordability()
		{
			var service = Boot();
			// Salvage totals 40 + 60 = 100, with no crash coin and 4 droid slots.
			ServerUpdate(service, "{\"freeSalvage\":40,\"paidSalvage\":60,\"freeCrashCoin\":0,\"paidCrashCoin\":0,\"droidSlots\":4}");
			var health = new HealthBundle(50);
			Assert.Equal("salvage", health.Cost.Item);
			Assert.Equal(50, health.Cost.Amount);
			Assert.Equal(ShopBundle.CategoryType.Health, health.Category);
			Assert.Equal("_HEALTH_", health.Name);
			Assert.True(service.IsAffordable(health));
			// 101 exceeds the 100 salvage held, while 50 above fits.
			Assert.False(service.IsAffordable(new HealthBundle(101)));
			var expedite = new ExpediteCrystalAnalysisItem(new CrystalData { remainingSeconds = 150 });
			Assert.Equal("crashCoin", expedite.Cost.Item);
			Assert.Equal(3, expedite.Cost.Amount);
			// The expedite is priced in crash coin and none is held.
			Assert.False(service.IsAffordable(expedite));
			Assert.Equal("continue", new ContinueMissionItem(2).Cost.Item == "crashCoin" ? new ContinueMissionItem(2).Id : null);
			Assert.Equal("gem", new RefreshMatchItem("gem", 1).Cost.Item);
			Assert.Equal(100, new UpgradeItem(new UpgradeData { TemplateId = "up_armor_1" }).Cost.Amount);
			// With no crash coin the purchase is refused and the slot count stays at 4.
			service.BuyDroidSlot();
			Assert.Equal(4, service.GetInventoryCount(new DroidSlotItem(10)));
			ServerUpdate(service, "{\"freeCrashCoin\":12}");
			// With 12 coin the purchase succeeds: slots go from 4 to 6 and coin drops from 12 to
			// 2.
			service.BuyDroidSlot();
			Assert.Equal(6, service.GetInventoryCount(new DroidSlotItem(10)));
			Assert.Equal(2, service.GetTotalCrashCoin());
			bool? purchased = null;
			service.CheckNintendoPurchase(result => purchased = result);
			// The callback runs right away with false here.
			Assert.False(purchased);
		}

		[Fact]
		public void PreApprovalSpendsFreeFirstAndMatchesTheServersTotals()
		{
			var service = Boot();
			ServerUpdate(service, "{\"freeSalvage\":40,\"paidSalvage\":60,\"freeCrashCoin\":0,\"paidCrashCoin\":0}");
			// Salvage 50 is taken from free first (40 to 0), then the rest from paid (60 to 50);
			// the crash coin template adds 10 to free crash coin (0 to 10).
			var approved = service.PreApprove(new InventoryItemTemplate("salvage", 50), new InventoryItemTemplate("crashCoin", 10));
			// The delta holds the expected totals after the change, not the amounts moved.
			Assert.Equal(new long[] { 0, 50, 10 }, new[] { approved.Delta.FreeSalvage, approved.Delta.PaidSalvage, approved.Delta.FreeCrashCoin });
			// The server's reported totals match the approval, so it verifies.
			Assert.True(service.VerifyPreApproval(approved, new JSON("{\"status\":\"successful\",\"player\":{\"freeSalvage\":0,\"paidSalvage\":50,\"freeCrashCoin\":10}}")));
			// Paid salvage 60 does not match the expected 50, so verification fails.
			Assert.False(service.VerifyPreApproval(approved, new JSON("{\"status\":\"successful\",\"player\":{\"paidSalvage\":60}}")));
			// A status other than successful fails regardless of the player fields.
			Assert.False(service.VerifyPreApproval(approved, new JSON("{\"status\":\"notEnoughSalvage\",\"player\":{}}")));
		}

		[Fact]
		public void ProfileRequestsCheckOwnershipAndCost()
		{
			var service = Boot();
			// Only 10 salvage, ship 1 damaged to 100 health, and droid 5 owned.
			ServerUpdate(service, "{\"freeSalvage\":0,\"paidSalvage\":10,\"offensiveShipId\":1,\"inventory\":[" + kShip.Replace("\"health\":200", "\"health\":100")
				+ ",{\"id\":5,\"type\":\"Droid\",\"gameData\":\"d\"}]}");
			var statuses = new List<ResponseStatus>();
			// Ship 99 is not owned, droid 42 is not owned, and a full repair costs more than 10
			// salvage; each request reports its status through the failure callback.
			service.SetActiveShip(99, null, statuses.Add);
			service.SetLoadout(new ShipLoadout { shipId = 1, droidIds = new long[] { 42, 0, 0 } }, null, statuses.Add);
			service.RepairShipRequest(1, true, null, statuses.Add);
			Assert.Equal(new[] { ResponseStatus.InvalidShip, ResponseStatus.InvalidLoadout, ResponseStatus.NotEnoughSalvage }, statuses);
			bool? full = null;
			// A partial repair spends all 10 salvage, raises health from 100 to 105, and reports
			// that the repair was not full.
			service.RepairShipRequest(1, false, (isFull, change) => full = isFull, statuses.Add);
			Assert.False(full);
			Assert.Equal(105, service.GetShip(1).Health);
			Assert.Equal(0, service.GetTotalSalvage());
			PlayerChange loadoutChange = null;
			service.SetLoadout(new ShipLoadout { shipId = 1, droidIds = new long[] { 0, 5, 0 } }, change => loadoutChange = change, statuses.Add);
			Assert.Equal(PlayerChangeMask.Ships, loadoutChange.Changes);
			Assert.Equal(new long[] { 0, 5, 0 }, service.GetLoadout().droidIds);
			// Still 3: the two successful requests did not call the failure callback.
			Assert.Equal(3, statuses.Count);
		}

		// J12
		[Fact]
		public void ShipDeltaSubtractsAndKeepsIds()
		{
			var oldShip = (ShipData)new JSON("{\"gameData\":\"fighter_01\",\"exp\":120,\"level\":2,\"tier\":1,\"health\":80}");
			oldShip.Id = 7;
			var newShip = (ShipData)new JSON("{\"gameData\":\"fighter_01\",\"exp\":150,\"level\":3,\"tier\":1,\"health\":60}");
			var delta = oldShip.GenerateDelta(newShip);
			// Each field is new minus old: exp 150 − 120 = 30, level 3 − 2 = 1, tier 1 − 1 = 0,
			// health 60 − 80 = −20.
			Assert.Equal(new long[] { 30, 1, 0, -20 }, new[] { delta.Xp, delta.Level, delta.Tier, delta.Health });
			// Id and template come from the old ship, since the new one sets no id.
			Assert.Equal(7, delta.Id);
			Assert.Equal("fighter_01", delta.TemplateId);
			// The new ship's JSON has no offensiveLoadouts, yet one loadout is expected.
			Assert.Single(newShip.OffensiveLoadouts);
			// A change built from a fresh PlayerData reports every bit.
			Assert.Equal(PlayerChangeMask.All, new PlayerChange(new PlayerData()).Changes);
		}

		// J13
		[Fact]
		public void SettingsReportChangesAndDropUnknownPreferences()
		{
			var settings = new PlayerDataSettings();
			// The return says whether the value changed, so setting 1f on fresh settings reports
			// no change, while 0.5f does.
			Assert.False(settings.SetFloat(PlayerDataConstants.Settings.PreferenceKey.MusicVolume, 1f));
			Assert.True(settings.SetFloat(PlayerDataConstants.Settings.PreferenceKey.MusicVolume, 0.5f));
			var read = (PlayerDataSettings)new JSON("{\"flags\":{\"a\":true},\"preferences\":{\"MusicVolume\":0.3,\"Bogus\":1}}");
			Assert.True(read.GetFlag("a"));
			Assert.False(read.GetFlag("b"));
			Assert.Equal(0.3f, read.GetPreferenceFloat(PlayerDataConstants.Settings.PreferenceKey.MusicVolume), 3);
			// Preference names that match no known key are dropped on read.
			Assert.False(read.preferences.ContainsKey("Bogus"));
			Assert.True(read.ClearPreferenceString(PlayerDataConstants.Settings.PreferenceKey.LanguageCode));
			// After clearing, the read returns the default passed in.
			Assert.Equal("x", read.GetPreferenceString(PlayerDataConstants.Settings.PreferenceKey.LanguageCode, "x"));
		}

		// J17
		[Fact]
		public void ShopBundleAndUnitCatalogueParse()
		{
			var bundle = (ShopBundle)new JSON("{\"name\":\"B\",\"category\":\"boosts\",\"cost\":{\"item\":\"crashCoin\",\"amount\":3},\"reward\":[{\"item\":\"boost_damage\",\"amount\":2}]}");
			// The lowercase category string "boosts" maps to Boost.
			Assert.Equal(ShopBundle.CategoryType.Boost, bundle.Category);
			Assert.Equal(LocalizationKey.Label_Boost, bundle.categoryKey);
			Assert.Equal(3, bundle.Cost.Amount);
			Assert.Equal("boost_damage", bundle.Reward[0].Item);
			Assert.True(bundle.Available);
			// Capitalised "Boosts" is not recognised, giving category None, and a missing cost
			// reads as null.
			Assert.Null(((ShopBundle)new JSON("{\"category\":\"Boosts\"}")).Cost);
			Assert.Equal(ShopBundle.CategoryType.None, ((ShopBundle)new JSON("{\"category\":\"Boosts\"}")).Category);
			Assert.Equal("_BUY Upgrade_", ShopBundle.GetBuyTitleKey(ShopBundle.CategoryType.Upgrade));
			var unit = (UnitTemplate)new JSON("{\"faction\":\"bug\",\"shipType\":\"MECH\",\"loot\":[{\"item\":\"salvage\",\"amount\":4},{\"item\":\"crashCoin\",\"amount\":1},{\"item\":\"salvage\",\"amount\":9}]}");
			// With salvage listed twice in the loot, 9 is expected, not the sum 4 + 9 = 13.
			Assert.Equal(9, unit.Salvage);
			Assert.Equal(Faction.Id.Bug, unit.Faction);
			Assert.Equal(LocalizationKey.Label_Mech, unit.ShipTypeStr);
		}

		// J18
		[Fact]
		public void RecordsParseFromServerJson()
		{
			var quest = (QuestTemplate)new JSON("{\"desc\":\"d\",\"stat\":\"bugs-killed\",\"quantity\":5,\"loot\":[{\"item\":\"salvage\",\"amount\":10}]}");
			Assert.Equal(QuestTemplate.QuestType.KillBugs, quest.Type);
			Assert.Equal(QuestDifficulty.Easy, quest.Difficulty);
			Assert.Single(quest.Reward);
			Assert.Equal(QuestTemplate.QuestType.None, QuestTemplate.GetQuestTypeFromStat("bogus"));
			// A lowercase difficulty string makes the cast throw ArgumentException.
			Assert.Throws<System.ArgumentException>(() => (QuestData)new JSON("{\"difficulty\":\"hard\"}"));
			var resource = (ResourceData)new JSON("{\"gameData\":\"paidSalvage\",\"amount\":5}");
			Assert.Equal(PlayerDataConstants.ResourceTemplateId.PaidSalvage, resource.TemplateId);
			Assert.Equal(5, resource.Amount);
			var rank = (RankData)new JSON("{}");
			// An empty object gives a previous season rank of −1 and a level of 1.
			Assert.Equal(-1, rank.previousSeasonRank);
			Assert.Equal(1, rank.level);
			rank.score = 12;
			// The score survives a serialise and re-read.
			Assert.Equal(12, ((RankData)new JSON(((JSON)rank).serialized)).score);
			var reward = (RankRewardData)new JSON("{\"minPoints\":100,\"defensive\":true,\"loot\":[{\"item\":\"salvage\",\"amount\":3}]}");
			Assert.True(reward.isDefensive);
			Assert.Equal(3, reward.loot[0].Amount);
			var levels = (ShipLevelRewardTemplate)new JSON("{\"entityStatKey\":\"k\",\"levelStatsMap\":{\"2\":{\"maxHealth\":10}}}");
			Assert.Equal(10, levels.StatModifiers[2].maxHealth);
			var modifiers = levels.StatModifiers[2].GetStatModifiers();
			// Four modifiers are expected although only maxHealth was given, each of type Add.
			Assert.Equal(4, modifiers.Count);
			Assert.All(modifiers, m => Assert.Equal(StatModifierType.Add, m.modifierType));
			var platform = (PlatformData)new JSON(((JSON)new PlatformData("d", "1.0")).serialized);
			Assert.Equal("Android", platform.DeviceType);
			Assert.Equal("1.0", platform.ClientVersion);
			var user = (UserData)new JSON("{\"platform\":{\"deviceId\":\"d\",\"clientVersion\":\"2\"}}");
			Assert.Equal("2", user.Platform.ClientVersion);
			// The social network string is the first SocialType name in lower case.
			var social = (SocialData)new JSON("{\"socialId\":\"s\",\"socialNetwork\":\"" + System.Enum.GetNames(typeof(SocialType))[0].ToLower() + "\"}");
			Assert.Equal("s", social.SocialId);
			var localized = (LocalizationData)new JSON("{\"en\":\"Hi\"}");
			Assert.Equal("Hi", localized.EN);
			// A missing language reads as an empty string, not null.
			Assert.Equal(string.Empty, localized.JP);
			var states = new Dictionary<string, MissionState> { { "old", MissionState.New } };
			// The existing "old" entry is gone afterwards and "Bogus" is skipped, so only L1
			// remains.
			MissionStateUtility.ParseMissionStates(new JSON("{\"L1\":\"Completed\",\"L2\":\"Bogus\"}"), states);
			Assert.Equal(new[] { "L1" }, states.Keys.ToArray());
			Assert.Equal(MissionState.Completed, states["L1"]);
		}

		// J19
		[Fact]
		public void TuningRecordsRoundTrip()
		{
			// The turret count 2.5 is expected back as 2 after the round trip.
			var weapon = (WeaponData)new JSON(((JSON)new WeaponData { _key = "w", _burstSize = 3, _turretCount = 2.5f, _fireRateSecs = 0.25f }).serialized);
			Assert.Equal("w", weapon._key);
			Assert.Equal(3, weapon._burstSize);
			Assert.Equal(0.25f, weapon._fireRateSecs);
			Assert.Equal(2f, weapon._turretCount);
			// A missing key reads as an empty string, while missing overrideTypes on ShieldData
			// reads as null.
			Assert.Equal(string.Empty, ((WeaponData)new JSON("{}"))._key);
			var shield = (ShieldData)new JSON(((JSON)new ShieldData { _key = "s", _damageTypes = new[] { "Laser" }, _damageAbsorptionRechargeDelay = 2f }).serialized);
			Assert.Equal(new[] { "Laser" }, shield._damageTypes);
			Assert.Equal(2f, shield._damageAbsorptionRechargeDelay);
			Assert.Null(((ShieldData)new JSON("{}"))._overrideTypes);
			Assert.Equal("p", ((ProjectileData)new JSON(((JSON)new ProjectileData { _key = "p" }).serialized))._key);
			Assert.Equal("e", ((StatusEffectsData)new JSON(((JSON)new StatusEffectsData { _key = "e" }).serialized))._key);
			Assert.Equal("x", ((ExplosiveDamageData)new JSON(((JSON)new ExplosiveDamageData { _key = "x" }).serialized))._key);
			// Each JSON element yields one record.
			Assert.Equal(2, WeaponData.Array(new[] { new JSON(), new JSON() }).Length);
		}

		// J20
		[Fact]
		public void MissionDataSeasonsAndLevelFilter()
		{
			var mission = new MissionData();
			mission.SetSeasonAvailability(3, true);
			// Season 3 sets bit value 4 (1 << 2).
			Assert.Equal(4, mission.seasonMask);
			Assert.True(mission.CanPlayInSeason(3));
			Assert.False(mission.CanPlayInSeason(1));
			mission.SetSeasonAvailability(3, false);
			Assert.Equal(0, mission.seasonMask);
			mission.SetLevelTemplateAvailability("a", true);
			mission.SetLevelTemplateAvailability("b", true);
			JSON json = mission;
			// Filter names are comma-joined, and either order is accepted because the set has no
			// fixed order.
			Assert.Contains(json.ToString("levelFilter"), new[] { "a,b", "b,a" });
			var read = (MissionData)new JSON(json.serialized);
			Assert.Equal(new HashSet<string> { "a", "b" }, read.levelFilter);
			var empty = (MissionData)new JSON("{}");
			// With no mask given, every bit is set, so any season is playable.
			Assert.Equal(int.MaxValue, empty.seasonMask);
			Assert.Equal(Faction.Id.Imperial, empty.primaryFaction);
			Assert.Empty(empty.objectives);
		}

		// J21
		[Fact]
		public void EnumHelpersParseCaseSensitively()
		{
			var soundEvent = SoundEvent.Button;
			Assert.True(SoundEventUtility.TryParse("Tab", ref soundEvent));
			Assert.Equal(SoundEvent.Tab, soundEvent);
			// A failed parse returns false and leaves the ref value unchanged, so lowercase "tab"
			// is rejected and Tab remains.
			Assert.False(SoundEventUtility.TryParse("", ref soundEvent));
			Assert.False(SoundEventUtility.TryParse("tab", ref soundEvent));
			Assert.Equal(SoundEvent.Tab, soundEvent);
			var bogus = new EnumString<SoundEvent> { _key = "Bogus" };
			// An unknown key gives the enum's default and stays unvalidated.
			Assert.Equal(default(SoundEvent), bogus.value);
			Assert.False(bogus.isValidated);
			var tab = new EnumString<SoundEvent> { _key = "Tab" };
			Assert.Equal(SoundEvent.Tab, tab.value);
			tab._key = "Bogus";
			// The first successful read is kept, so changing the key afterwards does not change
			// value, though Validate now fails.
			Assert.Equal(SoundEvent.Tab, tab.value);
			Assert.False(tab.Validate());
		}

		[Fact]
		public void ClaimedQuestGrantsItsLootAndTheNextQuest()
		{
			var service = Boot();
			// The completed quest's loot lifts salvage from 5 to 55 when claimed.
			ServerUpdate(service, "{\"freeSalvage\":5,\"activeQuest\":{\"questKey\":\"kill_bugs_easy\",\"statName\":\"bugs-killed\",\"difficulty\":\"Easy\",\"quantity\":20,\"active\":true,\"completed\":true}}");
			var changes = new List<PlayerChangeMask>();
			service.OnPlayerDataDidChange += change => changes.Add(change.Changes);
			service.ClaimQuest();
			Assert.Equal(55, service.GetTotalSalvage());
			var quest = service.playerData.ActiveQuest;
			// The claim replaces the active quest with a fresh hard quest at quantity 0, not
			// completed.
			Assert.Equal(new object[] { "win_dogfight_hard", "offense-battles-won", QuestDifficulty.Hard, 0L, false }, new object[] { quest.QuestKey, quest.StatName, quest.Difficulty, quest.Quantity, quest.Completed });
			// The claim raises exactly one change, covering salvage and the active quest together.
			Assert.Equal(PlayerChangeMask.Salvage | PlayerChangeMask.ActiveQuest, Assert.Single(changes));
			// The new quest is not completed, so a second claim is refused and grants nothing.
			service.ClaimQuest();
			Assert.Equal(55, service.GetTotalSalvage());
			Assert.Single(changes);
		}

		[Fact]
		public void TheValrinixServiceSetsUpTheTagRegistryAtStart()
		{
			// The registry is emptied first, so the tags checked below must be created during
			// Boot.
			CYTagsManager.Clear();
			Boot();
			Assert.True(CYTagsManager.TagExists("intelligentFaction"));
			var ship = new GameObject("ship");
			// Tagging the ship "enemy" also makes it match "intelligentFaction".
			Assert.True(CYTagsManager.SetTag(ship, "enemy"));
			Assert.True(CYTagsManager.CheckTag(ship, "intelligentFaction"));
		}

		// J22
		[Fact]
		public void SeededRngRepeats()
		{
			var a = new RNG(42);
			var b = new RNG(42);
			var first = Enumerable.Range(0, 20).Select(i => a.Range(0, 100)).ToArray();
			// Two generators with the same seed give the same 20 values.
			Assert.Equal(first, Enumerable.Range(0, 20).Select(i => b.Range(0, 100)).ToArray());
			// The integer upper bound is exclusive, so values stay in 0 to 99.
			Assert.All(first, v => Assert.InRange(v, 0, 99));
			var value = a.Range(2f, 3f);
			Assert.InRange(value, 2f, 3f);
			// For this draw the float lies in the range and is not the upper bound.
			Assert.NotEqual(3f, value);
		}

		// J23
		[Fact]
		public void RandomAssetTablePicksOnlyAssetsWithAnIncludedTag()
		{
			var a = new DungeonGenerator.FloaterAsset { tags = new List<string> { "a" } };
			var b = new DungeonGenerator.FloaterAsset { tags = new List<string> { "b" } };
			var table = new RandomAssetTable<DungeonGenerator.FloaterAsset>(new[] { a, b }, new DungeonAssetInstanceLimiter(), new RNG(7));
			// Including tag "a" picks only asset a, over 20 draws.
			Assert.All(Enumerable.Range(0, 20), i => Assert.Same(a, table.GetRandomAsset(new[] { "a" })));
			// With no include list and "a" excluded, only b is left.
			Assert.Same(b, table.GetRandomAsset(null, new[] { "a" }));
			// An empty include list picks nothing and returns null.
			Assert.Null(table.GetRandomAsset(new string[0]));
		}
	}
}
