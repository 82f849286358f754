using UnityEngine;

/// <summary>
/// A dish customers can order: the kitchen item that fulfils it and what it pays.
/// </summary>
[CreateAssetMenu(fileName = "MenuItemData", menuName = "Dish Dash/Menu/Menu Item Data")]
public class MenuItemData : ScriptableObject
{
    public string itemName;
    public Sprite icon;
    public KitchenItemData requiredKitchenItem;
    public int rewardMoney = 10;
}
