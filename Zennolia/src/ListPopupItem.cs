/*
 * A single list button: Set stores its label, its index and a callback, and each click hands that
 * index to the callback if one is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ListPopupItem : MonoBehaviour {
    public Button itemButton;
    public TextMeshProUGUI itemText;

    protected int index;
    protected Action<int> onButton;

    protected void Awake() {
		itemButton.onClick.AddListener(OnButton);
	}
	
	public void Set(string name, int index, Action<int> cbButton) {
        itemText.text = name;
        this.index = index;
        onButton = cbButton;
    }

    protected void OnButton() {
        if (onButton != null) {
            onButton(index);
        }
    }
}
