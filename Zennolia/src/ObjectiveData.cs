using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

/// <summary>
/// Definition of one mission objective: do actionType to quantity of targetPrefab.
/// </summary>
public class ObjectiveData
{
	public bool showOverlayMarker;
	public Mission.ObjectiveActionType actionType;
	public GameObject targetPrefab;
	public int quantity;

	/// <summary>
	/// The target is stored by prefab name; null data gives null.
	/// </summary>
	public static explicit operator JSON(ObjectiveData data)
	{
		return data == null ? null : new JSON
		{
			{"showOverlayMarker", data.showOverlayMarker},
			{"action", data.actionType.ToString()},
			{"target", data.targetPrefab == null ? string.Empty : data.targetPrefab.name},
			{"quantity", data.quantity}
		};
	}

	/// <summary>
	/// The target prefab is loaded from Resources by name. A null JSON gives null.
	/// </summary>
	public static explicit operator ObjectiveData(JSON json)
	{
		if (json == null)
		{
			return null;
		}
		string target = json.ToString("target", string.Empty);
		return new ObjectiveData
		{
			showOverlayMarker = json.ToBoolean("showOverlayMarker", false),
			actionType = EnumExtensions.TryParse<Mission.ObjectiveActionType>(json.ToString("action", string.Empty), false),
			targetPrefab = string.IsNullOrEmpty(target) ? null : Resources.Load<GameObject>(target),
			quantity = json.ToInt("quantity", 0)
		};
	}

	public static JSON[] Array(ObjectiveData[] array)
	{
		return System.Array.ConvertAll(array, data => (JSON)data);
	}

	/// <summary>
	/// A null array gives an empty one.
	/// </summary>
	public static ObjectiveData[] Array(JSON[] array)
	{
		return array == null ? new ObjectiveData[0] : System.Array.ConvertAll(array, json => (ObjectiveData)json);
	}
}
