/*
 * Drives controller and keyboard focus for the dogfight ranking popup. Cancel jumps to the close
 * button. Arrow moves step between the rank, offensive and defensive tab buttons and the position
 * button. Every other event also scrolls whichever list is showing. BecameActive and
 * HandleSelectionChanged feed each other: a selection outside the four known buttons falls back to
 * BecameActive(false), which picks the tab matching the visible scroll rect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DogfightRankingFocusManager : FocusManager
{
	public Zennolia.DogfightRankingPopupView view;

	/// <summary>
	/// Each of the three lists is passed to FixupScrollRect once when the component starts.
	/// </summary>
	private void Start() {
		FixupScrollRect(view.rankScrollRect);
		FixupScrollRect(view.offensiveRewardScrollRect);
		FixupScrollRect(view.defensiveRewardScrollRect);
	}

	protected override void HandleSelectionChanged(GameObject o)
	{
		if (o == view.rankBtn.gameObject ||
			o == view.offensiveRewardsBtn.gameObject ||
			o == view.defensiveRewardsBtn.gameObject
		){
			SetFocusOn(o);
		}
		else if (o == view.positionBtn.gameObject)
		{
			SetFocusOn(o);
		}
		else {
			// Any other selection, including null or the close button, is replaced by the tab
			// whose list is currently visible.
			BecameActive(false);
		}
	}
	
	public override void BecameActive(bool wasPoppedTo)
	{
		// When the popup is returned to, the earlier selection is restored; if it is unknown,
		// HandleSelectionChanged still falls back to the visible tab.
		if(wasPoppedTo) {
			HandleSelectionChanged(_lastSelection);
		}
		else if( view.offensiveRewardScrollRect.gameObject.activeSelf ){
			SetFocusOn(view.offensiveRewardsBtn);
		}
		else if( view.defensiveRewardScrollRect.gameObject.activeSelf) {
			SetFocusOn(view.defensiveRewardsBtn);
		}
		else {
			SetFocusOn(view.rankBtn);
		}
	}
	
	public override void ProcessEvent(FocusManagerEvent e)
	{
		if (e.cancelPressed)
		{
			ShortcutToCloseButton(view.closeBtn);
			return;
		}
		
		GameObject selectedObject = EnsureValidSelection();
		if (selectedObject == null)
		{
			return;
		}
		
		// The three tabs form a column moved with Up and Down, Left from any tab goes to the
		// position button, and Right from the position button returns to the rank tab; any other
		// direction leaves focus where it is.
		if (selectedObject == view.rankBtn.gameObject) {
			if(e.moveDirection == MoveDirection.Down) {
				SetFocusOn(view.offensiveRewardsBtn);
			}
			else if(e.moveDirection == MoveDirection.Left) {
				SetFocusOn(view.positionBtn);
			}
		}
		else if (selectedObject == view.offensiveRewardsBtn.gameObject) {
			if(e.moveDirection == MoveDirection.Down) {
				SetFocusOn(view.defensiveRewardsBtn);
			}
			else if(e.moveDirection == MoveDirection.Left) {
				SetFocusOn(view.positionBtn);
			}
			else if(e.moveDirection == MoveDirection.Up) {
				SetFocusOn(view.rankBtn);
			}
		}
		else if (selectedObject == view.defensiveRewardsBtn.gameObject) {
			if(e.moveDirection == MoveDirection.Left) {
				SetFocusOn(view.positionBtn);
			}
			else if(e.moveDirection == MoveDirection.Up) {
				SetFocusOn(view.offensiveRewardsBtn);
			}
		}
		else if (selectedObject == view.positionBtn.gameObject) {
			if(e.moveDirection == MoveDirection.Right) {
				SetFocusOn(view.rankBtn);
			}
		}
		
		// Rankings are the default scroll target, replaced by a reward list only while that list
		// is active, so scroll input follows the tab on screen.
		ScrollRect scrollRect = view.rankScrollRect;
		if (view.offensiveRewardScrollRect.gameObject.activeInHierarchy)
		{
			scrollRect = view.offensiveRewardScrollRect;
		}
		else if (view.defensiveRewardScrollRect.gameObject.activeInHierarchy)
		{
			scrollRect = view.defensiveRewardScrollRect;
		}
		
		ProcessScroll(e, scrollRect.gameObject);

		base.ProcessEvent(e);
	}
}
