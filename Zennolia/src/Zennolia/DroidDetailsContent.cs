using Shell;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.DroidDetails: the droid, and the droid it is compared with (or null).
	/// </summary>
	public class DroidDetailsContent
	{
		public DroidData droidData { get; protected set; }
		public DroidData compareDroidData { get; protected set; }

		public DroidDetailsContent(DroidData droidData, DroidData compareDroidData = null)
		{
			this.droidData = droidData;
			this.compareDroidData = compareDroidData;
		}
	}
}
