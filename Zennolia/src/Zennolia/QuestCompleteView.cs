/*
 * Displays a completed quest: Initialize creates the quest entry under its anchor, then
 * SetQuestTemplate fills that entry and shows the first reward's amount.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shell;

namespace Zennolia
{
	public class QuestCompleteView : strange.extensions.mediation.impl.View
	{
		[Header("UI Elements")]
		public GameObject frame;
		public Button closeButton;
		public Button okButton;
		public Transform questEntryAnchor;
		public Image resourceImageSmall;
		public TextMeshProUGUI amountLabel;
		public LocalizationController resourceLabel;

		protected QuestEntry _questEntry;


		public void Initialize()
		{
			_questEntry = QuestEntry.Create(questEntryAnchor, true);
		}


		public void SetQuestTemplate(QuestData questData, QuestTemplate questTemplate)
		{
			_questEntry.RefreshData(questData, questTemplate, false);

			// "N0" gives group separators and no decimals, so 12500 becomes "12,500" in an English
			// culture; Reward must contain at least one item.
			amountLabel.text = questTemplate.Reward[0].Amount.ToString("N0");
		}
	}
}
