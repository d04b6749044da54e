using System.Collections.Generic;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// The mission launch screen: the enemies of the mission, what its crystal may drop, the boosts
	/// and bolt-ons to take, and the launch and map buttons.
	/// </summary>
	public class MissionLaunchView : View
	{
		public Button launchButton;
		public Button mapButton;
		public Button enemyUpgradesButton;
		public Transform enemyButtonRoot;
		public Transform boostListRoot;
		public Transform boltonListRoot;
		public GridLayoutGroup crystalDropContainer;

		public List<EnemyUnitButton> GetEnemyUnitButtons()
		{
			return new List<EnemyUnitButton>(enemyButtonRoot.GetComponentsInChildren<EnemyUnitButton>());
		}
	}
}
