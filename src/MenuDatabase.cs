using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The restaurant's menu, from which each customer picks an order.
/// </summary>
[CreateAssetMenu(fileName = "MenuDatabase", menuName = "Dish Dash/Menu/Menu Database")]
public class MenuDatabase : ScriptableObject
{
    public List<MenuItemData> menuItems = new List<MenuItemData>();

    /// <summary>
    /// Every entry is equally likely. Returns null when the menu is empty.
    /// </summary>
    public MenuItemData GetRandomMenuItem()
    {
        if (menuItems == null || menuItems.Count == 0)
            return null;

        return menuItems[Random.Range(0, menuItems.Count)];
    }
}
