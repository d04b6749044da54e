/*
 * Drives the end-of-mission results popup. Show receives a MissionCompleteContent, fills the view
 * with zeroed counters through InitContent, and asks the popup system to show it. The WillShow,
 * DidShow, WillHide and DidHide events then pick the sound and backgrounds, start the tally,
 * request the move to the mission map, and restore menu music. AnimateContentAsync runs the clear
 * time and salvage counters, then ship and player experience, pausing at each level-up until that
 * popup's callback fires, and finally shows any unclaimed completed quest. isAnimating and
 * animationSpeed are shared, so pressing OK during the tally speeds it up instead of closing the
 * popup.
 */
using System.Collections;
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;
using TMPro;
using UnityEngine;
using System;

namespace Zennolia
{
	public class MissionCompleteController : EventMediator
	{
		public const PopupType kPopupType = PopupType.MissionComplete;
		/// <summary>
		/// Hours, minutes and seconds; for example, 3725 seconds formats as 1:02:05.
		/// </summary>
		public const string kTimeFormat = "{0}:{1:00}:{2:00}";
		/// <summary>
		/// Seconds a full tally takes at normal speed; the experience tallies finish sooner once
		/// animationSpeed is raised.
		/// </summary>
		public const float kNumberAnimationDuration = 1.4f;

		[Inject] public MissionCompleteView	view { get; set; }
		[Inject] public ILevelDataService	levelDataService { get; set; }
		[Inject] public IPlayerDataService	playerDataService { get; set; }
		[Inject] public IAchievementDataService	achievementDataService { get; set; }
		[Inject] public IGameDataService	gameDataService { get; set; }
		[Inject] public IMusicService	musicService { get; set; }

		/// <summary>
		/// True from the start of AnimateContentAsync until its last step; while it is set, dismiss
		/// attempts only speed up the tally.
		/// </summary>
		protected bool					isAnimating;
		/// <summary>
		/// Set by InitContent and read by every later stage, so the popup event handlers rely on
		/// Show having run first.
		/// </summary>
		protected MissionCompleteContent content;
		/// <summary>
		/// Multiplier on the experience tally rate; InitContent resets it to 1 for each popup, and
		/// a dismiss attempt during the tally raises it to 10.
		/// </summary>
		protected float					animationSpeed = 1.0f;

		public override void OnRegister()
		{
			// Other code requests this popup by dispatching the popup type itself with a
			// MissionCompleteContent as data.
			dispatcher.AddListener(PopupType.MissionComplete, 	Show);
			dispatcher.AddListener(PopupEvent.WillShow, 		OnWillShow);
			dispatcher.AddListener(PopupEvent.DidShow, 			OnDidShow);
			dispatcher.AddListener(PopupEvent.WillHide, 		OnWillHide);
			dispatcher.AddListener(PopupEvent.DidHide, 			OnDidHide);
			
			view.okButton.onClick.AddListener(OnDismiss);

			// The bars and the ship icon are created once here and reused every time the popup is
			// shown.
			view.playerExpBar = SlicedProgressBar.CreateMini(view.playerExpAnchor, true);
			view.playerExpBar.SetStyle( ProgressBarStyle.PlayerXp );
			
			view.shipExpBar = SlicedProgressBar.CreateMini(view.shipExpAnchor, true);
			view.shipExpBar.SetStyle( ProgressBarStyle.ShipXp );
			
			view.shipIcon = PlayerShipIcon.Create(view.shipIconAnchor, true);

			// Stays hidden until the popup system reports WillShow for this type.
			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.MissionComplete, 	Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, 			OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidShow, 			OnDidShow);
			dispatcher.RemoveListener(PopupEvent.WillHide, 			OnWillHide);
			dispatcher.RemoveListener(PopupEvent.DidHide, 			OnDidHide);
			
			view.okButton.onClick.RemoveListener(OnDismiss);
		}

