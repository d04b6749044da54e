/*
 * Shows one inbox message group in a popup. Set hides all three layouts and fills in the title,
 * the lifetime text and the expiry timer, then picks a layout. A single message picks by its type
 * (rewards, announcement or friend invite); any other count uses the rewards layout. The rewards
 * layout builds text and item rows under itemRoot for unclaimed messages, and their claim buttons
 * raise OnClaimButtonClicked. The other layouts wire their buttons to events that carry the
 * message or the group. Clear destroys the rows and removes the button listeners, and ClearItem
 * hides claimed rows and reports when none are left.
 */
using UnityEngine;
using UnityEngine.UI;
using Shell;
using System;
using System.Collections.Generic;
using TMPro;
using strange.extensions.mediation.impl;

namespace Zennolia
{
    public class MessageRewardView : View
    {
        public GameObject frame;
		[Header("Buttons")]
        public Button closeButton;
        public Scrollbar scrollbar;
        public ScrollRect scrollRect;
		public LocalizationController titleText;
		public TextMeshProUGUI statusText;
		public RectTransform timerAnchor;

		[Header("Items")]
		public GameObject textPrefab;
		public GameObject itemPrefab;
		public Transform itemRoot;

		// Rewards Message
		[Header("Rewards Window")]
		public GameObject rewardsFrame;

		[Header("Friends Window")]
		// Friends Invite Message
		public GameObject friendsInviteFrame;
		public TextMeshProUGUI friendText;
		public Button denyButton;
		public Button acceptButton;

		// Friends Back Button
		public Button backButton;

		// Announcement Message
		[Header("Announcement Window")]
		public GameObject announcementFrame;
        public TextMeshProUGUI announcementSubject;
        public TextMeshProUGUI announcementText;
		// Announcement Buttons
		public Button deleteButton;
		public Button okButton;
		public Button websiteButton;

		public event Action<InboxMessage> OnClaimButtonClicked;
		public event Action<InboxMessage> Invite_OnAcceptButtonClicked;
		public event Action<InboxMessage> Invite_OnDeclineButtonClicked;
		public event Action<InboxMessageGroup> Invite_OnBackButtonClicked;

		public event Action<InboxMessage> Announce_OnDeleteButtonClicked;
		public event Action<InboxMessageGroup> Announce_OnOKButtonClicked;
		public event Action<InboxMessage> Announce_OnWebsiteButtonClicked;

		protected InboxMessageGroup _messageGroup;
		protected CountdownTimer expireTimer;

		/// <summary>
		/// Holds only the item rows made by CreateItem. Text rows are also children of itemRoot but
		/// are not listed here.
		/// </summary>
		protected List<GameObject> items = new List<GameObject>();

		protected override void Awake()
		{
            // The timer is created once, under timerAnchor, and reused by every Set.
            expireTimer = CountdownTimer.Create(timerAnchor, false);
        }

		public void Set(InboxMessageGroup messageGroup)
		{
			rewardsFrame.gameObject.SetActive(false);
			friendsInviteFrame.gameObject.SetActive(false);
			announcementFrame.gameObject.SetActive(false);

			statusText.text = InboxMessageGroup.GetFormattedLifetimeString(messageGroup);
			titleText.keyCache = messageGroup.Subject;
			SetRemainingTimeOnExpireTimer(messageGroup);

			if ( messageGroup.InboxMessages.Length == 1) 
			{
				// Display single Messages
				switch(messageGroup.InboxMessages[0].MessageType) 
				{
					case InboxMessageType.Compensation:
						rewardsFrame.gameObject.SetActive(true);
						SetRewardMessage(messageGroup);
						break;
					case InboxMessageType.MessageOfTheDay:
						// Don't want to show rewards, as there are no rewards possible
						rewardsFrame.gameObject.SetActive(false);
						SetAnnouncementMessage(messageGroup);
						break;
					// FriendDeleted, FriendAccepted and types not listed leave all three frames
					// hidden.
					case InboxMessageType.FriendDeleted:
						break;
					case InboxMessageType.FriendAccepted:
						break;
					case InboxMessageType.FriendInvite:
						SetFriendInviteMessage(messageGroup);
						break;	
					case InboxMessageType.DailyLogin:
					case InboxMessageType.LeaderboardRewards:
					case InboxMessageType.ExpertMissionRewards:
						// For these types we use the Rewards layout
						rewardsFrame.gameObject.SetActive(true);
						SetRewardMessage(messageGroup);
						break;
					default:
						break;
				}
			}  else {
				// Display Combo Messages - Use the Reward View Type
				rewardsFrame.gameObject.SetActive(true);
				SetRewardMessage(messageGroup);
			}
		}

