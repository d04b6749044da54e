using strange.extensions.mediation.impl;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Scene references for the resource reward popup: one reward row and its OK button.
	/// </summary>
	public class ResourceRewardView : View
	{
		public GameObject frame;
		public Button okButton;
		public RewardItem rewardItem;
	}
}
