/*
 * Drives the crystal unboxing popup. A CrystalUnboxingContent dispatched under
 * PopupType.CrystalUnboxing is stored, its tier animation root is activated or skipped, and a show
 * request goes to the popup system. Popup lifecycle events toggle the frame and play the unboxing
 * sound. When the animation ends, or the continue button is pressed, OnContinue starts a coroutine
 * that shows each reward popup in turn and waits for each to report back. It then dismisses the
 * popup, and on DidHide the content's Callback runs; isShowingAnimation and isShowingContents are
 * shared by these steps so the reward sequence starts only once.
 */
using System.Collections;
using System.Linq;
using strange.extensions.dispatcher.eventdispatcher.api;
using UnityEngine;
using Shell;
using Zennolia;

public class CrystalUnboxingController : strange.extensions.mediation.impl.EventMediator  {
	public const PopupType kPopupType = PopupType.CrystalUnboxing;
	/// <summary>
	/// Seconds waited after the animation ends before OnContinue runs on its own.
	/// </summary>
	public const float kCompletionDelay = 0;
	
	#region Dependencies
	
	[Inject]
	public CrystalUnboxingView view { get; set; }
	
	[Inject]
	public IGameDataService gameDataService { get; set; }
	[Inject]
	public IPlayerDataService playerDataService { get; set; }
	
	#endregion
	
	/// <summary>
	/// Content of the current unboxing, set by InitContent and read by the animation, the reward
	/// sequence and the DidHide handler; it stays set after hiding until the next Show replaces it.
	/// </summary>
	protected CrystalUnboxingContent content;
	/// <summary>
	/// True while a tier animation root is active, so OnContinue knows to hide the roots when the
	/// player skips ahead.
	/// </summary>
	protected bool isShowingAnimation;
	/// <summary>
	/// Set when the reward sequence starts and reset in OnWillShow; while true, further OnContinue
	/// calls are ignored.
	/// </summary>
	protected bool isShowingContents;

	#region EventMediator
	
	public override void OnRegister() {
		// View events.
		dispatcher.AddListener(PopupType.CrystalUnboxing, Show);
		dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
		dispatcher.AddListener(PopupEvent.DidShow, OnDidShow);
		dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);
		
		dispatcher.AddListener(ShellEvent.AllServicesDidStart, OnServicesStarted);

		// Others
		view.continueButton.onClick.AddListener(OnContinue);
		
