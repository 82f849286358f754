/*
 * Serializable inventory entry pairing a shop item with its quantity.
 */
using UnityEngine;

[System.Serializable]
public class PlacementInventoryItem
{
    public ShopItemData itemData;
    public int quantity;
}
