using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Furniture the player owns but has not placed, with one entry selected as the current item. The
/// next/previous item inputs move the selection, wrapping around at either end.
/// </summary>
public class PlacementInventory : MonoBehaviour
{
    [Header("References")]
    public ShopDatabase shopDatabase;
    [SerializeField] private InputReader inputReader;

    [Header("Items")]
    [SerializeField] private List<PlacementInventoryItem> items = new List<PlacementInventoryItem>();

    private int currentIndex;

    private void OnEnable()
    {
        if (inputReader != null)
        {
            inputReader.NextItemEvent += SelectNextItem;
            inputReader.PreviousItemEvent += SelectPreviousItem;
        }
    }

    private void OnDisable()
    {
        if (inputReader != null)
        {
            inputReader.NextItemEvent -= SelectNextItem;
            inputReader.PreviousItemEvent -= SelectPreviousItem;
        }
    }

    /// <summary>
    /// Null when the inventory is empty.
    /// </summary>
    public ShopItemData GetCurrentItem()
    {
        RemoveEmptyEntries();

        if (items.Count == 0)
            return null;

        return items[currentIndex].itemData;
    }

    /// <summary>
    /// Uses up one of the current item. An entry that runs out is removed and the selection moves
    /// to the entry that took its place, or to the last one.
    /// </summary>
    public void ConsumeCurrentItem()
    {
        RemoveEmptyEntries();

        if (items.Count == 0)
            return;

        items[currentIndex].quantity--;
        RemoveEmptyEntries();
    }

    /// <summary>
    /// Stacks onto the entry holding the same item, or appends a new entry. The selection stays
    /// where it was.
    /// </summary>
    public void AddItem(ShopItemData item, int quantity)
    {
        if (item == null || quantity <= 0)
            return;

        RemoveEmptyEntries();

        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].itemData == item)
            {
                items[i].quantity += quantity;
                return;
            }
        }

        items.Add(new PlacementInventoryItem { itemData = item, quantity = quantity });
    }

    /// <summary>
    /// Looks through the held entries first, then the shop database.
    /// </summary>
    public ShopItemData GetItemDataById(string id)
    {
        if (string.IsNullOrEmpty(id))
            return null;

        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] != null && items[i].itemData != null && items[i].itemData.id == id)
                return items[i].itemData;
        }

        return shopDatabase != null ? shopDatabase.GetById(id) : null;
    }

    private void SelectNextItem()
    {
        RemoveEmptyEntries();

        if (items.Count == 0)
            return;

        currentIndex = (currentIndex + 1) % items.Count;
    }

    private void SelectPreviousItem()
    {
        RemoveEmptyEntries();

        if (items.Count == 0)
            return;

        currentIndex = (currentIndex - 1 + items.Count) % items.Count;
    }

    /// <summary>
    /// Drops entries with no item or no quantity left and keeps the selection inside the list.
    /// </summary>
    private void RemoveEmptyEntries()
    {
        if (items == null)
            items = new List<PlacementInventoryItem>();

        items.RemoveAll(entry => entry == null || entry.itemData == null || entry.quantity <= 0);

        currentIndex = items.Count == 0 ? 0 : Mathf.Clamp(currentIndex, 0, items.Count - 1);
    }
}
