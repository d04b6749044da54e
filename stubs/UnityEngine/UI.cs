// Stands in for the Unity engine's UI: RectTransform, UnityEngine.UI and the event system's base types.
// Draws nothing; graphics and controls hold the values set, and a button's click invokes its listeners.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	/// <summary>A transform laid out in its parent's rectangle by anchors, pivot and size.</summary>
	public class RectTransform : Transform
	{
		Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f), _anchoredPosition, _sizeDelta = new Vector2(100f, 100f);

		public Vector2 anchorMin { get { return _anchorMin; } set { _anchorMin = value; Place(); } }
		public Vector2 anchorMax { get { return _anchorMax; } set { _anchorMax = value; Place(); } }
		public Vector2 pivot { get { return _pivot; } set { _pivot = value; Place(); } }
		public Vector2 anchoredPosition { get { return _anchoredPosition; } set { _anchoredPosition = value; Place(); } }
		public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; Place(); } }

		/// <summary>The rectangle in local space: the anchors' span of the parent's rectangle plus sizeDelta, around the pivot.</summary>
		public Rect rect
		{
			get
			{
				Rect p = ParentRect();
				Vector2 size = new Vector2((_anchorMax.x - _anchorMin.x) * p.width, (_anchorMax.y - _anchorMin.y) * p.height) + _sizeDelta;
				return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
			}
		}

		/// <summary>Fills the four corners in world space, clockwise from bottom left.</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}

		Rect ParentRect()
		{
			RectTransform p = parent as RectTransform;
			return p != null ? p.rect : new Rect(0f, 0f, Screen.width, Screen.height);
		}

		/// <summary>Moves the local position to the anchor point in the parent's rectangle plus anchoredPosition.</summary>
		void Place()
		{
			Rect p = ParentRect();
			float x = p.xMin + p.width * Mathf.Lerp(_anchorMin.x, _anchorMax.x, _pivot.x) + _anchoredPosition.x;
			float y = p.yMin + p.height * Mathf.Lerp(_anchorMin.y, _anchorMax.y, _pivot.y) + _anchoredPosition.y;
			localPosition = new Vector3(x, y, localPosition.z);
		}
	}

	public static class RectTransformUtility
	{
		/// <summary>With no camera (an overlay canvas) the world point is already in screen space.</summary>
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }

	public class BaseEventData { }

	public class PointerEventData : BaseEventData { }

	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public enum MoveDirection { Left, Up, Right, Down, None }
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Graphic : UIBehaviour
	{
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = string.Empty;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		/// <summary>Listeners are added at run time, so a copy made by Instantiate starts with none.</summary>
		[field: NonSerialized] public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		/// <summary>A click (from the device, or a run standing in for it) presses an active, interactable button.</summary>
		public void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled && interactable)
			{
				onClick.Invoke();
			}
		}
	}

	public class Scrollbar : Selectable { }

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		Vector2 _normalizedPosition;

		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		[field: NonSerialized] public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		/// <summary>The scroll position, 0 to 1 on each axis; a change is reported to onValueChanged.</summary>
		public Vector2 normalizedPosition
		{
			get { return _normalizedPosition; }
			set
			{
				if (value != _normalizedPosition)
				{
					_normalizedPosition = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class LayoutGroup : UIBehaviour { }
	public class VerticalLayoutGroup : LayoutGroup { }
	public class GridLayoutGroup : LayoutGroup { }
}
