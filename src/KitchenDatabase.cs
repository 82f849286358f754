/*
 * Finds kitchen items by scanning the editor-filled list in order and returning the first whose id
 * or prefab equals the key, or null when none does.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every kitchen item, looked up by id or by prefab.
/// </summary>
[CreateAssetMenu(fileName = "KitchenDatabase", menuName = "Dish Dash/Kitchen/Kitchen Database")]
public class KitchenDatabase : ScriptableObject
{
    public List<KitchenItemData> items = new List<KitchenItemData>();

    public KitchenItemData GetById(string id)
    {
        if (string.IsNullOrEmpty(id) || items == null)
            return null;

        for (int i = 0; i < items.Count; i++)
        {
            // Null entries are skipped, and with duplicate ids the earlier entry wins.
            if (items[i] != null && items[i].id == id)
                return items[i];
        }

        return null;
    }

    public KitchenItemData GetByPrefab(GameObject prefab)
    {
        if (prefab == null || items == null)
            return null;

        for (int i = 0; i < items.Count; i++)
        {
            // This compares object references, so only the exact prefab asset stored on the item
            // matches.
            if (items[i] != null && items[i].prefab == prefab)
                return items[i];
        }

        return null;
    }
}
