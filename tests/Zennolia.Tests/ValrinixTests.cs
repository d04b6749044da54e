/*
 * Exercises the tag registry, radial analysis, collision and threat areas, and pooled records
 * through xUnit tests that build GameObjects directly. Every test begins with EngineLoop.Reset,
 * either alone or through LoadTags, which also sets up the registry from the CYTags resource.
 * Other tests set up the registry from inline text whose lines are a bare tag name or "name |
 * all/any | constituents". Where a result depends on a frame passing, the test calls
 * EngineLoop.Step before asserting, and vector results go through Near.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

namespace Zennolia.Tests
{
	/// <summary>
	/// The CY AI utilities: tag registry, radial analysis, collision and threat areas, pooled records.
	/// </summary>
	public class ValrinixTests
	{
		/// <summary>
		/// Shared start for tests that need the named tags and layer masks of the CYTags resource.
		/// </summary>
		private static void LoadTags()
		{
			EngineLoop.Reset();
			CYTagsManager.Setup(Resources.Load<TextAsset>("CYTags"));
		}

		/// <summary>
		/// Positions come from float offsets times distances, so they are compared within a
		/// thousandth of a unit instead of exactly.
		/// </summary>
		private static void Near(Vector3 expected, Vector3 actual)
		{
			Assert.True(Vector3.Distance(expected, actual) < 1e-3f, string.Format("expected {0}, got {1}", expected.ToString("F3"), actual.ToString("F3")));
		}

		[Fact]
		public void TagRegistrySetupReadsTagsListsFactionsAndMasks()
		{
			LoadTags();

			Assert.True(CYTagsManager.Ready);
			Assert.True(CYTagsManager.TagExists("ReportToMe"));
			Assert.True(CYTagsManager.TagExists("intelligentFaction"));
			// "intelligentFaction" exists but "faction" does not, so lookups match whole names.
			Assert.False(CYTagsManager.TagExists("faction"));
			// The player holds faction 0, and each read of NextFaction hands out a new number, 2
			// then 3, so reading it changes state.
			Assert.Equal(0, CYTagsManager.PlayerFaction);
			Assert.Equal(2, CYTagsManager.NextFaction);
			Assert.Equal(3, CYTagsManager.NextFaction);
			// A tag with no objects yields null from FindByTag, not an empty list.
			Assert.Null(CYTagsManager.FindByTag("ReportToMe"));
			Assert.Equal(LayerMask.GetMask("Obstacles"), CYTagsManager.LOSSimpleMask.value);
			Assert.Equal(LayerMask.GetMask("Threats"), CYTagsManager.MovingThreatsMask.value);
			Assert.Equal(LayerMask.GetMask("Enemies"), CYTagsManager.EnemiesMask.value);
		}

		[Fact]
		public void TagsSetOnAnObjectAnswerSimpleAndComplexChecksAndFillLists()
		{
			LoadTags();
			GameObject ship = new GameObject("ship");

			Assert.True(CYTagsManager.SetTag(ship, "enemy"));
			Assert.True(CYTagsManager.SetTag(ship, "ReportToMe"));
			Assert.True(CYTagsManager.CheckTag(ship, "enemy"));
			// Setting "enemy" alone makes the complex "intelligentFaction" check true.
			Assert.True(CYTagsManager.CheckTag(ship, "intelligentFaction"));
			Assert.False(CYTagsManager.CheckTag(ship, "player"));
			Assert.Equal(new List<GameObject> { ship }, CYTagsManager.FindByTag("ReportToMe"));
			// The complex tag itself cannot be set directly.
			Assert.False(CYTagsManager.SetTag(ship, "intelligentFaction"));

			// RemoveObject clears the object's tags and its place in tag lists, so the list reads
			// null again.
			CYTagsManager.RemoveObject(ship);
			Assert.False(CYTagsManager.CheckTag(ship, "enemy"));
			Assert.Null(CYTagsManager.FindByTag("ReportToMe"));

			// The padded " player " is trimmed and matched, and the null entry does not make the
			// call fail.
			Assert.True(CYTagsManager.SetTags(ship, new[] { "bug", " player ", null }));
			Assert.True(CYTagsManager.CheckTag(ship, "player"));
			Assert.True(CYTagsManager.CheckTag(ship, "intelligentFaction"));
		}

		[Fact]
		public void RadialAnalysisMeasuresSixteenRadialsAndPicksOpenHidingPositions()
		{
			LoadTags();
			RadialAnalysis background = new RadialAnalysis(0, true);
			background.CalcRadialPositions(Vector3.zero, 10f, 4f);

			// With the background flag true and nothing in the scene, every radial reports the
			// full range of 10, with no offset taken off.
			Assert.All(background.RadialDistances, d => Assert.Equal(10f, d));
			// Radial 0 points along +z and radial 4 along +x, so the sixteen radials step 22.5
			// degrees clockwise seen from above.
			Near(new Vector3(0f, 0f, 10f), background.RadialPositions[0]);
			Near(new Vector3(10f, 0f, 0f), background.RadialPositions[4]);
			bool clockwise;
			// clockwise tells whether the short way from the first radial to the second runs up the indices.
			Assert.Equal(2, RadialAnalysis.RadialDiff(1, 3, out clockwise));
			Assert.True(clockwise);
			// From 1 to 15 the short way runs down through 0, two steps.
			Assert.Equal(2, RadialAnalysis.RadialDiff(1, 15, out clockwise));
			Assert.False(clockwise);
			Assert.Equal(15, RadialAnalysis.RadialMod(-1));

			// Nothing in the scene: every radial is open to range - offset, and every third one is taken.
			Vector3 center = new Vector3(5f, 0f, 5f);
			RadialAnalysis radial = new RadialAnalysis(0, false);
			radial.CalcRadialHiding(center, 30f, 4f);

			// Radials 1, 4, 7, 10 and 13 give five positions, each 30 - 4 = 26 from the centre.
			Assert.Equal(5, radial.CoverPositions.Count);
			Near(center + RadialAnalysis.RadialOffsets360[1] * 26f, radial.CoverPositions[0]);
			Near(center + RadialAnalysis.RadialOffsets360[13] * 26f, radial.CoverPositions[4]);
			// The offset (10, 0, 1) points almost along +x, so radial 4 is closest.
			Assert.Equal(4, radial.GetClosestRadialIndex(center + new Vector3(10f, 0f, 1f)));
		}

		[Fact]
		public void ThreatAreaExtentGivesCornerHypotenuseContainmentAndBounds()
		{
			EngineLoop.Reset();
			CYThreatInfo threat = new GameObject("threat").AddComponent<CYThreatInfo>();
			threat.Buffer = 1f;
			// Half extent 3 across x and 4 along z, with the buffer of 1 round it.
			threat.SetExtent(3f, 4f, 0f, 0f);
			EngineLoop.Step();

			// The corner angle is atan(3 / 4) = 36.87 degrees and the centre-to-corner distance is
			// sqrt(9 + 16) = 5.
			Assert.Equal(36.87f, threat.AngleToCorner, 2);
			Assert.Equal(5f, threat.Hypotenuse, 4);
			Assert.Equal(4f, threat.RadiusMax);
			Assert.Equal(3f, threat.RadiusMin);
			CYCollisionInfo.ContainEnum status;
			Assert.True(threat.PointIsInside(new Vector3(2f, 0f, 3f), out status));
			Assert.Equal(CYCollisionInfo.ContainEnum.inside, status);
			// x = 3.5 is past the extent of 3 but within the buffer out to 4, so it still counts
			// as inside with status buffer; 4.5 is past both.
			Assert.True(threat.PointIsInside(new Vector3(3.5f, 0f, 0f), out status));
			Assert.Equal(CYCollisionInfo.ContainEnum.buffer, status);
			Assert.False(threat.PointIsInside(new Vector3(4.5f, 0f, 0f), out status));
			Near(new Vector3(3f, 0f, 0f), threat.GetPointOnBounds(Vector3.right));
			// With the flag the buffer is added to the bound: 4 + 1 = 5 along -z.
			Near(new Vector3(0f, 0f, -5f), threat.GetPointOnBounds(new Vector3(0f, 0f, -1f), true));
		}

		[Fact]
		public void ThreatAndSensorRecordsComeFromPoolsAndAreResetForReuse()
		{
			EngineLoop.Reset();
			CYThreatInfo threat = new GameObject("threat").AddComponent<CYThreatInfo>();
			ThreatRecord record = ThreatRecord.NewThreatRecord(threat);
			Assert.True(record.Valid);
			Assert.Same(threat, record.Threat);

			// The recycled record goes back to the pool and the next request returns the same
			// instance, so a reference kept after Recycle sees reset fields.
			ThreatRecord.Recycle(record);
			Assert.Null(record.Threat);
			Assert.False(record.Valid);
			Assert.Same(record, ThreatRecord.NewThreatRecord(threat));

			GameObject player = new GameObject("player");
			player.transform.position = new Vector3(1f, 0f, 2f);
			SightReference sight = new SightReference(ReferenceTypeEnum.PhysicalObject, player);
			sight.visibilityState = VisibilityStates.AwareTriggered;
			SensorEntry aware = SensorEntry.NewSensorEntry(sight);
			// The minor-event entry is not aware, so the filtered recycle below removes only it.
			List<SensorEntry> list = new List<SensorEntry> { aware, SensorEntry.NewSensorEntry(ReferenceTypeEnum.minorevent, player, false, Vector3.zero, Vector3.zero) };
			Assert.True(aware.Aware);
			Assert.Equal(new Vector3(1f, 0f, 2f), aware.Location);

			SensorEntry.Recycle(list, s => !s.Aware);
			Assert.Equal(new List<SensorEntry> { aware }, list);
			// Without a filter every entry is recycled; the recycled entry loses its object and
			// its type returns to DirectSight.
			SensorEntry.Recycle(list);
			Assert.Empty(list);
			Assert.Null(aware.Obj);
			Assert.Equal(ReferenceTypeEnum.DirectSight, aware.Type);
		}

		[Fact]
		public void RadialsStopAtObstaclesOnTheSightMaskOnly()
		{
			LoadTags();
			Wall(new Vector3(0f, 0f, 8f), "Obstacles");
			Wall(new Vector3(3f, 0f, 0f), "Obstacles");
			Wall(new Vector3(0f, 0f, -8f), "Default");
			RadialAnalysis radial = new RadialAnalysis(0, false);
			radial.CalcRadialPositions(Vector3.zero, 10f, 4f);

			// The wall at z = 8 has its near face at 7.5, and taking off the offset of 4 leaves
			// 3.5.
			Assert.Equal(3.5f, radial.RadialDistances[0], 3);
			Near(new Vector3(0f, 0f, 3.5f), radial.RadialPositions[0]);
			// The wall at x = 3 faces at 2.5, nearer than the offset of 4, so the radial 4
			// position is the zero vector.
			Assert.Equal(Vector3.zero, radial.RadialPositions[4]);
			// The Default-layer wall is not on the sight mask, so radial 8 stays open and, without
			// the background flag, reports 10 - 4 = 6.
			Assert.Equal(6f, radial.RadialDistances[8], 3);
		}

		/// <summary>
		/// Being one unit deep, the box's near face sits half a unit in front of its position,
		/// which the radial distances rely on.
		/// </summary>
		private static void Wall(Vector3 position, string layer)
		{
			GameObject wall = new GameObject("wall");
			wall.transform.position = position;
			wall.layer = LayerMask.NameToLayer(layer);
			wall.AddComponent<BoxCollider>().size = new Vector3(1f, 4f, 1f);
		}

		[Fact]
		public void ObjectListsDropDestroyedMembers()
		{
			LoadTags();
			GameObject first = new GameObject("first");
			GameObject second = new GameObject("second");
			CYTagsManager.SetTag(first, "ReportToMe");
			CYTagsManager.SetTag(second, "ReportToMe");

			// Unity's Destroy takes effect at the end of the frame, so Step runs that frame before
			// the list is checked.
			UnityEngine.Object.Destroy(first);
			EngineLoop.Step();
			Assert.Equal(new List<GameObject> { second }, CYTagsManager.FindByTag("ReportToMe"));
			UnityEngine.Object.Destroy(second);
			EngineLoop.Step();
			Assert.Null(CYTagsManager.FindByTag("ReportToMe"));
		}

		[Fact]
		public void TagsBeyondThirtyTwoUseASecondMaskWord()
		{
			EngineLoop.Reset();
			StringBuilder text = new StringBuilder();
			// Forty plain tags need more bits than one 32-bit word holds.
			for (int i = 0; i < 40; i++)
			{
				text.AppendLine("t" + i);
			}
			text.AppendLine("both | all | t1 | t39");
			CYTagsManager.Setup(new TextAsset(text.ToString()));
			GameObject go = new GameObject("go");

			// t39 is bit 7 of the second word, t7 bit 7 of the first.
			Assert.True(CYTagsManager.SetTag(go, "t39"));
			Assert.True(CYTagsManager.CheckTag(go, "t39"));
			Assert.False(CYTagsManager.CheckTag(go, "t7"));
			// With only t39 set, the 'all' tag "both" is false; adding t1 makes it true.
			Assert.False(CYTagsManager.CheckTag(go, "both"));
			CYTagsManager.SetTag(go, "t1");
			Assert.True(CYTagsManager.CheckTag(go, "both"));
		}

		[Fact]
		public void SetupSkipsRedefinedTagsAndMismatchedComplexConstituents()
		{
			EngineLoop.Reset();
			// Setup reports problems on Console, so output is captured and the original writer
			// restored in finally even if Setup throws.
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(log);
			try
			{
				CYTagsManager.Setup(new TextAsset("a\nb\na\nc\nboth | all | a | b\neither | any | both | c\n"));
			}
			finally
			{
				Console.SetOut(console);
			}
			GameObject go = new GameObject("go");

			Assert.Contains("Attempt to redefine tag a", log.ToString());
			Assert.Contains("cannot have type 'all' constituent both", log.ToString());

			// The 'all' tag cannot stand in an 'any' tag, so 'either' holds c alone.
			CYTagsManager.SetTags(go, new[] { "a", "b" });
			Assert.True(CYTagsManager.CheckTag(go, "both"));
			Assert.False(CYTagsManager.CheckTag(go, "either"));
			CYTagsManager.SetTag(go, "c");
			Assert.True(CYTagsManager.CheckTag(go, "either"));
		}

		[Fact]
		public void RotatedOffsetAreaTestsPointsInItsOwnFrame()
		{
			EngineLoop.Reset();
			GameObject go = new GameObject("ramp");
			go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			CYCollisionInfo area = go.AddComponent<CYCollisionInfo>();
			// 2 wide and 8 long along the object's forward (world +x), centre moved 2 forward.
			area.SetExtent(1f, 4f, 0f, 2f);
			CYCollisionInfo.ContainEnum status;

			// Forward is world +x after the 90-degree turn, so the centre sits 2 along it.
			Near(new Vector3(2f, 0f, 0f), area.MyPosition);
			// (5.5, 0, 0) is 3.5 ahead of the centre, within the half length of 4; (0, 0, 1.5) is
			// past the half width of 1.
			Assert.True(area.PointIsInside(new Vector3(5.5f, 0f, 0f), out status));
			Assert.False(area.PointIsInside(new Vector3(0f, 0f, 1.5f), out status));
			// Bounds along +x are 2 + 4 = 6; along +z, the centre plus the half width of 1.
			Near(new Vector3(6f, 0f, 0f), area.GetPointOnBounds(Vector3.right));
			Near(new Vector3(2f, 0f, 1f), area.GetPointOnBounds(new Vector3(0f, 0f, 1f)));
		}
	}
}
