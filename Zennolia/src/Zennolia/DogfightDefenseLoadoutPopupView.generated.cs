/*
 * Holds the scene references that the loadout popup controller uses: the frame it toggles, the
 * close button, and the two anchors it sends in reparenting.
 */
using UnityEngine;
using UnityEngine.UI;
using strange.extensions.mediation.impl;
using Shell;

namespace Zennolia
{
	public class DogfightDefenseLoadoutPopupView : View
	{
		public GameObject frame;
		public Text windowTitle;
		public Button closeBtn;

		public Transform collectionAnchor;

		public Transform loadoutAnchor;

		protected override void Awake()
		{
			base.Awake();
		}

		public void Refresh( PlayerData playerData, ShipLoadout loadout ) {
		}
	}
}
