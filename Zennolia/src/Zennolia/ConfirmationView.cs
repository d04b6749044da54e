using strange.extensions.mediation.impl;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Scene references for the yes/no popup: its title and message, and the confirm and cancel
	/// buttons.
	/// </summary>
	public class ConfirmationView : View
	{
		public GameObject frame;
		public LocalizationController titleLabel;
		public LocalizationController messageLabel;
		public Button confirmButton;
		public Button cancelButton;
	}
}
