using UnityEngine;

/// <summary>
/// A countertop decoration that becomes a real kitchen item when service starts.
/// </summary>
[CreateAssetMenu(fileName = "ReplaceItemRecipe", menuName = "Dish Dash/Kitchen/Replace Item Recipe")]
public class ReplaceItemRecipeData : ScriptableObject
{
    /// <summary>
    /// Shop id of the placed decoration.
    /// </summary>
    public string placeableId;
    public KitchenItemData resultKitchenItem;
}
