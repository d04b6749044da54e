/*
 * Places a bouncing alert marker under an anchor and labels it by mode. Create clones
 * ZennoliaController's prefab; Awake starts each instance hidden until Show gets a non-Off mode,
 * and Update moves the frame's local y along the shared bounce curve.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Task alert arrow.
	/// The prefab used by Create comes from ZennoliaController.alertPrefab; instances are parented to the given anchor.
	/// </summary>
	public class AlertArrow : MonoBehaviour
	{
		public enum AlertMode
		{
			Off,
			Assign,
			Pending,
			Completed
		}

		/// <summary>
		/// Indexed by (int)AlertMode, so entries must follow the enum order; Show never writes the
		/// Off entry.
		/// </summary>
		public static string[] kAlertLabelKeys = new string[]{string.Empty, "_ASSIGN_", "_PENDING_", "_COMPLETED_"};

		// Parameters
		public Transform frame;
		public TextMeshProUGUI label;

		public static float time{get {return Time.unscaledTime;}}
		public static AlertArrow prefab{get {return ZennoliaController.alertPrefab;}}
		public static AnimationCurve bounceCurve{get {return ZennoliaController.alertBounceCurve;}}
		public static float bounceDuration{get {return ZennoliaController.alertBounceDuration;}}
		public static float bounceHeight{get {return ZennoliaController.alertBounceHeight;}}

		protected virtual void Awake()
		{
			Show(AlertMode.Off);
		}

		protected virtual void Update()
		{
			if (frame != null)
			{
				var frameLocalPosition = frame.localPosition;
				// Unscaled time divided by bounceDuration, plus bounceDuration times the arrow's
				// screen-x fraction, so arrows at different x bounce out of step; e.g. duration 2,
				// time 10, half screen width: 5 + 1 = 6.
				float sampleTime = (time/bounceDuration) + (bounceDuration * (RectTransformUtility.WorldToScreenPoint(null, transform.position).x / Screen.width));
				frameLocalPosition.y = bounceCurve.Evaluate(sampleTime) * bounceHeight;
				frame.localPosition = frameLocalPosition;
			}
		}

		// Static interface
		public static AlertArrow Create(Transform atAnchor)
		{
			AlertArrow instance = null;
			// Returns null when ZennoliaController has no alert prefab.
			if (prefab != null)
			{
				GameObject instanceObj = Instantiate(prefab.gameObject) as GameObject;
				instanceObj.transform.SetParent(atAnchor, false);
				instance = instanceObj.GetComponent<AlertArrow>();
			}
			return instance;
		}

		// Public interface
		public virtual void Show(AlertMode mode)
		{
			var show = mode != AlertMode.Off;
			gameObject.SetActive(show);
			if (show && label != null)
			{
				label.text = kAlertLabelKeys[(int)mode];
			}
		}
	}
}
