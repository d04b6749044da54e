using strange.extensions.mediation.impl;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// The dogfight results screen; OK leaves it.
	/// </summary>
	public class DogfightResultsView : View
	{
		public Button okBtn;
	}
}
