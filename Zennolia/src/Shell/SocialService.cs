using System.Collections.Generic;
using strange.extensions.context.api;
using strange.extensions.dispatcher.eventdispatcher.api;
using UnityEngine;

namespace Shell
{
	/// <summary>
	/// Links the player's profile to the social accounts signed in on the device. Neither the
	/// platform nor Facebook signs anyone in here, so a check finds no account and links none.
	/// </summary>
	public class SocialService : BaseService, ISocialService
	{
		[Inject(ContextKeys.CONTEXT_DISPATCHER)]
		public IEventDispatcher dispatcher { get; set; }

		protected List<SocialData> _socialData = new List<SocialData>();

		public void HandleCheckSocial(bool isFacebook = false)
		{
			dispatcher.Dispatch(SocialEvent.LoadingDone);
		}

		public void AssociateSocialID(long friendCode, bool remoteAccountSelected = false)
		{
			Debug.LogWarning(string.Format("[SocialService]AssociateSocialID; no account is signed in to link to '{0}'.", friendCode));
		}

		public void DisassociateSocialID(long friendCode)
		{
			if (_socialData.Count > 0)
			{
				_socialData.Clear();
				dispatcher.Dispatch(SocialEvent.PlatformUnlinked);
			}
		}

		public SocialData[] GetSocialData()
		{
			return _socialData.ToArray();
		}
	}
}
