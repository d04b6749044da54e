using System;
using Shell;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.QuestComplete: the completed quest and its template. Callback runs once
	/// the popup has hidden and the quest is claimed.
	/// </summary>
	public class QuestCompleteContent
	{
		public QuestData questData;
		public QuestTemplate questTemplate;
		protected Action _onDone;

		public QuestCompleteContent(QuestData questData, QuestTemplate questTemplate, Action onDone)
		{
			this.questData = questData;
			this.questTemplate = questTemplate;
			_onDone = onDone;
		}

		public void Callback()
		{
			if (_onDone != null)
			{
				_onDone();
			}
		}
	}
}
