using WyrmTale;

namespace Shell
{
	/// <summary>
	/// One message of the player's inbox, with what it carries: an item to claim or, for a friend
	/// invite, the sender's profile.
	/// </summary>
	public class InboxMessage
	{
		public class MessageAttachment
		{
			public PublicProfile FriendProfile { get; set; }
			public InventoryItemTemplate Item { get; set; }
		}

		public string Id { get; set; }
		public InboxMessageType MessageType { get; set; }
		public string Subject { get; set; }
		public string Message { get; set; }
		public bool isClaimed { get; set; }
		public MessageAttachment Attachment { get; set; } = new MessageAttachment();

		public static explicit operator InboxMessage(JSON json)
		{
			var message = new InboxMessage
			{
				Id = json.ToString("id"),
				MessageType = (InboxMessageType)System.Enum.Parse(typeof(InboxMessageType), json.ToString("type", "None")),
				Subject = json.ToString("subject"),
				Message = json.ToString("message"),
				isClaimed = json.ToBoolean("claimed")
			};
			if (json.ContainsKey("item"))
			{
				message.Attachment.Item = (InventoryItemTemplate)json.ToJSON("item");
			}
			if (json.ContainsKey("friend"))
			{
				message.Attachment.FriendProfile = (PublicProfile)json.ToJSON("friend");
			}
			return message;
		}
	}
}
