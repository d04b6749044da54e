/*
 * Shows a progress popup for the indicators in a ProgressDisplayContent and closes it itself once
 * all of them are done. InitContent starts AnimateProgressBars, which polls each unfinished
 * indicator every frame and feeds the view a per-item bar, a total bar and an item counter.
 * Dismissal is allowed only after _isFinished is set, which TryDismiss checks.
 */
using System.Collections;
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;
using UnityEngine;

namespace Zennolia
{
	public class ProgressDisplayController : EventMediator
	{
		public const PopupType kPopupType = PopupType.ProgressDisplay;
		
		[Inject] public ProgressDisplayView view { get; set; }

		protected ProgressDisplayContent _content;
		/// <summary>
		/// Set before the closing delay, so a dismiss request during that delay is allowed.
		/// </summary>
		protected bool					_isFinished;
		
		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.ProgressDisplay, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidShow, OnDidShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);
			
			view.Initialize();
			
			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.ProgressDisplay, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidShow, OnDidShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);
		}

		public IEnumerator AnimateProgressBars()
		{
			// Counts only indicators that are not yet done; ones already finished are skipped and
			// not counted.
			int itemCount = 0;
			var	itor = _content.progressIndicators.GetEnumerator();
			while( itor.MoveNext() ) {
				if( !itor.Current.isDone ) {
					itemCount++;
				}
			}

			// With no pending items, the bars are left as they are and the popup closes after the
			// delay.
			if( itemCount > 0 ) {
				itor = _content.progressIndicators.GetEnumerator();

				int itemsCompleted = 0;
				// The counter shows the item in progress, capped at the total: with 3 items it
				// reads 2 / 3 after one is done and stays at 3 / 3 after all three.
				view.SetItemCounter(Mathf.Min((itemsCompleted+1),itemCount), itemCount);
				
				while( itor.MoveNext() ) {
					IProgressIndicator progressIndicator = itor.Current;

					if( !progressIndicator.isDone ) {
						while( !progressIndicator.isDone ) {
							// Negative progress is treated as zero.
							float singleProgress = Mathf.Max( progressIndicator.progress, 0f );
							// The total adds the current item's fraction to the completed items: 1
							// done plus 0.5 of 3 items gives 0.5.
							float totalProgress = (float)(itemsCompleted + singleProgress ) / (float)itemCount;
							view.SetSingleBarProgress( singleProgress );
							view.SetTotalBarProgress( totalProgress );
							yield return null;
						}

						itemsCompleted++;
						view.SetSingleBarProgress(1f);
						view.SetTotalBarProgress( (float)itemsCompleted / (float)itemCount );
						view.SetItemCounter(Mathf.Min((itemsCompleted+1),itemCount), itemCount);
						yield return null;
					}
				}
			}

			_isFinished = true;

			// delay the actual popup closing for visuals
			yield return new WaitForSeconds( 0.2f );

			dispatcher.Dispatch( PopupRequest.Dismiss, PopupType.ProgressDisplay );
		}
		
		protected virtual void Show(IEvent evt)
		{
			var content = evt.data as ProgressDisplayContent;
			InitContent(content);
			dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.ProgressDisplay, TryDismiss));
		}
		
		protected virtual void OnWillShow(IEvent evt)
		{
			var type = (PopupType)evt.data;
			if (type == PopupType.ProgressDisplay)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidShow(IEvent evt)
		{
			var type = (PopupType)evt.data;
			if (type == PopupType.ProgressDisplay)
			{
				dispatcher.Dispatch( ShellEvent.SoundEvent, SoundEvent.ErrorPopup );
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			var type = (PopupType)evt.data;
			if (type == PopupType.ProgressDisplay)
			{
				ShowFrame(false);
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}

		protected virtual void InitContent(ProgressDisplayContent content)
		{
			this._content = content;
			this._isFinished = false;
			// The animation starts at Show time, before the popup has appeared.
			StartCoroutine(AnimateProgressBars());
		}

		protected PopupRequest TryDismiss()
		{
			return _isFinished ? PopupRequest.Dismiss : PopupRequest.Show;
		}
	}
}
