/*
 * Builds and refreshes the droid laboratory screen: Awake creates a status panel, an optional
 * droid button, a fixed pool of crystal drop buttons and one slot button per child of slotsRoot.
 * RefreshData copies the player's crystals into the slots and picks which slot to select.
 * UpdateSelected then marks that slot, refills the drop buttons through RefreshCrystalDropChance
 * and updates the status panel. The drop buttons list the upgrade blueprints of the levels in the
 * selected crystal's episode, marking the one from its own mission as droppable, and their presses
 * are re-raised through onCrystalDropButtonPressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using strange.extensions.mediation.impl;
using Shell;
using System.Linq;

namespace Zennolia {
	public class DroidLaboratoryView : View {
		/// <summary>
		/// Size of the drop button pool; an episode can show at most this many levels with
		/// blueprints, since each takes one button.
		/// </summary>
		public static readonly int kMaxCrystalDropCount = 8;
		
		public GameObject frame;
		
		public Button closeButton;
		
		public Transform droidButtonAnchor;
		public Transform slotsRoot;
		public Transform analysisAnchor;
		
		public GridLayoutGroup crystalDropContainer;
		public CrystalDropButton crystalDropButtonPrefab;
		protected CrystalDropButton[] crystalDropButtons;
		
		public Animator labAnimator;
		
		protected Action<CrystalData> onAppraiseButtonPressed;
		
		/// <summary>
		/// Parallel to slotDatas by index; slotDatas is replaced by the player's crystal array in
		/// RefreshData.
		/// </summary>
		public virtual CrystalButton[] slotButtons { get; protected set; }
		public virtual CrystalData[] slotDatas { get; protected set; }
		public DroidButton droidButton { get; protected set; }
		
		public CrystalStatusPanel statusPanel { get; protected set; }
		
		public event Action<UpgradeData> onCrystalDropButtonPressed;
		public event Action<DroidButton> onDroidButtonPressed;
		
		[Inject]
		public IGameDataService gameDataService { get; set; }
		[Inject]
		public ILevelDataService levelDataService { get; set; }
		[Inject]
		public IPlayerDataService playerDataService { get; set; }
		
		protected override void Awake() {
			base.Awake();
			
			// Add overlay status panel.
			statusPanel = CrystalStatusPanel.Create(analysisAnchor, true);
			// The action button is registered as a tutorial target so tutorials can point at it.
			TutorialTarget statusPanelTarget = statusPanel.actionButton.gameObject.AddComponent<TutorialTarget>();
			statusPanelTarget.RegisterTarget(TutorialTargets.LabExpediteButton);
			
			// Add droid button.
			if (droidButtonAnchor != null) {
				// droidButton stays null without an anchor, and RefreshData checks for that.
				droidButton = DroidButton.Create(droidButtonAnchor, true);
			}
			
			crystalDropButtons = new CrystalDropButton[kMaxCrystalDropCount];
			for (int i = 0; i < kMaxCrystalDropCount; i++) {
				crystalDropButtons[i] = Instantiate(crystalDropButtonPrefab).GetComponent<CrystalDropButton>();
				crystalDropButtons[i].transform.SetParent(crystalDropContainer.transform, false);
				crystalDropButtons[i].onButtonPressed += OnCrystalDropButtonPressed;
				// Pool buttons start cleared and are filled when a slot holding a crystal is
				// selected.
				crystalDropButtons[i].Clear();
			}
			
			// Add crystal buttons.
			if (slotsRoot != null) {
				slotDatas = new CrystalData[slotsRoot.childCount];
				slotButtons = new CrystalButton[slotsRoot.childCount];
				for (int i = 0; i < slotButtons.Length; i++) {
					Transform child = slotsRoot.GetChild(i);
					// Placeholder data keyed by slot index until RefreshData supplies the player's
					// crystals.
					slotDatas[i] = new CrystalData(i);
					CrystalButton slotButton = CrystalButton.Create(child);
					slotButtons[i] = slotButton;
					// Add tutorial target.
					if (i == 0) {
						TutorialTarget target = slotButton.gameObject.AddComponent<TutorialTarget>();
						target.RegisterTarget(TutorialTargets.FirstCrystalSlot);
					}
				}
			}
		}
		
		protected void OnCrystalDropButtonPressed(UpgradeData upgradeData) {
			if (onCrystalDropButtonPressed != null) {
				onCrystalDropButtonPressed(upgradeData);
			}
		}
		
		public void UpdateSelected(CrystalButton slotButton, bool isAppraisalInProgress) {
			for (int i = 0; i < slotButtons.Length; i++) {
				// Only the given button ends up selected; null deselects every slot.
				slotButtons[i].isSelected = slotButtons[i] == slotButton;
			}
			RefreshCrystalDropChance(slotButton);
			if (slotButton != null) {
				// Slots in any other state leave the status panel showing its previous data.
				switch (slotButton.dataState) {
					case CrystalData.State.Pending:
					case CrystalData.State.InProgress:
					case CrystalData.State.Completed:
						statusPanel.RefreshData(slotButton.slotData, isAppraisalInProgress);
						break;
				}
			}
			else {
				statusPanel.RefreshData(null, isAppraisalInProgress);
			}
		}
		
		public virtual void RefreshData(IGameDataService gameDataService, IPlayerDataService playerDataService, Action<CrystalButton> cbCrystalButton, Action<CrystalData> cbAppraiseButton) {
			statusPanel.onButtonPressed = cbAppraiseButton;
			DroidData droidData = playerDataService.GetLabDroidData();
			// The player's crystal array must have at least as many entries as there are slot
			// buttons, since it is read by slot index.
			slotDatas = playerDataService.playerData.Crystals;
			
			if (droidButton != null) {
				droidButton.RefreshData(droidData, true, false, DroidButton.BgColor.Laboratory, DroidButton.BgIcon.Laboratory, DroidButton.BadgeIcon.none, DroidButton.BadgeIcon.none, onDroidButtonPressed);
			}
			
			bool appraisalInProgress = false;
			CrystalButton firstPending = null;
			CrystalButton firstCompleted = null;

			if (slotDatas != null) {
				for (int i = 0; i < slotButtons.Length; i++) {
					CrystalButton slotButton = slotButtons[i];
					CrystalData slotData = slotDatas[i];
					if (firstPending == null && slotData.state == CrystalData.State.Pending) {
						firstPending = slotButton;
					}
					if (firstCompleted == null && slotData.state == CrystalData.State.Completed) {
						firstCompleted = slotButton;
					}
					
					string levelId = slotData != null ? slotData.Mission : string.Empty;
					LevelData level = null;
					if (!string.IsNullOrEmpty(levelId)) {
						levelDataService.allLevelsById.TryGetValue(levelId, out level);
					}
					slotButton.RefreshData(slotData, true, level, cbCrystalButton);

					// Every in-progress slot is selected in turn, so the last one found stays
					// selected.
					if (slotData.state == CrystalData.State.InProgress) {
						UpdateSelected(slotButton, true);
						appraisalInProgress = true;
					}
				}
			}
			
			// With nothing in progress the panel is cleared; if no crystal is completed or
			// pending, UpdateSelected(null) deselects every slot and clears the drop buttons.
			if (!appraisalInProgress) {
				statusPanel.RefreshData(null, appraisalInProgress);
				// Prefer focusing on a complete item by default, and focus on a pending one if no complete items are available.
				if (firstCompleted != null) {
					UpdateSelected(firstCompleted, false);
				}
				else {
					UpdateSelected(firstPending, false);
				}
			}
			if (labAnimator != null) {
				labAnimator.SetBool("DroidEquipped", droidData != null);
			}
		}
		
		protected void RefreshCrystalDropChance(CrystalButton crystalButton) {
			var data = crystalButton != null ? crystalButton.slotData : null;
			// With no selection, or a crystal without a template, every drop button is cleared.
			if (data == null || string.IsNullOrEmpty(data.TemplateId)) {
				for (int i = 0; i < crystalDropButtons.Length; i++) {
					crystalDropButtons[i].Clear();
				}
				return;
			}
			LevelData levelData = levelDataService.GetLevelById(data.Mission);
			string packId = "levelData"; // "levelData" means its part of the first pack.
			// Expert missions use their parent pack's id when one is found; otherwise the default
			// pack is kept.
			if (levelData.isExpertMission) {
				LevelPack parentPack = levelDataService.FindParentLevelPack(levelData.id);
				if (parentPack != null) {
					packId = parentPack.id;
				}
			}
			// Drop buttons are filled in the order of the episode's levels, one per level with a
			// blueprint; levels without one take no button.
			List<LevelData> levels = levelDataService.GetLevelsByEpisode(levelData.episodeNumber, packId);
			int maxTier = 1;
			int buttonIndex = 0;
			for (int i = 0; i < levels.Count; i++) {
				LevelData level = levels[i];
				string templateId = level.upgradeBlueprintId;
				if (string.IsNullOrEmpty(templateId)) {
					continue;
				}
				UpgradeTemplate template = gameDataService.GetUpgradeTemplate(level.upgradeBlueprintId);
				UpgradeData upgradeData = playerDataService.GetUpgradeByTemplateId(template.Id);
				// Only the blueprint of the crystal's own mission is marked droppable.
				bool isDroppable = template.Id == levelData.upgradeBlueprintId;
				crystalDropButtons[buttonIndex].gameObject.SetActive(true);
				maxTier = Mathf.Max(maxTier, template.Tier);
				
				// Upgrades the player owns show their data; ones not yet owned are shown locked.
				if (upgradeData != null) {
					crystalDropButtons[buttonIndex].SetUpgradeData(upgradeData, isDroppable);
				}
				else {
					crystalDropButtons[buttonIndex].SetLocked(isDroppable);
				}
				buttonIndex++;
			}
			// Buttons after the last filled one are cleared so entries from a previous selection
			// do not remain.
			for (int i = buttonIndex; i < crystalDropButtons.Length; i++) {
				crystalDropButtons[i].Clear();
			}
		}
	}
}
