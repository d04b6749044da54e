using Shell;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.DroidUnboxing: the pack bought and one droid that came out of it.
	/// </summary>
	public class DroidUnboxingContent
	{
		public DroidRotationTemplate droidRotation { get; protected set; }
		public DroidData droidData { get; protected set; }

		public DroidUnboxingContent(DroidRotationTemplate droidRotation, DroidData droidData)
		{
			this.droidRotation = droidRotation;
			this.droidData = droidData;
		}
	}
}
