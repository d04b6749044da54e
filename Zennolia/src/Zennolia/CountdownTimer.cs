/*
 * Renders a remaining-time readout with an animated clock icon, themed by a display-settings entry
 * looked up per style. Create instantiates the registered prefab under an anchor, optionally
 * stretching it to fill the parent, and returns null when no prefab is set. Awake caches the
 * icon's Animator, which ResetAnimation and SetAnimating drive. SetRemainingTime reformats the
 * text only when the total seconds change, and stops the animation when the time reaches zero.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
    /// <summary>
    /// Serializable so Unity can store instances of this class inside components and show them in
    /// the inspector.
    /// </summary>
    [Serializable]
    public class CountdownTimerDisplaySettings
    {
        public CountdownTimerStyle style;
        public Color bgColor = Color.white;
        public Color textColor = Color.white;
        public Color clockColor = Color.white;
    }

    public class CountdownTimer : MonoBehaviour
    {
        protected static CountdownTimer prefab
        {
            get { return ZennoliaController.countdownTimerPrefab; }
        }

        public TextMeshProUGUI timerText;

        public Image timerBackground;

        public GameObject iconAnimated;
        public Image iconAnimatedBackground;

        Animator _animator;

        /// <summary>
        /// Null until the first SetRemainingTime, so the first call always draws.
        /// </summary>
        TimeSpan? _timeSpan;

        public static CountdownTimer Create(Transform atAnchor, bool stretchToFit = false)
        {
            CountdownTimer buttonBaseCtrl = null;
            if (prefab != null)
            {
                GameObject go = (GameObject)GameObject.Instantiate(prefab.gameObject);
                go.transform.SetParent(atAnchor, false);
                buttonBaseCtrl = go.GetComponent<CountdownTimer>();
                if (stretchToFit)
                {
                    RectTransform rt = go.GetComponent<RectTransform>();
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.sizeDelta = Vector2.zero;
                }
            }

            return buttonBaseCtrl;
        }

        /// <summary>
        /// Sets the visual style theme of the controller.
        /// </summary>
        public void SetStyle(CountdownTimerStyle style)
        {
            // A style with no settings entry leaves the current colors untouched.
            var config = ZennoliaController.GetCountdownTimerDisplaySettings(style);
            if(config != null)
            {
                timerBackground.color = config.bgColor;
                timerText.color = config.textColor;
                iconAnimatedBackground.color = config.clockColor;
            }
        }

        void Awake()
        {
            _animator = iconAnimated.GetComponent<Animator>();
        }

        /// <summary>
        /// Sets the animation to time 0.
        /// 
        /// Generally when setting a new timespan.
        /// </summary>
        public void ResetAnimation()
        {
            if(_animator != null)
            {
                // Restarts layer 0 from normalized time 0.
                _animator.Play(string.Empty, 0, 0);
            }
        }

        public void SetAnimating(bool animate)
        {
            if(_animator != null)
            {
                _animator.enabled = animate;
            }
        }

        /// <summary>
        /// Sets the timespan showin on the timer.
        /// </summary>
        public void SetRemainingTime(TimeSpan remainingTime)
        {
            // Compares total seconds. For example, 90s followed by 90s skips the redraw, while 90s
            // followed by 89s reformats the text.
            bool needsRefresh = !_timeSpan.HasValue || (_timeSpan.HasValue && _timeSpan.Value.TotalSeconds != remainingTime.TotalSeconds); 
            if(needsRefresh)
            {
                if (timerText != null)
                {
                    timerText.text = ZennoliaSettings.FormatDuration(remainingTime, false);
                }

                if (remainingTime == TimeSpan.Zero)
                {
                    // Only zero stops the animation; starting it again is left to the caller
                    // through SetAnimating.
                    SetAnimating(false);
                }
            }

            // Stored even when unchanged so the next call compares against the latest value.
            _timeSpan = remainingTime;
        }
	}
}
