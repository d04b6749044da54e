using System;
using UnityEngine;

/// <summary>
/// One line of debug text shown over an object; a timed line goes away by itself.
/// </summary>
public class ObjectInfoItem
{
	public string itemText;
	public float duration;
	public Color color = Color.white;
	public GameObject owner;
	public event Action<ObjectInfoItem> UpdateItemCallback;

	public ObjectInfoItem()
	{
	}

	public ObjectInfoItem(string text, float duration) : this(text, duration, Color.white)
	{
	}

	public ObjectInfoItem(string text, float duration, Color color)
	{
		itemText = text;
		this.duration = duration;
		this.color = color;
	}

	public void SetDefaultColor(Color defaultColor)
	{
		color = defaultColor;
	}

	public void UpdateItem()
	{
		if (UpdateItemCallback != null) UpdateItemCallback(this);
	}

	public void RemoveInfoItem()
	{
		if (ObjectInfoManager.Exists) ObjectInfoManager.Instance.RemoveInfoItem(this);
	}
}
