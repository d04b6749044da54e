using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// A row of tab buttons of which one is pressed: the pressed one shows pressedColor, the others
	/// normalColor.
	/// </summary>
	public class ButtonGroupController : MonoBehaviour
	{
		public Button[] buttons = new Button[0];
		public Color pressedColor = Color.white;
		public Color normalColor = Color.gray;

		public GameObject pressedButton { get; protected set; }

		public void PressButton(GameObject button)
		{
			pressedButton = button;
			foreach (Button b in buttons)
			{
				Image image = b.GetComponent<Image>();
				if (image != null)
				{
					image.color = b.gameObject == button ? pressedColor : normalColor;
				}
			}
		}
	}
}
