using System.Collections.Generic;
using strange.extensions.context.api;
using strange.extensions.dispatcher.eventdispatcher.api;
using UnityEngine;

namespace Zennolia
{
	/// <summary>
	/// The popup manager on the root GameObject. Popups stack: a shown popup stays under the ones
	/// that it opens (a chain waits on them). Show and dismiss requests are queued and taken in
	/// order, one per frame; a dismiss whose tryDismiss answers Wait stays at the head of the queue
	/// and is asked again each frame, Show keeps the popup open. Each show and hide is broadcast as
	/// PopupEvent with the PopupType.
	/// </summary>
	public class PopupController : MonoBehaviour
	{
		/// <summary>
		/// Popups animate on unscaled time, so they run while the game is paused.
		/// </summary>
		public static float time
		{
			get { return Time.unscaledTime; }
		}

		[Inject(ContextKeys.CONTEXT_DISPATCHER)]
		public IEventDispatcher dispatcher { get; set; }

		protected List<PopupRequestContext> _shown = new List<PopupRequestContext>();
		protected Queue<KeyValuePair<PopupRequest, object>> _requests = new Queue<KeyValuePair<PopupRequest, object>>();

		public PopupType topPopup
		{
			get { return _shown.Count > 0 ? _shown[_shown.Count - 1].type : PopupType.none; }
		}

		[PostConstruct]
		public void PostConstruct()
		{
			dispatcher.AddListener(PopupRequest.Show, OnShowRequest);
			dispatcher.AddListener(PopupRequest.Dismiss, OnDismissRequest);
			dispatcher.AddListener(PopupRequest.DismissCanceled, OnDismissCanceledRequest);
			dispatcher.AddListener(PopupEvent.ForceDismiss, OnForceDismiss);
		}

		protected virtual void OnDestroy()
		{
			if (dispatcher != null)
			{
				dispatcher.RemoveListener(PopupRequest.Show, OnShowRequest);
				dispatcher.RemoveListener(PopupRequest.Dismiss, OnDismissRequest);
				dispatcher.RemoveListener(PopupRequest.DismissCanceled, OnDismissCanceledRequest);
				dispatcher.RemoveListener(PopupEvent.ForceDismiss, OnForceDismiss);
			}
		}

		protected void OnShowRequest(IEvent evt)
		{
			_requests.Enqueue(new KeyValuePair<PopupRequest, object>(PopupRequest.Show, evt.data));
		}

		protected void OnDismissRequest(IEvent evt)
		{
			_requests.Enqueue(new KeyValuePair<PopupRequest, object>(PopupRequest.Dismiss, evt.data));
		}

		protected void OnDismissCanceledRequest(IEvent evt)
		{
			_requests.Enqueue(new KeyValuePair<PopupRequest, object>(PopupRequest.DismissCanceled, evt.data));
		}

		/// <summary>
		/// Hides every shown popup (or only the one given) at once, without asking, and drops the
		/// queued requests.
		/// </summary>
		protected void OnForceDismiss(IEvent evt)
		{
			_requests.Clear();
			for (int i = _shown.Count - 1; i >= 0; i--)
			{
				if (evt.data == null || (PopupType)evt.data == _shown[i].type)
				{
					Hide(i, PopupEvent.DidDismiss);
				}
			}
		}

		protected virtual void Update()
		{
			if (_requests.Count == 0)
			{
				return;
			}
			var request = _requests.Peek();
			if (request.Key == PopupRequest.Show)
			{
				_requests.Dequeue();
				Show(request.Value as PopupRequestContext);
			}
			else if (TryDismiss((PopupType)request.Value, request.Key == PopupRequest.DismissCanceled) != PopupRequest.Wait)
			{
				_requests.Dequeue();
			}
		}

		protected void Show(PopupRequestContext context)
		{
			if (context == null)
			{
				return;
			}
			// A popup asked again while shown keeps its place and takes the new dismiss check.
			int index = _shown.FindIndex(c => c.type == context.type);
			if (index >= 0)
			{
				_shown[index] = context;
				return;
			}
			_shown.Add(context);
			dispatcher.Dispatch(PopupEvent.WillShow, context.type);
			dispatcher.Dispatch(PopupEvent.DidShow, context.type);
		}

		/// <summary>
		/// A popup that is not shown answers Dismiss, so its request is dropped.
		/// </summary>
		protected PopupRequest TryDismiss(PopupType type, bool canceled)
		{
			int index = _shown.FindIndex(c => c.type == type);
			if (index < 0)
			{
				return PopupRequest.Dismiss;
			}
			PopupRequest answer = _shown[index].tryDismiss != null ? _shown[index].tryDismiss() : PopupRequest.Dismiss;
			if (answer == PopupRequest.Dismiss)
			{
				Hide(index, canceled ? PopupEvent.DidDismissCanceled : PopupEvent.DidDismiss);
			}
			return answer;
		}

		protected void Hide(int index, PopupEvent dismissEvent)
		{
			PopupType type = _shown[index].type;
			_shown.RemoveAt(index);
			dispatcher.Dispatch(PopupEvent.WillHide, type);
			dispatcher.Dispatch(PopupEvent.DidHide, type);
			dispatcher.Dispatch(dismissEvent, type);
		}
	}
}
