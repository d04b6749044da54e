using strange.extensions.mediation.impl;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Scene references for the popup of the player's own ranking position.
	/// </summary>
	public class RankingPositionView : View
	{
		public GameObject frame;
		public RankingHeader positionHeader;
		public Button closeButton;
	}
}
