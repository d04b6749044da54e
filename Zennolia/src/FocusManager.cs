using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gamepad and keyboard focus of one screen. Enabled managers stack: the last one enabled is
/// active and gets the input through Send; disabling it makes the one under it active again
/// (BecameActive with wasPoppedTo). The selection is shared by all screens; a change of it reaches
/// the active manager as HandleSelectionChanged on its next Update.
/// </summary>
public abstract class FocusManager : MonoBehaviour
{
	protected static List<FocusManager> _stack = new List<FocusManager>();

	public static GameObject selectedGameObject { get; protected set; }

	protected GameObject _lastSelection;

	/// <summary>
	/// The site whose screen this is.
	/// </summary>
	public Zennolia.SiteType siteType;

	public static FocusManager active
	{
		get
		{
			_stack.RemoveAll(m => m == null);
			return _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
		}
	}

	/// <summary>
	/// Hands one input to the active manager.
	/// </summary>
	public static void Send(FocusManagerEvent e)
	{
		if (active != null)
		{
			active.ProcessEvent(e);
		}
	}

	public static void ShowCursor()
	{
		Cursor.visible = true;
	}

	public static void HideCursor()
	{
		Cursor.visible = false;
	}

	protected virtual void OnEnable()
	{
		if (active != null)
		{
			active.BecameInactive();
		}
		_stack.Remove(this);
		_stack.Add(this);
		BecameActive(false);
	}

	protected virtual void OnDisable()
	{
		bool wasActive = active == this;
		_stack.Remove(this);
		if (wasActive)
		{
			BecameInactive();
			if (active != null)
			{
				active.BecameActive(true);
			}
		}
	}

	protected virtual void Update()
	{
		if (active == this && selectedGameObject != _lastSelection)
		{
			_lastSelection = selectedGameObject;
			HandleSelectionChanged(selectedGameObject);
		}
	}

	protected virtual void HandleSelectionChanged(GameObject o)
	{
	}

	public virtual void BecameActive(bool wasPoppedTo = false)
	{
	}

	public virtual void BecameInactive()
	{
	}

	/// <summary>
	/// Submit presses the selected button; moves and cancel are for the screens to route.
	/// </summary>
	public virtual void ProcessEvent(FocusManagerEvent e)
	{
		if (e.submitPressed && selectedGameObject != null)
		{
			var button = selectedGameObject.GetComponent<Button>();
			if (IsEnabled(button))
			{
				button.onClick.Invoke();
			}
		}
	}

	protected void SetFocusOn(GameObject o)
	{
		selectedGameObject = o;
		_lastSelection = o;
	}

	protected void SetFocusOn(Component c)
	{
		SetFocusOn(c != null ? c.gameObject : null);
	}

	/// <summary>
	/// Cancel goes to the screen's close button.
	/// </summary>
	protected void ShortcutToCloseButton(Button closeButton)
	{
		SetFocusOn(closeButton);
	}

	/// <summary>
	/// The selection when it can take input, else the last selection of this screen when that
	/// can (focus returns to it), else null.
	/// </summary>
	protected GameObject EnsureValidSelection()
	{
		if (IsValid(selectedGameObject))
		{
			return selectedGameObject;
		}
		if (IsValid(_lastSelection))
		{
			SetFocusOn(_lastSelection);
			return _lastSelection;
		}
		return null;
	}

	/// <summary>
	/// Active in the scene, enabled, and interactable when it is a control.
	/// </summary>
	protected bool IsEnabled(Component c)
	{
		if (c == null)
		{
			return false;
		}
		var behaviour = c as Behaviour;
		var selectable = c as Selectable ?? c.GetComponent<Selectable>();
		return (behaviour == null ? c.gameObject.activeInHierarchy : behaviour.isActiveAndEnabled) && (selectable == null || selectable.interactable);
	}

	/// <summary>
	/// Takes the scroll view's scrollbars out of the focus moves, so focus stays on its content.
	/// </summary>
	protected void FixupScrollRect(ScrollRect scrollRect)
	{
		foreach (var scrollbar in scrollRect.GetComponentsInChildren<Scrollbar>(true))
		{
			scrollbar.interactable = false;
		}
	}

	/// <summary>
	/// Scrolls the scroll view on the object by the event's scroll input.
	/// </summary>
	protected void ProcessScroll(FocusManagerEvent e, GameObject scrollObject)
	{
		var scrollRect = scrollObject.GetComponent<ScrollRect>();
		if (scrollRect != null && e.scroll != 0f)
		{
			Vector2 position = scrollRect.normalizedPosition;
			scrollRect.normalizedPosition = new Vector2(position.x, Mathf.Clamp01(position.y + e.scroll));
		}
	}

	protected bool IsValid(GameObject o)
	{
		return o != null && o.activeInHierarchy && (o.GetComponent<Selectable>() == null || IsEnabled(o.GetComponent<Selectable>()));
	}
}
