using strange.extensions.mediation.impl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Scene references for the player search popup.
	/// </summary>
	public class PlayerSearchView : View
	{
		public GameObject frame;
		public TextMeshProUGUI friendCodeText;
		public Button closeButton;
	}
}
