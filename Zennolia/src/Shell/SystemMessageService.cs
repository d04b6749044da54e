using System.Collections.Generic;

namespace Shell
{
	/// <summary>
	/// Keeps the system messages that the server last sent.
	/// </summary>
	public class SystemMessageService : BaseService, ISystemMessageService
	{
		protected List<SystemMessage> _systemMessages = new List<SystemMessage>();

		public List<SystemMessage> SystemMessages
		{
			get { return _systemMessages; }
		}

		public void HandleSystemMessages(SystemMessage[] messages)
		{
			_systemMessages = new List<SystemMessage>(messages);
		}
	}
}
