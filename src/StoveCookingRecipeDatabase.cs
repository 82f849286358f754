using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every stove recipe, looked up by the item put on the stove.
/// </summary>
[CreateAssetMenu(fileName = "StoveCookingRecipeDatabase", menuName = "Dish Dash/Kitchen/Stove Cooking Recipe Database")]
public class StoveCookingRecipeDatabase : ScriptableObject
{
    public List<StoveCookingRecipeData> recipes = new List<StoveCookingRecipeData>();

    /// <summary>
    /// The first recipe whose input is this item wins.
    /// </summary>
    public StoveCookingRecipeData GetRecipe(KitchenItemData input)
    {
        if (input == null || recipes == null)
            return null;

        for (int i = 0; i < recipes.Count; i++)
        {
            if (recipes[i] != null && recipes[i].inputItem == input)
                return recipes[i];
        }

        return null;
    }
}
