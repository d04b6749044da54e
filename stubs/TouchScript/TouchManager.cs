// Stands in for the TouchScript library: the touch manager that turns the device's touches into
// TouchPoints and raises the began, moved, ended and cancelled events. A run delivers touches
// through BeginTouch, MoveTouch, EndTouch and CancelTouch, as TouchScript's input sources do.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TouchScript
{
	public class TouchPoint
	{
		public int Id { get; internal set; }
		/// <summary>Screen position in pixels, y up.</summary>
		public Vector2 Position { get; internal set; }
		public Vector2 PreviousPosition { get; internal set; }
	}

	public class TouchEventArgs : EventArgs
	{
		public List<TouchPoint> TouchPoints { get; private set; }

		public TouchEventArgs(List<TouchPoint> touchPoints)
		{
			TouchPoints = touchPoints;
		}
	}

	public class TouchManager
	{
		static TouchManager _instance;
		int _nextId;
		readonly Dictionary<int, TouchPoint> _touches = new Dictionary<int, TouchPoint>();

		public static TouchManager Instance
		{
			get { return _instance ?? (_instance = new TouchManager()); }
		}

		public event EventHandler<TouchEventArgs> TouchesBegan;
		public event EventHandler<TouchEventArgs> TouchesMoved;
		public event EventHandler<TouchEventArgs> TouchesEnded;
		public event EventHandler<TouchEventArgs> TouchesCancelled;

		public IList<TouchPoint> ActiveTouches
		{
			get { return new List<TouchPoint>(_touches.Values); }
		}

		public int BeginTouch(Vector2 position)
		{
			TouchPoint touch = new TouchPoint { Id = _nextId++, Position = position, PreviousPosition = position };
			_touches[touch.Id] = touch;
			Raise(TouchesBegan, touch);
			return touch.Id;
		}

		public void MoveTouch(int id, Vector2 position)
		{
			TouchPoint touch;
			if (_touches.TryGetValue(id, out touch))
			{
				touch.PreviousPosition = touch.Position;
				touch.Position = position;
				Raise(TouchesMoved, touch);
			}
		}

		public void EndTouch(int id)
		{
			TouchPoint touch;
			if (_touches.TryGetValue(id, out touch))
			{
				_touches.Remove(id);
				Raise(TouchesEnded, touch);
			}
		}

		public void CancelTouch(int id)
		{
			TouchPoint touch;
			if (_touches.TryGetValue(id, out touch))
			{
				_touches.Remove(id);
				Raise(TouchesCancelled, touch);
			}
		}

		void Raise(EventHandler<TouchEventArgs> handler, TouchPoint touch)
		{
			if (handler != null)
			{
				handler(this, new TouchEventArgs(new List<TouchPoint> { touch }));
			}
		}
	}
}

namespace TouchScript.Gestures
{
	/// <summary>Base of TouchScript's gesture recognizers; the game only names the type.</summary>
	public class Gesture : MonoBehaviour
	{
	}
}
