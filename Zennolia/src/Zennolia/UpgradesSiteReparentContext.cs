using UnityEngine;

namespace Zennolia
{
	/// <summary>
	/// Data of UpgradesSiteEvent.Reparent: where the upgrades site's collection and loadout panels
	/// move to.
	/// </summary>
	public class UpgradesSiteReparentContext
	{
		public Transform collectionAnchor;
		public Transform loadoutAnchor;
	}
}
