using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every combination recipe, looked up by the carried item and the item in front.
/// </summary>
[CreateAssetMenu(fileName = "KitchenCombinationDatabase", menuName = "Dish Dash/Kitchen/Combination Database")]
public class KitchenCombinationDatabase : ScriptableObject
{
    public List<KitchenCombinationRecipeData> recipes = new List<KitchenCombinationRecipeData>();

    /// <summary>
    /// The two items may match the inputs in either order. The first match wins.
    /// </summary>
    public KitchenCombinationRecipeData GetRecipe(KitchenItemData carriedItem, KitchenItemData frontItem)
    {
        if (carriedItem == null || frontItem == null || recipes == null)
            return null;

        for (int i = 0; i < recipes.Count; i++)
        {
            KitchenCombinationRecipeData recipe = recipes[i];

            if (recipe == null)
                continue;

            bool sameOrder = recipe.inputA == carriedItem && recipe.inputB == frontItem;
            bool swappedOrder = recipe.inputA == frontItem && recipe.inputB == carriedItem;

            if (sameOrder || swappedOrder)
                return recipe;
        }

        return null;
    }
}
