using WyrmTale;

namespace Shell
{
	/// <summary>
	/// The crew droids of a squad slot; PlayerData.DroidSquads[0] is the active squad.
	/// </summary>
	public class DroidSquad
	{
		public long[] droidIds = new long[0];

		public static implicit operator JSON(DroidSquad value)
		{
			return new JSON { {"droidIds", value.droidIds} };
		}

		public static explicit operator DroidSquad(JSON json)
		{
			return new DroidSquad { droidIds = json.ToArray<long>("droidIds", new long[0]) };
		}
	}
}
