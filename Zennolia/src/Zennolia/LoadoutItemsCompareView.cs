/*
 * Hosts two comparison panels side by side and fills them from droid or upgrade comparison
 * content. At Awake it clones the left panel under anchorRight. Each RefreshData clears all four
 * stored items first, so only one item kind is held at a time. SwapPanel slides one panel from the
 * opposite anchor to its own using unscaled time. Update keeps both panels' scroll views at the
 * top while isAnimatingIn is set.
 */
using UnityEngine;

namespace Zennolia
{
    public class LoadoutItemsCompareView : strange.extensions.mediation.impl.View
    {
        // Constants
        public static readonly AnimationCurve kSwapPanelCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        /// <summary>
        /// Length of a swap in seconds of unscaled time.
        /// </summary>
        public static readonly float kSwapPanelDuration = 0.1f;

        // Components
        public GameObject frame;

        public LoadoutItemsComparePanel panelLeft;

        /// <summary>
        /// Created in Awake by cloning panelLeft; it stays null unless both panelLeft and
        /// anchorRight are assigned.
        /// </summary>
        [HideInInspector]
        public LoadoutItemsComparePanel panelRight;

        /// <summary>
        /// Taken in Awake from panelLeft's parent, so the left panel is expected to sit directly
        /// under its anchor.
        /// </summary>
        [HideInInspector]
        public Transform anchorLeft;

        public Transform anchorRight;

        // States
        [System.NonSerialized]
        public bool isAnimatingIn = false;

        // Utilities
        public float time
        {
            // Unscaled time keeps the swap moving even while Time.timeScale is zero.
            get { return Time.unscaledTime; }
        }

        /// <summary>
        /// Set for the length of a swap coroutine; SwapPanel ignores requests while it is true.
        /// </summary>
        public bool isSwapping { get; protected set; }

        public Shell.DroidData droidDataLeft { get; protected set; }
        public Shell.DroidData droidDataRight { get; protected set; }

        public Shell.UpgradeData upgradeDataLeft { get; protected set; }
        public Shell.UpgradeData upgradeDataRight { get; protected set; }

        public bool hasLeft
        {
            get { return droidDataLeft != null || upgradeDataLeft != null; }
        }

        public bool hasRight
        {
            get { return droidDataRight != null || upgradeDataRight != null; }
        }

        protected override void Awake()
        {
            base.Awake();

            if (panelLeft != null)
            {
                anchorLeft = panelLeft.transform.parent;

                if (anchorRight != null)
                {
                    // Initialize panel right

                    panelRight = Object.Instantiate(panelLeft.gameObject).GetComponent<LoadoutItemsComparePanel>();
                    // Passing false makes the clone's current transform values act as local values
                    // under anchorRight, instead of keeping its world position.
                    panelRight.transform.SetParent(anchorRight, false);
                }
            }
        }

        protected void Update()
        {
            if (isAnimatingIn)
            {
                panelLeft.ResetScrollRect();
                panelRight.ResetScrollRect();
            }
        }

        public virtual void Clear()
        {
            droidDataLeft = null;
            droidDataRight = null;

            upgradeDataLeft = null;
            upgradeDataRight = null;
        }

        public virtual void RefreshData(DroidsCompareContent content)
        {
            Clear();

            droidDataLeft = content.droidDataLeft;
            droidDataRight = content.droidDataRight;

            if (hasLeft || hasRight)
            {
                // The close button goes on the right panel when a right item exists, otherwise on
                // the left. With one item, the left panel shows close; with two items, the right
                // panel does. Both panels are refreshed even when one side is null, and that call
                // hides the empty panel.
                panelLeft.RefreshData(content.panelContentLeft, this.droidDataLeft, !hasRight);
                panelRight.RefreshData(content.panelContentRight, this.droidDataRight, hasRight);
            }
        }

        public virtual void RefreshData(UpgradesCompareContent content)
        {
            Clear();

            upgradeDataLeft = content.upgradeDataLeft;
            upgradeDataRight = content.upgradeDataRight;

            if (hasLeft || hasRight)
            {
                panelLeft.RefreshData(content.panelContentLeft, upgradeDataLeft, !hasRight);
                panelRight.RefreshData(content.panelContentRight, upgradeDataRight, hasRight);
            }
        }

        public virtual void SwapPanel(bool isToLeft)
        {
            if (!isSwapping)
            {
                StartCoroutine(SwapPanelAsync(isToLeft));
            }
        }

        /// <summary>
        /// Places the panel at the opposite anchor, then lerps it toward its own. For example,
        /// isToLeft moves panelLeft from anchorRight to anchorLeft. Progress is the curve evaluated
        /// at elapsed/duration. Halfway through, 1 - 0.05/0.1 = 0.5, and the ease-in-out curve
        /// returns 0.5.
        /// </summary>
        protected virtual System.Collections.IEnumerator SwapPanelAsync(bool isToLeft)
        {
            isSwapping = true;

            var startTime = this.time;
            var endTime = startTime + kSwapPanelDuration;

            var panel = isToLeft ? panelLeft : panelRight;

            var startAnchor = isToLeft ? anchorRight : anchorLeft;
            var endAnchor = isToLeft ? anchorLeft : anchorRight;

            var startPosition = startAnchor.transform.position;
            var endPosition = endAnchor.transform.position;

            panel.transform.position = startPosition;

            while (this.time < endTime)
            {
                var progress = kSwapPanelCurve.Evaluate(1f - (endTime - this.time) / kSwapPanelDuration);
                panel.transform.position = Vector3.Lerp(startPosition, endPosition, progress);
                yield return null;
            }

            // The last frame can stop short of progress 1, so the panel is snapped to local zero,
            // which is exactly its anchor because it is parented there.
            panel.transform.localPosition = Vector3.zero;
            isSwapping = false;
        }
    }
}
