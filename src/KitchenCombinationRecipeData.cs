using UnityEngine;

/// <summary>
/// Two kitchen items that combine into one result, in either order.
/// </summary>
[CreateAssetMenu(fileName = "KitchenCombinationRecipe", menuName = "Dish Dash/Kitchen/Combination Recipe")]
public class KitchenCombinationRecipeData : ScriptableObject
{
    [Header("Inputs")]
    public KitchenItemData inputA;
    public KitchenItemData inputB;

    [Header("Result")]
    public KitchenItemData result;
}
