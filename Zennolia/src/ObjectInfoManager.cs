/*
 * Items are kept in a list, and timed items also get an expiry time in a dictionary. Each frame,
 * Update drops any item whose owner is gone or whose time has passed and runs the update callback
 * on the rest.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug text over objects (health, speed, hits), written to the log while LogInfo is on.
/// </summary>
public class ObjectInfoManager : Singleton<ObjectInfoManager>
{
	public static bool LogInfo;

	private List<ObjectInfoItem> _items = new List<ObjectInfoItem>();
	private Dictionary<ObjectInfoItem, float> _expiry = new Dictionary<ObjectInfoItem, float>();

	public void AddInfoItem(GameObject owner, ObjectInfoItem item)
	{
		item.owner = owner;
		_items.Add(item);
		if (item.duration > 0f) _expiry[item] = Time.time + item.duration;
		if (LogInfo && item.itemText != null) Debug.Log(string.Format("[{0}] {1}", owner ? owner.name : "-", item.itemText));
	}

	public void RemoveInfoItem(ObjectInfoItem item)
	{
		_items.Remove(item);
		_expiry.Remove(item);
	}

	private void Update()
	{
		// Walking backward lets RemoveInfoItem shrink the list without skipping an item.
		for (int i = _items.Count - 1; i >= 0; i--)
		{
			ObjectInfoItem item = _items[i];
			float expiry;
			if (!item.owner || (_expiry.TryGetValue(item, out expiry) && expiry <= Time.time)) RemoveInfoItem(item);
			else item.UpdateItem();
		}
	}
}