		/// <summary>
		/// Passed with the show request; answering Show while the tally runs keeps the popup open
		/// and makes the tally ten times faster.
		/// </summary>
		protected virtual PopupRequest OnTryDismiss()
		{
			if (isAnimating)
			{
				animationSpeed = 10.0f;
				return PopupRequest.Show;
			}
			return PopupRequest.Dismiss;
		}

		/// <summary>
		/// Follows the same speed-up rule as OnTryDismiss; only after the tally ends does OK report
		/// tutorial analytics and request dismissal.
		/// </summary>
		protected virtual void OnDismiss()
		{
			if (isAnimating)
			{
				animationSpeed = 10.0f;
				return;
			}
			// report analytics
			var levelData = levelDataService.GetLevelById(content.levelId);
			if (levelData.tutorialId != LevelData.kNonTutorialMissionId)
			{
				AnalyticsManager.Instance.TutorialMissionCompletedEvent(levelData.tutorialId);
			}

			// dismiss popup
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupOkButton);
			dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.MissionComplete);
		}

		protected virtual void Show(IEvent evt)
		{
			MissionCompleteContent content;
			// Events whose data is not a MissionCompleteContent are ignored.
			content = evt.data as MissionCompleteContent;
			if (content != null)
			{
				InitContent(content);
				// InitContent runs before the show request so that the WillShow handler already
				// finds content set.
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.MissionComplete, OnTryDismiss));
			}
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			// Popup events are shared by all popups, so each handler acts only when the event data
			// names this popup type.
			var type = (PopupType)evt.data;
			if (type == PopupType.MissionComplete)
			{
				if( content != null ) {
					dispatcher.Dispatch( ShellEvent.SoundEvent, content.wasSuccessful ? SoundEvent.MissionSuccess : SoundEvent.MissionFailed );
				}
				ShowFrame(true);
			}
		}

		protected virtual void OnDidShow(IEvent evt)
		{
			var type = (PopupType)evt.data;
			if (type == PopupType.MissionComplete)
			{
				AnimateContent();
			}
		}

		protected virtual void OnWillHide(IEvent evt)
		{
			var type = (PopupType)evt.data;
			if (type == PopupType.MissionComplete)
			{
				// The transition to the mission map is requested as the popup starts hiding, not
				// after it has hidden.
				dispatcher.Dispatch(ZennoliaRequest.Transition, SiteType.MissionMap);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			var type = (PopupType)evt.data;
			if (type == PopupType.MissionComplete)
			{
				musicService.Set(MusicEnvironment.Menu);
				ShowFrame(false);

				// show expert mission results
				var levelData = levelDataService.GetLevelById(content.levelId);
				if (levelData != null)
				{
					if( content.expertMissionRewardObtained )
					{
						var expertEpisodeRotation = levelDataService.expertEpisodeRotation;
						var episodePack = gameDataService.GetExpertEpisodePack(expertEpisodeRotation.levelPackId);
						// episodeNumber is 1-based, so episode 1 reads rewards[0]; the first item
						// of that reward picks the droid template that is reported.
						var reward = episodePack.rewards[levelData.episodeNumber - 1];
						DroidTemplate template = ServicesManager.gameDataService.GetDroidTemplate( reward[0].Item );
						AnalyticsManager.Instance.ExpertMissionRewardSent( expertEpisodeRotation.levelPackId, levelData.episodeNumber, template );

						var expertSectorRewardContent = new ExpertSectorRewardContent(expertEpisodeRotation.levelPackId, levelData.episodeNumber.ToString());
						dispatcher.Dispatch(PopupType.ExpertSectorReward, expertSectorRewardContent);				
					}
				}
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
			if (show && content != null)
			{
				// The failure background shows on a loss; on success exactly one success
				// background shows, normal or expert, chosen by the level's expert flag.
				view.failureBackground.SetActive(!content.wasSuccessful);
				var levelData = levelDataService.GetLevelById(content.levelId);
				// if expert, show the expert mission background, otherwise show the mech success backround if successful
				if (levelData.isExpertMission)
				{
					view.successBackground.SetActive(false);					
					view.expertSuccessBackground.SetActive(content.wasSuccessful);
				}
				else
				{
					view.successBackground.SetActive(content.wasSuccessful);
					view.expertSuccessBackground.SetActive(false);
				}
			}
		}

		protected virtual void InitContent(MissionCompleteContent content)
		{
			animationSpeed = 1.0f;
			this.content = content;

			var player 		= playerDataService.playerData;
			var levelData 	= levelDataService.GetLevelById(content.levelId);


			if (levelData.tutorialId == 0)
			{
				AnalyticsManager.Instance.TutorialMissionResultsEvent(levelData.tutorialId);
			}
			// A level offers a crystal only when it names an upgrade blueprint; a null or empty id
			// means it offers none.
			var missionHasCrystal  = !string.IsNullOrEmpty(levelData.upgradeBlueprintId);
			var missionWasLost	 = playerDataService.GetMissionState(content.levelId) == MissionState.Defeated;

			// Counters start at zero here and are filled by AnimateContentAsync after DidShow.
			view.clearTimeText.text 		= GetFormattedNumber(0f, true);
			view.playerExpText.text 		= "0";
			view.playerLevelText.text 		= player.Level.ToString();
			view.shipExpText.text 			= "0";

			// Copies the active ship but shows the level stored in the content, so the tally can
			// animate level-ups starting from that level.
			var data = new ShipData(playerDataService.GetActiveShip());
			data.Level = content.shipLevel;
			view.shipIcon.RefreshData(data);

			view.salvageText.text 			= "0";
			view.crystalLost.SetActive(false);
			
			// crystals shows up only when the mission gave a crystal, and you weren't defeated
			if (missionWasLost || !missionHasCrystal)
			{
				view.crystalRoot.SetActive(false);
			}
			else
			{
				// crystal icon only shows if you found a crystal
				view.crystalRoot.SetActive(true);
				if (content.didFindCrystal)
				{
					var crystalTemplate = gameDataService.GetCrystalTemplate(levelData.crystalRewardId);
					// Falls back to the empty sprite when no crystal template is found.
					view.crystalIcon.sprite = crystalTemplate != null ? crystalTemplate.Icon : view.crystalEmptySprite;
					// show lost crystal symbol only when mission failed
					if (!content.wasSuccessful)
					{
						view.crystalLost.SetActive(true);
					}
				}
				else
				{
					view.crystalIcon.sprite = view.crystalEmptySprite;
				}
			}
		}

		protected virtual void AnimateContent()
		{
			StartCoroutine(AnimateContentAsync());
		}

		protected IEnumerator AnimateContentAsync()
		{
			isAnimating = true;

			// init ship data
			if (content.shipLevel == gameDataService.GetMaxShipLevel())
			{
				// At the maximum level there is no next-level threshold, so the bar is simply
				// shown full.
				view.shipExpBar.SetMaxBar();
			}
			else
			{
				// The bar shows the fraction through the current level: with thresholds of 100 and
				// 300 and 160 held, (160-100)/(300-100) = 0.3.
				var levelExp 		= gameDataService.GetExpForShipLevel(content.shipLevel);
				var nextLevelExp 	= gameDataService.GetExpForShipLevel(content.shipLevel + 1);
				view.shipExpBar.SetMaxValue(1f);
				view.shipExpBar.SetValue((float)(content.shipExpOld - levelExp)/(float)(nextLevelExp- levelExp));
			}

			// init player data
			var playerExpThisLevel	= gameDataService.GetExpForPlayerLevel( content.playerLevel );
			var playerExpNextLevel	= gameDataService.GetExpForPlayerLevel( content.playerLevel+1 );
			
			view.playerLevelText.text 		= content.playerLevel.ToString();
			view.playerExpBar.SetMaxValue( 1f );
			// Same fraction-through-level formula as the ship bar, using the player experience
			// thresholds.
			view.playerExpBar.SetValue( (float)(content.playerExpOld-playerExpThisLevel)/(float)(playerExpNextLevel-playerExpThisLevel) );

			// animate clear time and salvage
			StartCoroutine(AnimateNumberAsync(view.clearTimeText, 	content.clearTimeSeconds, 	true));
			yield return StartCoroutine(AnimateNumberAsync(view.salvageText, 	content.salvageGained, 	false));
			
			// animate ship exp
			if (content.shipExpGained > 0)
			{
				yield return StartCoroutine(AnimateShipExp());
			}
			
			// animate player exp
			yield return StartCoroutine(AnimatePlayerExp());

			// Only a completed, unclaimed active quest shows its popup, and the tally waits until
			// that popup's callback clears the local flag.
			Shell.QuestData activeQuest = playerDataService.playerData.ActiveQuest;
			if ( activeQuest != null && activeQuest.Completed && !activeQuest.Claimed ) {
				bool isShowingQuestComplete = true;
				Shell.QuestTemplate activeQuestTemplate = gameDataService.GetQuestTemplate( activeQuest.QuestKey );
				dispatcher.Dispatch( PopupType.QuestComplete, new QuestCompleteContent( activeQuest, activeQuestTemplate, () => { isShowingQuestComplete = false; } ) );
				while( isShowingQuestComplete ) {
					yield return null;
				}
			}

			// Runs after all result popups have closed; isAnimating is cleared last, so OK cannot
			// dismiss before the tutorial call is made.
			Singleton<TutorialManager>.Instance.RunTutorial(TutorialKeys.MissionCompleteTutorial, false);

			isAnimating = false;
		}

		/// <summary>
		/// Tallies ship experience frame by frame from the old total to old plus gained, at
		/// expGained/1.4 per second times animationSpeed; for example, 700 gained adds 500 per
		/// second at normal speed.
		/// </summary>
		protected IEnumerator AnimateShipExp()
		{
			ShipData shipData = new ShipData( playerDataService.GetActiveShip() );

			long level 		= content.shipLevel;
			float exp 		= content.shipExpOld;
			float expGained = content.shipExpGained;
			float expBegin	= exp;
			float expFinal	= exp+expGained;

			float expLevelBase	= gameDataService.GetExpForShipLevel(level);
			float expNextLevel 	= gameDataService.GetExpForShipLevel(level+1);

			dispatcher.Dispatch( ShellEvent.SoundEvent, SoundEvent.Tally );
			while (exp < expFinal)
			{
				exp += Time.deltaTime * animationSpeed * (expGained / kNumberAnimationDuration);
				// Clamps so the last frame lands exactly on the final total.
				exp = Mathf.Min(exp, expFinal);
				if (exp >= expNextLevel)
				{
					bool popupDismissed = false;

					++level;
					// Experience snaps to the threshold, and the rest carries on in later frames
					// from the new level's base.
					exp = expNextLevel;
					shipData.Level = level;
					expLevelBase = expNextLevel;
					AnalyticsManager.Instance.ShipXPLevelEvent( shipData, content.shipExpGained, true );

					// The achievement stat depends on whether the player entity is a mech; no stat
					// is set when there is no player entity.
					Entity playerEntity = Singleton<LevelDirector>.Instance.GetPlayer();
					if( playerEntity != null ) {
						if( ((PlayerEntity)playerEntity).isMech ) {
							achievementDataService.SetAchievementStat( AchievementStatKeys.HighestMechLevel, level );
						}
						else {
							achievementDataService.SetAchievementStat( AchievementStatKeys.HighestFighterLevel, level );
						}
					}

					view.shipIcon.RefreshData( shipData );

					// Shows the level-up popup with the old and new levels and waits for its
					// callback before continuing.
					dispatcher.Dispatch( PopupType.ShipLevelUp, new ShipLevelUpContent( shipData.TemplateId, (int)level-1, (int)level, () => { popupDismissed=true; } ) );
					while( !popupDismissed ) {
						yield return null;
					}

					// Once the ship reaches the maximum level, the tally ends here with a full
					// bar.
					if (shipData.Level == gameDataService.GetMaxShipLevel())
					{
						view.shipExpBar.SetMaxBar();
						yield break;
					}

					expNextLevel = gameDataService.GetExpForShipLevel(level + 1);
				}

				// update bar display
				view.shipExpBar.SetValue((exp - expLevelBase)/(expNextLevel - expLevelBase));
				// The text shows experience gained so far, not the running total.
				view.shipExpText.text = GetFormattedNumber(exp-expBegin, false);
				yield return null;
			}
		}

		/// <summary>
		/// Runs the same tally as AnimateShipExp for player experience, with no level cap; each
		/// level-up updates the level label and shows a popup with that level's salvage and coin
		/// bonuses.
		/// </summary>
		protected IEnumerator AnimatePlayerExp()
		{
			long level 		= content.playerLevel;
			float exp 		= content.playerExpOld;
			float expGained = content.playerExpGained;
			float expBegin	= exp;
			float expFinal	= exp+expGained;

			float expLevelBase	= gameDataService.GetExpForPlayerLevel(level);
			float expNextLevel 	= gameDataService.GetExpForPlayerLevel(level+1);

			dispatcher.Dispatch( ShellEvent.SoundEvent, SoundEvent.Tally );
			while (exp < expFinal)
			{
				exp += Time.deltaTime * animationSpeed * (expGained / kNumberAnimationDuration);
				exp = Mathf.Min(exp, expFinal);
				if (exp >= expNextLevel)
				{
					bool popupDismissed = false;

					++level;
					exp = expNextLevel;
					expLevelBase = expNextLevel;
					// The next threshold is fetched here so that the bar formula below uses the
					// new level's span.
					expNextLevel = gameDataService.GetExpForPlayerLevel(level+1);
					view.playerLevelText.text = level.ToString();
					
					PlayerLevelExpTemplate rewards = gameDataService.GetPlayerLevelRewards( level );
					dispatcher.Dispatch( PopupType.PlayerLevelUp, new PlayerLevelUpContent( (int)level, (int)rewards.SalvageBonus, (int)rewards.CrashCoinBonus, () => { popupDismissed = true; } ) );
					while( !popupDismissed ) {
						yield return null;
					}
				}

				// update bar display
				view.playerExpBar.SetValue((exp - expLevelBase) / (expNextLevel - expLevelBase));
				view.playerExpText.text = GetFormattedNumber(exp - expBegin, false);
				yield return null;
			}
		}

		protected virtual string GetFormattedNumber(float value, bool isTime)
		{
			if (isTime)
			{
				var tsp = TimeSpan.FromSeconds(value);
				return string.Format(kTimeFormat, tsp.Hours, tsp.Minutes, tsp.Seconds);
			}
			// Non-time values are truncated toward zero, so 12.9 shows as 12.
			return string.Format("{0}", (int)value);
		}

		/// <summary>
		/// Counts linearly from zero to value over the fixed duration using PopupController.time,
		/// so animationSpeed does not affect it; the last line always sets the exact value.
		/// </summary>
		protected virtual IEnumerator AnimateNumberAsync(TextMeshProUGUI uiControl, float value, bool isTime)
		{
			var startTime 	= PopupController.time;
			var endTime 	= startTime + kNumberAnimationDuration;

			uiControl.text = GetFormattedNumber(0f, isTime);
			while (PopupController.time < endTime)
			{
				float progress = (PopupController.time - startTime)/kNumberAnimationDuration;
				var tickValue = value * progress;
				uiControl.text = GetFormattedNumber(tickValue, isTime);
				yield return null;
			}
			uiControl.text = GetFormattedNumber(value, isTime);
		}
	}
}
