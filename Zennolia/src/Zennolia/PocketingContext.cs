using UnityEngine;

namespace Zennolia
{
	/// <summary>
	/// Data of ZennoliaRequest.Pocketing: where a bought or won item's sprite starts its flight
	/// into the info bar.
	/// </summary>
	public class PocketingContext
	{
		public RectTransform sourceRect;
		public Sprite sprite;
	}
}
