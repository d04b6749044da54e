using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// A row of tab buttons of which one is pressed: the pressed one is not interactable, the
	/// others are.
	/// </summary>
	public class ButtonGroupController : MonoBehaviour
	{
		public Button[] buttons = new Button[0];

		public GameObject pressedButton { get; protected set; }

		public void PressButton(GameObject button)
		{
			pressedButton = button;
			foreach (Button b in buttons)
			{
				b.interactable = b.gameObject != button;
			}
		}
	}
}
