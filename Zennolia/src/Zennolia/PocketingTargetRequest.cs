using UnityEngine;

namespace Zennolia
{
	/// <summary>
	/// Data of ZennoliaRequest.PocketingTarget: a listener fills rectTransform with the info-bar
	/// element of the target while the request is dispatched.
	/// </summary>
	public class PocketingTargetRequest
	{
		public PocketingTarget pocketingTarget;
		public RectTransform rectTransform;

		public PocketingTargetRequest(PocketingTarget pocketingTarget)
		{
			this.pocketingTarget = pocketingTarget;
		}
	}
}
