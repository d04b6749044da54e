using UnityEngine;

namespace Zennolia
{
	/// <summary>
	/// Data of the SetDroidsAnchor requests: where the droid panels move to (none = back home).
	/// </summary>
	public class SetDroidsAnchorContext
	{
		public Transform anchor;
		public bool stretchToFit;

		public SetDroidsAnchorContext()
		{
		}

		public SetDroidsAnchorContext(Transform anchor, bool stretchToFit)
		{
			this.anchor = anchor;
			this.stretchToFit = stretchToFit;
		}
	}
}
