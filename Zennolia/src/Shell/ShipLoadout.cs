using WyrmTale;

namespace Shell
{
	/// <summary>
	/// The droids a ship flies with, one id per droid slot; 0 is an empty slot.
	/// </summary>
	public class ShipLoadout
	{
		public const int kMaxDroidSlots = 3;

		public long shipId;
		public long[] droidIds = new long[kMaxDroidSlots];

		/// <summary>
		/// A ship opens one droid slot per tier, up to kMaxDroidSlots; tier 0 has none.
		/// </summary>
		public static int GetTierDroidSlotCount(long tier)
		{
			return (int)System.Math.Max(0, System.Math.Min(tier, kMaxDroidSlots));
		}

		public static implicit operator JSON(ShipLoadout value)
		{
			return new JSON
			{
				{"shipId", value.shipId},
				{"droidIds", value.droidIds}
			};
		}

		public static explicit operator ShipLoadout(JSON json)
		{
			var result = new ShipLoadout();
			result.shipId = json.ToLong("shipId");
			var ids = json.ToArray<long>("droidIds", new long[0]);
			for (int i = 0; i < ids.Length && i < kMaxDroidSlots; i++)
			{
				result.droidIds[i] = ids[i];
			}
			return result;
		}
	}
}
