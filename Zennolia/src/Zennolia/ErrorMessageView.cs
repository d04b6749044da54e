using strange.extensions.mediation.impl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Scene references for the error popup: its title, the message and a close button.
	/// </summary>
	public class ErrorMessageView : View
	{
		public GameObject frame;
		public LocalizationController titleLabel;
		public TextMeshProUGUI messageText;
		public Button closeButton;
	}
}