		// The frame starts hidden and is shown only once the popup system reports WillShow for
		// this popup.
		ShowFrame(false);
	}
	
	public override void OnRemove() {
		// View events.
		dispatcher.RemoveListener(PopupType.CrystalUnboxing, Show);
		dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
		dispatcher.RemoveListener(PopupEvent.DidShow, OnDidShow);
		dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);
		
		dispatcher.RemoveListener(ShellEvent.AllServicesDidStart, OnServicesStarted);
		view.continueButton.onClick.RemoveListener(OnContinue);
	}
	
	#endregion
	
	#region Event Handlers
	
	/// <summary>
	/// The debug entry is added only after services start, because building its sample content
	/// reads an upgrade template and a crystal template from game data.
	/// </summary>
	protected void OnServicesStarted(IEvent evt) {
		Singleton<DebugMenuManager>.Instance.AddMenuItem("Zennolia/Popups", new DebugMenuManager.ExternalDebugMenuItem(delegate(DebugMenuManager.ExternalDebugMenuItem item) {
			UpgradeData upgradeData = new UpgradeData();
			upgradeData.Cores = 1;
			upgradeData.Fragments = 5;
			upgradeData.TemplateId = gameDataService.GetUpgradeTemplates().First().Key;
			dispatcher.Dispatch(PopupType.CrystalUnboxing, new CrystalUnboxingContent(gameDataService.GetCrystalTemplate("crystal_sector_001"), false, true, upgradeData, 999, 999, 999, null));
		}, "Crystal Unboxing"), Shell.Network.Instance, false);
	}
	
	/// <summary>
	/// Events whose data is not CrystalUnboxingContent are ignored; the content is set up, and the
	/// tier animation activated, before the show request is dispatched.
	/// </summary>
	protected virtual void Show(IEvent evt) {
		var content = evt.data as CrystalUnboxingContent;
		if (content != null) {
			InitContent(content);
			dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(kPopupType));
		}
	}
	
	protected virtual void OnWillShow(IEvent evt) {
		// Popup events carry the PopupType as data, and each of these handlers acts only for this
		// popup.
		PopupType type = (PopupType)evt.data;
		if (type == PopupType.CrystalUnboxing) {
			isShowingContents = false;
			ShowFrame(true);
		}
	}
	
	protected virtual void OnDidShow(IEvent evt) {
		PopupType type = (PopupType)evt.data;
		if (type == PopupType.CrystalUnboxing) {
			AnimateContent();
		}
	}
	
	protected virtual void OnDidHide(IEvent evt) {
		PopupType type = (PopupType)evt.data;
		if (type == PopupType.CrystalUnboxing) {
			// The content's Callback runs only once the popup has fully hidden, after the frame is
			// turned off.
			ShowFrame(false);
			if (content != null) {
				content.Callback();
			}
		}
	}
	
	#endregion
	
	#region Animation logic
	
	protected virtual void ShowFrame(bool show) {
		view.frame.SetActive(show);
	}
	
	protected virtual void ShowContent(bool showBox) {
		// With showBox false every root is deactivated; with true only the tier root is activated
		// and the others are left as they are.
		isShowingAnimation = showBox;
		if (!showBox) {
			// Hide animations.
			for (int i = 0; i < view.animationRoots.Length; i++) {
				view.animationRoots[i].SetActive(isShowingAnimation);
			}
		}
		else {
			// View root is keyed per crystal tier. have to be between 1 and array size.
			int contentIndex = Mathf.Clamp(content.crystalTemplate.Tier, 1, view.animationRoots.Length) - 1;
		
			// Example: Tier 0 clamps to 1 and gives index 0; Tier 5 with three roots clamps to 3
			// and gives index 2.
			GameObject root = view.animationRoots[contentIndex];
			root.SetActive(isShowingAnimation);
			
			// The coroutine calls OnAnimationDidComplete once the Animation under this root has
			// played through.
			StartCoroutine(WaitForAnimationCompletion(root));
		}
	}
	
	protected virtual void InitContent(CrystalUnboxingContent content) {
		this.content = content;
		
		if (content.playAnimation) {
			ShowContent(true);
		}
		else {
			// Without an animation the roots are hidden and completion runs at once, so the reward
			// sequence starts without waiting for the player.
			ShowContent(false);
			OnAnimationDidComplete();
		}
	}
	
	protected virtual void AnimateContent() {
		// Only the sound is triggered here; the animation root was already activated in
		// InitContent.
		dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.HolocubeUnboxing);
	}
	
	protected IEnumerator WaitForAnimationCompletion(GameObject crystalRoot) {
		// Force scene to wait for animation. Animation.isPlaying is a little flaky.
		var anim = crystalRoot.GetComponentInChildren<Animation>();
		// The first loop waits for playback to begin, since the animation may not report playing
		// right after activation; the second waits for it to stop. Without the first loop, a
		// not-yet-started animation would end the wait immediately.
		while (!anim.isPlaying) {
			yield return null;
		}
		while (anim.isPlaying) {
			yield return null;
		}
		OnAnimationDidComplete();
	}
	
	#endregion
	
	public virtual void OnAnimationDidComplete() {
		StartCoroutine(WaitForCompletionDelay());
	}
	
	protected virtual IEnumerator WaitForCompletionDelay() {
		yield return new WaitForSeconds(kCompletionDelay);
		OnContinue();
	}
	
	protected virtual void OnContinue() {
		// Calls from the button and from the completion coroutine are dropped once the reward
		// sequence has begun.
		if (isShowingContents) {
			return;
		}
		if (isShowingAnimation) {
			ShowContent(false);
		}
		
		// Stops a pending animation wait or completion delay so they cannot reach OnContinue
		// again; the new coroutine sets isShowingContents before its first yield, which guards
		// later calls.
		StopAllCoroutines();
		StartCoroutine(ShowContentPopups());
	}
	
	// Each popup has to wait for the previous one to finish with.
	protected IEnumerator ShowContentPopups() {
		isShowingContents = true;

		// Each reward is shown only for a positive amount; its callback sets hasShown, and the
		// loop polls it once per frame before moving on, in the order salvage, crash coins, droid
		// parts, upgrade.
		if (content.salvage > 0) {
			bool hasShown = false;
			dispatcher.Dispatch(PopupType.ResourceReward, new ResourceRewardContent(PlayerDataConstants.ResourceTemplateId.FreeSalvage, content.salvage, () => { hasShown = true; }));
			while (!hasShown) { yield return null; }
		}
		if (content.crashCoins > 0) {
			bool hasShown = false;
			dispatcher.Dispatch(PopupType.ResourceReward, new ResourceRewardContent(PlayerDataConstants.ResourceTemplateId.FreeCrashCoin, content.crashCoins, () => { hasShown = true; }));
			while (!hasShown) { yield return null; }
		}
		if (content.droidParts > 0) {
			bool hasShown = false;
			dispatcher.Dispatch(PopupType.ResourceReward, new ResourceRewardContent(PlayerDataConstants.ResourceTemplateId.DroidPart, content.droidParts, () => { hasShown = true; }));
			while (!hasShown) { yield return null; }
		}
		if (content.upgradeData != null) {
			bool hasShown = false;
			int fragmentCount = content.upgradeData.Fragments;
			// The popup shows the player's stored upgrade for this Id, with the fragment count
			// taken from the unboxed content.
			UpgradeData upgradeData = playerDataService.GetUpgrade(content.upgradeData.Id);
			dispatcher.Dispatch(PopupType.ResourceReward, new UpgradeRewardContent(upgradeData, fragmentCount, () =>
			  { hasShown = true; }));
			while (!hasShown) { yield return null; }
		}
		
		// After every reward popup has reported back, the unboxing popup is dismissed and the
		// first-unboxing tutorial is requested.
		dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.CrystalUnboxing);
		Singleton<TutorialManager>.Instance.RunTutorial(TutorialKeys.FirstCrystalUnboxing, false);
	}
}
