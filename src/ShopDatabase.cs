using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Catalog of every placeable shop item, looked up by id.
/// </summary>
[CreateAssetMenu(fileName = "ShopDatabase", menuName = "Dish Dash/Shop/Shop Database")]
public class ShopDatabase : ScriptableObject
{
    public List<ShopItemData> items = new List<ShopItemData>();

    public ShopItemData GetById(string id)
    {
        if (string.IsNullOrEmpty(id) || items == null)
            return null;

        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] != null && items[i].id == id)
                return items[i];
        }

        return null;
    }
}
