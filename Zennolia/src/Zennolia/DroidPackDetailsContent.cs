using System;
using Shell;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.DroidPackDetails: the pack shown, what to call to buy it, and the pack
	/// whose button was tapped.
	/// </summary>
	public class DroidPackDetailsContent
	{
		public DroidRotationTemplate droidRotation { get; protected set; }
		public Action<DroidRotationTemplate> onPurchase { get; protected set; }
		public DroidRotationTemplate tappedDroidRotation { get; protected set; }

		public DroidPackDetailsContent(DroidRotationTemplate droidRotation, Action<DroidRotationTemplate> onPurchase, DroidRotationTemplate tappedDroidRotation)
		{
			this.droidRotation = droidRotation;
			this.onPurchase = onPurchase;
			this.tappedDroidRotation = tappedDroidRotation;
		}
	}
}
