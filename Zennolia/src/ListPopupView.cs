/*
 * Shows a column of item buttons under itemRoot. The first child's ListPopupItem is used as a
 * hidden template, cloned as needed, and reused on later calls. Clicks come back as indices
 * through onDidSelectItem.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using strange.extensions.mediation.impl;

public class ListPopupView : View {
    public GameObject frame;
    public Transform itemRoot;

    public Action<int> onDidSelectItem;

    protected List<ListPopupItem> items;
    protected ListPopupItem prefab;

    public void SetItems(string[] itemNames) {
        // A null or empty array leaves the current buttons unchanged. Buttons are reused: with 5
        // pooled and 3 names, items 0 to 2 are shown and relabelled, and items 3 and 4 are hidden.
        if (itemNames != null && itemNames.Length > 0) {
            EnsureItems(itemNames.Length);
            
            for (int i = 0; i < items.Count; ++i) {
                var item = items[i];
                if (i < itemNames.Length) {
                    item.gameObject.SetActive(true);
                    item.Set(itemNames[i], i, OnButton);
                } else {
                    item.gameObject.SetActive(false);
                }
            }
        }
    }

    protected virtual void EnsureItems(int itemCount) {
        if (items == null) {
            items = new List<ListPopupItem>();
        }

        if (prefab == null) {
            // The template is taken once, from itemRoot's first child, and is hidden so that only
            // its clones appear.
            prefab = itemRoot.GetChild(0).GetComponentInChildren<ListPopupItem>();
        }

        if (prefab != null) {
            prefab.name = "item prefab";
            prefab.gameObject.SetActive(false);

            // The pool only grows. Each clone is named after its position in the list.
            while (items.Count < itemCount) {
                var item = Instantiate(prefab);
                item.transform.SetParent(itemRoot, false);
                item.name = string.Format("item {0}", items.Count);
                items.Add(item);
            }
        }
    }

    protected void OnButton(int index) {
        if (onDidSelectItem != null) {
            onDidSelectItem(index);
        }
    }
}
