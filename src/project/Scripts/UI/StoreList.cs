/*
 * Store list that fills a fixed pool of row objects from a window of items starting at contentIdx.
 * SetItems resets the scroll and redraws, scrolling by whole rows redraws through
 * UpdateContentIdx, and pressing a row opens the store's overlay for that row's item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StoreList : ScrollableContainer
{
	public StoreGUI store;
	private List<StoreItem> items;
	
	protected override void Awake()
	{
		base.Awake();

		// Handlers are attached only to pooled rows that are StoreListItem.
		foreach(ContainedObject c in containedObjects) {
			StoreListItem s = c as StoreListItem;
			if (s != null)
			{
				s.ButtonPressedEvent += ItemPicked;
				s.ButtonPressedDoneEvent += ItemPickedDone;
			}
		}
	}
	
	public void SetItems(List<StoreItem> newItems) {
		items = newItems;
		Reset();
		SetContentLength(newItems.Count);
		RedrawItems();
	}
	
	public void UpdateItems() {
		RedrawItems();
	}
	
	private void RedrawItems()
	{
		if (items == null)
		{
			return;
		}
		int i = 0;
		for(int j=0; j<containedObjects.Length; j++) {
			// i counts the items consumed from contentIdx, and it runs ahead of j whenever an item
			// is skipped.
			int idx = i+contentIdx;
			StoreListItem listItem = containedObjects[j] as StoreListItem;
			
			if (idx < 0 || idx >= items.Count)
			{
				// Slots beyond the end of the list are cleared and hidden.
				listItem.SetContent(null);
				listItem.gameObject.SetActiveRecursively(false);
				continue;
			} else if(items[idx].purchaseID.Equals("777") && !ChapterManager.Instance.GetLevelUnlocked(0,3)) {
				i++;
				j--;
				continue;
			}
			else
			{
				listItem.gameObject.SetActiveRecursively(true);
				listItem.SetContent(items[idx]);
			}
			
			i++;
		}
	}

	protected override void UpdateContentIdx(int delta)
	{
		base.UpdateContentIdx(delta);
		
		// Rows are redrawn only when the window moved by at least one whole row.
		if (delta != 0) {
			RedrawItems();
		}
	}

	private void ItemPicked(StoreItem item) {
		if(item != null) {
			if(!item.purchaseString.Equals("777")) {
				store.DisplayItemOverlay(item);
			}
		}
	}
	
	private void ItemPickedDone(StoreItem item)
	{
	}
}
