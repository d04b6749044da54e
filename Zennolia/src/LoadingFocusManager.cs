/*
 * Focus handler for loading: the cursor shows when this focus becomes inactive and hides when it
 * becomes active; it ignores all events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zennolia;

public class LoadingFocusManager : FocusManager {

    public override void BecameInactive() {
        ShowCursor();
    }

    public override void BecameActive(bool wasPoppedTo) {
        HideCursor();
    }

    public override void ProcessEvent(FocusManagerEvent e) {
    }
}
