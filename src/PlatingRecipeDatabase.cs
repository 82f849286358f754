using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every plating recipe, looked up by the held item and the item in front.
/// </summary>
[CreateAssetMenu(fileName = "PlatingRecipeDatabase", menuName = "Dish Dash/Kitchen/Plating Recipe Database")]
public class PlatingRecipeDatabase : ScriptableObject
{
    public List<PlatingRecipeData> recipes = new List<PlatingRecipeData>();

    /// <summary>
    /// Order matters: the hand item must match the hand input and the front item the support
    /// input. The first match wins.
    /// </summary>
    public PlatingRecipeData GetRecipe(KitchenItemData handItem, KitchenItemData frontItem)
    {
        if (handItem == null || frontItem == null || recipes == null)
            return null;

        for (int i = 0; i < recipes.Count; i++)
        {
            PlatingRecipeData recipe = recipes[i];

            if (recipe == null)
                continue;

            if (recipe.requiredHandItem == handItem && recipe.requiredSupportItem == frontItem)
                return recipe;
        }

        return null;
    }
}
