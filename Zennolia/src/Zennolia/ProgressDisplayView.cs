/*
 * Builds two 0-to-1 progress bars under their anchors, one for the current item and one for the
 * whole batch, and exposes setters for them and for an item counter that the progress controller
 * calls each frame.
 */
using strange.extensions.mediation.impl;
using TMPro;
using UnityEngine;

namespace Zennolia
{
	public class ProgressDisplayView : View
	{
		public GameObject frame;
		public RectTransform totalProgressBarAnchor;
		public RectTransform singleProgressBarAnchor;
		public TextMeshProUGUI itemCounterLabel;
		public LocalizationController titleLabel;

		protected SlicedProgressBar totalProgressBar;
		protected SlicedProgressBar singleProgressBar;
		
		/// <summary>
		/// Must run before any setter, because both bars are null until they are created here; the
		/// controller calls it from OnRegister.
		/// </summary>
		public void Initialize()
		{
			totalProgressBar = SlicedProgressBar.Create(totalProgressBarAnchor, true);
			totalProgressBar.SetValue(0f);
			totalProgressBar.SetMaxValue(1f);
			totalProgressBar.SetStyle(ProgressBarStyle.Download);

			singleProgressBar = SlicedProgressBar.Create(singleProgressBarAnchor, true);
			singleProgressBar.SetValue(0f);
			singleProgressBar.SetMaxValue(1f);
			singleProgressBar.SetStyle(ProgressBarStyle.Download);
			
			itemCounterLabel.text = string.Empty;
		}

		public void SetItemCounter(int current, int total)
		{
			itemCounterLabel.text = string.Format("{0} / {1}", current, total);
		}

		public void SetSingleBarProgress(float progress)
		{
			singleProgressBar.SetValue(progress);
		}

		public void SetTotalBarProgress(float progress)
		{
			totalProgressBar.SetValue(progress);
		}
	}
}
