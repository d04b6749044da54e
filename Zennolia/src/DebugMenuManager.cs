using System;
using System.Collections.Generic;

/// <summary>
/// The debug menu: items grouped by menu path, each with the object that added it.
/// </summary>
public class DebugMenuManager : Singleton<DebugMenuManager>
{
	/// <summary>
	/// A menu entry that calls back when chosen.
	/// </summary>
	public class ExternalDebugMenuItem
	{
		public string name;
		public object owner;
		protected Action<ExternalDebugMenuItem> _onSelect;

		public ExternalDebugMenuItem(Action<ExternalDebugMenuItem> onSelect, string name)
		{
			_onSelect = onSelect;
			this.name = name;
		}

		public ExternalDebugMenuItem(Action onSelect, string name) : this(item => onSelect(), name)
		{
		}

		public void Select()
		{
			_onSelect(this);
		}
	}

	/// <summary>
	/// A menu entry that flips a setting; its label shows the current state.
	/// </summary>
	public class ExternalDebugMenuToggle : ExternalDebugMenuItem
	{
		public Func<bool> isOn;

		public ExternalDebugMenuToggle(Action onToggle, Func<bool> isOn, string name) : base(onToggle, name)
		{
			this.isOn = isOn;
		}

		/// <summary>A toggle keeping its own state: isOn at first, flipped on each select.</summary>
		public ExternalDebugMenuToggle(Action onToggle, string name, bool isOn) : base(onToggle, name)
		{
			bool state = isOn;
			_onSelect += item => state = !state;
			this.isOn = () => state;
		}
	}

	public static event Action onDebugMenuReady;

	protected Dictionary<string, List<ExternalDebugMenuItem>> _menus = new Dictionary<string, List<ExternalDebugMenuItem>>();

	/// <summary>
	/// An item of the same name under the same path is replaced.
	/// </summary>
	public void AddMenuItem(string path, ExternalDebugMenuItem item, object owner, bool removeWithOwner = true)
	{
		List<ExternalDebugMenuItem> items;
		if (!_menus.TryGetValue(path, out items))
		{
			_menus[path] = items = new List<ExternalDebugMenuItem>();
		}
		items.RemoveAll(i => i.name == item.name);
		item.owner = owner;
		items.Add(item);
	}

	/// <summary>
	/// Drops every item the owner added, in all menus.
	/// </summary>
	public static void RemoveMenuItems(object owner)
	{
		if (!Exists) return;
		foreach (List<ExternalDebugMenuItem> items in _instance._menus.Values)
		{
			items.RemoveAll(i => i.owner == owner);
		}
	}
}
