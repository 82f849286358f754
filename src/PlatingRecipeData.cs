using UnityEngine;

/// <summary>
/// Using a held item on an item resting on a holder: both inputs are used up, and each side may
/// leave a result (null leaves that side empty).
/// </summary>
[CreateAssetMenu(fileName = "PlatingRecipe", menuName = "Dish Dash/Kitchen/Plating Recipe")]
public class PlatingRecipeData : ScriptableObject
{
    [Header("Inputs")]
    public KitchenItemData requiredHandItem;
    public KitchenItemData requiredSupportItem;

    [Header("Results")]
    public KitchenItemData resultHandItem;
    public KitchenItemData resultSupportItem;
}
