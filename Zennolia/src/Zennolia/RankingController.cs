/*
 * Mediates the ranking site. After registration it turns the view's two button actions into popup
 * dispatches and listens for friend-added events, and removal undoes those three subscriptions.
 * The friend hooks are empty virtual methods that subclasses can override.
 */
using UnityEngine;
using strange.extensions.dispatcher.eventdispatcher.api;
using System.Collections.Generic;
using Shell;

namespace Zennolia
{
    public class RankingController : SiteController
    {
        [Inject]
        public RankingView view { get; set; }

        [Inject]
        public IPlayerDataService playerDataService { get; set; }

        [Inject]
        public IRankService rankService { get; set; }

        public override SiteType siteType 
        {
            get
            {
                return SiteType.Ranking;
            }
        }

        public override void OnRegister()
        {
            base.OnRegister();
            // Each subscription here is paired with a removal in OnRemove; adding one without the
            // other leaves the view or dispatcher holding a handler on a removed controller.
            view.onRankingsButtonPressed += OnShowRankingsPopup;
            view.onSearchButtonPressed += OnShowPlayerSearchPopup;

            dispatcher.AddListener(InboxEvent.FriendAdded, OnFriendAdded);
        }

        public override void OnRemove()
        {
            view.onRankingsButtonPressed -= OnShowRankingsPopup;
            view.onSearchButtonPressed -= OnShowPlayerSearchPopup;
            dispatcher.RemoveListener(InboxEvent.FriendAdded, OnFriendAdded);
        }

        /// <summary>
        /// Empty override, so no enable-time work runs for this controller.
        /// </summary>
        protected override void OnEnable()
        {

        }

        protected virtual void OnFriendAdded()
        {
            //do nothing
        }

        protected virtual void OnFriendRanksUpdated(List<RankData> dogfightRank)
        {
            //do nothing
        }

        protected void OnShowRankingsPopup()
        {
            dispatcher.Dispatch(PopupType.DogfightRankings, new DogfightRankingContent());
        }

        protected void OnShowPlayerSearchPopup()
        {
            dispatcher.Dispatch(PopupType.PlayerSearch, new PlayerSearchContent());
        }
    }
}