		public virtual void SetAnnouncementMessage(InboxMessageGroup messageGroup)
		{
			// Needs both itemPrefab and itemRoot to be assigned, even though this layout creates
			// no rows.
			if (itemPrefab != null && itemRoot != null) 
			{
				if (messageGroup != null) {
					announcementFrame.gameObject.SetActive(true);
					InboxMessage message = messageGroup.InboxMessages[0];
					announcementSubject.text = message.Subject;
					announcementText.text = message.Message;
					if (message != null) 
 					{
						// Buttons are wired only for an unclaimed message. Clear removes these
						// listeners.
						if (!message.isClaimed) {
							deleteButton.onClick.AddListener(() => 
							{
								// Delete and OK hide the announcement frame before raising their
								// event; the website button leaves the frame open.
								announcementFrame.gameObject.SetActive(false);
								Announce_OnDeleteButtonClicked?.Invoke(message);
							});
							okButton.onClick.AddListener(() => 
							{
								announcementFrame.gameObject.SetActive(false);
								Announce_OnOKButtonClicked?.Invoke(messageGroup);
							});
							websiteButton.onClick.AddListener(() => 
							{
								Announce_OnWebsiteButtonClicked?.Invoke(message);
							});
						}
					}
				}
			}
		}

		public virtual void SetFriendInviteMessage(InboxMessageGroup messageGroup)
		{
			if (itemPrefab != null && itemRoot != null) 
			{
				if (messageGroup != null) {
					friendsInviteFrame.gameObject.SetActive(true);
					InboxMessage message = messageGroup.InboxMessages[0];
					if (message != null) 
 					{
						if (!message.isClaimed) {
							// The message's attachment has to carry a friend profile, because its
							// name is read straight away.
							PublicProfile profile = message.Attachment.FriendProfile;
							// Replaces the title that Set took from the group subject.
							titleText.keyCache = "Friend Invite";
							friendText.text = " Invite from " + profile.Name;
							acceptButton.onClick.AddListener(() => 
							{
								Invite_OnAcceptButtonClicked?.Invoke(message);
							});
							denyButton.onClick.AddListener(() => 
							{
								Invite_OnDeclineButtonClicked?.Invoke(message);
							});
							backButton.onClick.AddListener(() => 
							{
								Invite_OnBackButtonClicked?.Invoke(messageGroup);
							});
						}
					}
				}
			}
		}

		public virtual void SetRewardMessage(InboxMessageGroup messageGroup)
		{
			if (itemPrefab != null) 
			{
				if (itemRoot != null) 
				{
					if (messageGroup != null) 
					{
						// Only this method sets _messageGroup, so it keeps the last group shown
						// with the rewards layout.
						_messageGroup = messageGroup;
						if (messageGroup.InboxMessages.Length > 0) 
						{
							foreach( InboxMessage message in messageGroup.InboxMessages) 
							{
								// Claimed messages add no rows. In the group's order, each
								// unclaimed message adds a text row if its message text is not
								// empty, and an item row if its attachment has an item.
								if (!message.isClaimed) {
									// Create Text areas
									if (!String.IsNullOrEmpty(message.Message)) 
									{
										CreateText(message.Message);
									}
									InventoryItemTemplate attachmentItem = message.Attachment.Item;
									if (attachmentItem != null) {
										CreateItem(attachmentItem,  message);
									}
								}
							}
						}
					} else 
					{
					}
				} else 
				{
				}
			} else 
			{
			}
		}

