using Shell;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.ShipStats: the ship, its template and its stats with the player's
	/// modifiers applied.
	/// </summary>
	public class ShipStatsContent
	{
		public ShipData shipData { get; protected set; }
		public ShipTemplate shipTemplate { get; protected set; }
		public ModifiedStatTable statTable { get; protected set; }

		public ShipStatsContent(ShipData shipData, ShipTemplate shipTemplate, ModifiedStatTable statTable)
		{
			this.shipData = shipData;
			this.shipTemplate = shipTemplate;
			this.statTable = statTable;
		}
	}
}