		public virtual void Clear()
		{
			// Clear the children of the item root
			foreach (Transform child in itemRoot) {
				Destroy(child.gameObject);
			}
			items.Clear();
			acceptButton.onClick.RemoveAllListeners();
			denyButton.onClick.RemoveAllListeners();
			backButton.onClick.RemoveAllListeners();
			deleteButton.onClick.RemoveAllListeners();
			okButton.onClick.RemoveAllListeners();
			websiteButton.onClick.RemoveAllListeners();
		}

		// This will Clear out the item that was claimed and return true if the items are all claimed
		public virtual bool ClearItem(InboxMessage message)
		{
			// Loop through the items and remove all that have the same message
			if (items.Count > 0) 
			{
				int claimedCount = 0;
				// Walks every row: rows for this message are hidden and the message is marked
				// claimed, and every hidden row is counted. With 3 rows, one already hidden and
				// one matching, claimedCount is 2, so the result is false.
				for (int i=items.Count-1; i > -1; i--) 
				{
					MessageRewardItem rewardItem = items[i].GetComponent<MessageRewardItem>();
					if (rewardItem.messageId == message.Id) 
					{
						items[i].SetActive(false);
						message.isClaimed = true;
					}
					if (!items[i].activeSelf) 
					{
						claimedCount++;
					}
				}
				return ((items.Count == claimedCount) ? true : false);
			}
			// A view with no rows counts as all claimed.
			return true;
		}

		public virtual List<GameObject> GetItems()
		{
			// Returns the live list, hidden rows included.
			return items;
		}

		public void SetRemainingTimeOnExpireTimer(InboxMessageGroup messageGroup)
        {
			// Remaining time is measured against server time, so an ExpiresAt in the past gives a
			// negative span.
			TimeSpan timeRemaining = messageGroup.ExpiresAt - Shell.Network.serverDateTime;
			expireTimer.SetRemainingTime(timeRemaining);
		}
		public virtual List<GameObject> GetActiveItems()
		{
			// Builds a new list holding only the rows that are still visible.
			List<GameObject> activeItems = new List<GameObject>();
			for (int i=0; i < items.Count; i++) 
			{
				if (items[i].activeSelf) 
				{
					activeItems.Add(items[i]);
				}
			}
			return activeItems;
		}
		protected virtual void CreateItem(InventoryItemTemplate attachmentItem, InboxMessage message)
		{
			// Create an object and assign it to the content
			GameObject gameObject = GameObject.Instantiate(itemPrefab);
			gameObject.transform.SetParent(itemRoot, false);
			items.Add(gameObject);
			MessageRewardItem newItem = gameObject.GetComponent<MessageRewardItem>();
			if (newItem != null) 
			{
				newItem.Set(attachmentItem);
				// messageId links the row to its message, so ClearItem can find it later.
				newItem.messageId = message.Id;
			} else {
			}
			newItem.claimButton.onClick.AddListener(() => 
			{
				// The lambda captures the message, so the claim event reports the message that
				// created this row.
				OnClaimButtonClicked?.Invoke(message);
			});
		}
		protected virtual void CreateText(string text)
		{
			// Create an object and assign it to the content
			GameObject gameObject = GameObject.Instantiate(textPrefab);
			gameObject.transform.SetParent(itemRoot, false);		
			// Get the list item and set the values
			TextMeshProUGUI rewardText = gameObject.GetComponentInChildren<TextMeshProUGUI>();
			rewardText.text = text;
		}
    }
}
